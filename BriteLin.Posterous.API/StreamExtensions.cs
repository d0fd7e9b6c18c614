using System.IO;

namespace BriteLin.Posterous.API {
    public static class StreamExtensions {
        /// <summary>
        /// Copies the rest of the source stream into the destination.
        /// </summary>
        public static void CopyToStream(this Stream source, Stream destination) {
            source.CopyTo(destination);
        }
    }
}
