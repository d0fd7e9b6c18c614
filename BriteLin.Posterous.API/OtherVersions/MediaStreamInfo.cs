/*
 * Holds one stream queued for upload, the name it is sent under, and the callback that releases
 * it. PosterousPost stores a no-op callback when none is given and calls it when pending media are
 * cleared.
 */
using System.IO;
using System;


namespace BriteLin.Posterous.API {
    internal class MediaStreamInfo {
        private readonly Stream m_stream;
        private readonly string m_mediaName;
        private readonly Action<Stream> m_disposeFunction;

        public Stream Stream {
            get { return m_stream; }
        }

        public string MediaName {
            get { return m_mediaName; }
        }

        public Action<Stream> DisposeFunction {
            get { return m_disposeFunction; }
        }

        public MediaStreamInfo(Stream stream, string mediaName, Action<Stream> disposeFunction) {
            m_stream = stream;
            m_mediaName = mediaName;
            m_disposeFunction = disposeFunction;
        }
    }
}
