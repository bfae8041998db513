using System.Collections.Generic;
using System.Xml;

namespace TorlaBex.Library.XML
{
    public static class fXMLParser
    {
        /// <summary>
        /// Reads the "resource" elements of a step's PlugInText into a dictionary. Keys are
        /// upper-cased, because the plug-ins read upper-case keys; a repeated key throws.
        /// </summary>
        public static Dictionary<string, string> ConvertXMLtoDictionary(string inputtext)
        {
            Dictionary<string, string> dict = new Dictionary<string, string>();

            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<data>" + inputtext + "</data>");

            foreach (XmlNode n in doc.SelectNodes("data/resource"))
            {
                dict.Add(n.Attributes["key"].Value.ToUpper(), n.InnerText);
            }
            return dict;
        }
    }
}
