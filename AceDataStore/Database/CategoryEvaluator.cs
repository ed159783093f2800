using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;


namespace Autodesk.Electrical.Database
{
    /// <summary>
    /// This is a copy of ECatComponentUtils.evaluateCategory
    /// </summary>
    class CategoryEvaluator
    {
        private List<string> mCatStoreTableNames;
        private List<string> mAltCatStoreTableNames;

        // constructor
        public CategoryEvaluator(string catalogDbFileName, string altCatalogDbFileName)
        {
            // get the category/table names from the catalog store if they exist
            mCatStoreTableNames = getTableNames(catalogDbFileName);
            // The alternate store is read only in Access mode and only when its file differs from
            // the primary, ignoring case. In SQL Server mode, only the primary is searched.
            if (CatalogStoreFactory.Instance.DbMode == DbStoreMode.AccessMode && string.Compare(catalogDbFileName, altCatalogDbFileName, StringComparison.OrdinalIgnoreCase) != 0)
            {
                mAltCatStoreTableNames = getTableNames(altCatalogDbFileName);
            }
        }

         /// <summary>
        /// Returns name of list of component(s) catalog file to search in.
        /// If a list could not be found, returns null. 
        /// </summary>
        /// <param name="wdBlkName"></param>
        /// <param name="bIsPanel"></param>
        /// <returns></returns>
        public string evaluate(string wdBlkName, bool bIsPanel)
        {
            string catTableName = null;

            // process the primary catalog store
            if (mCatStoreTableNames != null)
            {
                catTableName = evaluateOnStore(mCatStoreTableNames, wdBlkName, bIsPanel);
            }

            // process the alternate catalog is no table found in the primary
            if ((catTableName == null) && (mAltCatStoreTableNames != null))
            {
                catTableName = evaluateOnStore(mAltCatStoreTableNames, wdBlkName, bIsPanel);
            }
            return catTableName;
        }

