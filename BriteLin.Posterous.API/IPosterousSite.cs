/*
 * A site of an account, with its posts and tags. Each read comes as a blocking method and an Async
 * method paired with an event whose value has the same type as the blocking result. CreatePost
 * makes a post on this site.
 */
using System;
using System.Collections.Generic;

namespace BriteLin.Posterous.API {
    public interface IPosterousSite : IEntityWithClientState {
        string Name { get; }
        string Url { get; }
        bool IsPrivate { get; }
        bool IsPrimary { get; }
        bool AreCommentsEnabled { get; }
        /// <summary>
        /// This is the only settable member, so the account can attach itself after the sites are
        /// read, as GetPosterousAccount does for each site.
        /// </summary>
        IPosterousAccount PosterousAccount { get; set; }

        IEnumerable<IPosterousPost> Posts { get; }
        int TotalPosts { get; }
        int LoadedPosts { get; }
        void LoadAllPosts();
        void LoadAllPostsAsync();
        event EventHandler<EventArgsValue<IEnumerable<IPosterousPost>>> PostsLoaded;

        IEnumerable<string> Tags { get; }
        bool IsTagsLoaded { get; }
        void LoadTags();
        void LoadTagsAsync();
        event EventHandler<EventArgsValue<IEnumerable<string>>> TagsLoaded;

        IEnumerable<IPosterousPost> GetPostsByTag(string tag);
        void GetPostsByTagAsync(string tag);
        event EventHandler<EventArgsValue<IEnumerable<IPosterousPost>>> PostsByTagLoaded;

        IEnumerable<IPosterousPost> GetPostsInPage(int page, int recordsCount);
        void GetPostsInPageAsync(int page, int recordsCount);
        event EventHandler<EventArgsValue<IEnumerable<IPosterousPost>>> PostsInPageLoaded;

        IPosterousPost CreatePost(string title, string body, bool autopostAll);
    }
}
