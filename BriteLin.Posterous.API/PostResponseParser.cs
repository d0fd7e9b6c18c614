/*
 * Turns a Posterous XML response stream into a list of post objects. GetResults loads the whole
 * document and builds one post for each post child of the root. Every nested sequence is made
 * concrete with ToList, so no lazy query outlives the call. Tags, media and comments are read
 * either from each post element or, when the root also has other children, from the root itself.
 * Media types go through parseMediumType, and the other children of each media element are
 * gathered into a dictionary by the recursive parseExtendedInfo.
 */
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Text;
using System;
using System.Diagnostics;

namespace BriteLin.Posterous.API {
    internal class PostResponseParser : IResultResponseParser<IEnumerable<IPosterousPost>> {
        public IEnumerable<IPosterousPost> GetResults(Stream stream) {
            if (stream == null) {
                throw new ArgumentNullException("stream");
            }

            var streamReader = new StreamReader(stream, Encoding.UTF8);
            var reader = XmlReader.Create(streamReader);
            var root = XElement.Load(reader);
            // All returns true for a root with no children, but such a root yields no posts and so
            // an empty list. When any child is not a post element, such as tags placed beside a
            // post under the root, every post reads its tags, media and comments from the root.
            var isPostOnlyChilds = root.Elements().All(post => post.Name == GlobalConstants.XML_POST_ELEMENT);
            // The id, views, date and comments-enabled casts and the url, link, title and body
            // Value reads throw when their element is missing. Author fields cast to string become
            // null instead, and a missing private element counts as false. Dates are converted to
            // local time.
            return root
                            .Elements(GlobalConstants.XML_POST_ELEMENT)
                            .Select(elem => new { id = (int)elem.Element(GlobalConstants.XML_ID_ELEMENT), elem })
                            .Select(e => new { e.id, e.elem, infoElem = isPostOnlyChilds ? e.elem : root })
                            .Select(e => new PosterousPost(e.id, PosterousEntityState.Loaded) {
                                            Url = e.elem.Element(GlobalConstants.XML_URL_ELEMENT).Value,
                                            Link = e.elem.Element(GlobalConstants.XML_LINK_ELEMENT).Value,
                                            Title = e.elem.Element(GlobalConstants.XML_TITLE_ELEMENT).Value,
                                            Body = e.elem.Element(GlobalConstants.XML_BODY_ELEMENT).Value,
                                            PostDate = ((DateTime)e.elem.Element(GlobalConstants.XML_DATE_ELEMENT)).ToLocalTime(),
                                            Views = (int)e.elem.Element(GlobalConstants.XML_VIEWS_ELEMENT),
                                            Private = e.elem.Element(GlobalConstants.XML_PRIVATE_ELEMENT) != null ? (bool)e.elem.Element(GlobalConstants.XML_PRIVATE_ELEMENT) : false,
                                            Tags = e.infoElem.Elements(GlobalConstants.XML_TAG_ELEMENT).Select(tag => (string)tag).ToList<string>(),
                                            Author = new PosterousAuthor() {
                                                            Name = (string)e.elem.Element(GlobalConstants.XML_AUTHOR_ELEMENT),
                                                            AuthorPictureUrl = (string)e.elem.Element(GlobalConstants.XML_AUTHORPICTURE_ELEMENT)
                                            },
                                            AreCommentsEnabled = (bool)e.elem.Element(GlobalConstants.XML_COMMENTSENABLED_ELEMENT),
                                            Media = e.infoElem.Elements(GlobalConstants.XML_MEDIA_ELEMENT)
                                                              .Select(medium => new { mediumInnerElem = medium.Element(GlobalConstants.XML_MEDIUM_ELEMENT) ?? medium, medium})
                                                              .Select(mediumElems => new PosterousMedium() {
                                                                                  Type = parseMediumType((string)mediumElems.medium.Element(GlobalConstants.XML_TYPE_ELEMENT)),
                                                                                  Url = (string)mediumElems.mediumInnerElem.Element(GlobalConstants.XML_URL_ELEMENT),
                                                                                  FileSize = (int)mediumElems.mediumInnerElem.Element(GlobalConstants.XML_FILESIZE_ELEMENT),
                                                                                  ExtendedInfo = parseExtendedInfo(mediumElems.mediumInnerElem, mediumElems.medium)
                                                                }).Cast<IPosterousMedium>().ToList(),
                                            Comments = e.infoElem.Elements(GlobalConstants.XML_COMMENT_ELEMENT)
                                                                 .Select(comment => new PosterousComment() {
                                                                                         Author = new PosterousAuthor() {
                                                                                                                Name = (string)comment.Element(GlobalConstants.XML_AUTHOR_ELEMENT),
                                                                                                                AuthorPictureUrl = (string)comment.Element(GlobalConstants.XML_AUTHORPICTURE_ELEMENT)
                                                                                                 },
                                                                                         Body = comment.Element(GlobalConstants.XML_BODY_ELEMENT).Value,
                                                                                         CreateDate = ((DateTime)comment.Element(GlobalConstants.XML_DATE_ELEMENT)).ToLocalTime()
                                                                 }).Cast<IPosterousComment>().ToList()
                                   }).Cast<IPosterousPost>().ToList();

        }

        /// <summary>
        /// Maps the children of the given elements by name, skipping medium and media children. A
        /// leaf maps to its text, and a child that has its own children maps to a nested dictionary
        /// built by recursion. Distinct drops the repeat when a media element has no medium child
        /// and is passed twice. ToDictionary throws if the same name occurs twice across the
        /// elements. Example: type outside, and url and filesize inside medium, give the keys type,
        /// url and filesize.
        /// </summary>
        private IDictionary<string, object> parseExtendedInfo(params XElement[] mediumInnerElem) {
            var uniqueElements = mediumInnerElem.Distinct();
            return uniqueElements
                    .SelectMany(uniqueEl => uniqueEl.Elements(), (uniqueEl, el) => new { uniqueEl, el })
                    .Where(e => e.el.Name != GlobalConstants.XML_MEDIUM_ELEMENT && e.el.Name != GlobalConstants.XML_MEDIA_ELEMENT)
                    .Select(e => {
                        var key = e.el.Name.ToString();
                        var value = (object)(!e.el.HasElements ? e.el.Value : parseExtendedInfo(e.el));
                        return new { Key = key, Value = value };
                    })
                    .ToDictionary(an => an.Key, an => an.Value);
        }

        /// <summary>
        /// Parsing ignores case. An unknown name, or null (ArgumentNullException derives from
        /// ArgumentException), is logged and gives MediumType.Unknown.
        /// </summary>
        private MediumType parseMediumType(string val) {
            try {
                return (MediumType)Enum.Parse(typeof(MediumType), val, true);
            }
            catch (ArgumentException ex) {
                Debug.WriteLine(ex);
                return MediumType.Unknown;
            }
        }
    }
}