        private string evaluateOnStore(List<string> catTableNames, string wdBlkName, bool bIsPanel)
        {
            // Matching works on the upper-cased name, and a panel name gets a leading '-', e.g.
            // panel "htb1" becomes "-HTB1".
            string lookupStr = wdBlkName;
            if (lookupStr != null)
            {
                lookupStr = lookupStr.ToUpper();
                if (bIsPanel)
                    lookupStr = "-" + lookupStr;
            }

            // Get category and subcategory values based on the block name.
            string lookupStrCat = null;
            string lookupStrSubcat = null;
            // For "HTB1" this gives category "TB1" and subcategory "TB". A name starting with
            // "PLCIO" keeps its full text as the category.
            var lookupStrCatSubcat = getPossibleCatalogCategoryValues(lookupStr);
            if (lookupStrCatSubcat != null)
            {
                lookupStrCat = lookupStrCatSubcat.Item1;
                lookupStrSubcat = lookupStrCatSubcat.Item2;
            }

            string checkStr = null;

            if (catTableNames != null)
            {
                // Check for known prefix/suffix cases, such as "HTB1", by first
                // checking for an exact match in the component library.
                // Do this before stripping off the first character to return "TB1"
                // which is much more likely to match a lot of things in the library.

                // 1. Check for lookupStrCat (simple terminal keyword) 
                if (!string.IsNullOrEmpty(lookupStrCat))
                {
                    if (catTableNames.Contains(lookupStrCat, StringComparer.OrdinalIgnoreCase))
                    {
                        checkStr = lookupStrCat;
                    }
                }

                // 2. Check for additional vertical and horizontal identifiers (VTB1)
                if ((checkStr == null) && !string.IsNullOrEmpty(lookupStrCat) && lookupStrCat.Length > 1)
                {
                    // Drops one more leading character, e.g. panel "-VTB1" has category "VTB1",
                    // which is tried as "TB1".
                    if (lookupStrCat[0] == 'H' || lookupStrCat[0] == 'V' || lookupStrCat[0] == '_' || lookupStrCat[0] == '-')
                    {
                        string strippedName = lookupStrCat.Substring(1); // Strip off 'H', 'V' or '_'
                        if (catTableNames.Contains(strippedName, StringComparer.OrdinalIgnoreCase))
                        {
                            checkStr = strippedName;
                        }
                    }
                }


                // 3. Check entire name for match but only if case is different
                if ( (checkStr == null) && !string.IsNullOrEmpty(lookupStr))
                {
                    // Skipped when the whole name equals the category, e.g. a name starting with
                    // "PLCIO", because step 1 already tried it.
                    if (string.Compare(lookupStr, lookupStrCat, StringComparison.Ordinal) != 0)
                    {
                        if (catTableNames.Contains(lookupStr, StringComparer.OrdinalIgnoreCase))
                        {
                            checkStr = lookupStr;
                        }
                    }
                }


                // 4. If the category is more than a given minimum length, try progressively removing one
                //    letter at a time, until the substring is found in the catalog list
                if ( (checkStr == null) && !string.IsNullOrEmpty(lookupStrCat) && lookupStrCat.Length >= 8)
                {
                    // Tries prefixes of the category from one character shorter down to 7
                    // characters. The full category was already tried in step 1.
                    checkStr = getMatchingTableNameFromSubString(catTableNames, lookupStrCat, 7);
                }


                // 4. If the distinct lookup string is more than a given minimum length, try progressively removing one
                //    letter at a time, until the substring is found in the catalog list
                if ((checkStr == null) && !string.IsNullOrEmpty(lookupStr))
                {
                    if (string.Compare(lookupStr, lookupStrCat, StringComparison.Ordinal) != 0)
                    {
                        // A name of 8 characters or fewer tries no prefix here, since the helper
                        // never tests the full string.
                        checkStr = getMatchingTableNameFromSubString(catTableNames, lookupStr, 7);

                        // get match for the first 2 letters if present
                        string lookupStr2 = lookupStr;
                        // The first two characters, or the whole name when it is shorter.
                        if (lookupStr2.Length > 2)
                            lookupStr2 = lookupStr2.Substring(0, 2);

                        if ((checkStr == null) && !catTableNames.Contains(lookupStr2))
                        {
                            // Prefixing "H" makes the subcategory the first two characters of the
                            // name itself, e.g. "TB1" gives "TB".
                            var wdBlkCatSubCat = getPossibleCatalogCategoryValues("H" + lookupStr);
                            if (wdBlkCatSubCat != null)
                            {
                                var wdBlkSubcat = wdBlkCatSubCat.Item2;
                                if (!string.IsNullOrEmpty(wdBlkSubcat) && catTableNames.Contains(wdBlkSubcat, StringComparer.OrdinalIgnoreCase))
                                {
                                    checkStr = wdBlkSubcat;
                                }
                            }
                        }
                        if (checkStr == null)
                        {
                            if (string.Compare(lookupStr2, "-H", StringComparison.Ordinal) == 0 || string.Compare(lookupStr2, "-V", StringComparison.Ordinal) == 0
                             || string.Compare(lookupStr2, "HH", StringComparison.Ordinal) == 0 || string.Compare(lookupStr2, "HV", StringComparison.Ordinal) == 0)
                            {
                                // For names starting "-H", "-V", "HH" or "HV", one character is
                                // dropped so that the subcategory comes from the third and fourth
                                // characters, e.g. "-HTB1" gives "TB".
                                var wdBlkCatSubCat = getPossibleCatalogCategoryValues(lookupStr.Substring(1));
                                if (wdBlkCatSubCat != null)
                                {
                                    var wdBlkSubcat = wdBlkCatSubCat.Item2;
                                    if (!string.IsNullOrEmpty(wdBlkSubcat) && catTableNames.Contains(wdBlkSubcat, StringComparer.OrdinalIgnoreCase))
                                    {
                                        checkStr = wdBlkSubcat;
                                    }
                                }
                            }
                        }
                    }
                }

                // 5. Check subcategory
                if ((checkStr == null) && !string.IsNullOrEmpty(lookupStrSubcat))
                {
                    // Last resort: the two characters after the first, e.g. "HTB1" gives "TB".
                    if (catTableNames.Contains(lookupStrSubcat, StringComparer.OrdinalIgnoreCase))
                    {
                        checkStr = lookupStrSubcat;
                    }
                }
            }

            return checkStr;
        }

