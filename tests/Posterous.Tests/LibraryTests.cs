using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using BriteLin.Posterous.API;
using Xunit;

namespace Posterous.Tests {
    /// <summary>
    /// Joins the collection whose fixture is StandIn, so this class shares one running server with
    /// the other test classes of the collection, and xUnit does not run tests of one collection in
    /// parallel.
    /// </summary>
    [Collection(StandInCollection.NAME)]
    public class LibraryTests {
        [Fact]
        public void SigningInReadsTheAccountsSites() {
            var account = StandIn.SignIn();

            // The ids are sorted so the check does not depend on the order in which the account
            // lists its sites.
            Assert.Equal(new[] { 1, 2 }, account.Sites.Select(site => site.Id).OrderBy(id => id));
            var notes = account.Sites.Single(site => site.Id == 1);
            Assert.Equal("John's notes", notes.Name);
            Assert.True(notes.IsPrimary);
            // The site must hold a link back to the very account object it was read from, not to
            // an equal copy.
            Assert.Same(account, notes.PosterousAccount);
        }

        [Fact]
        public void WrongCredentialsThrowTheServicesErrorCode() {
            var error = Assert.Throws<PosterousException>(() => PosterousApplication.Current.GetPosterousAccount(StandIn.USER, "wrong"));
            Assert.Equal("3001", error.ErrorCode);
        }

        [Fact]
        public void PostsHoldEveryPostOfTheSite() {
            var site = StandIn.Site(1);
            // Comparing distinct ids with TotalPosts checks that every post appears and that no
            // page was counted twice.
            Assert.Equal(site.TotalPosts, site.Posts.Select(post => post.Id).Distinct().Count());
            // The paragraph tags are stripped so that only the text of post 102 is compared.
            Assert.Equal("Seen from the pier.", site.Posts.Single(post => post.Id == 102).Body.Replace("<p>", "").Replace("</p>", ""));

            // Posts that a tag put in the cache first are not the whole site.
            var tagged = StandIn.Site(1);
            // On a fresh site this fills the cache with only the tagged posts, and Posts must
            // still go on to load the rest.
            tagged.GetPostsByTag("intro");
            Assert.Equal(tagged.TotalPosts, tagged.Posts.Count());

            // A reload that finds no more posts than the cache held still tells that it is done.
            var reloaded = new ManualResetEventSlim();
            // The handler is added before the call, so an event raised quickly is not missed. The
            // two-minute wait turns a hang into a failure.
            site.PostsLoaded += (sender, e) => reloaded.Set();
            site.LoadAllPostsAsync();
            Assert.True(reloaded.Wait(TimeSpan.FromMinutes(2)));
        }

        [Fact]
        public void APageHoldsThePostsAtItsPlace() {
            var all = StandIn.Site(1).Posts.ToList();
            // Taken as page 2 with one post per page, counted from 1, so the one post must be the
            // second of the full list, at index 1.
            var page = StandIn.Site(1).GetPostsInPage(2, 1);
            Assert.Equal(all[1].Id, page.Single().Id);
        }

        [Fact]
        public void PostsByTagHoldOnlyTheTaggedPosts() {
            var posts = StandIn.Site(1).GetPostsByTag("life").ToList();
            Assert.Equal(new[] { 101, 102 }, posts.Select(post => post.Id).OrderBy(id => id));
            Assert.All(posts, post => Assert.Contains("life", post.Tags));
        }

        [Fact]
        public void TagsAreTheSitesTagNames() {
            var site = StandIn.Site(1);
            // Assert.Subset takes the superset first, so every tag of site 1 must be one of these
            // three, though not all three are required.
            Assert.Subset(new HashSet<string>(site.Tags), new HashSet<string> { "intro", "life", "photo" });
            Assert.True(site.IsTagsLoaded);
        }

        [Fact]
        public void ANewPostIsSavedWithItsTagAndMedia() {
            var site = StandIn.Site(2);
            // AddTag and AppendMedium below are only allowed while the post is still New;
            // RulesTests checks that a loaded post refuses a tag.
            var post = site.CreatePost("Harbour at night", "<p>Lights.</p>", false);
            post.AddTag("night");
            var picture = Path.Combine(AppContext.BaseDirectory, "data", "media", "sunset.png");
            post.AppendMedium(picture);
            var clip = new MemoryStream(new byte[] { 1, 2, 3, 4 });
            Stream released = null;
            // The stream overload hands the stream back through the callback once it is done with
            // it, and the test checks that it gets the same object.
            post.GetInterface<IPostMediaStreamFunctions>().AppendMedium(clip, "clip.wav", stream => released = stream);
            // A reload before the save keeps the unsaved post.
            site.LoadAllPosts();

            // The site-level save sends the new post with its tag and both media, then gives it an
            // id and the Loaded state.
            site.SaveChanges();

            Assert.True(post.Id > 0);
            Assert.Equal(PosterousEntityState.Loaded, post.State);
            Assert.Same(clip, released);
            Assert.Equal(new[] { "night" }, post.Tags);
            // Read back through a fresh sign-in, so the values come from the server and not from
            // the local object.
            var served = StandIn.Site(2).GetPostsByTag("night").Single();
            Assert.Equal(post.Id, served.Id);
            Assert.Equal("Harbour at night", served.Title);
            Assert.Equal(new[] { MediumType.Image, MediumType.Audio }, served.Media.Select(medium => medium.Type));
            // The served sizes must equal the bytes sent: the picture file's length, then 4 for
            // the four-byte clip.
            Assert.Equal(new[] { File.ReadAllBytes(picture).Length, 4 }, served.Media.Select(medium => medium.FileSize));
        }

