using System;
using System.IO;
using System.Xml;

namespace Evretia.Sound
{
    class FilterTests
    {
        static void Main()
        {
            GetWikiText();
        }

        private static void GetWikiText()
        {
            // DTD processing is allowed so XHTML with a doctype can be read. A null resolver stops
            // the DTD from being fetched.
            XmlReaderSettings settings = new XmlReaderSettings
            {
                ValidationType = ValidationType.None,
                ProhibitDtd = false,
                XmlResolver = null
            };
            using XmlReader reader = XmlReader.Create(@"http://en.wikipedia.org/wiki/Horse", settings);
            reader.Read();
            // Expects html, an optional head, body and div as the first elements in that order; any
            // other markup makes these calls throw.
            reader.ReadStartElement("html");
            if (reader.IsStartElement("head"))
            {
                reader.Skip();
            }
            reader.ReadStartElement("body");
            reader.ReadStartElement("div");
            string body = reader.ReadString();
            reader.ReadEndElement();
            if(body=="")
            {
                throw new Exception();
            }
        }
    }
}
