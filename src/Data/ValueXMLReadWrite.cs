using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace KerbalSaveLibrary.Data
{
    public class ValueXMLReadWrite
    {
        public List<KeyValuePair<string, string>> xmlValues = new List<KeyValuePair<string, string>>();

        public void readXMLPath (string path)
        {
            XElement xmlElements = XElement.Load(path);
            var elems = from el in xmlElements.Elements("description")
                        select el;
            foreach (var el in elems)
            {
                // Only the literal key and value tags are cut from the serialized nodes, so XML
                // escaping stays in the text.
                string key = el.FirstNode.ToString().Replace("<key>", "").Replace("</key>", "");
                string value = el.LastNode.ToString().Replace("<value>", "").Replace("</value>", "");
                Console.WriteLine(value);
                // Entries build up across calls, and duplicate keys are kept.
                xmlValues.Add(new KeyValuePair<string, string>(key, value));
            }
        }
    }
}
