/*
 * Turns an XML response into a dictionary of names to text, built from the direct children of a
 * root element. GetResults loads the stream and lets ChangeParserRoot pick a different root. It
 * then calls OnParserStart, builds the dictionary, and calls OnResult and OnParserEnd, in that
 * order.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using System.Linq;
using System.Xml;
using System.IO;
using System;

namespace BriteLin.Posterous.API {

    public abstract class DictionaryResponseParserBase:IResultResponseParser<Dictionary<string, string>> {
        protected virtual void OnParserStart(Stream stream, XElement root) {

        }

        protected virtual void OnParserEnd(Stream stream, XElement root) {

        }

        protected virtual void OnResult(Dictionary<string, string> values) {

        }

        protected virtual XElement ChangeParserRoot(XElement root) {
            return root;
        }

        public Dictionary<string, string> GetResults(Stream stream) {
            if(stream == null) {
                throw new ArgumentNullException("stream");
            }

            var xmlReader = XmlReader.Create(stream);
            var root = XElement.Load(xmlReader);
            root = ChangeParserRoot(root);
            OnParserStart(stream, root);
            // Keys are XName strings, so a namespaced child becomes "{namespace}local". A repeated
            // child name makes ToDictionary throw ArgumentException, and a null root from
            // ChangeParserRoot fails here.
            var result = root.Elements().
                Select((elem) => new { elem.Name, Value = (string)elem }).
                ToDictionary(elm => elm.Name.ToString(), elm => elm.Value);
            OnResult(result);
            OnParserEnd(stream, root);
            return result;
        }
    }
}
