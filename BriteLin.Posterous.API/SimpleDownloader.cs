using System;
using System.IO;
using System.Net;

namespace BriteLin.Posterous.API
{
	/// <summary>
	/// Simple file downloader class.
	/// </summary>
	internal class SimpleDownloader : ISimpleDownloader
	{

		/// <summary>
		/// Occurs when [web request created].
		/// </summary>
		public event EventHandler<EventArgsValue<WebRequest>> WebRequestCreated;
		protected virtual void OnWebRequestCreated( EventArgsValue<WebRequest> e )
		{
			var handler = WebRequestCreated;
			if ( handler != null )
			{
				handler( this, e );
			}
		}

		/// <summary>
		/// Occurs when [web response created].
		/// </summary>
		public event EventHandler<EventArgsValue<WebResponse>> WebResponseCreated;
		protected virtual void OnWebResponseCreated( EventArgsValue<WebResponse> e )
		{
			var handler = WebResponseCreated;
			if ( handler != null )
			{
				handler( this, e );
			}
		}

		/// <summary>
		/// Downloads file from the given adress
		/// </summary>
		/// <param name="fileUrl">URL of the file to download</param>
		/// <returns>Memory stream with loaded file</returns>
		public virtual Stream DownloadFile(string fileUrl)
		{
			// The factory decides the client type; the using disposes it only if it implements
			// IDisposable.
			var webclient = SimpleWebFactory.Instance.Create<IWebClient>();

			using ( webclient as IDisposable )
			{

				// Forwards the client's raw request and response to this downloader's events; a
				// client may ignore these actions and raise nothing.
				webclient.SetWebClientActions(
					req => OnWebRequestCreated( new EventArgsValue<WebRequest>( req ) ),
					resp => OnWebResponseCreated( new EventArgsValue<WebResponse>( resp ) ) );

				try
				{
					byte[] data = webclient.DownloadData( fileUrl );

					MemoryStream streamWithData = new MemoryStream( data );
					// Rewinds to the start so callers can read the returned stream from the first
					// byte.
					streamWithData.Position = 0;
					return streamWithData;
				}
				catch ( Exception ex )
				{// some exception occurs
					// Any failure, including one already wrapped by the client, reaches the caller
					// as a PosterousException.
					throw new PosterousException( GlobalConstants.INVALID_RESPONSE_EX, ex );
				}
			}
		}

		#region IRawRequestResponsePublisher Members

		/// <summary>
		/// Returns null when this downloader does not implement the requested interface.
		/// </summary>
		public T GetInterface<T>() where T : class
		{
			return this as T;
		}

		#endregion
	}


}
