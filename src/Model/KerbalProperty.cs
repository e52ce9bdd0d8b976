/*
 * Settable key and value pair that the save writer prints as one "key = value" line.
 */
namespace KerbalSaveLibrary.Model
{
    public class KerbalProperty
    {
        public string Key { get; set; }
        public string Value { get; set; }
        public KerbalProperty(string key, string value)
        {
            Key = key;
            Value = value;
        }
    }
}
