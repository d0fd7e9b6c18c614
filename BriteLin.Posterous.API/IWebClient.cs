/*
 * Fetches a URL's bytes, with callbacks for the request and the response set through
 * SetWebClientActions.
 */
using System;
using System.Net;

namespace BriteLin.Posterous.API {
    internal interface IWebClient {
        byte[] DownloadData(string fileUrl);
        void SetWebClientActions(Action<WebRequest> requestAction, Action<WebResponse> responseAction);
    }
}
