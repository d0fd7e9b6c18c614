using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace BriteLin.Posterous.API {
    /// <summary>
    /// Reads the tag names of a site out of the gettags reply.
    /// </summary>
    internal class TagsResponseBuilder : IResultResponseParser<IEnumerable<string>> {
        public IEnumerable<string> GetResults(Stream stream) {
            if(stream == null) {
                throw new ArgumentNullException("stream");
            }
            var root = XElement.Load(XmlReader.Create(stream));
            return root.Elements(GlobalConstants.XML_TAG_ELEMENT).
                Select(tag => (string) tag.Element(GlobalConstants.XML_TAG_STRING_ELEMENT)).ToList();
        }
    }
}
