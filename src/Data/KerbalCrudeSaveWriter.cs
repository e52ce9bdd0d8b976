/*
 * Serializes a KerbalTreeStructure tree to a text file as nested brace blocks. Each node is
 * written as its type line, an opening brace, one "key = value" line per property, then its
 * children recursively, then a closing brace. Indentation comes from each node's TreeDepth.
 */
using KerbalSaveLibrary.Model;
using System;

namespace KerbalSaveLibrary.Data
{
    public class KerbalCrudeSaveWriter
    {
        public static bool WriteKerbalSave(KerbalTreeStructure rootNode, string _saveGamePath)
        {
            System.IO.StreamWriter file = null;
            try
            {
                file = new System.IO.StreamWriter(_saveGamePath);
                RecursiveWrite(rootNode, file);
                return true;
            }
            catch(Exception ex)
            {
                throw ex;
            }
            finally
            {
                // The finally block closes the writer so the file handle is released even when a
                // write throws.
                if(file != null)
                file.Close();
            }
        }
        private static void RecursiveWrite(KerbalTreeStructure currentNode, System.IO.StreamWriter _fileWriteStream)
        {
            string spaces = "";
            // Depth d gives d-1 tabs: depth 1 gets none and depth 3 gets two, so a root should
            // carry TreeDepth 1; zero or negative depth also gives no tabs.
            for(int i = 0; i < currentNode.TreeDepth - 1; i++)
            {
                spaces += ("\t");
            }

            _fileWriteStream.WriteLine(spaces + currentNode.Type);
            _fileWriteStream.WriteLine(spaces + "{");
         
            foreach(KerbalProperty property in currentNode.Properties)
            {
                _fileWriteStream.WriteLine(spaces+ "\t" + property.Key + " = " + property.Value);
            }
            // Children are written after all properties, in list order.
            foreach(KerbalTreeStructure childNode in currentNode._kerbalChildren)
            {
                RecursiveWrite(childNode, _fileWriteStream);
            }
            _fileWriteStream.WriteLine(spaces + "}");
        }

    }
}
