using System.Xml.Linq;

namespace BriteLin.Posterous.API {
    internal class SendPostResponseParser : DictionaryResponseParserBase {

        /// <summary>
        /// Post replies wrap their fields in a post element, so parsing starts there.
        /// </summary>
        protected override XElement ChangeParserRoot(XElement root) {
            return root.Element(GlobalConstants.XML_POST_ELEMENT);
        }
    }
}
