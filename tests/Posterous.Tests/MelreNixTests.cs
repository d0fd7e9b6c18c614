using System;
using System.IO;
using System.Linq;
using MelreNix;
using Xunit;

namespace Posterous.Tests {
    [Collection(StandInCollection.NAME)]
    public class MelreNixTests {
        /// <summary>
        /// BackupData reports through Console, so Console.Out is swapped for a StringWriter. The
        /// finally block restores it even if BackupData throws, so later tests do not print into
        /// this writer.
        /// </summary>
        private static string backUp(params string[] commandLine) {
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            try {
                new BackupEngine().BackupData(commandLine);
            } finally {
                Console.SetOut(console);
            }
            return output.ToString();
        }

        private static string newFolder() {
            return Path.Combine(Path.GetTempPath(), "melrenix-" + Guid.NewGuid().ToString("N"));
        }

        [Theory]
        [InlineData("-?")]
        [InlineData("-h")]
        public void HelpPrintsTheUsageAndBacksNothingUp(string helpKey) {
            var folder = newFolder();
            // The help key comes first among otherwise valid switches. The output must be exactly
            // the usage text, and no folder may be made.
            var output = backUp(helpKey, "-u:" + StandIn.USER, "-p:" + StandIn.PASSWORD, "-bd:" + folder);
            Assert.Equal(GlobalConstants.CMDLINE_SHOW_USAGE + Environment.NewLine, output);
            Assert.False(Directory.Exists(folder));
        }

        [Theory]
        [InlineData("-p", "-u:" + StandIn.USER, "-bd:")]
        [InlineData("-bd", "-u:" + StandIn.USER, "-p:" + StandIn.PASSWORD, "-bd:")]
        public void AMissingOrEmptySwitchPrintsItAndTheUsage(string invalidKey, params string[] commandLine) {
            var output = backUp(commandLine);
            Assert.Equal("Invalid switch " + invalidKey + Environment.NewLine
                         + GlobalConstants.CMDLINE_SHOW_USAGE + Environment.NewLine, output);
        }

        [Fact]
        public void ABackupWritesEveryPostWithItsMediaAndComments() {
            var folder = newFolder();
            var sites = StandIn.SignIn().Sites.ToList();
            try {
                var output = backUp("-u:" + StandIn.USER, "-p:" + StandIn.PASSWORD, "-bd:" + folder);

                Assert.Contains("Total posts: " + sites.Sum(site => site.TotalPosts) + Environment.NewLine, output);
                // The backup writes exactly one subfolder into the given folder. Its name is not
                // checked, only its contents.
                var backup = Directory.GetDirectories(folder).Single();
                foreach(var site in sites) {
                    var siteFolder = Path.Combine(backup, "Site_" + site.Id);
                    // Layout is Site_<site id>/<post id>, with one folder per post and nothing
                    // else.
                    Assert.Equal(site.Posts.Select(post => Path.Combine(siteFolder, post.Id.ToString())).OrderBy(name => name),
                                 Directory.GetDirectories(siteFolder).OrderBy(name => name));
                    foreach(var post in site.Posts) {
                        var postFolder = Path.Combine(siteFolder, post.Id.ToString());
                        Assert.Equal(post.Body, File.ReadAllText(Path.Combine(postFolder, post.Id + ".posterous")));
                        // Media files are compared by content as sorted base64 strings, since
                        // their names and order are not checked.
                        Assert.Equal(post.Media.Select(medium => Convert.ToBase64String(read(medium.Content))).OrderBy(text => text),
                                     Directory.GetFiles(postFolder, "Media_*").Select(file => Convert.ToBase64String(File.ReadAllBytes(file))).OrderBy(text => text));
                        // Each comment file holds the author name, a newline, then the body.
                        Assert.Equal(post.Comments.Select(comment => comment.Author.Name + Environment.NewLine + comment.Body).OrderBy(text => text),
                                     Directory.GetFiles(postFolder, "Comment_*").Select(File.ReadAllText).OrderBy(text => text));
                    }
                }
                // Makes sure at least one medium was written, so the media comparison above is not
                // passing on empty lists alone.
                Assert.NotEmpty(Directory.GetFiles(backup, "Media_*", SearchOption.AllDirectories));
            } finally {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void AWrongPasswordPrintsTheServicesErrorAndMakesNoFolder() {
            var folder = newFolder();
            var output = backUp("-u:" + StandIn.USER, "-p:wrong", "-bd:" + folder);
            // The service's code and message are printed as "code: message", and no folder is
            // made.
            Assert.Contains("3001: Invalid Posterous email or password", output);
            Assert.False(Directory.Exists(folder));
        }

        private static byte[] read(Stream stream) {
            var bytes = new MemoryStream();
            stream.CopyTo(bytes);
            return bytes.ToArray();
        }
    }
}
