/*
 * Represents one site of an account and caches its posts and tags, fetching them with request
 * builders that carry the account's name and password. Posts can come from a full paged load, a
 * single page or a tag query. Each result is merged into one shared list under a lock and raises
 * an event posted through a synchronization context. Each Async variant runs its blocking method
 * through AsyncHelper and reports a failure on the same event, with a null value and a wrapped
 * exception. Saving pushes each new or updated post through its own SaveChanges.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace BriteLin.Posterous.API
{
	internal class PosterousSite : EntityWithClientStateBase<PosterousSite>, IPosterousSite
	{


		#region Fields

		/// <summary>
		/// Shared post cache holding loaded posts plus new unsaved ones; written only under
		/// m_postsLockRoot, in CreatePost and addLoadedPosts.
		/// </summary>
		private List<IPosterousPost> m_posts;
		private PosterousAccount m_posterousAccount;

		private object m_postsLockRoot;
		private object m_tagsLockRoot;

		private IEnumerable<string> m_tags;
		/// <summary>
		/// Set only at the end of LoadAllPosts, so page and tag loads leave it false.
		/// </summary>
		private bool m_allPostsLoaded;

		/// <summary>
		/// Serves both as the page size of a full load and as the upper clamp in GetPostsInPage.
		/// </summary>
		public readonly int MAX_PAGE_POST_SIZE = 50;
		public readonly int START_POST_PAGE = 1;
		public readonly int PAGE_POST_INCREMENT = 1;

		#endregion

		#region Constructor

		public PosterousSite( int id )
			: base( id, PosterousEntityState.Loaded )
		{
			m_posts = new List<IPosterousPost>();
			m_postsLockRoot = new object();
			m_tagsLockRoot = new object();
			m_tags = Enumerable.Empty<string>();
		}

		#endregion

		#region IPosterousSite Members

		#region Properties

		public string Name
		{
			get;
			set;
		}

		public string Url
		{
			get;
			set;
		}

		public bool IsPrivate
		{
			get;
			set;
		}

		public bool IsPrimary
		{
			get;
			set;
		}

		public bool AreCommentsEnabled
		{
			get;
			set;
		}

		#endregion

		#region Acount

		public IPosterousAccount PosterousAccount
		{
			get
			{
				return m_posterousAccount;
			}
			set
			{
				// Only a PosterousAccount instance is kept; any other IPosterousAccount
				// implementation is stored as null.
				m_posterousAccount = value as PosterousAccount;
			}
		}

		#endregion

		#region Posts

		public IEnumerable<IPosterousPost> Posts
		{
			get
			{
				// Loads until a full load has run and only when the site reports posts, so a site
				// with TotalPosts of zero never hits the network here.
				if ( isLoadNeeded() )
				{
					LoadAllPosts();
				}
				return m_posts;
			}
		}

		public int TotalPosts
		{
			get;
			set;
		}

		public int LoadedPosts
		{
			get
			{
				// Goes through Posts, so reading the count can trigger a full network load.
				return Posts.Count();
			}
		}

		public void LoadAllPosts()
		{
			var loadedPosts = new List<IPosterousPost>();

			int page = START_POST_PAGE;

			// With TotalPosts 120 this fetches pages 1, 2 and 3 of up to 50 posts and stops once
			// 120 are held. If the service returns fewer, only an empty page ends the loop.
			while ( loadedPosts.Count < TotalPosts )
			{
				// build request
				var req = getReqBuilder( page, MAX_PAGE_POST_SIZE );
				var postsChunk = getResponsePosts( req );

				if ( postsChunk.Count() == 0 )
				{
					break;
				}

				// Concat builds a new list each round instead of appending in place.
				loadedPosts = loadedPosts.Concat( postsChunk ).ToList();
				page += PAGE_POST_INCREMENT;
			}

			// Passes true to replace the cached posts with the full result rather than merge into
			// them; new, unsaved posts stay.
			addLoadedPosts( loadedPosts, true );
			m_allPostsLoaded = true;
		}

		public void LoadAllPostsAsync()
		{
			Action<Exception> errorAction = (ex) =>
				{
					var customEx = new PosterousException( GlobalConstants.ASYNC_EXCEPTION_TEXT, ex);
					this.OnPostsLoaded( new EventArgsValue<IEnumerable<IPosterousPost>>( null, customEx ) );
				};

			// Only failures are reported here; a successful load raises PostsLoaded from inside
			// addLoadedPosts.
			AsyncHelper.RunDelegateAsync( new Action( LoadAllPosts ), errorAction, null );
		}

		public event EventHandler<EventArgsValue<IEnumerable<IPosterousPost>>> PostsLoaded;
		protected void OnPostsLoaded( EventArgsValue<IEnumerable<IPosterousPost>> e )
		{
			var handler = PostsLoaded;
			if ( handler != null )
			{
				// Post queues the handler on the context obtained for the raising thread, so
				// subscribers run asynchronously rather than inside this call.
				var context = ThreadExtensions.GetCurrentSynchronizationContext( Thread.CurrentThread );
				context.Post( o => handler( this, e ), null );
			}
		}
		#endregion

		#region Tags

		public IEnumerable<string> Tags
		{
			get
			{
				// Loads once per site; the setter does not mark tags as loaded, so assigned tags
				// are replaced on first read if no load has run.
				if ( !IsTagsLoaded )
				{
					LoadTags();
				}
				return m_tags;
			}
			set
			{
				m_tags = value;
			}
		}

		public bool IsTagsLoaded
		{
			get;
			private set;
		}

		public void LoadTags()
		{
			var req = SimpleWebFactory.Instance.Create<IPosterousRequestBuilder>();
			req.StartBuildWebRequest( GlobalConstants.URL_SITES_GET_TAGS );
			AddSiteAuthInfo( req );
			req.BuildFormData( GlobalConstants.SITE_REQ_ID, this.Id.ToString() );


			var res = req.GetResponse();

			var builder = new PosterousResponseBuilder();

			// ToList fixes the parsed result, so the property and the event share one finished
			// list.
			var tags = builder.ParseResponse<IEnumerable<string>>( res, new TagsResponseBuilder().GetResults ).ToList();
			lock ( m_tagsLockRoot )
			{
				Tags = tags;
				IsTagsLoaded = true;
				this.OnTagsLoaded( new EventArgsValue<IEnumerable<string>>( tags, null ) );
			}

		}

		public void LoadTagsAsync()
		{
			Action<Exception> errorAction = ( ex ) =>
			{
				var customEx = new PosterousException( GlobalConstants.ASYNC_EXCEPTION_TEXT, ex );
				this.OnTagsLoaded( new EventArgsValue<IEnumerable<string>>( null, customEx ) );
			};

			AsyncHelper.RunDelegateAsync( new Action( LoadTags ), errorAction, null );
		}

		public event EventHandler<EventArgsValue<IEnumerable<string>>> TagsLoaded;
		protected void OnTagsLoaded( EventArgsValue<IEnumerable<string>> e )
		{
			var handler = TagsLoaded;
			if ( handler != null )
			{
				var context = ThreadExtensions.GetCurrentSynchronizationContext( Thread.CurrentThread );
				context.Post( o => handler( this, e ), null );
			}
		}

		public IEnumerable<IPosterousPost> GetPostsByTag( string tag )
		{
			if ( string.IsNullOrEmpty( tag ) )
			{
				throw new ArgumentException( "tag" );
			}

			// With no page or count, the request carries only the site id and the tag.
			var req = getReqBuilder( null, null );
			req.BuildFormData( GlobalConstants.SITE_REQ_TAG, tag );

			var posts = getResponsePosts( req );

			// Merges without clearing and returns the whole cache. The event below carries only
			// the posts matched by this tag.
			addLoadedPosts( posts, false );
			this.OnPostsByTagLoaded( new EventArgsValue<IEnumerable<IPosterousPost>>( posts, null ) );
			return m_posts;
		}

		public void GetPostsByTagAsync( string tag )
		{
			Action<Exception> errorAction = ( ex ) =>
			{
				var customEx = new PosterousException( GlobalConstants.ASYNC_EXCEPTION_TEXT, ex );
				this.OnPostsByTagLoaded( new EventArgsValue<IEnumerable<IPosterousPost>>( null, customEx ) );
			};

			// The method group is held in a typed Func so RunDelegateAsync receives a delegate
			// taking the tag argument.
			Func<string, IEnumerable<IPosterousPost>> getPostByTagEx = GetPostsByTag;

			AsyncHelper.RunDelegateAsync( getPostByTagEx, errorAction, null, tag );
		}
		#endregion

		#region Get Posts in page

		/// <summary>
		/// Gets the posts in defined.
		/// </summary>
		/// <param name="page">The page.</param>
		/// <param name="recordsCount">The records count.</param>
		/// <returns></returns>
		public IEnumerable<IPosterousPost> GetPostsInPage( int page, int recordsCount )
		{
			// Page 0 becomes 1; a recordsCount of -5 or 80 becomes 50, while 0 to 50 pass through
			// unchanged.
			int pageToGet = page < START_POST_PAGE ? START_POST_PAGE : page;
			int recordsToGet = recordsCount < 0 || recordsCount > MAX_PAGE_POST_SIZE ? MAX_PAGE_POST_SIZE : recordsCount;

			var req = getReqBuilder( pageToGet, recordsToGet );

			var posts = getResponsePosts( req );

			addLoadedPosts( posts, false );

			this.OnPostsInPageLoaded( new EventArgsValue<IEnumerable<IPosterousPost>>( posts, null ) );

			// Returns the whole cache, not only this page; the event above carries just the page's
			// posts.
			return m_posts;
		}

		public void GetPostsInPageAsync( int page, int recordsCount )
		{
			Action<Exception> errorAction = ( ex ) =>
			{
				var customEx = new PosterousException( GlobalConstants.ASYNC_EXCEPTION_TEXT, ex );
				this.OnPostsInPageLoaded( new EventArgsValue<IEnumerable<IPosterousPost>>( null, customEx ) );
			};

			Func<int, int, IEnumerable<IPosterousPost>> getPostsInPageEx = GetPostsInPage;

			AsyncHelper.RunDelegateAsync( getPostsInPageEx, errorAction, null, page, recordsCount );
		}

		public event EventHandler<EventArgsValue<IEnumerable<IPosterousPost>>> PostsInPageLoaded;
		protected void OnPostsInPageLoaded( EventArgsValue<IEnumerable<IPosterousPost>> e )
		{
			var handler = PostsInPageLoaded;
			if ( handler != null )
			{
				var context = ThreadExtensions.GetCurrentSynchronizationContext( Thread.CurrentThread );
				context.Post( o => handler( this, e ), null );
			}
		}

		#endregion


		#region Posts by tag

		public event EventHandler<EventArgsValue<IEnumerable<IPosterousPost>>> PostsByTagLoaded;
		protected void OnPostsByTagLoaded( EventArgsValue<IEnumerable<IPosterousPost>> e )
		{
			var handler = PostsByTagLoaded;
			if ( handler != null )
			{
				var context = ThreadExtensions.GetCurrentSynchronizationContext( Thread.CurrentThread );
				context.Post( o => handler( this, e ), null );
			}
		}

		#endregion
		public IPosterousPost CreatePost( string title, string body, bool autopostAll )
		{
			// Null title or body become empty strings; PostDate is taken in local time.
			var newPost = new PosterousPost( this )
				{
					Title = title ?? string.Empty,
					Body = body ?? string.Empty,
					AutoPost = autopostAll,
					PostDate = DateTime.Now
				};

			lock ( m_postsLockRoot )
			{
				m_posts.Add( newPost );
			}

			this.SetDirty();

			return newPost;
		}

		#endregion


		internal virtual void AddSiteAuthInfo( IPosterousRequestBuilder reqBuilder )
		{
			// Requires PosterousAccount to be set, as its name and password become the HTTP
			// credentials of every request built here.
			reqBuilder.BuildHttpAuthentication( m_posterousAccount.Name, m_posterousAccount.Password );
		}

		#region private methods

		#region Request/Response

		/// <summary>
		/// A null page or count leaves that form field out, so the service's own defaults apply.
		/// </summary>
		private IPosterousRequestBuilder getReqBuilder( int? startPage, int? recordsCount )
		{
			var reqBuilder = SimpleWebFactory.Instance.Create<IPosterousRequestBuilder>();
			reqBuilder.StartBuildWebRequest( GlobalConstants.URL_READ_POSTS );
			AddSiteAuthInfo( reqBuilder );
			reqBuilder.BuildFormData( GlobalConstants.SITE_REQ_ID, this.Id.ToString() );

			if ( recordsCount.HasValue )
			{
				reqBuilder.BuildFormData( GlobalConstants.SITE_REQ_POSTSNUMBER, recordsCount.Value.ToString() );
			}

			if ( startPage.HasValue )
			{
				reqBuilder.BuildFormData( GlobalConstants.SITE_REQ_PAGE_NUMBER, startPage.Value.ToString() );
			}

			return reqBuilder;
		}

		private bool isLoadNeeded()
		{
			// Posts cached by a tag, a page or a new post are not the whole site, so only a full
			// load counts; a nonzero total means there is something to load.
			return !m_allPostsLoaded && this.TotalPosts != 0;
		}

		private IEnumerable<IPosterousPost> getResponsePosts( IPosterousRequestBuilder reqBuilder )
		{
			var resp = reqBuilder.GetResponse();
			var builder = new PosterousResponseBuilder();
			return builder.ParseResponse<IEnumerable<IPosterousPost>>( resp, new PostResponseParser().GetResults );
		}

		#endregion

		private void addLoadedPosts( IEnumerable<IPosterousPost> posts, bool clearCollection )
		{
			int currCount;

			lock ( m_postsLockRoot )
			{
				// Taken before a possible clear; a full reload always fires the event, a merge only
				// when it added posts.
				currCount = m_posts.Count;

				( from post
				  in posts.Cast<PosterousPost>()
				  select post ).ToList().ForEach( post => post.Site = this );

				// New posts are not on the service yet, so a full reload keeps them for the next save.
				if ( clearCollection )
				{
					this.m_posts.RemoveAll( post => post.State != PosterousEntityState.New );
				}

				// Except drops posts already cached and repeats within the batch, using the posts'
				// equality. After a clear, posts removed above come back from the new batch.
				this.m_posts.AddRange( posts.Except( m_posts ) );

				// notify
				if ( clearCollection || this.m_posts.Count > currCount )
				{
					// Hands subscribers the live cache list, not a snapshot.
					this.OnPostsLoaded( new EventArgsValue<IEnumerable<IPosterousPost>>( m_posts, null ) );
				}
			}

		}
		#endregion

		#region Save methods

		/// <summary>
		/// Posts are saved one after another; an exception from one SaveChanges stops the remaining
		/// saves.
		/// </summary>
		protected override void SaveUpdated()
		{
			// save only new and updated posts
			var changedposts = ( from post
								 in m_posts
								 where post.State == PosterousEntityState.New
								 || post.State == PosterousEntityState.Updated
								 select post ).ToList();

			changedposts.ForEach( post => post.SaveChanges() );
		}

		protected override void SaveNew()
		{

		}

		#endregion
	}


}
