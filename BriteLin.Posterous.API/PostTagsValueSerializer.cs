using System.Collections.Generic;

namespace BriteLin.Posterous.API {
    /// <summary>
    /// Joins a post's tags with commas, as the tags field takes them; no tags give an empty string.
    /// </summary>
    internal class PostTagsValueSerializer {
        public string SerializeValue(IEnumerable<string> tags) {
            return string.Join(GlobalConstants.SITE_REQ_TAGS_SEPARATOR, tags);
        }
    }
}
