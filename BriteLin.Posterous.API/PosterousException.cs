namespace BriteLin.Posterous.API {
    /// <summary>
    /// Encapsulates exception during getting results from Posterous.
    /// </summary>
    public class PosterousException : System.Exception {

        /// <summary>
        /// Ctor. Only for specializations.
        /// </summary>
        public PosterousException() {

        }

        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="message">Exception message</param>
        public PosterousException(string message)
            : base(message) {

        }

        /// <summary>
        /// Ctor
        /// </summary>        
        /// <param name="message">Exception message</param>
        /// <param name="inner">Inner exception</param>
        public PosterousException(string message, System.Exception inner)
            : base(message, inner) {

        }


        /// <summary>
        /// Gets the exception error code.
        /// </summary>
        public string ErrorCode { get; internal set; }

        /// <summary>
        /// Gets the error detail.
        /// </summary>
        public string ErrorDetail { get; internal set; }

        /// <summary>
        /// Gets the message, followed by the service's error code and detail when it sent them.
        /// </summary>
        public override string Message {
            get { return ErrorCode == null ? base.Message : base.Message + " " + ErrorCode + ": " + ErrorDetail; }
        }
    }
}
