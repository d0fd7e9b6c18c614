using System;
using System.IO;
using System.Linq;
using BriteLin.Posterous.API;
using Microsoft.AspNetCore.Builder;
using Xunit;

namespace Posterous.Tests {
    /// <summary>
    /// Starts the stand-in server on a free loopback port with a fresh copy of its data, and points
    /// the library at it before the library is first used.
    /// </summary>
    public class StandIn : IDisposable {
        public const string USER = "jdoe@mail.example";
        public const string PASSWORD = "Rubicon";

        private readonly WebApplication m_server;

        public StandIn() {
            // A new folder per run, so the server reads a private copy of the data files and
            // media.
            DataFolder = Path.Combine(Path.GetTempPath(), "posterous-" + Guid.NewGuid().ToString("N"));
            var source = Path.Combine(AppContext.BaseDirectory, "data");
            foreach(var file in Directory.GetFiles(source, "*", SearchOption.AllDirectories)) {
                var copy = Path.Combine(DataFolder, Path.GetRelativePath(source, file));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            // Port 0 lets the system choose a free port. The warning log level keeps the test
            // output quiet.
            m_server = PosterousServer.StandInServer.Build(new[] {
                "--urls", "http://127.0.0.1:0",
                "--DataFile", Path.Combine(DataFolder, "posterous.json"),
                "--Logging:LogLevel:Default", "Warning"
            });
            // The constructor cannot await, so it blocks until the server is listening.
            m_server.StartAsync().GetAwaiter().GetResult();
            // Urls gives the address actually bound once started. It must be set before the
            // library is first used.
            Environment.SetEnvironmentVariable("POSTEROUS_API_URL", m_server.Urls.First() + "/api/");
        }

        public string DataFolder { get; private set; }

        public static IPosterousAccount SignIn() {
            return PosterousApplication.Current.GetPosterousAccount(USER, PASSWORD);
        }

        public static IPosterousSite Site(int id) {
            return SignIn().Sites.Single(site => site.Id == id);
        }

        public void Dispose() {
            // The server is stopped before its data folder is deleted.
            m_server.StopAsync().GetAwaiter().GetResult();
            Directory.Delete(DataFolder, true);
        }
    }

    /// <summary>
    /// xUnit builds one StandIn for all classes marked with this collection name and disposes it
    /// after the last of them.
    /// </summary>
    [CollectionDefinition(NAME)]
    public class StandInCollection : ICollectionFixture<StandIn> {
        public const string NAME = "stand-in";
    }
}
