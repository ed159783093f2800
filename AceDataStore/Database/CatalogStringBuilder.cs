using System.Collections;
using System.Collections.Specialized;
using System.Text;

namespace Autodesk.Electrical.Database
{
    /// <summary>
    /// Reads and writes the SYMBOL2D / SYMBOL3D text of a catalog record: the block (or part) names,
    /// each with an optional comment: "NAME1|comment1;NAME2". Block names hold neither ';' nor '|';
    /// a '\' or ';' in a comment is escaped with '\'.
    /// </summary>
    public static class CatalogStringBuilder
    {
        private const char EntrySeparator = ';';
        private const char CommentSeparator = '|';
        private const char Escape = '\\';

        /// <summary>Block name -> comment (null when the entry has none), in the order of the text.</summary>
        public static OrderedDictionary ParseSymbolString(string symbols)
        {
            OrderedDictionary result = new OrderedDictionary();
            if (string.IsNullOrEmpty(symbols))
                return result;

            StringBuilder name = new StringBuilder();
            StringBuilder comment = null;
            // Running to i == Length lets the final entry be stored without a trailing ';'.
            for (int i = 0; i <= symbols.Length; i++)
            {
                if (i == symbols.Length || symbols[i] == EntrySeparator)
                {
                    // Empty names, as in ";;" or "|c", are dropped. A repeated name keeps its
                    // first position and takes the last comment.
                    if (name.Length > 0)
                        result[name.ToString()] = comment?.ToString();
                    name.Clear();
                    comment = null;
                }
                else if (comment == null && symbols[i] == CommentSeparator)
                    comment = new StringBuilder();
                else if (comment != null)
                    comment.Append(symbols[i] == Escape && i + 1 < symbols.Length ? symbols[++i] : symbols[i]);
                else
                    name.Append(symbols[i]);
            }
            return result;
        }

        public static string GenerateSymbolString(OrderedDictionary symbols)
        {
            StringBuilder sb = new StringBuilder();
            // Null gives an empty string.
            if (symbols == null)
                return sb.ToString();

            foreach (DictionaryEntry entry in symbols)
            {
                if (sb.Length > 0)
                    sb.Append(EntrySeparator);
                // Names are written unescaped, so a ';' or '|' in a name would not survive
                // ParseSymbolString.
                sb.Append(entry.Key);
                if (entry.Value != null)
                {
                    sb.Append(CommentSeparator);
                    // Backslashes are escaped before ';' so that added escapes are not doubled,
                    // e.g. comment "a\;b" becomes "a\\\;b".
                    sb.Append(entry.Value.ToString().Replace("\\", "\\\\").Replace(";", "\\;"));
                }
            }
            return sb.ToString();
        }
    }
}
