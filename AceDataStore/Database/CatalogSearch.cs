/*
 * Turns free-text catalog searches into query filters and runs them through an ICatalogStore.
 * SearchParser splits the text into quoted phrases, OR groups and leftover words. CataLogSearch
 * keeps the category set by prepareSearch. executeSearch and getLastSearchQuery parse the text and
 * pass the pieces to buildQueryLocal, which adds sub-assembly and block-name filters before
 * handing the word and OR clauses to the base class. The two parametric searches instead build
 * full SELECT statements, run them on the store's DbStore and keep the rows in ResultView.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Autodesk.Electrical.AceDataStore;
using Autodesk.Electrical.AceDataStore.Common;

namespace Autodesk.Electrical.Database
{
    public class SearchParser
    {
        /// <summary>
        /// Splits the given search string up into each item or phrase and supports a simple OR operation
        /// that takes either complete phrases or single words
        /// </summary>
        public SearchParser(string searchStr)
        {
            // A null string throws here. Typographic double quotes are mapped to straight ones so
            // that the regex and the OR scanning only look for a single quote character.
            mSearch = searchStr.Trim();
            mSearch = mSearch.Replace('“', '"');
            mSearch = mSearch.Replace('”', '"');
        }

        public void parse()
        {
            // The order matters. gatherExacts creates mTempOperands, which gatherOROperands
            // appends to. removeDuplicateExacts needs the OR operands. gatherRemainingWords must
            // run last because it strips everything collected so far from the text.
            gatherExacts();
            gatherOROperands();
            groupOrOperands();

            removeDuplicateExacts();
            gatherRemainingWords();
        }

        /// <summary>
        /// Words and ExactWords stay null until parse runs. OrWords is created with the object, so
        /// it is empty rather than null before then.
        /// </summary>
        public List<string> Words { get { return mWordExps; } }
        public List<string> ExactWords { get { return mExactExps; } }
        public List<List<string>> OrWords { get { return mOrExps; } }
		
        // Grabs the entries that are in quotes
        private void gatherExacts()
        {
            // Matches a straight quote, any run of non-quote characters, then the next quote. In a
            // "b c" d, the only match is "b c", quotes included.
            Regex exactExpression = new Regex("\"[^\"]*\"");
            mExactExps = new List<string>(10);
            mTempOperands = new List<string>(10);

            foreach (Match curMatch in exactExpression.Matches(mSearch))
            {
                // The inner text goes to ExactWords, and the quoted form goes to mTempOperands so
                // cleanSearchString can cut it out of the text later.
                mExactExps.Add(mSearch.Substring(curMatch.Index + 1, curMatch.Length - 2));
                mTempOperands.Add(mSearch.Substring(curMatch.Index, curMatch.Length));
            }
        }

        // Grabs the entries tha use the OR operator
        private void gatherOROperands()
        {
            // The token only matches an uppercase OR with a space on each side, compared
            // ordinally, so or and OR at the very start or end are left as plain words.
            int orExpStartIndx = mSearch.IndexOf(mORToken, StringComparison.Ordinal);
            mOrOperands = new List<string>(10);

            while (orExpStartIndx > -1)
            {
                // Determine left side of OR
                string leftOperand = getLeftOrOperand(orExpStartIndx);

                // Determine right side of OR
                string rightOperand = getRightOrOperand(orExpStartIndx);

                // Store the full phrase representing the sepearate exression pieces
                mTempOperands.Add(leftOperand);
                mTempOperands.Add(rightOperand);

                // Each OR expression is grouped in to pairs (left, right)
                mOrOperands.Add(leftOperand.Trim('"'));
                mOrOperands.Add(rightOperand.Trim('"'));

                // Locate the next OR operator
                int nextMatch = mSearch.IndexOf(rightOperand, orExpStartIndx + 4, StringComparison.Ordinal);
                // The next search starts where the right operand sits, so that operand can also
                // become the left side of the next OR. For a OR b OR c this records the pairs (a,
                // b) and (b, c).
                orExpStartIndx = mSearch.IndexOf(mORToken, nextMatch, StringComparison.Ordinal);
            }
        }

        /// <summary>
        /// Returns the text just before an OR: a whole quoted phrase, quotes kept, if the text ends
        /// in a quote, otherwise the last space-separated word.
        /// </summary>
        private string getLeftOrOperand(int orExpStartIndx)
        {
            string exprEquation = mSearch.Substring(0, orExpStartIndx).Trim();

            int indexPos = exprEquation.Length;
            if (exprEquation.EndsWith("\"", StringComparison.Ordinal))
            {
                indexPos--;
                // Walks back to an opening quote that is at the start or follows a space. If no
                // such quote is found, the whole trimmed prefix is returned.
                while (--indexPos >= 0)
                {
                    if (exprEquation[indexPos] != '"') continue;
                    if (indexPos == 0 || exprEquation[indexPos - 1] == ' ')
                    {
                        exprEquation = exprEquation.Substring(indexPos);
                        break;
                    }
                }
            }
            else
            {
                // Reaching -1 means there was no space, so Substring(0) returns the whole prefix
                // as one word.
                while (--indexPos >= -1)
                {
                    if (indexPos != -1 && exprEquation[indexPos] != ' ') continue;
                    exprEquation = exprEquation.Substring(indexPos + 1);
                    break;
                }
            }
            return exprEquation;
        }

        /// <summary>
        /// Mirror of getLeftOrOperand. The +4 skips the token's four characters, and the result is
        /// a quoted phrase ending at a quote that is last or followed by a space, otherwise the
        /// first word.
        /// </summary>
        private string getRightOrOperand(int orExpStartIndx)
        {
            string exprEquation = mSearch.Substring(orExpStartIndx + 4).Trim();

            int indexPos = 0;
            if (exprEquation.StartsWith("\"", StringComparison.Ordinal))
            {
                while (++indexPos < exprEquation.Length)
                {
                    if (exprEquation[indexPos] != '"') continue;
                    if (indexPos == exprEquation.Length - 1 || exprEquation[indexPos + 1] == ' ')
                    {
                        exprEquation = exprEquation.Substring(0, indexPos + 1);
                        break;
                    }
                }
            }
            else
            {
                // Reaching the length means no space was found, so the rest of the text is
                // returned.
                while (++indexPos <= exprEquation.Length)
                {
                    if (exprEquation.Length != indexPos && exprEquation[indexPos] != ' ') continue;
                    exprEquation = exprEquation.Substring(0, indexPos);
                    break;
                }
            }
            return exprEquation;
        }

        private void gatherRemainingWords()
        {
            cleanSearchString();

            mWordExps = new List<string>(10);
            string[] searchTokens = mSearch.Split(' ');
            foreach (string token in searchTokens)
            {
                // Trims spaces and apostrophes, so a word made only of apostrophes is dropped
                // along with the empty strings left by repeated spaces.
                string tempToken = token.Trim(new[] { ' ', '\'' });
                if (tempToken.Length > 0)
                {
                    mWordExps.Add(tempToken);
                }
            }
        }

        /// <summary>
        /// Quoted phrases used as OR operands are matched only through their OR group, not again as
        /// exact phrases.
        /// </summary>
        private void removeDuplicateExacts()
        {
            foreach (string operand in mOrOperands)
            {
                mExactExps.Remove(operand);
            }
        }

        private void cleanSearchString()
        {
            // For relay "push button" OR switch: removing the token gives relay "push
            // button"switch. Removing the operands "push button" and switch then leaves just
            // relay.
            mSearch = mSearch.Replace(mORToken, "").Trim();
			// Sorting longest first removes a longer operand whole before any shorter operand
			// contained in it can split it.
			mTempOperands.Sort(new StringLenComparer());
			foreach (string operand in mTempOperands)
            {
                mSearch = mSearch.Replace(operand, "");
            }
            mTempOperands.Clear();
        }

        private void groupOrOperands()
        {
            for (int i = 0; i < mOrOperands.Count; i += 2)
            {
                // When a pair's left side equals the previous pair's right side, the chain
                // continues. The pairs (a, b) and (b, c) become the single group [a, b, c].
                if (i != 0 && mOrOperands[i - 1] == mOrOperands[i])
                {
                    // Left hand text matches last operation, so add to that
                    mOrExps.Last().Add(mOrOperands[i + 1]);
                }
                else
                {
                    // Start a whole new grouping with left and right hand text
                    mOrExps.Add(new List<string>(3));
                    mOrExps.Last().Add(mOrOperands[i]);
                    mOrExps.Last().Add(mOrOperands[i + 1]);
                }
            }
        }

        private string mSearch;

        private List<string> mOrOperands;
        private List<string> mExactExps;
        private List<string> mWordExps;
        private List<string> mTempOperands;

        /// <summary>
        /// Its length of four is the +4 offset used when scanning past an OR.
        /// </summary>
        private const string mORToken = " OR ";
        private List<List<string>> mOrExps = new List<List<string>>(3);
    }

	/// <summary>
	/// Orders strings from longest to shortest and puts nulls last.
	/// </summary>
	internal class StringLenComparer : IComparer<string>
	{
		public int Compare(string x, string y)
		{
			if (x == null)
			{
				return y == null ? 0 : 1;
			}
			if (y == null)
			{
				return -1;
			}
			// Never returns 0 for two non-null strings, so the order between equal-length strings
			// is left to the sort.
			return x.Length > y.Length ? -1 : 1;
		}
	}

	public class CataLogSearch : CatalogSearchBase, IDisposable
	{
	    protected string mLastCatName;
	    private string mLastSearch;
	    protected int[] mLastSearchedCols;
	    /// <summary>
	    /// The columns searched by default. buildQueryLocal also uses the last entry, 7, as the
	    /// minimum attribute index that must exist.
	    /// </summary>
	    private readonly int[] mSearchIndexes = new[]
			{0, 1, 2, 3, 4, 5, 6, 7};

	    // Make sure it is the entire matching component not an accessory inside an assembly
        private bool mExcludeSubAssemblies = true;
		private DataView mResultView;

		public CataLogSearch(ICatalogStore store) : base(store)
		{

		}

        /// <summary>
        /// Remembers the category for later searches and clears the previous search text. It
        /// returns true when the store hands back no view for the unfiltered request.
        /// </summary>
        public bool prepareSearch(string catName, CacheTaskComplete callback = null, ExceptionHandler exceptionHandler = null)
        {
            // Store this for later when we need to build the query
            mLastCatName = catName;
            mLastSearch = null;

            return mCatStore.selectCatalogEntriesLocal(catName, null, callback, exceptionHandler) == null;
		}

        public string getLastSearchQuery(string blockName = null, bool includeSubassemblies = true)
        {
            if (string.IsNullOrWhiteSpace(mLastSearch))
            {
                return null;
            }

            // The sub-assembly setting is swapped only for this one build and restored afterwards,
            // so a later executeSearch is not affected. The columns from the previous build are
            // reused.
            bool oldSetting = mExcludeSubAssemblies;
            mExcludeSubAssemblies = !includeSubassemblies;
            SearchParser parse = new SearchParser(mLastSearch);
            parse.parse();

            List<string> wordOperands = parse.Words;
            List<string> exactOperands = parse.ExactWords;
            List<List<string>> orOperands = parse.OrWords;

            string newQuery = null;
            bool success = buildQueryLocal(out newQuery, wordOperands, exactOperands, orOperands, blockName, mLastSearchedCols);
            mExcludeSubAssemblies = oldSetting;
            if (!success)
            {
                return null;
            }

            return newQuery;
        }

        /// <summary>
        /// An empty indexes array means the default columns. The method returns false for blank
        /// text, a query that cannot be built, a failed select, or zero rows.
        /// </summary>
        public bool executeSearch(string searchStr, string blockName = null, bool excludeSubassemblies = true, ExceptionHandler exceptionHandler = null, params int[] indexes )
        {
            // Stored even when blank, unlike the LastSearch setter. A blank value then makes
            // getLastSearchQuery return null.
            mLastSearch = searchStr;

            if (string.IsNullOrWhiteSpace(searchStr))
            {
                return false;
            }
            // Make sure it is the entire matching component not an accessory inside an assembly
			mExcludeSubAssemblies = excludeSubassemblies;

            SearchParser parse = new SearchParser(searchStr);
            parse.parse();

            List<string> wordOperands = parse.Words;
            List<string> exactOperands = parse.ExactWords;
            List<List<string>> orOperands = parse.OrWords;

            string newQuery = null;

            bool success = buildQueryLocal(out newQuery, wordOperands, exactOperands, orOperands, blockName, 
                                           indexes.Length == 0 ? null : indexes);

            if (!success)
            {
                return false;
            }

            try
            {
                mResultView = mCatStore.selectCatalogEntriesLocal(mLastCatName, newQuery, null, exceptionHandler);
            }
            catch (Exception)
            {

                return false;
            }

            if (mResultView.Count == 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// ANDs one condition per non-blank field. Each field matches either exactly or as a
        /// prefix: catNum M1 matches M1 and M1-20.
        /// </summary>
        public bool executeParametricSearchSimple(string catName, string manufacturer, string catNum,
                                                  string assmbCode, string blockName = null, bool excludeSubassemblies = true)
        {
            // Open statement:
            StringBuilder builder = new StringBuilder();
            builder.AppendFormat("SELECT * FROM {0} WHERE ", CatalogStoreFactory.Instance.ActiveQueryBuilder.GetDbSafeName(catName));

            string[] attribs = null;
            mCatStore.getAttribNames(catName, out attribs, true);
            List<string> expressions = new List<string>();
            if (!string.IsNullOrWhiteSpace(manufacturer))
            {
                // Manufacturer is tested on attribute 1, catalog number on attribute 0 and
                // assembly code on attribute 7, with apostrophes doubled first.
                expressions.Add(string.Format("({0}='{1}' OR {0} LIKE '{1}%')", attribs[1], escapeSqlLiteral(manufacturer)));
            }
            if (!string.IsNullOrWhiteSpace(catNum))
            {
                expressions.Add(string.Format("({0}='{1}' OR {0} LIKE '{1}%')", attribs[0], escapeSqlLiteral(catNum)));
            }
            if (!string.IsNullOrWhiteSpace(assmbCode))
            {
                expressions.Add(string.Format("({0}='{1}' OR {0} LIKE '{1}%')", attribs[7], escapeSqlLiteral(assmbCode)));
            }
            if (!string.IsNullOrEmpty(blockName))
            {
                // For block B1 a row passes if the column is null, equals B1, or holds B1 as the
                // first, last or a middle entry of a comma list such as A,B1,C.
                expressions.Add(string.Format("({0} IS NULL OR {0} LIKE {1} OR {0} LIKE {2} OR " +
                                              "{0} LIKE {3} OR {0} LIKE {4})",
                                        attribs[15], string.Format("'{0}'", escapeSqlLiteral(blockName)),
                                        string.Format("'%,{0}'", escapeSqlLiteral(blockName)),
                                        string.Format("'{0},%'", escapeSqlLiteral(blockName)),
                                        string.Format("'%,{0},%'", escapeSqlLiteral(blockName))));
            }
            // Make sure it is the entire matching component not an accessory inside an assembly
            if (excludeSubassemblies)
            {
                // Keeps only rows whose attribute 8 is null or empty.
                expressions.Add(string.Format("(({0} IS NULL) OR ({0} = ''))", attribs[8]));
            }
            string newQuery = builder.Append(string.Join(" AND ", expressions) + ";").ToString();

            try
            {
                DataTable resultsTable = new DataTable(catName);
                try
                {
                    // A data-access failure is swallowed, leaving the table empty, so the method
                    // reports false through the zero-row check below.
                    mCatStore.DbStore.execQuery(newQuery, ref resultsTable);
                }
                catch (AceDataAccessException)
                { }

                mResultView = resultsTable.DefaultView;
            }
            catch (Exception)
            {
                return false;
            }

            if (mResultView.Count == 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// searchStr carries its field values separated by #\t. A blank string clears ResultView
        /// and returns false.
        /// </summary>
        public bool executeParametricSearch(string catName, string searchStr, string blockName = null, bool excludeSubassemblies = true)
		{
            if (string.IsNullOrWhiteSpace(searchStr))
            {
                mResultView = null;
                return false;
            }

            // Make sure it is the entire matching component not an accessory inside an assembly
        	mExcludeSubAssemblies = excludeSubassemblies;
            
            string newQuery = buildParametricQuery(catName, searchStr, blockName);

            try
            {
                DataTable resultsTable = new DataTable(catName);
                try
                {
                    mCatStore.DbStore.execQuery(newQuery, ref resultsTable);
                }
                catch (AceDataAccessException)
                { }
                mResultView = resultsTable.DefaultView;
            }
            catch (Exception)
            {
                return false;
            }

            if (mResultView.Count == 0)
            {
                return false;
            }

            return true;
        }

        public DataView ResultView { get { return mResultView; } }

        public string LastSearch
        {
            get { return mLastSearch; }
            set
            {
                if (!string.IsNullOrWhiteSpace(value))
                {
                    mLastSearch = value;
                }
            }
        }

        /// <summary>
        /// Doubles each apostrophe so a value sits safely inside a quoted SQL literal, for example
        /// 2'X becomes 2''X.
        /// </summary>
        private static string escapeSqlLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Returns false when any list is null or all three are empty, when attribute names cannot
        /// be read, or when there are fewer than eight of them. Otherwise it returns the filter
        /// text without a SELECT.
        /// </summary>
        private bool buildQueryLocal(out string queryStr, List<string> partials, List<string> phrases,
                                     List<List<string>> orOperands, string blockName = null, int[] indexes = null)
        {
            queryStr = null;

            if (partials == null || phrases == null || orOperands == null 
                    || (partials.Count == 0 && phrases.Count == 0 && orOperands.Count == 0))
            {
                return false;
            }

            // Can't create query while catalog store is caching the db
            while (mCatStore.isCacheTaskRunning())
            {
                // Polls every 200 ms with no timeout, so this call blocks for as long as the
                // caching task runs.
                Thread.Sleep(200);
            }

            // Do this each time we build the queryStr in case the user switches mCatalog
            string[] attribNames;
            if (!mCatStore.getCurAttribNames(out attribNames))
            {
                return false;
            }

            if ((attribNames == null) || (attribNames.Length <= mSearchIndexes[mSearchIndexes.Length - 1]))
            {
                return false;
            }

            StringBuilder builder = new StringBuilder();

            // Make sure it is the entire matching component not an accessory inside an assembly
            if (mExcludeSubAssemblies)
            {
                // Each prefix filter ends in AND, so the word or OR clauses appended afterwards
                // complete the expression.
                builder.AppendFormat("(({0} IS NULL) OR ({0} = '')) AND ", attribNames[8]);

            }

            // If the user entered a block name, make sure to filter based on if the block is in the equipment type for the block
            if (!string.IsNullOrEmpty(blockName))
            {
                builder.AppendFormat("({0} IS NULL OR {0} LIKE {1} OR {0} LIKE {2} OR " +
                                              "{0} LIKE {3} OR {0} LIKE {4}) AND ",
                                        attribNames[15], string.Format("'{0}'", escapeSqlLiteral(blockName)),
                                        string.Format("'%,{0}'", escapeSqlLiteral(blockName)),
                                        string.Format("'{0},%'", escapeSqlLiteral(blockName)),
                                        string.Format("'%,{0},%'", escapeSqlLiteral(blockName)));
            }

            // Remembered so getLastSearchQuery can rebuild the query over the same columns. Column
            // 1 triggers the manufacturer lookup.
            mLastSearchedCols = indexes ?? mSearchIndexes;

            // This can take some time, so don't do it unless we're searching on manufacturer
            List<string> mfgs = mLastSearchedCols.Contains(1) ? getManufacturers() : null;

            // Build the search query string for searching partial matches
            phrases.AddRange(partials);
            // The partial words were just appended to the phrase list, which is the parser's own
            // ExactWords list, so a single call covers both.
            appendWordSubQuery(ref builder, phrases, mLastSearchedCols, attribNames, mfgs);

            // Build the search query string for searching or operations
            if (orOperands.Count > 0)
            {
                // The AND is added only when word clauses were written; otherwise the OR clause
                // directly follows a prefix's trailing AND.
                if (builder.Length > 0 && phrases.Count > 0)
                {
                    builder.AppendFormat(" AND ");
                }
                appendOrSubQuery(ref builder, orOperands, mLastSearchedCols, attribNames, mfgs);
            }
            return !string.IsNullOrEmpty(queryStr = builder.ToString());
        }

        /// <summary>
        /// values[0] is matched exactly on attribute 1, values[1] as a prefix on attribute 3 and
        /// values[2] as a prefix on attribute 4. The string must contain at least two #\t
        /// separators.
        /// </summary>
        private string buildParametricQuery(string catName, string queryStr, string blockName = null)
        {
            string[] values = queryStr.Split(new[] { "#\t" }, StringSplitOptions.None);
            string[] attribNames = null;
            mCatStore.getAttribNames(catName, out attribNames, true);

            StringBuilder builder = new StringBuilder();
            builder.AppendFormat("SELECT * FROM {0} WHERE ", CatalogStoreFactory.Instance.ActiveQueryBuilder.GetDbSafeName(catName));

            if (!string.IsNullOrWhiteSpace(values[0]))
            {
                builder.AppendFormat(" {0}='{1}' AND ", attribNames[1], escapeSqlLiteral(values[0].Trim()));
            }
            if (!string.IsNullOrWhiteSpace(values[1]))
            {
                builder.AppendFormat(" {0} LIKE '{1}%' AND ", attribNames[3], escapeSqlLiteral(values[1].Trim()));
            }
            if (!string.IsNullOrWhiteSpace(values[2]))
            {
                builder.AppendFormat(" {0} LIKE '{1}%' AND ", attribNames[4], escapeSqlLiteral(values[2].Trim()));
            }

            // If the user entered a block name, make sure to filter based on if the block is in the equipment type for the block
            if (!string.IsNullOrEmpty(blockName))
            {
                builder.AppendFormat(" ({0} IS NULL OR {0} LIKE {1} OR {0} LIKE {2} OR " +
                                              "{0} LIKE {3} OR {0} LIKE {4}) AND ",
                                        attribNames[15], string.Format("'{0}'", escapeSqlLiteral(blockName)),
                                        string.Format("'%,{0}'", escapeSqlLiteral(blockName)),
                                        string.Format("'{0},%'", escapeSqlLiteral(blockName)),
                                        string.Format("'%,{0},%'", escapeSqlLiteral(blockName)));
            }

            // Make sure it is the entire matching component not an accessory inside an assembly
            if (mExcludeSubAssemblies)
            {
                builder.AppendFormat(" (({0} IS NULL) OR ({0} = '')) AND ", attribNames[8]);
            }
            // Every clause ends in " AND ", so removing four characters drops the final AND. For
            // example " X='M1' AND " becomes " X='M1' ;".
            string qString = builder.Remove(builder.Length - 4, 4).Append(";").ToString();

            return qString;
        }

        /// <summary>
        /// Returns the manufacturer keys for the remembered category, or null if the store reports
        /// failure.
        /// </summary>
        private List<string> getManufacturers()
        {
            Dictionary<string, string> mfgDict = new Dictionary<string, string>(30);

            if (!mCatStore.getManufacturers(mLastCatName, ref mfgDict))
            {
                return null;
            }
            return mfgDict.Keys.ToList();
        }

        public void Dispose()
        {
            if (mResultView != null)
            {
                mResultView.Dispose();
            }
        }

        /// <summary>
        /// Supplies the base class with the store's cached table.
        /// </summary>
        protected override DataTable getCachedTable()
        {
            return mCatStore.getCachedTable();
        }
	}
}
