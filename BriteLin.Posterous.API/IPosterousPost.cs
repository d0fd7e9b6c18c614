/*
 * A post as callers see it. Only Title and Body can be set directly, while comments, media and
 * tags are added through methods. Refresh re-reads the post, and RefreshAsync goes with the
 * RefreshCompleted event.
 */
using System;
using System.Collections.Generic;

namespace BriteLin.Posterous.API {
    public interface IPosterousPost : IEntityWithClientState {
        string Link { get; }
        string Title { get; set; }
        string Url { get; }
        string Body { get; set; }
        DateTime PostDate { get; }
        int Views { get; }
        bool Private { get; }
        bool AutoPost { get; }
        IAuthor Author { get; }
        bool AreCommentsEnabled { get; }
        IEnumerable<IPosterousComment> Comments { get; }
        IEnumerable<IPosterousMedium> Media { get; }
        IEnumerable<string> Tags { get; }
        IPosterousSite Site { get; }

        IPosterousComment CreateNewComment(string commentBody);
        void AppendMedium(string filePath);
        void AddTag(string tag);
        void Refresh();
        void RefreshAsync();
        event EventHandler<EventArgsValue<bool>> RefreshCompleted;
    }
}
