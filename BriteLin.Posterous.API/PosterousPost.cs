/*
 * Represents a single blog post that collects local edits and sends them to the site. Title and
 * Body edits, new comments and appended media mark a loaded post Updated, which also marks its
 * site; tags can only be added while the post is New. Saving sends the common fields, tags and
 * media in one request, reads back the id, url and comment flag, saves any new comments for an
 * existing post, and then refreshes from the bit.ly service using the new url. The refresh
 * replaces local values with the server's and clears pending additions, releasing queued streams.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.IO;

namespace BriteLin.Posterous.API {
    internal class PosterousPost : EntityWithClientStateBase<PosterousPost>, IPosterousPost, IPostMediaStreamFunctions, ISinglePostInfo {
        private List<IPosterousComment> m_newComments;
        private List<string> m_newMediaNames;
        private List<string> m_newTags;
        private string m_title;
        private string m_body;
        private PosterousSite m_site;
        /// <summary>
        /// Set only while the save-triggered refresh runs, so that checkObjectIsNotNew accepts a
        /// post whose State is still New.
        /// </summary>
        private bool m_isNowAfterSave;
        private List<MediaStreamInfo> m_mediasInfos;


        /// <summary>
        /// Until Site is assigned, SetDirty does nothing, so assigning properties while filling the
        /// post does not mark it changed.
        /// </summary>
        public PosterousPost(int id, PosterousEntityState initialState)
            : base(id, initialState) {
            initCommon();
        }

        public PosterousPost(PosterousSite site)
            : base(PosterousEntityState.New) {
            if(site == null) {
                throw new ArgumentNullException("site");
            }
            initCommon();
            Site = site;
            // The account Name fills both the author's name and the author's email.
            Author = new PosterousAuthor() { 
                Name = Site.PosterousAccount.Name,
                Email = Site.PosterousAccount.Name 
            };
            // These setters call SetDirty, but a New post stays New.
            Body = String.Empty;
            Title = String.Empty;
            Url = String.Empty;
            AreCommentsEnabled = false;
            Private = false;
            PostDate = DateTime.Now;
        }

        public bool AutoPost { get; set; }

        /// <summary>
        /// A post without a site ignores edits; once the post is Updated, its site is marked dirty
        /// as well.
        /// </summary>
        protected internal override void SetDirty() {
            if(m_site != null) {
                base.SetDirty();
                if(State == PosterousEntityState.Updated) {
                    m_site.SetDirty();
                }
            }
        }


        protected override void SaveUpdated() {
            var builder = getCommonSaveBuilder(GlobalConstants.URL_UPDATE_POST);
            // An update identifies the post by Id, in addition to the common site, title, body,
            // tag and media fields.
            builder.BuildFormData(GlobalConstants.SITE_REQ_POST_ID, Id.ToString(CultureInfo.InvariantCulture));

            processPostResult(builder);

            // Comments are saved after the post request succeeds; the refresh then reloads the
            // comment list from the server.
            saveComments();

            triggerPostSaveRefresh();

        }

        protected override void SaveNew() {

            var builder = getCommonSaveBuilder(GlobalConstants.URL_NEW_POST);

            builder.BuildFormData(GlobalConstants.SITE_REQ_POST_AUTOPOST, AutoPost.ConvertToPosterousBool());
            builder.BuildFormData(GlobalConstants.SITE_REQ_POST_PRIVATE, Private.ConvertToPosterousBool());
            builder.BuildFormData(GlobalConstants.SITE_REQ_POST_CREATE_DATE, PostDate.ToString(GlobalConstants.DATETIME_GMT_FORMAT));

            // This sets Url from the response, which the following refresh needs to build its
            // bit.ly suffix; the empty Url of a new post cannot be parsed as a Uri.
            processPostResult(builder);

            triggerPostSaveRefresh();
        }

        private void triggerPostSaveRefresh() {
            try {
                // SaveChanges moves State to Loaded only after this method returns, so without the
                // flag Refresh would reject the still-New post. The finally block clears the flag
                // even when the refresh fails.
                m_isNowAfterSave = true;
                Refresh();
            }finally {
                m_isNowAfterSave = false;
            }
        }

        private IPosterousRequestBuilder getCommonSaveBuilder(string url) {
            var builder = SimpleWebFactory.Instance.Create<IPosterousRequestBuilder>();
            builder.StartBuildWebRequest(url);
            m_site.AddSiteAuthInfo(builder);
            // The site's auth info goes on first, then the site id, title and body, then tags and
            // media.
            builder.BuildFormData(GlobalConstants.SITE_REQ_ID, Site.Id.ToString(CultureInfo.InvariantCulture));
            builder.BuildFormData(GlobalConstants.SITE_REQ_POST_TITLE, Title);
            builder.BuildFormData(GlobalConstants.SITE_REQ_POST_BODY, Body);

            addTags(builder);
            addMedia(builder);
            return builder;
        }

        protected override bool OnCustomEquals(PosterousPost other) {
            if(!base.OnCustomEquals(other)) {
                return false;
            }
            // Posts are equal only within the same site; the base class compares Ids afterwards.
            return other.Site.Equals(Site);
        }

        protected override int GetCustomHashCode() {
            // Needs Site to be set; a post with no site throws here.
            return Site.GetHashCode();
        }


        private void initCommon() {
            // Comments and Tags start as the same list objects as the pending lists, so pending
            // additions show up in them until a refresh replaces them.
            Comments = m_newComments = new List<IPosterousComment>();
            Media = new List<IPosterousMedium>();
            Tags =m_newTags = new List<string>();
            m_newMediaNames = new List<string>();
            m_mediasInfos = new List<MediaStreamInfo>();
        }

        
        private void innerRefresh(ISinglePostInfo post) {
            AreCommentsEnabled  = post.AreCommentsEnabled;
            Author = post.Author;
            Body = post.Body;
            Comments = post.Comments;
            Link = post.Link;
            Url = post.Url;
            Media = post.Media;
            Tags = post.Tags;
            PostDate = post.PostDate;
            Title = post.Title;
            Views = post.Views;
            // Clears pending tags, media and comments once the server values are taken; a refresh
            // does not change Id or Private.
            clearCollections();
        }

        private string getBitlySuffix() {
            return new Uri(Url).GetBitLySuffix();
        }

        private void processPostResult(IPosterousRequestBuilder builder) {
            try {
                SuppressChanges = true;
                var response = builder.GetResponse();
                IResponseBuilder parser = new PosterousResponseBuilder();
                var resParser = new SendPostResponseParser();
                var results = parser.ParseResponse(response, resParser.GetResults);
                // A missing key throws KeyNotFoundException, and a malformed number or flag throws
                // FormatException; bool.Parse accepts only "true" or "false" text, in any case.
                Id = int.Parse(results[GlobalConstants.XML_ID_ELEMENT.ToString()]);
                Url = results[GlobalConstants.XML_URL_ELEMENT.ToString()];
                // Link and Url both take the url element.
                Link = results[GlobalConstants.XML_URL_ELEMENT.ToString()];
                AreCommentsEnabled = bool.Parse(results[GlobalConstants.XML_COMMENTSENABLED_ELEMENT.ToString()]);
            } finally {
                SuppressChanges = false;
            }
        }

        private void clearCollections() {
            m_newTags.Clear();
            m_newMediaNames.Clear();
            // Each queued stream is handed to its release callback before the list is dropped.
            m_mediasInfos.ForEach((media) => { media.DisposeFunction(media.Stream); });
            m_mediasInfos.Clear();
            m_newComments.Clear();
        }

        private void addMedia(IPosterousRequestBuilder builder) {
            m_newMediaNames.ForEach(builder.BuildFormDataFromFile);
            m_mediasInfos.ForEach((media) => { builder.BuildFormDataFromStream(media.Stream, media.MediaName); });
        }

        private void addTags(IPosterousRequestBuilder builder) {
            var valueSrlz = new PostTagsValueSerializer();
            string resTags = valueSrlz.SerializeValue(m_newTags);
            if(!string.IsNullOrEmpty(resTags)) {
                builder.BuildFormData(GlobalConstants.SITE_REQ_POST_TAGS, resTags);
            }
        }

        private void checkObjectIsNotNew() {
            // Loaded and Updated pass, as does any state during the save-triggered refresh; every
            // other state throws.
            if(!m_isNowAfterSave && State != PosterousEntityState.Loaded && State != PosterousEntityState.Updated) {
                throw new PosterousException(GlobalConstants.INVALID_IN_STATE_NEW_EX);
            }
        }

        private void saveComments() {
            // The cast holds because CreateNewComment is the only place that queues comments, and
            // it queues PosterousComment instances; if any comment's save throws, the pending list
            // is not cleared.
            m_newComments.Cast<PosterousComment>().ToList().
                ForEach((comment) => { comment.SaveChanges(); });
            m_newComments.Clear();
        }

        private bool isAddTagAllowed() {
            return State == PosterousEntityState.New;
        }

        private void checkMediaStream(Stream stream, string mediaName) {
            if(stream == null) {
                throw new ArgumentNullException("stream");
            }
            if(string.IsNullOrEmpty(mediaName)) {
                throw new ArgumentException("mediaName");
            }
        }

        public string Link { get; set; }

        public string Title {
            get { return m_title; }
            set {
                // Null becomes an empty string, so Title is never null after an assignment.
                m_title = value ?? String.Empty;
                SetDirty();
            }
        }

        public string Url { get; set; }

        public string Body {
            get { return m_body; }
            set {
                m_body = value ?? String.Empty;
                SetDirty();
            }
        }

        public DateTime PostDate { get; set; }

        public int Views { get; set; }

        public bool Private { get; set; }

        public IAuthor Author { get; set; }

        public bool AreCommentsEnabled { get; set; }

        public IEnumerable<IPosterousComment> Comments { get; set; }

        public IEnumerable<IPosterousMedium> Media { get; set; }

        public IEnumerable<string> Tags { get; set; }

        public IPosterousSite Site {
            get { return m_site; }
            set { m_site = (PosterousSite) value; }
        }

        public virtual IPosterousComment CreateNewComment(string commentBody) {
            checkObjectIsNotNew();
            if(commentBody == null) {
                throw new ArgumentNullException("commentBody");
            }
            var comment = new PosterousComment(this);
            comment.Body = commentBody;
            comment.Author = new PosterousAuthor() {
                Name = Site.PosterousAccount.Name,
                Email = Site.PosterousAccount.Name
            };
            m_newComments.Add(comment);
            // Comments is rebuilt as a new list so that it shows the pending comment. On a loaded
            // post, marking it dirty makes the next SaveChanges run SaveUpdated, which sends the
            // comment.
            Comments = Comments.Union(m_newComments).ToList();
            SetDirty();
            return comment;
        }

        public virtual void AppendMedium(string filePath) {
            // The file must exist now, but the path is only stored here and passed to the request
            // builder at save time.
            if(string.IsNullOrEmpty(filePath) || !File.Exists(filePath)) {
                throw new ArgumentException("fileName");
            }
            m_newMediaNames.Add(filePath);
            SetDirty();
        }

        public virtual void AppendMedium(Stream stream, string mediaName) {
            AppendMedium(stream, mediaName, null);
        }

        public virtual void AppendMedium(Stream stream, string mediaName, Action<Stream> releaseStreamFunction) {
            checkMediaStream(stream, mediaName);
            // When no release callback is given, a no-op is stored, so clearCollections can call
            // it without checking.
            var mediaInfo = new MediaStreamInfo(stream, mediaName, releaseStreamFunction ?? new Action<Stream>((releasedStream) => { }));
            m_mediasInfos.Add(mediaInfo);
            SetDirty();
        }

        public virtual void AddTag(string tag) {
            if(!isAddTagAllowed()) {
                throw new PosterousException(GlobalConstants.INVALID_IN_STATE_LOADED_EX);
            }
            if(string.IsNullOrEmpty(tag)) {
                throw new ArgumentNullException("tag");
            }
            m_newTags.Add(tag);
            // Union is lazy, so Tags reflects the current contents of the pending list each time
            // it is enumerated; duplicate tags are dropped.
            Tags = Tags.Union(m_newTags);
            SetDirty();
        }

        public virtual void Refresh() {
            try {
                // Suppressing changes keeps the Title and Body setters in innerRefresh from
                // marking the post dirty.
                SuppressChanges = true;
                checkObjectIsNotNew();
                string bitlySuffix = getBitlySuffix();
                IBitLyService bitLyService = Site.PosterousAccount.Application.BitLyService;
                ISinglePostInfo post = bitLyService.GetSinglePost(bitlySuffix);
                innerRefresh(post);
                // Only Updated is reset here; a New post being saved stays New and SaveChanges
                // moves it to Loaded.
                if(State == PosterousEntityState.Updated) {
                    SetLoaded();
                }
                OnRefreshCompleted(new EventArgsValue<bool>(true, null));
            } finally {
                SuppressChanges = false;
            }
        }

        public virtual void RefreshAsync() {
            Action<Exception> excHandler = (Exception exc) => {
                new PosterousException(GlobalConstants.ASYNC_EXCEPTION_TEXT, exc);
                OnRefreshCompleted(new EventArgsValue<bool>(false, exc));
            };
            // Errors reach subscribers as a RefreshCompleted event with false and the exception.
            AsyncHelper.RunDelegateAsync((Action)Refresh, excHandler, null);
        }

        public event EventHandler<EventArgsValue<bool>> RefreshCompleted;

        protected virtual void OnRefreshCompleted(EventArgsValue<bool> e) {
            var handler = RefreshCompleted;
            if(handler != null) {
                // A save also raises this event, and it is posted before SaveChangesCompleted; on
                // a thread with no registered context, the handler runs on the thread pool.
                ThreadExtensions.GetCurrentSynchronizationContext(Thread.CurrentThread).
                    Post((o) => { handler(this, e); }, null);
            }
        }
    }
}
