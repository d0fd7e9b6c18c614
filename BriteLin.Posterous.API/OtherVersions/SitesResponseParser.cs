/*
 * Reads a sites response and builds one PosterousSite for each direct site child of the root,
 * taking its id, name, privacy, primary, comments and post-count elements. The list is
 * materialised before returning, so the stream has been fully read by then.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using System.Linq;
using System.Xml;
using System.IO;
using System;

namespace BriteLin.Posterous.API {
    internal class SitesResponseParser : IResultResponseParser<IEnumerable<IPosterousSite>> {
        public IEnumerable<IPosterousSite> GetResults(Stream stream) {
            if(stream == null) {
                throw new ArgumentNullException("stream");
            }

            var xmlReader = XmlReader.Create(stream);
            var root = XElement.Load(xmlReader);
            // A missing id, flag or count element makes its explicit XElement conversion throw,
            // and a missing name element throws on .Value.
            return root.Elements(GlobalConstants.XML_SITE_ELEMENT).
                Select((elem) => new PosterousSite((int)elem.Element(GlobalConstants.XML_ID_ELEMENT)) {
                    Name = elem.Element(GlobalConstants.XML_NAME_ELEMENT).Value,
                    IsPrivate = (bool)elem.Element(GlobalConstants.XML_PRIVATE_ELEMENT),
                    IsPrimary = (bool)elem.Element(GlobalConstants.XML_PRIMARY_ELEMENT),
                    AreCommentsEnabled = (bool)elem.Element(GlobalConstants.XML_COMMENTSENABLED_ELEMENT),
                    TotalPosts = (int)elem.Element(GlobalConstants.XML_NUMPOST_ELEMENT)
                }).Cast<IPosterousSite>().ToList();
        }
    }
}
