/*
 * Builds the category objects for the YouTube category feed: when parsing, the GData feed parser
 * calls CreateAtomSubElement per child element, and this collection answers with YouTubeCategory
 * objects, using protocol major version 2.
 */
using Google.GData.Client;
using Google.GData.YouTube;
using System;
using System.Xml;

namespace YouTubeLibrary
{
    public class YouTubeCategoryCollection : AtomBase
    {
        public YouTubeCategoryCollection()
        {
            base.ProtocolMajor = 2;
        }

        /// <summary>
        /// Overloaded, parses an ATom category.
        /// </summary>
        /// <param name="reader">Xmlreader pointing at the element</param>
        /// <param name="parser">our parser object</param>
        /// <returns></returns>
        public override AtomBase CreateAtomSubElement(XmlReader reader, AtomFeedParser parser)
        {
            if (reader == null) throw new ArgumentNullException("reader");
            if (parser == null) throw new ArgumentNullException("parser");

            object localName = reader.LocalName;
            // A category element yields a new empty YouTubeCategory, while any other element goes
            // to a fresh YouTubeCategory's own sub-element factory.
            if (localName.Equals(parser.Nametable.Category))
            {
                return new YouTubeCategory();
            }
            return new YouTubeCategory().CreateAtomSubElement(reader, parser);
        }
        public override string XmlName
        {
            get
            {
                return null;
            }
        }
    }
}
