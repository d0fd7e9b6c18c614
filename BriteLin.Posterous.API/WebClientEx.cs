namespace BriteLin.Posterous.API
{
  using System;
  using System.Net;


  /// <summary>
  /// Allows callers to act on the WebRequest before it is sent and on the WebResponse once it is received.
  /// </summary>
  internal class WebClientEx : WebClient, IWebClient
  {
    private Action<WebRequest> m_requestAction;
    private Action<WebResponse> m_responseAction;

    /// <param name="requestAction">A void lambda expression or delegate executed on the actual WebRequest prior to request.</param>
    /// <param name="responseAction">A void lambda expression or delegate executed on the received WebResponse.</param>
    public WebClientEx(Action<WebRequest> requestAction, 
                       Action<WebResponse> responseAction
                       )
    {
      this.init(requestAction, 
                responseAction
                );
    }

    public WebClientEx()
    {
      this.init(null, null);
    }

    protected override WebRequest GetWebRequest(Uri address)
    {
      WebRequest request = base.GetWebRequest(address);
      
      // The request hook runs after WebClient has built the request but before it is sent, so
      // headers or credentials set here go out with it.
      this.m_requestAction(request);

      return request;
    }

    protected override WebResponse GetWebResponse(WebRequest request)
    {
      WebResponse response;

      response = base.GetWebResponse(request);

      // The response hook is skipped when no response came back, so the hook never receives null.
      if (response != null)
      {
        this.m_responseAction(response);
      }
      
      return response;
    }

    private void init(Action<WebRequest> requestAction,
                      Action<WebResponse> responseAction
                      )
    {
      // A null action is replaced by a no-op lambda, so the hooks never need a null check and
      // always run without throwing a NullReferenceException.
      this.m_requestAction = requestAction ?? (r => { });
      this.m_responseAction = responseAction ?? (r => { });
    }

    /// <summary>
    /// Replaces both hooks at once; passing null for either resets that one to a no-op.
    /// </summary>
    public virtual void SetWebClientActions(Action<WebRequest> requestAction,
                                            Action<WebResponse> responseAction
                                            ) 
    {
      this.init(requestAction, 
                responseAction
                );
    }

    #region IWebClient Members

    /// <summary>
    /// Explicit implementation that forwards to WebClient.DownloadData, so the shared client
    /// interface downloads through the same hooks.
    /// </summary>
    byte[] IWebClient.DownloadData(string address)
    {
      return this.DownloadData(address);
    }
    #endregion
  }

}
