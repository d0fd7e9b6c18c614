/*
 * Checks an HTTP response from the service and hands its body to a caller-supplied parser.
 * ParseResponse checks the response type and status, buffers the body, lets checkServerError read
 * the root's stat attribute, then rewinds and runs the parser on the same bytes.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml;
using System.Xml.Linq;

namespace BriteLin.Posterous.API {
    internal class PosterousResponseBuilder : IResponseBuilder {

        /// <summary>
        /// A failed reply throws with the service's ErrorCode and ErrorDetail; any other failure
        /// after the status check, including errors from the parser itself, is rethrown wrapped in
        /// a PosterousException.
        /// </summary>
        public T ParseResponse<T>(WebResponse response, Func<Stream, T> parser) {
            // This check runs outside the try, so its ArgumentException reaches the caller
            // unwrapped.
            var httpResponse = response as HttpWebResponse;
            if (httpResponse == null) {
                throw new ArgumentException(GlobalConstants.REQUEST_BUILDER_HTTP_PROTOCOL_EX, "response");
            }

            if (httpResponse.StatusCode != HttpStatusCode.OK) {
                response.Close();
                throw new PosterousException(GlobalConstants.INVALID_RESPONSE_EX);
            }

            try {
                // Buffering lets the body be read twice, once for the error check and once by the
                // parser. The response is disposed right after the copy.
                using (var buffer = new MemoryStream()) {
                    using (response) {
                        using (var st = response.GetResponseStream()) {
                            st.CopyToStream(buffer);    
                        }
                    }
                    
                    buffer.Position = 0;
                    checkServerError(buffer);
                    
                    // Rewinding is needed again because checkServerError has read the buffer to
                    // its end.
                    buffer.Position = 0;
                    return parser(buffer);
                }
            }
            catch (PosterousException) {
                // Rethrown unchanged so ErrorCode and ErrorDetail are kept.
                throw;
            }
            catch (Exception ex) {
                throw new PosterousException(GlobalConstants.INVALID_RESPONSE_EX, ex);
            }
        }

        private void checkServerError(Stream stream) {
            var reader = XmlReader.Create(stream);
            var root = XElement.Load(reader);
            // The root must have exactly one stat attribute, since Single throws otherwise. When
            // stat is not ok, exactly one err element must supply code and msg.
            var stat = root.Attributes(GlobalConstants.XML_STAT_ATTRIBUTE).Single().Value;

            if (stat != GlobalConstants.RESPONSE_OK_STATUS) {
                Debug.Assert(stat == GlobalConstants.RESPONSE_FAIL_STATUS);
                var err = root.Elements(GlobalConstants.XML_ERR_ELEMENT).Single();
                var errorCode = err.Attribute(GlobalConstants.XML_CODE_ATTRIBUTE).Value;
                var errorDetail = err.Attribute(GlobalConstants.XML_MSG_ATTRIBUTE).Value;
                throw new PosterousException(GlobalConstants.INVALID_RESPONSE_EX) {
                                                      ErrorCode = errorCode,
                                                      ErrorDetail = errorDetail
                                    };
            } 
        }
    }
}
