using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using BriteLin.Posterous.API;
using MelreNix;
using Xunit;

namespace Posterous.Tests {
    [Collection(StandInCollection.NAME)]
    public class RulesTests {
        [Fact]
        public void CommandLineParserLowersKeysAndKeepsLaterColons() {
            // Keys are lowered, "-U" becomes "-u", and the value is everything after the first
            // colon, so "c:\Backup" keeps its own colon. A switch with no colon maps to an empty
            // string.
            var switches = new CommandLineParser().Parse(new[] { "-U:JDoe", @"-bd:c:\Backup", "-x" });
            Assert.Equal("JDoe", switches["-u"]);
            Assert.Equal(@"c:\Backup", switches["-bd"]);
            Assert.Equal("", switches["-x"]);
        }

        [Fact]
        public void ToSafeFileNameReplacesInvalidCharacters() {
            var name = new StringBuilder("12/13/2026 23:38");
            // Changes the StringBuilder in place, and the slashes of the date become underscores.
            name.ToSafeFileName();
            Assert.DoesNotContain(name.ToString(), ch => Path.GetInvalidFileNameChars().Contains(ch));
            Assert.StartsWith("12_13_2026", name.ToString());
        }

        [Fact]
        public void EntityStatesAllowOnlyTheirOwnChanges() {
            var draft = StandIn.Site(2).CreatePost("Draft", "", false);
            // A change to a New post leaves it New rather than Updated.
            draft.Title = "Still a draft";
            Assert.Equal(PosterousEntityState.New, draft.State);
            Assert.Throws<PosterousException>(() => draft.CreateNewComment("Too early"));

            var loaded = StandIn.Site(1).Posts.First();
            Assert.Throws<PosterousException>(() => loaded.AddTag("late"));
        }

        [Fact]
        public void PostResponseParserReadsTagsMediaAndCommentsBesideASinglePost() {
            // Tags, media and the comment sit beside <post> inside <rsp>, not inside it, and the
            // parser must still attach them to the one post.
            const string reply = "<rsp stat='ok'><post><url>http://example.org/p/7</url><link>http://example.org/s/7</link>"
                + "<title>T</title><id>7</id><body>B</body><date>2010-01-02T03:04:05Z</date><views>1</views>"
                + "<author>A</author><authorpic/><commentsenabled>false</commentsenabled></post>"
                + "<tag>one</tag><tag>two</tag>"
                + "<media><type>video</type><medium><url>http://example.org/f/1</url><filesize>9</filesize><width>4</width></medium></media>"
                + "<comment><body>C</body><date>2010-01-03T00:00:00Z</date><author>R</author></comment></rsp>";

            var post = new PostResponseParser().GetResults(new MemoryStream(Encoding.UTF8.GetBytes(reply))).Single();

            Assert.Equal(7, post.Id);
            // The reply has no private element, and a missing one reads as false.
            Assert.False(post.Private);
            Assert.Equal(new[] { "one", "two" }, post.Tags);
            var medium = post.Media.Single();
            Assert.Equal(MediumType.Video, medium.Type);
            Assert.Equal("http://example.org/f/1", medium.Url);
            Assert.Equal(9, medium.FileSize);
            // Medium elements not mapped to properties, such as width, are kept in ExtendedInfo as
            // text.
            Assert.Equal("4", medium.ExtendedInfo["width"]);
            var comment = post.Comments.Single();
            Assert.Equal("R", comment.Author.Name);
            Assert.Equal(PosterousEntityState.Loaded, comment.State);
        }

        [Fact]
        public void PosterousResponseBuilderThrowsTheFailReplysErrorAndRefusesOtherThanHttp() {
            // No post has the short code "zzzz". The test expects the fail reply's code 3003 and
            // its message to reach the exception.
            var error = Assert.Throws<PosterousException>(() => PosterousApplication.Current.BitLyService.GetSinglePost("zzzz"));
            Assert.Equal("3003", error.ErrorCode);
            Assert.Equal("Invalid post id", error.ErrorDetail);

            // A file URI gives a non-HTTP response, which ParseResponse must refuse with
            // ArgumentException.
            var fileResponse = WebRequest.Create(new Uri(typeof(RulesTests).Assembly.Location)).GetResponse();
            Assert.Throws<ArgumentException>(() => new PosterousResponseBuilder().ParseResponse(fileResponse, stream => 0));
        }
    }
}
