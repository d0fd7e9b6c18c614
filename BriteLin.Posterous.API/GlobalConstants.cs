/*
 * Keeps the strings that the request and reply code share: call URLs built on one base address,
 * form field names and values, a date format, the XML names the parsers match, and the library's
 * exception messages. All of them are set once, when the class is first used, so changing
 * POSTEROUS_API_URL after that leaves every URL as it was.
 */
using System;
using System.Xml.Linq;

namespace BriteLin.Posterous.API {
    /// <summary>
    /// The service's addresses, request fields, XML names and the library's messages.
    /// </summary>
    internal static class GlobalConstants {
        /// <summary>
        /// Every call's URL is built from this base address; POSTEROUS_API_URL points it at another
        /// server, such as the stand-in on this machine.
        /// </summary>
        public static readonly string API_BASE_URL =
            Environment.GetEnvironmentVariable("POSTEROUS_API_URL") ?? "http://posterous.com/api/";

        /// <summary>
        /// Each URL is the base followed by the call name, so the base must end in a slash: a base
        /// ending in api/ gives api/getsites, while one without the slash would run the two words
        /// together.
        /// </summary>
        public static readonly string URL_GET_SITES = API_BASE_URL + "getsites";
        public static readonly string URL_READ_POSTS = API_BASE_URL + "readposts";
        public static readonly string URL_SITES_GET_TAGS = API_BASE_URL + "gettags";
        public static readonly string URL_NEW_POST = API_BASE_URL + "newpost";
        public static readonly string URL_UPDATE_POST = API_BASE_URL + "updatepost";
        public static readonly string URL_NEW_COMMENT = API_BASE_URL + "newcomment";
        public static readonly string URL_GET_POST = API_BASE_URL + "getpost";

        /// <summary>
        /// Field names for the multipart form; each caller picks its own, for example getpost takes
        /// id and newcomment takes post_id, comment, name and email.
        /// </summary>
        public static readonly string SITE_REQ_ID = "site_id";
        public static readonly string SITE_REQ_POSTSNUMBER = "num_posts";
        public static readonly string SITE_REQ_PAGE_NUMBER = "page";
        public static readonly string SITE_REQ_TAG = "tag";
        public static readonly string SITE_REQ_POST_ID = "post_id";
        public static readonly string SITE_REQ_POST_TITLE = "title";
        public static readonly string SITE_REQ_POST_BODY = "body";
        public static readonly string SITE_REQ_POST_TAGS = "tags";
        public static readonly string SITE_REQ_POST_MEDIA = "media";
        public static readonly string SITE_REQ_POST_AUTOPOST = "autopost";
        public static readonly string SITE_REQ_POST_PRIVATE = "private";
        public static readonly string SITE_REQ_POST_CREATE_DATE = "date";
        public static readonly string SITE_REQ_COMMENT = "comment";
        public static readonly string SITE_REQ_COMMENT_NAME = "name";
        public static readonly string SITE_REQ_COMMENT_EMAIL = "email";
        public static readonly string SITE_REQ_SHORT_ID = "id";
        /// <summary>
        /// Flags are sent as 1 and 0, not as true and false.
        /// </summary>
        public static readonly string SITE_REQ_TRUE_VALUE = "1";
        public static readonly string SITE_REQ_FALSE_VALUE = "0";
        /// <summary>
        /// PostTagsValueSerializer joins a post's tags with this, so tags foo and bar go as
        /// foo,bar.
        /// </summary>
        public static readonly string SITE_REQ_TAGS_SEPARATOR = ",";

        /// <summary>
        /// xs:dateTime with the offset, so the service reads the moment whatever the local zone.
        /// </summary>
        public static readonly string DATETIME_GMT_FORMAT = "yyyy'-'MM'-'dd'T'HH':'mm':'sszzz";

