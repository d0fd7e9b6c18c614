/*
 * One attached medium: type, address, size and extra fields are plain properties, while Content is
 * fetched over the network.
 */
using System.Collections.Generic;
using System.IO;

namespace BriteLin.Posterous.API {
    internal class PosterousMedium : IPosterousMedium {
        public MediumType Type { get; set; }

        public string Url { get; set; }

        public int FileSize { get; set; }

        public IDictionary<string, object> ExtendedInfo { get; set; }

        public Stream Content {
            get {
                // A new downloader comes from the factory on each read and nothing is cached, so
                // reading Content twice downloads twice.
                var downloader = SimpleWebFactory.Instance.Create<ISimpleDownloader>();
                return downloader.DownloadFile(Url);
            }
        }
    }
}
