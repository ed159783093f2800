/*
 * Holds three kinds of helpers for drawing and catalog data. BiDwgNameIndexDict keeps a drawing
 * name to index map and its mirror image, so either value can be looked up from the other.
 * CategoryEvaluator loads the category table names of a main catalog and, in Access mode, of a
 * distinct alternate catalog; it then maps a block name to an existing category table name by
 * trying a fixed sequence of candidates derived from that name. CompOccConn and CompOccConnPt
 * describe a connection between two component pin occurrences, optionally through a cable
 * occurrence.
 */
using Autodesk.Electrical.Database;
using System.Collections.Specialized;

namespace Autodesk.Electrical.Data
{
    internal class BiDwgNameIndexDict
    {
        public BiDwgNameIndexDict()
        {
            Forward = new Indexer(_forward);
            Reverse = new Indexer(_reverse);
        }

        /// <summary>
        /// Writes the forward map first and then the reverse one; OrderedDictionary.Add throws
        /// ArgumentException on a repeated name or a repeated index.
        /// </summary>
        public void Add(string dwgName, int dwgIndex)
        {
            _forward.Add(dwgName, dwgIndex);
            _reverse.Add(dwgIndex, dwgName);
        }

        /// <summary>
        /// Checks only the name side; there is no matching check by index.
        /// </summary>
        public bool ForwardContains(string dwgName)
        {
            return _forward.Contains(dwgName);
        }

        /// <summary>
        /// Forward is meant to be read with a name and Reverse with an index; each Indexer exposes
        /// both key types, but the other key type finds nothing in that map unless it was set
        /// through an indexer.
        /// </summary>
        public Indexer Forward { get; private set; }
        public Indexer Reverse { get; private set; }

        public class Indexer
        {
            #region Constructor
            /// <summary>
            /// Wraps the map without copying it, so reads see every later Add.
            /// </summary>
            public Indexer(OrderedDictionary dictionary)
            {
                _dictionary = dictionary;
            }
            #endregion

            #region Indexers
            /// <summary>
            /// set value with null(default) to clear a particular item
            /// </summary>
            /// <param name="dwgName"></param>
            /// <returns></returns>
            public int this[string dwgName] {
                get { 
                         // Returns -1 when the name is absent, so callers must treat -1 as not
                         // found; the setter writes only this map and does not update the mirrored
                         // entry.
                         return null != _dictionary && _dictionary.Contains(dwgName) ? (int) _dictionary[dwgName]: -1; 
                    }
                set { 
                         if (null != _dictionary) _dictionary[dwgName] = value; 
                    }
            }
            public string this[int dwgIndex] 
            { 
                get 
                { 
                    // The key is cast to object so that OrderedDictionary looks it up by key,
                    // because its int indexer addresses entries by position. Example: with reverse
                    // entries 5 then 2, the positional [0] returns the name for 5, while
                    // [(object)0] finds nothing.
                    return null != _dictionary && _dictionary.Contains(dwgIndex) ? _dictionary[(object)dwgIndex] as string : null; 
                }
                set { 
                         // The cast here also makes the setter add or replace the entry keyed by
                         // dwgIndex, not the entry at that position.
                         if (null != _dictionary) _dictionary[(object)dwgIndex] = value;
                    }
            }
            #endregion

            #region private
            private OrderedDictionary _dictionary;
            #endregion
        }

        #region private
        private OrderedDictionary _forward = new OrderedDictionary();
        private OrderedDictionary _reverse = new OrderedDictionary();
        #endregion 
    }

