/*
 * Reads an XML sites response from a stream and turns each site element under the root into a
 * PosterousSite returned as IPosterousSite. The whole document is loaded and the list is built
 * with ToList, so the stream has been read in full before the method returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.IO;

namespace BriteLin.Posterous.API
{
    internal class SitesResponseParser: IResultResponseParser<IEnumerable<IPosterousSite>>
    {
        #region IResultResponseParser<IEnumerable<IPosterousSite>> Members

        public IEnumerable<IPosterousSite> GetResults (Stream stream)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }
            var xReader = System.Xml.XmlReader.Create(stream);
            XElement xRoot = XElement.Load(xReader);
            // The explicit casts throw when a required element is missing or its text is not a
            // valid int or bool, and a missing name element fails at .Value, so one bad site
            // aborts the whole parse.
            return xRoot.Elements(GlobalConstants.XML_SITE_ELEMENT)
                .Select(
                    elem =>
                    new PosterousSite((int)elem.Element(GlobalConstants.XML_ID_ELEMENT))
                    {
                        Name = elem.Element(GlobalConstants.XML_NAME_ELEMENT).Value,
                        IsPrivate = (bool)elem.Element(GlobalConstants.XML_PRIVATE_ELEMENT),
                        IsPrimary = (bool)elem.Element(GlobalConstants.XML_PRIMARY_ELEMENT),
                        AreCommentsEnabled = (bool)elem.Element(GlobalConstants.XML_COMMENTSENABLED_ELEMENT),
                        TotalPosts = (int)elem.Element(GlobalConstants.XML_NUMPOST_ELEMENT)
                    })
                .Cast<IPosterousSite>()
                .ToList();
        }

        #endregion
    }
}
