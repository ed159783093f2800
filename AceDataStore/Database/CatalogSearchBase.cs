using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace Autodesk.Electrical.Database
{
    /// <summary>
    /// Builds the row filters (DataView.RowFilter text) a catalog search applies to the cached category.
    /// </summary>
    public abstract class CatalogSearchBase
    {
        protected ICatalogStore mCatStore;

        protected CatalogSearchBase(ICatalogStore store)
        {
            mCatStore = store;
        }

        protected abstract DataTable getCachedTable();

        /// <summary>Every word must be found in one of the searched columns.</summary>
        protected void appendWordSubQuery(ref StringBuilder builder, List<string> words, int[] cols, string[] attribNames, List<string> mfgs)
        {
            // Separators go only between emitted conditions, so skipped words never leave a
            // dangling AND. An empty or all-empty list appends nothing, and the caller must cope
            // with that.
            bool first = true;
            foreach (string word in words)
            {
                string cond = getWordCondition(word, cols, attribNames, mfgs);
                // Null only for a null or empty word. Such a word adds no condition.
                if (cond == null)
                    continue;
                if (!first)
                    builder.Append(" AND ");
                builder.Append(cond);
                first = false;
            }
        }

        /// <summary>Each group holds when one of its words is found in one of the searched columns.</summary>
        protected void appendOrSubQuery(ref StringBuilder builder, List<List<string>> orWords, int[] cols, string[] attribNames, List<string> mfgs)
        {
            bool first = true;
            foreach (List<string> group in orWords)
            {
                // A group whose words are all empty is dropped entirely rather than made false.
                List<string> conds = group.Select(word => getWordCondition(word, cols, attribNames, mfgs)).Where(c => c != null).ToList();
                if (conds.Count == 0)
                    continue;
                if (!first)
                    builder.Append(" AND ");
                builder.Append("(" + string.Join(" OR ", conds) + ")");
                first = false;
            }
        }

        /// <summary>
        /// (col1 LIKE '%word%' OR col2 LIKE ...) over the searched columns; the manufacturer column (1)
        /// is matched through the known manufacturers that contain the word, when they are given.
        /// </summary>
        private string getWordCondition(string word, int[] cols, string[] attribNames, List<string> mfgs)
        {
            if (string.IsNullOrEmpty(word))
                return null;

            List<string> conds = new List<string>();
            foreach (int col in cols)
            {
                // The manufacturer column is compared against known names holding the word,
                // ignoring case. When none hold it, the column adds no condition.
                if (col == 1 && mfgs != null)
                {
                    List<string> matches = mfgs.Where(m => m.IndexOf(word, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
                    if (matches.Count > 0)
                        conds.Add(string.Format("{0} IN ({1})", attribNames[col], string.Join(",", matches.Select(m => "'" + m.Replace("'", "''") + "'"))));
                    continue;
                }
                // Only the word is escaped. The column name from attribNames is inserted as it
                // stands, and cols must index into attribNames.
                conds.Add(string.Format("{0} LIKE '%{1}%'", attribNames[col], escapeLikeValue(word)));
            }
            // "(1=0)" matches no row. It results when, for example, only column 1 is searched and
            // no manufacturer contains the word.
            return conds.Count == 0 ? "(1=0)" : "(" + string.Join(" OR ", conds) + ")";
        }

        /// <summary>Quotes and the RowFilter wildcard characters are taken literally.</summary>
        private static string escapeLikeValue(string value)
        {
            StringBuilder sb = new StringBuilder(value.Length);
            foreach (char c in value)
            {
                // Wildcards are bracketed and quotes doubled, e.g. "5%'a" becomes "5[%]''a".
                if (c == '*' || c == '%' || c == '[' || c == ']')
                    sb.Append('[').Append(c).Append(']');
                else if (c == '\'')
                    sb.Append("''");
                else
                    sb.Append(c);
            }
            return sb.ToString();
        }
    }
}
