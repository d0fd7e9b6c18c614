/*
 * Maps a bool onto the site's request values for true and false.
 */
namespace BriteLin.Posterous.API {
    public static class BoolExtensions {
        public static string ConvertToPosterousBool(this bool val) {
            return val ? GlobalConstants.SITE_REQ_TRUE_VALUE : GlobalConstants.SITE_REQ_FALSE_VALUE;
        }
    }
}
