using System.Linq;

namespace BriteLin.Posterous.API {
    /// <summary>
    /// Entry point of the library: signs in to an account and serves posts by their short link.
    /// </summary>
    public class PosterousApplication {
        private static readonly PosterousApplication s_current = new PosterousApplication();

        private PosterousApplication() {
            BitLyService = new BitLyService();
        }

        public static PosterousApplication Current {
            get { return s_current; }
        }

        public IBitLyService BitLyService { get; private set; }

        /// <summary>
        /// Reads the account's sites at once, so wrong credentials throw a PosterousException here.
        /// </summary>
        public IPosterousAccount GetPosterousAccount(string userName, string password) {
            var account = new PosterousAccount() {
                Name = userName,
                Password = password,
                Application = this
            };

            var req = SimpleWebFactory.Instance.Create<IPosterousRequestBuilder>();
            req.StartBuildWebRequest(GlobalConstants.URL_GET_SITES);
            req.BuildHttpAuthentication(userName, password);

            IResponseBuilder builder = new PosterousResponseBuilder();
            var sites = builder.ParseResponse(req.GetResponse(), new SitesResponseParser().GetResults).ToList();
            sites.ForEach(site => site.PosterousAccount = account);
            account.Sites = sites;
            return account;
        }
    }
}
