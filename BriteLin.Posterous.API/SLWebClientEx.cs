/*
 * Turns an asynchronous WebClient read into a blocking call that returns the whole response body
 * as bytes. The caller waits on an event that the completion handler always sets, after copying
 * the stream into memory or recording the error, and any recorded error is rethrown wrapped.
 */
using System.Linq;
using System.Net;
using System.IO;
using System.Threading;
using BriteLin.Posterous.API;
using System;
namespace BriteLin.Posterous.API
{
    internal class SLWebClientEx : IWebClient
    {
        public byte[] DownloadData(string fileUrl)
        {
            // Refuses the UI thread, because this method blocks below until the download finishes.
            AsyncHelper.ThrowIfUiThread();
            m_current = new WebClient();
            Exception ex = null;
            OpenReadCompletedEventHandler eh = null;
            byte[] data = null;
            ManualResetEvent mre = new ManualResetEvent(false);
            // The finally block sets the event on success, error and copy failure alike, so the
            // WaitOne call cannot hang.
            eh = (o, e) =>
            {
                try
                {
                    var wc = e.UserState as WebClient;
                    // Unsubscribes itself through the client that the OpenReadAsync call passes as
                    // user state.
                    wc.OpenReadCompleted -= eh;
                    if (e.Error != null)
                    {
                        ex = e.Error;
                        return;
                    }
                    var receiveStream = new MemoryStream();
                    using (var result = e.Result)
                    {
                        result.CopyToStream(receiveStream);
                    }
                    data = receiveStream.ToArray();

                }
                catch (Exception copyEx)
                {
                    ex = copyEx;
                }
                finally
                {
                    mre.Set();
                }
            };
            m_current.OpenReadCompleted += eh;
            m_current.OpenReadAsync(new Uri(fileUrl), m_current);
            mre.WaitOne();
            mre.Close();
            if (ex != null)
            {
                // Any download or copy error is wrapped as an invalid-response error; on success
                // data holds the full body.
                throw new PosterousException(GlobalConstants.INVALID_RESPONSE_EX, ex);
            }
            return data;
        }

        #region Not used
        /// <summary>
        /// Does nothing and ignores both actions.
        /// </summary>
        public void SetWebClientActions(Action<WebRequest> requestAction, Action<WebResponse> responseAction)
        {
        }
        #endregion
        
        /// <summary>
        /// Client for the most recent download.
        /// </summary>
        WebClient m_current;
    }
}