        [Fact]
        public void AnUpdatedPostIsSaved() {
            var post = StandIn.Site(1).Posts.Single(p => p.Id == 103);
            // Changing a property of a loaded post moves it from Loaded to Updated.
            post.Body = "Something happened after all.";
            Assert.Equal(PosterousEntityState.Updated, post.State);

            post.SaveChanges();

            Assert.Equal(PosterousEntityState.Loaded, post.State);
            Assert.Equal("Something happened after all.", StandIn.Site(1).Posts.Single(p => p.Id == 103).Body);
        }

        [Fact]
        public void ANewCommentIsSavedWithThePost() {
            var post = StandIn.Site(1).Posts.Single(p => p.Id == 101);
            // Allowed because the post is loaded. On a New post the same call throws, as
            // RulesTests checks.
            var comment = post.CreateNewComment("Thanks for reading.");
            Assert.Equal(PosterousEntityState.New, comment.State);

            post.SaveChanges();

            Assert.True(comment.Id > 0);
            Assert.Equal(PosterousEntityState.Loaded, comment.State);
            // Found by its body, since post 101 can already hold other comments. Its author must
            // be the signed-in user.
            var served = StandIn.Site(1).Posts.Single(p => p.Id == 101).Comments.Single(c => c.Body == "Thanks for reading.");
            Assert.Equal(StandIn.USER, served.Author.Name);
        }

        [Fact]
        public void RefreshReplacesLocalChangesWithTheServedPost() {
            var post = StandIn.Site(1).Posts.Single(p => p.Id == 102);
            var title = post.Title;
            post.Title = "Changed here only";

            // Refresh reads the post again from the server, drops the local title, and returns the
            // post to Loaded.
            post.Refresh();

            Assert.Equal(title, post.Title);
            Assert.Equal(PosterousEntityState.Loaded, post.State);
        }

        [Fact]
        public void AnAsyncCallRaisesItsEventOnTheCallersContext() {
            var site = StandIn.Site(1);
            EventArgsValue<IEnumerable<string>> raised = null;
            var done = new ManualResetEventSlim();
            var context = new CountingContext();
            site.TagsLoaded += (sender, e) => {
                raised = e;
                done.Set();
            };
            // The thread's own context is kept so loadTagsWith can restore it; otherwise the
            // counting context would stay on the test thread.
            var callers = SynchronizationContext.Current;
            void loadTagsWith(SynchronizationContext callersContext) {
                SynchronizationContext.SetSynchronizationContext(callersContext);
                try {
                    // The library is expected to capture the context current at this call and
                    // raise TagsLoaded through it.
                    site.LoadTagsAsync();
                } finally {
                    SynchronizationContext.SetSynchronizationContext(callers);
                }
            }
            loadTagsWith(context);

            Assert.True(done.Wait(TimeSpan.FromMinutes(2)));
            // Exactly one callback was posted to the context. The count is raised before the
            // callback runs, so it is already 1 by the time done is set.
            Assert.Equal(1, context.Posts);
            Assert.Null(raised.Exception);
            Assert.Contains("life", raised.Value);

            // A caller without a context hears of the end on a pool thread.
            done.Reset();
            // With no context installed, the same handler runs again and overwrites raised, so the
            // null check applies to the second load.
            loadTagsWith(null);
            Assert.True(done.Wait(TimeSpan.FromMinutes(2)));
            Assert.Null(raised.Exception);
        }

        /// <summary>
        /// A caller's context, as a UI program has one, that counts what is posted to it.
        /// </summary>
        private class CountingContext : SynchronizationContext {
            /// <summary>
            /// A public field rather than a property, because Interlocked.Increment needs a ref to
            /// it.
            /// </summary>
            public int Posts;

            /// <summary>
            /// The base Post queues the callback to the thread pool. Counting first means the count
            /// is set before the handler can run.
            /// </summary>
            public override void Post(SendOrPostCallback callback, object state) {
                Interlocked.Increment(ref Posts);
                base.Post(callback, state);
            }
        }
    }
}
