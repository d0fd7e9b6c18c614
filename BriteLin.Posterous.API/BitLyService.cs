/*
 * Reads one post by its short-link code. It sends the code as the id field to getpost and parses
 * the reply with the post parser.
 */
using System.Linq;

namespace BriteLin.Posterous.API {
    internal class BitLyService : IBitLyService {
        public ISinglePostInfo GetSinglePost(string suffix) {
            var req = SimpleWebFactory.Instance.Create<IPosterousRequestBuilder>();
            req.StartBuildWebRequest(GlobalConstants.URL_GET_POST);
            req.BuildFormData(GlobalConstants.SITE_REQ_SHORT_ID, suffix);

            IResponseBuilder builder = new PosterousResponseBuilder();
            var posts = builder.ParseResponse(req.GetResponse(), new PostResponseParser().GetResults);
            // Single throws unless the reply held exactly one post.
            return (ISinglePostInfo) posts.Single();
        }
    }
}