    /// <summary>
    /// Evaluate the catalog category based on the block name
    /// </summary>    
    internal class CategoryEvaluator
    {
        /// <summary>
        /// Loads the table names once. The alternate catalog is loaded only in Access mode, and
        /// only when its file name differs from the main one ignoring case; otherwise
        /// mAltCatStoreTableNames stays null and is skipped.
        /// </summary>
        public CategoryEvaluator(string catalogDbFileName, string altCatalogDbFileName)
        {
            mCatStoreTableNames = getTableNames(catalogDbFileName);
            if (CatalogStoreFactory.Instance.DbMode == DbStoreMode.AccessMode && 
                string.Compare(catalogDbFileName, altCatalogDbFileName, StringComparison.OrdinalIgnoreCase) != 0)
            {
                mAltCatStoreTableNames = getTableNames(altCatalogDbFileName);
            }
        }
        public string evaluate(string wdBlkName, bool bIsPanel)
        {
            // The main catalog wins; the alternate one is consulted only when the main gives no
            // match or could not be loaded, and null comes back when neither matches.
            string result = null;
            if (mCatStoreTableNames != null)
                result = evaluateOnStore(mCatStoreTableNames, wdBlkName, bIsPanel);
            if (result == null && mAltCatStoreTableNames != null)
                result = evaluateOnStore(mAltCatStoreTableNames, wdBlkName, bIsPanel);

            return result;
        }

        string evaluateOnStore(List<string> catTableNames, string wdBlkName, bool bIsPanel)
        {
            // Upper-cases the name and adds a leading dash for panels; for example, the panel
            // block hpb11 becomes -HPB11, whose partial value is HPB11 and whose exact value is
            // HP.
            string blockName = wdBlkName;
            if (blockName != null)
            {
                blockName = blockName.ToUpper();
                if (bIsPanel)
                {
                    // prepend "-" for panels
                    blockName = "-" + blockName;
                }
            }

            string partialCatalogCategoryValue = null;
            string exactCatalogCategoryValue = null;

            Tuple<string, string> t = getPossibleCatalogCategoryValues(blockName);
            if (t != null)
            {
                partialCatalogCategoryValue = t.Item1;
                exactCatalogCategoryValue = t.Item2;
            }

            string resultCatalogCategoryValueStr = null; // our default return value is a null string

            // now try to see if we can find a existing catalog category name from our possible names
            if (catTableNames != null)
            {
                // Candidates are tried in a fixed order, and the first one found in the table list
                // wins. The order is: the partial value; the partial without a leading H, V,
                // underscore or dash; the whole block name; prefixes of the partial; prefixes and
                // H or dash variants of the block name; and finally the exact value. These lookups
                // ignore case.
                if (!string.IsNullOrEmpty(partialCatalogCategoryValue) &&
                    catTableNames.Contains(partialCatalogCategoryValue, StringComparer.OrdinalIgnoreCase))
                {
                    resultCatalogCategoryValueStr = partialCatalogCategoryValue;
                }
                if (resultCatalogCategoryValueStr == null)
                {
                    // if H01EA2GS --> try 01EA2GS
                    if (!string.IsNullOrEmpty(partialCatalogCategoryValue) && partialCatalogCategoryValue.Length > 1)
                    {
                        var prefixChar = partialCatalogCategoryValue[0];
                        if (prefixChar == 'H' || prefixChar == 'V' || prefixChar == '_' || prefixChar == '-')
                        {
                            var subStr = partialCatalogCategoryValue.Substring(1);
                            if (catTableNames.Contains(subStr, StringComparer.OrdinalIgnoreCase))
                            {
                                resultCatalogCategoryValueStr = subStr;
                            }
                        }
                    }
                }
                if (resultCatalogCategoryValueStr == null && !string.IsNullOrEmpty(blockName))
                {
                    // Skipped when the block name equals the partial value, since that was already
                    // tried.
                    if (string.Compare(blockName, partialCatalogCategoryValue, StringComparison.Ordinal) != 0 &&
                        catTableNames.Contains(blockName, StringComparer.OrdinalIgnoreCase))
                    {
                        resultCatalogCategoryValueStr = blockName;
                    }
                }
                if (resultCatalogCategoryValueStr == null && !string.IsNullOrEmpty(partialCatalogCategoryValue))
                {
                    // The prefix search runs only for partials of 8 or more characters; with a
                    // limit of 7, a 9-character partial tries its first 8 characters and then its
                    // first 7.
                    if (partialCatalogCategoryValue.Length >= 8)
                        resultCatalogCategoryValueStr = getMatchingTableNameFromSubString(catTableNames, partialCatalogCategoryValue, 7);
                }
                if (resultCatalogCategoryValueStr == null && !string.IsNullOrEmpty(blockName))
                {
                    if (string.Compare(blockName, partialCatalogCategoryValue, StringComparison.Ordinal) != 0)
                    {
                        // This search has no length gate, but a block name of 7 characters or
                        // fewer yields no candidates.
                        resultCatalogCategoryValueStr = getMatchingTableNameFromSubString(catTableNames, blockName, 7);
                        // try adding H in front, since this can also be vertical case
                        string prefix = blockName;
                        if (prefix.Length > 2)
                            prefix = prefix.Substring(0, 2);
                        // This Contains uses the default case-sensitive comparer. Adding an H in
                        // front makes the exact value the block name's own first two characters,
                        // so PB11 becomes HPB11 and PB is tried.
                        if (resultCatalogCategoryValueStr == null && !catTableNames.Contains(prefix))
                        {
                            var possibleCatalogCategoryValues2 = getPossibleCatalogCategoryValues("H" + blockName);
                            if (possibleCatalogCategoryValues2 != null)
                            {
                                var exactCatalogCategoryValue2 = possibleCatalogCategoryValues2.Item2;
                                if (!string.IsNullOrEmpty(exactCatalogCategoryValue2) &&
                                    catTableNames.Contains(exactCatalogCategoryValue2, StringComparer.OrdinalIgnoreCase))
                                {
                                    resultCatalogCategoryValueStr = exactCatalogCategoryValue2;
                                }
                            }
                        }
                        if (resultCatalogCategoryValueStr == null)
                        {
                            // try just removing -H or -V prefix and redo
                            if (string.Compare(prefix, "-H", StringComparison.Ordinal) == 0 ||
                                string.Compare(prefix, "-V", StringComparison.Ordinal) == 0 ||
                                string.Compare(prefix, "HH", StringComparison.Ordinal) == 0 ||
                                string.Compare(prefix, "HV", StringComparison.Ordinal) == 0)
                            {
                                // Dropping the first character moves the exact value one place to
                                // the right: -HPB11 becomes HPB11, whose exact value is PB.
                                Tuple<string, string> t2 = getPossibleCatalogCategoryValues(blockName.Substring(1));
                                if (t2 != null)
                                {
                                    string exactCatalogCategoryValue2 = t2.Item2;
                                    if (!string.IsNullOrEmpty(exactCatalogCategoryValue2) &&
                                        catTableNames.Contains(exactCatalogCategoryValue2, StringComparer.OrdinalIgnoreCase))
                                    {
                                        resultCatalogCategoryValueStr = exactCatalogCategoryValue2;
                                    }
                                }
                            }
                        }
                    }
                }
                if (resultCatalogCategoryValueStr == null && !string.IsNullOrEmpty(exactCatalogCategoryValue))
                {
                    // Last resort: the exact value, which is two characters, or PLCIO or TRMS for
                    // those block families.
                    if (catTableNames.Contains(exactCatalogCategoryValue, StringComparer.OrdinalIgnoreCase))
                    {
                        resultCatalogCategoryValueStr = exactCatalogCategoryValue;
                    }
                }
            }
            return resultCatalogCategoryValueStr;
        }

