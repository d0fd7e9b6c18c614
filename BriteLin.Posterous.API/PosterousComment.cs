using System;
using System.Globalization;

namespace BriteLin.Posterous.API {
    /// <summary>
    /// A comment read from the service is Loaded; one made for a post is New until the post's save
    /// sends it, and then takes the id that the service gave it.
    /// </summary>
    internal class PosterousComment : EntityWithClientStateBase<PosterousComment>, IPosterousComment {
        private readonly PosterousPost m_post;

        public PosterousComment()
            : base(PosterousEntityState.Loaded) {
        }

        public PosterousComment(PosterousPost post)
            : base(PosterousEntityState.New) {
            if(post == null) {
                throw new ArgumentNullException("post");
            }
            m_post = post;
        }

        public IAuthor Author { get; set; }

        public string Body { get; set; }

        public DateTime CreateDate { get; set; }

        protected override void SaveNew() {
            var builder = SimpleWebFactory.Instance.Create<IPosterousRequestBuilder>();
            builder.StartBuildWebRequest(GlobalConstants.URL_NEW_COMMENT);
            ((PosterousSite) m_post.Site).AddSiteAuthInfo(builder);
            builder.BuildFormData(GlobalConstants.SITE_REQ_POST_ID, m_post.Id.ToString(CultureInfo.InvariantCulture));
            builder.BuildFormData(GlobalConstants.SITE_REQ_COMMENT, Body);
            builder.BuildFormData(GlobalConstants.SITE_REQ_COMMENT_NAME, Author.Name);
            builder.BuildFormData(GlobalConstants.SITE_REQ_COMMENT_EMAIL, Author.Email);

            IResponseBuilder parser = new PosterousResponseBuilder();
            var results = parser.ParseResponse(builder.GetResponse(), new SendCommentResponseParser().GetResults);
            Id = int.Parse(results[GlobalConstants.XML_ID_ELEMENT.ToString()], CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The service has no call that changes a comment.
        /// </summary>
        protected override void SaveUpdated() {
        }
    }
}
