/*
 * Builds one multipart POST by queueing writer actions. StartBuildWebRequest makes the request and
 * must come first, since BuildHttpAuthentication sets a header on it. The Build methods then add
 * parts in order, and GetResponse writes them and the closing boundary into the body before
 * waiting for the reply.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace BriteLin.Posterous.API {
    /// <summary>
    /// POSTs the collected fields as multipart/form-data; files and streams go as media parts and
    /// are read only when the request is sent.
    /// </summary>
    internal class PosterousRequestBuilder : IPosterousRequestBuilder {
        private readonly string m_boundary = "----" + Guid.NewGuid().ToString("N");
        private readonly List<Action<Stream>> m_parts = new List<Action<Stream>>();
        private HttpWebRequest m_request;

        public void StartBuildWebRequest(string url) {
            m_request = (HttpWebRequest) WebRequest.Create(url);
            m_request.Method = "POST";
            m_request.ContentType = "multipart/form-data; boundary=" + m_boundary;
            // Clearing lets one builder serve a second request without resending the parts of the
            // first.
            m_parts.Clear();
        }

        public void BuildFormData(string name, string value) {
            m_parts.Add(stream => {
                // For name title and value Hi, this writes the boundary line, a
                // Content-Disposition line naming title, a blank line, then Hi; a null value gives
                // an empty field.
                writeText(stream, string.Format("--{0}\r\nContent-Disposition: form-data; name=\"{1}\"\r\n\r\n{2}\r\n",
                                                m_boundary, name, value));
            });
        }

        public void BuildFormDataFromFile(string filePath) {
            m_parts.Add(stream => {
                // The file is opened only at send time and closed after its bytes are copied, so a
                // missing file throws from GetResponse.
                using(var file = File.OpenRead(filePath)) {
                    writeMedium(stream, file, Path.GetFileName(filePath));
                }
            });
        }

        public void BuildFormDataFromStream(Stream stream, string name) {
            // The caller's stream is copied from its current position and is neither rewound nor
            // closed here.
            m_parts.Add(requestStream => writeMedium(requestStream, stream, name));
        }

        /// <summary>
        /// Basic credentials go with the request itself, not after a challenge.
        /// </summary>
        public void BuildHttpAuthentication(string userName, string password) {
            // User a with password b gives the header Basic YTpi, the Base64 of the UTF-8 text
            // a:b.
            var credentials = Convert.ToBase64String(Encoding.UTF8.GetBytes(userName + ":" + password));
            m_request.Headers[HttpRequestHeader.Authorization] = "Basic " + credentials;
        }

        public WebResponse GetResponse() {
            using(var requestStream = AsyncHelper.RunAsync(m_request.BeginGetRequestStream, m_request.EndGetRequestStream)) {
                m_parts.ForEach(part => part(requestStream));
                // The boundary with two trailing dashes ends the body; with no parts added, it is
                // the whole body.
                writeText(requestStream, "--" + m_boundary + "--\r\n");
            }
            return AsyncHelper.RunAsync(m_request.BeginGetResponse, m_request.EndGetResponse);
        }

        private void writeMedium(Stream requestStream, Stream medium, string mediaName) {
            writeText(requestStream, string.Format("--{0}\r\nContent-Disposition: form-data; name=\"{1}\"; filename=\"{2}\"\r\n" +
                                                   "Content-Type: application/octet-stream\r\n\r\n",
                                                   m_boundary, GlobalConstants.SITE_REQ_POST_MEDIA, mediaName));
            medium.CopyToStream(requestStream);
            writeText(requestStream, "\r\n");
        }

        private static void writeText(Stream stream, string text) {
            var bytes = Encoding.UTF8.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}
