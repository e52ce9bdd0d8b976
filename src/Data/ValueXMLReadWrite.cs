using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace KerbalSaveLibrary.Data
{
    public class ValueXMLReadWrite
    {
        public List<KeyValuePair<string, string>> xmlValues = new List<KeyValuePair<string, string>>();

        public void readXMLPath (string path)
        {
            XElement xmlElements = XElement.Load(path);
            foreach (var el in xmlElements.Elements("description"))
            {
                // The key is the text of the first child element and the value that of the last.
                string key = ((XElement)el.FirstNode).Value;
                string value = ((XElement)el.LastNode).Value;
                Console.WriteLine(value);
                // Entries build up across calls, and duplicate keys are kept.
                xmlValues.Add(new KeyValuePair<string, string>(key, value));
            }
        }
    }
}
