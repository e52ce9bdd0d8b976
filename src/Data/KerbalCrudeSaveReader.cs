/*
 * Parses a brace-nested save file into a tree of typed nodes that hold key/value properties and
 * line spans. ReadAll resets the depth and opens the stream, and ReadRecursive consumes lines,
 * descending on each opening brace and returning on each closing one. Two static counters carry
 * the depth and the line position between levels.
 */
using KerbalSaveLibrary.Model;
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace KerbalSaveLibrary.Data
{
    public class KerbalCrudeSaveReader
    {
        /// <summary>
        /// Last line number consumed, written by each level so the caller can resume counting where
        /// a child block ended.
        /// </summary>
        private static int totalcount;
        /// <summary>
        /// Nesting depth shared by every call, raised on each opening brace and lowered on each
        /// closing brace.
        /// </summary>
        private static int treeLevelDepth;

        private static KerbalTreeStructure ReadRecursive(StreamReader filestream, KerbalTreeStructure parent, int startLine)
        {
            int lineCount = startLine;
            string line;
            string previousLine = "";
            KerbalTreeStructure node = null;
            KerbalTreeStructure child = null;
            while ((line = filestream.ReadLine()) != null)
            {
                totalcount = lineCount;
                if (line.Contains("{"))
                {
                    treeLevelDepth++;
                    // A block's type is the trimmed line before its brace, so its start line is
                    // that header line, one before the brace.
                    node = new KerbalTreeStructure(previousLine.Trim(), treeLevelDepth, lineCount - 1);
                    if (parent == null)
                    {
                        // The root's depth is recounted from the leading tabs of its brace line:
                        // "{" gives 1 and a brace after one tab gives 2.
                        treeLevelDepth = line.Replace("\t", "|").Split('|').Length;
                        node.TreeDepth = treeLevelDepth;
                        parent = node;
                    }
                    else
                    {
                        lineCount++;
                        child = ReadRecursive(filestream, node, lineCount);
                        // Resumes at the child's closing-brace line, which the child stored in
                        // totalcount before returning.
                        lineCount = totalcount;
                        parent.AddChild(child);
                    }
                }
                if (line.Contains("}"))
                {
                    parent.ItemLineEnd = lineCount;
                    totalcount = lineCount;
                    treeLevelDepth--;
                    return parent;
                }
                if (line.Contains(" = "))
                {
                    StringBuilder builder = new StringBuilder(line.Length);
                    foreach (char c in line)
                    {
                        if (c != '\t')
                        {
                            builder.Append(c);
                        }
                    }
                    string[] parts = builder.ToString().Split(new[] { '=' }, 2);
                    // The line is split at the first '=' only, so the value keeps any '=' of its
                    // own.
                    parent.Properties.Add(new KerbalProperty(parts[0].Trim(), parts[1].Trim()));
                }
                totalcount = lineCount;
                previousLine = line;
                lineCount++;
            }
            // If the stream ends without a closing brace, the current node is returned with no end
            // line set.
            return parent;
        }

        /// <summary>
        /// reads a whole save file into a tree structure
        /// </summary>
        /// <param name="filename">path of the file to read</param>
        /// <returns>root of the tree</returns>
        public static KerbalTreeStructure ReadAll(string filename)
        {
            StreamReader reader = new StreamReader(filename);
            treeLevelDepth = 0;
            try
            {
                return ReadRecursive(reader, null, 0);
            }
            finally
            {
                reader.Close();
            }
        }
    }
}
