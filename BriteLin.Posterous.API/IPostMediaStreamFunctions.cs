using System;
using System.IO;

namespace BriteLin.Posterous.API {
    /// <summary>
    /// Media sent from a stream rather than a file; reached through GetInterface of a post.
    /// </summary>
    public interface IPostMediaStreamFunctions {
        void AppendMedium(Stream stream, string mediaName);
        void AppendMedium(Stream stream, string mediaName, Action<Stream> releaseStreamFunction);
    }
}
