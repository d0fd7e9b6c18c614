/*
 * Pairs a media stream with its name and the callback that releases that stream, storing all three
 * unchanged and unchecked, so any of them may be null.
 */
using System;
using System.IO;

namespace BriteLin.Posterous.API
{
    internal class MediaStreamInfo
    {
        private readonly Stream m_stream;

        private readonly string m_mediaName;

        /// <summary>
        /// Receives the stream itself, so the owner of this object decides how the stream is
        /// released.
        /// </summary>
        private readonly Action<Stream> m_disposeFunction;

        public Stream Stream
        {
            get { return m_stream; }
        }

        public string MediaName
        {
            get { return m_mediaName; }
        }

        public Action<Stream> DisposeFunction
        {
            get { return m_disposeFunction; }
        }

        public MediaStreamInfo(Stream stream, string mediaName, Action<Stream> disposeFunction)
        {
            m_stream = stream;
            m_mediaName = mediaName;
            m_disposeFunction = disposeFunction;
        }
    }
}
