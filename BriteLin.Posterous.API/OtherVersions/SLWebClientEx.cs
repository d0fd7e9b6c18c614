/*
 * Turns the event-based WebClient.OpenReadAsync into a blocking call that returns the whole
 * response body as a byte array. The completion handler either copies the stream into memory or
 * records the error, then signals a ManualResetEvent. The waiting method wraps any recorded error
 * in a PosterousException.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;

namespace BriteLin.Posterous.API
{

	/// <summary>
	/// Workaround for not implemented WebClient.OpenRead method
	/// </summary>
	internal class SLWebClientEx : IWebClient
	{
		private WebClient m_current;

		public byte[] DownloadData(string fileUrl)
		{
			AsyncHelper.ThrowIfUiThread();

			m_current = new WebClient();

			OpenReadCompletedEventHandler handler = null;
			ManualResetEvent mre = new ManualResetEvent(false);
			byte[] data = null;
			Exception error = null;

			handler = (o, e) =>
			{
				try
				{
					var webClient = e.UserState as WebClient;
					webClient.OpenReadCompleted -= handler;

					if (e.Error != null)
					{
						error = e.Error;
						return;
					}

					var memoryStream = new MemoryStream();
					using (var result = e.Result)
					{
						result.CopyToStream(memoryStream);
					}
					data = memoryStream.ToArray();
				}
				catch (Exception copyError)
				{
					// Kept like a download error, so the caller learns the real cause.
					error = copyError;
				}
				finally
				{
					// Set in finally so the waiting thread wakes after a success, a download error
					// or a copy error alike.
					mre.Set();
				}
			};
			
			m_current.OpenReadCompleted += handler;

			// The client is passed as user state because the handler reads it back to detach
			// itself.
			m_current.OpenReadAsync( new Uri(fileUrl), m_current );
			mre.WaitOne();
			mre.Close();

			if (error != null)
			{
				throw new PosterousException(GlobalConstants.INVALID_RESPONSE_EX, error);
			}

			return data;
		}


		public void SetWebClientActions( Action<WebRequest> requestAction, Action<WebResponse> responseAction ) { }
	}
}
