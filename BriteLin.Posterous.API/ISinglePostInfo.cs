using System;
using System.Collections.Generic;

namespace BriteLin.Posterous.API {
    /// <summary>
    /// The fields of one post as the service serves it.
    /// </summary>
    public interface ISinglePostInfo {
        bool AreCommentsEnabled { get; }
        IAuthor Author { get; }
        string Body { get; }
        IEnumerable<IPosterousComment> Comments { get; }
        string Link { get; }
        string Url { get; }
        IEnumerable<IPosterousMedium> Media { get; }
        IEnumerable<string> Tags { get; }
        DateTime PostDate { get; }
        string Title { get; }
        int Views { get; }
    }
}