        /// <summary>
        /// A string converts to XName with no namespace, so each of these matches only an element
        /// or attribute whose name has no namespace.
        /// </summary>
        public static readonly XName XML_STAT_ATTRIBUTE = "stat";
        public static readonly XName XML_ERR_ELEMENT = "err";
        public static readonly XName XML_CODE_ATTRIBUTE = "code";
        public static readonly XName XML_MSG_ATTRIBUTE = "msg";
        public static readonly string RESPONSE_OK_STATUS = "ok";
        public static readonly string RESPONSE_FAIL_STATUS = "fail";

        public static readonly XName XML_SITE_ELEMENT = "site";
        /// <summary>
        /// PosterousComment uses ToString of this as a dictionary key, and with no namespace that
        /// is just id.
        /// </summary>
        public static readonly XName XML_ID_ELEMENT = "id";
        public static readonly XName XML_NAME_ELEMENT = "name";
        public static readonly XName XML_PRIVATE_ELEMENT = "private";
        public static readonly XName XML_PRIMARY_ELEMENT = "primary";
        public static readonly XName XML_COMMENTSENABLED_ELEMENT = "commentsenabled";
        public static readonly XName XML_NUMPOST_ELEMENT = "num_posts";
        /// <summary>
        /// SendPostResponseParser moves its root to the first post child before reading fields;
        /// with no such child it gets null.
        /// </summary>
        public static readonly XName XML_POST_ELEMENT = "post";
        public static readonly XName XML_URL_ELEMENT = "url";
        public static readonly XName XML_LINK_ELEMENT = "link";
        public static readonly XName XML_TITLE_ELEMENT = "title";
        public static readonly XName XML_BODY_ELEMENT = "body";
        public static readonly XName XML_DATE_ELEMENT = "date";
        public static readonly XName XML_VIEWS_ELEMENT = "views";
        public static readonly XName XML_AUTHOR_ELEMENT = "author";
        public static readonly XName XML_AUTHORPICTURE_ELEMENT = "authorpic";
        /// <summary>
        /// TagsResponseBuilder reads the tag_string child of each tag element under the root; a tag
        /// element without one yields a null entry in the list.
        /// </summary>
        public static readonly XName XML_TAG_ELEMENT = "tag";
        public static readonly XName XML_TAG_STRING_ELEMENT = "tag_string";
        public static readonly XName XML_MEDIA_ELEMENT = "media";
        public static readonly XName XML_MEDIUM_ELEMENT = "medium";
        public static readonly XName XML_TYPE_ELEMENT = "type";
        public static readonly XName XML_FILESIZE_ELEMENT = "filesize";
        public static readonly XName XML_COMMENT_ELEMENT = "comment";

        /// <summary>
        /// Ids generated for objects the service has not seen yet stay below this one.
        /// </summary>
        public const int NEW_OBJECT_ID = 0;

        public static readonly string ASYNC_EXCEPTION_TEXT = "The asynchronous call failed.";
        public static readonly string INVALID_RESPONSE_EX = "The Posterous service sent an invalid or failed response.";
        public static readonly string REQUEST_BUILDER_HTTP_PROTOCOL_EX = "Only HTTP responses can be parsed.";
        /// <summary>
        /// The first message is for an entity that is still New, the second for one that is not.
        /// </summary>
        public static readonly string INVALID_IN_STATE_NEW_EX = "The operation is not allowed before the post is saved.";
        public static readonly string INVALID_IN_STATE_LOADED_EX = "The operation is allowed only on a new post.";
        public static readonly string INVALID_SYNC_CALL_SILVERLIGHT_EX = "A blocking call is not allowed on the UI thread.";
        /// <summary>
        /// SynchronisedSequenceGenerator throws with this once its next number reaches the end:
        /// built with 0 and 3, it gives 0, 1 and 2, then throws.
        /// </summary>
        public static readonly string SEQUENCE_EXHAUSTED_EX = "No more ids are left in the sequence.";
    }
}
