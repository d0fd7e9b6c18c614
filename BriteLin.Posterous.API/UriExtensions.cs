using System;
using System.Linq;

namespace BriteLin.Posterous.API {
    public static class UriExtensions {
        public const char URI_SEPARATOR = '/';
        /// <summary>
        /// Returns the text after the last '/', or the whole string when there is none; a trailing
        /// '/' yields an empty string.
        /// </summary>
        public static string GetBitLySuffix(this Uri uri) {
            return uri.OriginalString.Split(URI_SEPARATOR).Last();
        }
    }
}
