/*
 * One node of a save tree holds a type, a depth, a starting line, property pairs and child nodes.
 * The writer walks this tree recursively, using TreeDepth for indentation. ToString gives a
 * display label.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace KerbalSaveLibrary.Model
{
    public class KerbalTreeStructure
    {
        /// <summary>
        /// Public child list. AddChild and AddChildren append to it, and its order is the order the
        /// writer emits children.
        /// </summary>
        public List<KerbalTreeStructure> _kerbalChildren;

        public string Type { get; set; }
        public int TreeDepth { get; set; }
        public int ItemLineStart { get; set; }
        public int ItemLineEnd { get; set; }
        public List<KerbalProperty> Properties { get; set; }


        /// <summary>
        /// ItemLineEnd is not set here and stays 0 until assigned.
        /// </summary>
        public KerbalTreeStructure(string type, int treeDepth, int itemLineStart)
        {
            Type = type;
            TreeDepth = treeDepth;
            ItemLineStart = itemLineStart;
            _kerbalChildren = new List<KerbalTreeStructure>();
            Properties = new List<KerbalProperty>();
        }

        public void AddChild(KerbalTreeStructure item)
        {
            _kerbalChildren.Add(item);
        }

        public void AddChildren(List<KerbalTreeStructure> items)
        {
            _kerbalChildren.AddRange(items);
        }

        public override string ToString()
        {
            string text;
            try
            {
                // For VESSEL the label is the single "name" value, but "pid" must also occur
                // exactly once. Single throws on zero or duplicate matches, and the catch then
                // falls back to base.ToString.
                if (Type.Equals("VESSEL"))
                {
                    string name = Properties.Where(o => o.Key == "name").Single().Value;
                    string pid = Properties.Where(o => o.Key == "pid").Single().Value;
                    text = name;
                    return text;
                }
                if (Type.Equals("CREW"))
                {
                    string name = Properties.Where(o => o.Key == "name").Single().Value;
                    text = name;
                    return text;
                }
                // CREW and PART nodes likewise need exactly one "name" property.
                if (Type.Equals("PART"))
                {
                    string partname = Properties.Where(o => o.Key == "name").Single().Value;
                    text = partname;
                    return text;
                }
                // Any other type is its own label. A null Type makes Equals throw, which also ends
                // in the fallback.
                return Type;
            }
            catch
            {

            }
            return base.ToString();
        }
    }
}