        /// <summary>
        /// Returns null when the file is missing in Access mode, when connect fails, or when
        /// anything throws, because every exception is swallowed; a null list makes evaluate skip
        /// that catalog. Outside Access mode, the name goes to the store factory without a file
        /// check.
        /// </summary>
        List<string> getTableNames(string dbFileName)
        {
            List<string> tableNames = null;
            if (CatalogStoreFactory.Instance.DbMode == DbStoreMode.AccessMode)
            {
                if (string.IsNullOrEmpty(dbFileName) || !File.Exists(dbFileName))
                    return tableNames;
            }
            
            try
            {
                var catStore = CatalogStoreFactory.Instance.CreateCatalogStore(dbFileName);
                if (catStore.DbStore.connect())
                {
                    tableNames = catStore.getCategoryNames().ToList<string>();
                    catStore.DbStore.disconnect();
                }
            }
            catch { }   // ignore exceptions

            return tableNames;
        }
        string getMatchingTableNameFromSubString(List<string> catTableNames, string origStr, int minSubStrLength)
        {
            // try substrings of decreasing size
            if (!string.IsNullOrEmpty(origStr))
            {
                var currLength = origStr.Length;
                // Tests prefixes from one character shorter than the string down to
                // minSubStrLength characters, longest first; the full string itself is never
                // tested.
                while (currLength > minSubStrLength)
                {
                    currLength--;
                    string matchStr = origStr.Substring(0, currLength);
                    if (catTableNames.Contains(matchStr, StringComparer.OrdinalIgnoreCase))
                    {
                        return matchStr;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Always returns a tuple, with empty strings for a null or empty name. Anything from $$
        /// onward is cut off. A PLCIO name at index 0 keeps the whole name as its partial, and one
        /// at index 1 drops its first character; both get the exact value PLCIO. Names with T0, T1
        /// or T_ at index 1 get TRMS. Other names give the name minus its first character as the
        /// partial and characters 1 and 2 as the exact value; for example, VCR1$$2 gives CR1 and
        /// CR.
        /// </summary>
        static Tuple<string, string> getPossibleCatalogCategoryValues(string blockName)
        {
            
            string partialCatalogCategoryValue = string.Empty;
            string exactCatalogCategoryValue = string.Empty;

            if (!string.IsNullOrEmpty(blockName))
            {
                // if has $$ then remove that part
                int pos = blockName.IndexOf("$$", StringComparison.Ordinal);
                if (pos >= 0)
                    blockName = blockName.Substring(0, pos);

                // if it is PLCIO then use it as is
                if (IsSubStringAtPos("PLCIO", blockName, 0))
                {
                    partialCatalogCategoryValue = blockName;
                    exactCatalogCategoryValue = "PLCIO";
                }
                // if it is -PLCIO then remove - char
                else if (IsSubStringAtPos("PLCIO", blockName, 1))
                {
                    partialCatalogCategoryValue = blockName.Substring(1);
                    exactCatalogCategoryValue = "PLCIO";
                }
                // try just the TB part
                else if (IsSubStringAtPos("T0", blockName, 1) ||
                         IsSubStringAtPos("T1", blockName, 1) ||
                         IsSubStringAtPos("T_", blockName, 1))
                {
                    partialCatalogCategoryValue = blockName.Substring(1);
                    exactCatalogCategoryValue = "TRMS";
                }
                else
                {
                    if (blockName.Length >= 2)
                        partialCatalogCategoryValue = blockName.Substring(1);
                    if (blockName.Length >= 3)
                        exactCatalogCategoryValue = blockName.Substring(1, 2);
                }
            }

            return new Tuple<string, string>(partialCatalogCategoryValue, exactCatalogCategoryValue);
        }

        /// <summary>
        /// Compares srcString against tgtString at startPos, ordinally and with case; returns false
        /// when either string is empty or when tgtString is too short.
        /// </summary>
        static bool IsSubStringAtPos(string srcString, string tgtString, int startPos)
        {
            if (!string.IsNullOrEmpty(tgtString) &&
                !string.IsNullOrEmpty(srcString) &&
                tgtString.Length >= (startPos + srcString.Length))
            {
                string str1 = tgtString.Substring(startPos, srcString.Length);
                return (string.Compare(srcString, str1, StringComparison.Ordinal) == 0);
            }
            return false;
        }

        List<string> mCatStoreTableNames;
        List<string> mAltCatStoreTableNames;
    }

    /// <summary>
    /// CableOccId starts as null and stays that way until a caller assigns a cable occurrence.
    /// </summary>
    public class CompOccConn : DataObject
    {
        public CompOccConn(CompOccConnPt connPtStart, CompOccConnPt connPtEnd)
        {
            ConnPtAtStart = connPtStart;
            ConnPtAtEnd = connPtEnd;
            CableOccId = null;
        }
        public CompOccConnPt ConnPtAtStart { get; set; }
        public CompOccConnPt ConnPtAtEnd { get; set; }
        public OccID CableOccId { get; set; }
    }

    public class CompOccConnPt : DataObject
    {
        /// <summary>
        /// Identifies one end of a connection by its component occurrence and pin occurrence; the
        /// constructor leaves Name and Description null.
        /// </summary>
        public CompOccConnPt(OccID compOccId, OccID pinOccId)
        {
            CompOccId = compOccId;
            PinOccId = pinOccId;
        }
        public OccID CompOccId { get; set; }
        public OccID PinOccId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
    }
}