        // Gets the category/table names of the catalog store
        private List<string> getTableNames(string dbFileName)
        {
            List<string> tableNames = null;

            if (CatalogStoreFactory.Instance.DbMode == DbStoreMode.AccessMode)
            {
                // In Access mode a missing file returns null, and evaluate then skips that store.
                // In SQL Server mode the text is used as a connection string.
                if (string.IsNullOrEmpty(dbFileName) || !File.Exists(dbFileName))
                {
                    return tableNames;
                }
            }
            try
            {
                ICatalogStore catStore = CatalogStoreFactory.Instance.CreateCatalogStore(dbFileName);
                if (catStore.DbStore.connect())
                {
                    tableNames = catStore.getCategoryNames().ToList();
                    catStore.DbStore.disconnect();
                }
            }
            catch { }

            return tableNames;
        }


        // for substrings such as AIPLC1, HAIPLC1, TB1, HTB1, HTB1P
        private string getMatchingTableNameFromSubString(List<string> catTableNames, string origStr, int minSubStrLength)
        {
            if (!string.IsNullOrEmpty(origStr))
            {
                // subtract one letter from the matching substring at the end using [0, n-1] letters.
                // Letters at the end are more unique then the ones in the beginning
                int substrLength = origStr.Length;
                // Tests lengths Length-1 down to minSubStrLength, e.g. 9 characters with minimum 7
                // tests lengths 8 and 7.
                while (substrLength > minSubStrLength)
                {
                    // subtract one letter from substring
                    substrLength -= 1;

                    // get substring
                    string checkStr = origStr.Substring(0, substrLength);

                    // If the element is in the component list, set the value
                    if (catTableNames.Contains(checkStr, StringComparer.OrdinalIgnoreCase))
                    {
                        return checkStr;
                    }
                }
            }

            return null;
        }

        // based on evaluateCategory
        private static Tuple<string, string> getPossibleCatalogCategoryValues(string blockName)
        {
            string catValue = string.Empty;
            string subCatValue = string.Empty;
            if (!string.IsNullOrEmpty(blockName))
            {
                // Text from "$$" onward plays no part in the category.
                int attTagExtPos = blockName.IndexOf("$$", StringComparison.Ordinal);
                if (attTagExtPos >= 0)
                    blockName = blockName.Substring(0, attTagExtPos);

                // Accommodate 3P catalog block names like PLCIO and HPLCIO
                if (IsSubStringAtPos("PLCIO", blockName, 0))
                {
                    catValue = blockName;
                    subCatValue = "PLCIO";
                }
                else if (IsSubStringAtPos("PLCIO", blockName, 1))
                {
                    catValue = blockName.Substring(1);
                    subCatValue = "PLCIO";
                }
                else if (IsSubStringAtPos("T0", blockName, 1) || IsSubStringAtPos("T1", blockName, 1) || IsSubStringAtPos("T_", blockName, 1))
                {
                    // accommodate terminals from Czech Republic that use 'T0', 'T1', 'T_' for 3P terminal blocks
                    catValue = blockName.Substring(1);
                    subCatValue = "TRMS";
                }
                else
                {
                    // A one-character name leaves the category empty. A name of fewer than three
                    // characters leaves the subcategory empty.
                    if (blockName.Length >= 2)
                        catValue = blockName.Substring(1);

                    if (blockName.Length >= 3)
                        subCatValue = blockName.Substring(1, 2);
                }
            }
             // Never null. Both values stay empty for a null or empty name.
             return new Tuple<string, string>(catValue, subCatValue);
        }

        private static bool IsSubStringAtPos(string srcString, string tgtString, int startPos)
        {
            if (!string.IsNullOrEmpty(tgtString) && !string.IsNullOrEmpty(srcString))
            {
                // Returns false when the target is too short, instead of letting Substring throw.
                if (tgtString.Length >= startPos + srcString.Length)
                {
                    string subString = tgtString.Substring(startPos, srcString.Length);
                    return (string.Compare(srcString, subString, StringComparison.Ordinal) == 0);
                }
            }
            return false;
        }
    }
}
