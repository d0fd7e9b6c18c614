/*
 * Parses a comment response into names and values, taken from the children of its comment element.
 */
using System.Xml.Linq;

namespace BriteLin.Posterous.API {
    internal class SendCommentResponseParser:DictionaryResponseParserBase {

        protected override XElement ChangeParserRoot(XElement root) {
            return root.Element(GlobalConstants.XML_COMMENT_ELEMENT);
        }
    }
}
