namespace BriteLin.Posterous.API {
    internal static class SilverlightSpecificHelper {
        /// <summary>
        /// Only a Silverlight program has a UI thread that must not block; elsewhere none is.
        /// </summary>
        public static bool IsUiThread() {
            return false;
        }
    }
}
