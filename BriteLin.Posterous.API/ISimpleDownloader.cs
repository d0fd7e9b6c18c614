/*
 * Downloads a URL's content as a stream; PosterousMedium.Content calls it on every read.
 */
using System.IO;

namespace BriteLin.Posterous.API {
    internal interface ISimpleDownloader : IExtensionInterface {
        Stream DownloadFile(string fileUrl);
    }
}
