/*
 * Static helpers that the project data accessors use to turn table values into domain objects and
 * back, and to write drawing renames. Code strings from the tables (category letters, parent/child
 * digits, signal letters) map to enum values by exact match, and the reverse helpers return null
 * for anything unmapped. A group of dictionary helpers builds terminal maps keyed by link term and
 * occurrence lists keyed by component tag. assignTermToTermOccs and overwriteTermInSchTermOccs
 * then attach the shared Terminal objects to occurrences, so the maps must be filled before those
 * calls. The update helpers build WHERE, SET and UPDATE text through the DataStore's QueryBuilder
 * and run it as one non-query.
 */
using Autodesk.Electrical.Database;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Data;
using System.Linq;

namespace Autodesk.Electrical.Data
{
    static class DBProjectDataHelper
    {
        // PDMC USE CASE
        // This method returns true for all occ types except cable occs
        public static bool isPinApplicable(OccGenericType occGenType)
        {
            // Note: this is used to stop column CATTYPE from coming into play.
            // Note: See implementation of isCablePoorMansRuleApplicable/tryMakeAttribute.
            // For Cable via Project-Merge, we are pulling CATTYPE from the merge project.
            // The cable is effectively masquerading as a pin.
            if (occGenType == OccGenericType.Cable)
                return false;
            else
                return true;
        }

        /// <summary>
        /// Matching is ordinal and case-sensitive. "P" gives PLCIO, but "p", an empty string, null
        /// or any other code such as "D" gives Unknown.
        /// </summary>
        public static OccGenericType getGenericTypeGivenComponentCategory(string inCompCategory)
        {
            OccGenericType eGenType = OccGenericType.Unknown;
            if (!string.IsNullOrEmpty(inCompCategory))
            {
                if (string.Compare(inCompCategory, "P" /*Component_Category.kPLCIO*/, StringComparison.Ordinal) == 0)
                    eGenType = OccGenericType.PLCIO;
                else if (string.Compare(inCompCategory, "2" /*Component_Category.kParaConnector*/, StringComparison.Ordinal) == 0)
                    eGenType = OccGenericType.ParaConnector;
                else if (string.Compare(inCompCategory, "J" /*Component_Category.kBasicConnector*/, StringComparison.Ordinal) == 0)
                    eGenType = OccGenericType.BasicConnector;
                else if (string.Compare(inCompCategory, "C", StringComparison.Ordinal) == 0)
                    eGenType = OccGenericType.Cable;
            }
            return eGenType;
        }

        /// <summary>
        /// This follows int.TryParse rules. parseInt("12") is 12, while parseInt("12a"),
        /// parseInt(null) or an out-of-range "99999999999" give iDefault, which is -1 unless
        /// passed.
        /// </summary>
        public static int parseInt(string sValue, int iDefault = -1)
        {
            int outValue;
            if (!int.TryParse(sValue, out outValue))
                outValue = iDefault;

            return outValue;
        }

        /// <summary>
        /// Appends to columnSelect each attribute name that is not blank, not already present and
        /// not in filterAttributeNames. Repeats within attributeNames are added once, because each
        /// add is seen by the next Contains check. Example: ["TAG1", "TAG1", " ",
        /// "*catalogcategory"] with an empty columnSelect yields ["TAG1", "WDBLKNAM"] and sets the
        /// flag. The flag stays false when either collection is null.
        /// </summary>
        public static void PopulateColumnSelect(Collection<string> attributeNames, ref Collection<string> columnSelect, Collection<string> filterAttributeNames, out bool bIncCatalogCategoryAtt)
        {
            bIncCatalogCategoryAtt = false;
            if ((null != attributeNames) && (null != columnSelect))
            {
                foreach (string attName in attributeNames)
                {
                    if (!string.IsNullOrWhiteSpace(attName) && !columnSelect.Contains(attName))
                    {
                        if (null == filterAttributeNames || !filterAttributeNames.Contains(attName))
                        {
                            // The pseudo attribute is matched ignoring case, unlike the
                            // case-sensitive Contains checks above. It is replaced by the block
                            // name column rather than being selected itself.
                            if (string.Compare(attName, "*CATALOGCATEGORY", StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                bIncCatalogCategoryAtt = true;
                                columnSelect.Add("WDBLKNAM"); // Otherwise this component will not show up in result.
                            }
                            else
                            {
                                columnSelect.Add(attName);
                            }
                        }
                    }
                }
            }
        }
        #region Make Component
        /// <summary>
        /// Copies only CAT, ASSYCODE and MFG. The DataRow indexer throws if the row's table lacks
        /// any of these columns, and a DBNull value becomes an empty string through ToString.
        /// </summary>
        public static Component makeComponent(DataRow dr)
        {
            if (null != dr)
            {
                Component comp = new Component();
                comp.Attributes["CAT"] = dr["CAT"].ToString();
                comp.Attributes["ASSYCODE"] = dr["ASSYCODE"].ToString();
                comp.Attributes["MFG"] = dr["MFG"].ToString();

                return comp;
            }
            return null;
        }
        #endregion

        #region Overwrite Sch Terminal Comp in Accessors
        /// <summary>
        /// Applies the collection overload to each dictionary value, silently skipping values that
        /// are not a Collection&lt;T&gt; for this T. Returns true whenever the dictionary is
        /// non-null, whatever each collection's own result.
        /// </summary>
        public static bool overwriteTermInSchTermOccs<T>(OrderedDictionary compOccsDict) where T : ComponentOcc
        {
            // Looping in compOccsDict
            if (null != compOccsDict)
            {
                System.Collections.IDictionaryEnumerator it = compOccsDict.GetEnumerator();
                if (null != it)
                {
                    while (it.MoveNext())
                    {
                        Collection<T> cmpOccs = it.Value as Collection<T>;
                        if (null != cmpOccs)
                        {
                            DBProjectDataHelper.overwriteTermInSchTermOccs<T>(cmpOccs);
                        }
                    }
                }

                return true;
            }

            return false;
        }

        // Worker to take care of components in Occ collection.
        public static bool overwriteTermInSchTermOccs<T>(Collection<T> compOccs) where T : ComponentOcc
        {
            // The source is the first PanelTerminal occurrence that is a TerminalPanelOcc. Its
            // Terminal gets level 1's TERM filled from the panel number when empty, and that same
            // Terminal instance is then assigned to every SchematicTerminal occurrence, so edits
            // made through one occurrence are seen by all. Without a panel occurrence nothing
            // changes, yet a non-null collection still returns true.
            if (null != compOccs)
            {
                // Look for Panel-Term occ & try to overwrite.
                TerminalPanelOcc panelOccs = compOccs.Where(occTyp => OccType.PanelTerminal == occTyp.OccurrenceType).OfType<TerminalPanelOcc>().FirstOrDefault();
                if (null != panelOccs)
                {
                    Terminal termBlock = panelOccs.Component as Terminal;
                    if (null != termBlock)
                    {
                        // This is the level the Terminal indexer returns for 1. A null result
                        // skips only the TERM fill, not the reassignment below.
                        TermLevel firstLevel = termBlock[1];
                        if (null != firstLevel && string.IsNullOrEmpty(firstLevel.Attributes["TERM"] as string))
                            firstLevel.Attributes["TERM"] = panelOccs.Number;

                        T[] schTermOccs = compOccs.Where(occTyp => OccType.SchematicTerminal == occTyp.OccurrenceType).ToArray();
                        foreach (T schTerm in schTermOccs)
                        {
                            TerminalSchOcc schOccs = schTerm as TerminalSchOcc;
                            if (null != schOccs)
                                schOccs.Component = termBlock;
                        }
                    }
                }

                return true;
            }

            return false;
        }
        #endregion

        /// <summary>
        /// Attributes are replaced wholesale, not merged, so a second call for the same link term
        /// discards the first set. An existing null entry stays null. Returns false only for a null
        /// map, an empty link term or null attributes.
        /// </summary>
        public static bool addTermAttributesToDict(Dictionary<string, Terminal> terminalMap, string linkTerm, OrderedDictionary attributes)
        {
            if (null != terminalMap && !string.IsNullOrEmpty(linkTerm) && null != attributes)
            {
                if (terminalMap.ContainsKey(linkTerm))
                {
                    Terminal termBlk = terminalMap[linkTerm];
                    if (null != termBlk)
                        termBlk.Attributes = attributes;
                }
                else
                {
                    Terminal termBlk = new Terminal();
                    termBlk.Attributes = attributes;
                    terminalMap.Add(linkTerm, termBlk);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Worker to create a map of related components.
        /// </summary>
        /// <param name="dict">Key:LinkTerm (i.e. Name of Component), Value: Assigned ComponentOccurrence [Collection<ComponentOccurrence>]</param>
        /// <param name="compTag">Component Tag for a Terminal (i.e. TermName)</param>
        /// <param name="compOcc">Component Occurrence (i.e. Pin, Connector, Device)</param>
        /// <returns>bool</returns>
        public static bool appendCompOccToDict(OrderedDictionary dict, ComponentTag compTag, ComponentOcc compOcc)
        {
            // Occurrences are grouped under their tag. OrderedDictionary finds keys through
            // ComponentTag's Equals and GetHashCode and keeps tags in first-insertion order. If
            // the stored value is not a Collection<ComponentOcc>, nothing is added and false is
            // returned.
            if (null != dict && null != compTag && null != compOcc)
            {
                if (dict.Contains(compTag))
                {
                    Collection<ComponentOcc> value = dict[compTag] as Collection<ComponentOcc>;
                    if (null != value)
                    {
                        value.Add(compOcc);
                        return true;
                    }
                }
                else
                {
                    Collection<ComponentOcc> value = new Collection<ComponentOcc>();
                    value.Add(compOcc);
                    dict[compTag] = value; // Update
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Level numbers must be positive. The first data stored for a level wins and later data
        /// for that level is ignored, though the call still returns true. Example: adding level 2
        /// twice for "TB1" keeps the first TermLevel. An unseen link term gets a new Terminal.
        /// </summary>
        public static bool appendTermLevelDataToDict(Dictionary<string, Terminal> terminalMap, string linkTerm, int termLevel, TermLevel termLevelData)
        {
            if (null != terminalMap && !string.IsNullOrEmpty(linkTerm) && termLevel > 0 && null != termLevelData)
            {
                if (terminalMap.ContainsKey(linkTerm))
                {
                    Terminal termBlk = terminalMap[linkTerm];
                    if (null != termBlk && null != termBlk.Levels)
                    {
                        if (!termBlk.Levels.ContainsKey(termLevel)) // Insert termLevelData as it is not yet avlbl
                            termBlk.Levels.Add(termLevel, termLevelData);
                    }
                }
                else
                {
                    Terminal termBlk = new Terminal();
                    if (null != termBlk.Levels)
                        termBlk.Levels.Add(termLevel, termLevelData);

                    terminalMap.Add(linkTerm, termBlk);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Every element must be a TerminalOcc or null, because the foreach casts each element and
        /// otherwise throws InvalidCastException. Occurrences whose tag is not a TerminalTag, has
        /// an empty LinkTerm or has no map entry keep their current Component.
        /// </summary>
        public static bool assignTermToTermOccs(Collection<ComponentOcc> terminalOccs, Dictionary<string, Terminal> terminalMap)
        {
            // Map terminal blocks to their TerminalOccurrences
            if (null != terminalOccs && null != terminalMap)
            {
                foreach (TerminalOcc to in terminalOccs)
                {
                    if (null != to)
                    {
                        TerminalTag tag = to.Tag as TerminalTag;
                        if (null != tag && !string.IsNullOrEmpty(tag.LinkTerm) && terminalMap.ContainsKey(tag.LinkTerm))
                        {
                            Terminal tb = terminalMap[tag.LinkTerm];
                            if (null != tb)
                                to.Component = tb;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// "1" maps to GenericParent and "2" to GenericChild, and the reverse helper below returns
        /// the same strings, so a round trip preserves them. Any other value reads as Unknown, and
        /// Unknown writes as null.
        /// </summary>
        public static OccType getCompOccTypeFromPar1Chld2Value(string par1Chld2)
        {
            if (par1Chld2 == "1")
                return OccType.GenericParent;
            else if (par1Chld2 == "2")
                return OccType.GenericChild;

            return OccType.Unknown;
        }

        public static string getPar1Chld2ValueFromCompOccType(OccType occType)
        {
            if (occType == OccType.GenericParent)
                return "1";
            else if (occType == OccType.GenericChild)
                return "2";
            else
                return null;
        }

        /// <summary>
        /// Single letters map both ways: S Source, D Destination, A SourceStandalone, B
        /// DestinationStandalone. Comparison is exact, so "s" reads as Unknown.
        /// </summary>
        public static OccType getCompOccTypeFromSignalTypeValue(string signalType)
        {
            if (signalType == "S")
                return OccType.Source;
            else if (signalType == "D")
                return OccType.Destination;
            else if (signalType == "A")
                return OccType.SourceStandalone;
            else if (signalType == "B")
                return OccType.DestinationStandalone;

            return OccType.Unknown;
        }

        public static string getSignalTypeValueFromCompOccType(OccType occType)
        {
            if (occType == OccType.Source)
                return "S";
            else if (occType == OccType.Destination)
                return "D";
            else if (occType == OccType.SourceStandalone)
                return "A";
            else if (occType == OccType.DestinationStandalone)
                return "B";
            else
                return null;
        }

        /// <summary>
        /// Updates the drawings in PDS_DWGINDEX table.
        /// </summary>
        /// <param name="dwgIndex">index of the drawing to be replaced.</param>
        /// <param name="newDwgId">Drawing ID of the drawing to be replaced to.</param>
        /// <param name="data">The data store to do this operation in.</param>
        public static bool updateDrawingDwgName(int dwgIndex, DrawingID newDwgId, DataStore data)
        {
            // The index is passed as a string condition on DWGIDX, the PDS_DWGINDEX key spelling.
            // A blank WHERE clause returns false before any update, so the statement never runs
            // without a filter.
            var condition = new Collection<Tuple<string, string, CompareOperator>>();
            condition.Add(new Tuple<string, string, CompareOperator>("DWGIDX", dwgIndex.ToString(), CompareOperator.In));
            var dwgIDXEqClause = data.QueryBuilder.BuildQueryWhereExpression(null, condition, WhereUnionOp.And);
            if (string.IsNullOrWhiteSpace(dwgIDXEqClause))
                return false;

            var setFields = new System.Collections.Specialized.OrderedDictionary();
            // PDS_DWGINDEX stores DrawingPath, whereas FILETIME in the next method stores the
            // GetLispDrawingPath form.
            setFields.Add(DBProjectDataConstants.PDSDwgIndexColumnDwgName, newDwgId.DrawingPath);     // new dwgname
            var setClause = data.QueryBuilder.BuildQuerySetExpression(setFields);

            string updQuery = data.QueryBuilder.BuildUpdateQuery(DBProjectDataConstants.TablePDSDwgIndex, setClause, dwgIDXEqClause);
            return data.executeNonQuery(updQuery);
        }

        /// <summary>
        /// Updates the drawings in FILETIME table.
        /// </summary>
        /// <param name="dwgIndex">index of the drawing to be replaced.</param>
        /// <param name="newDwgId">Drawing ID of the drawing to be replaced to.</param>
        /// <param name="data">The data store to do this operation in.</param>
        public static bool updateFileTimeDwgName(int dwgIndex, DrawingID newDwgId, DataStore data)
        {
            // FILETIME keys rows by DWGIX with an Equal condition. The result is whatever
            // executeNonQuery reports.
            var condition = new Collection<Tuple<string, string, CompareOperator>>();
            condition.Add(new Tuple<string, string, CompareOperator>(DBProjectDataConstants.FileTimeColumnDwgIndex, dwgIndex.ToString(), CompareOperator.Equal));
            var dwgIDXEqClause = data.QueryBuilder.BuildQueryWhereExpression(null, condition, WhereUnionOp.And);
            if (string.IsNullOrWhiteSpace(dwgIDXEqClause))
                return false;

            var setFields = new OrderedDictionary();
            setFields.Add(DBProjectDataConstants.FileTimeColumnDwgName, 
                newDwgId.GetLispDrawingPath());     // new dwgname
            var setClause = data.QueryBuilder.BuildQuerySetExpression(setFields);

            string updQuery = data.QueryBuilder.BuildUpdateQuery(DBProjectDataConstants.TableFileTime, setClause, dwgIDXEqClause);
            return data.executeNonQuery(updQuery);
        }

        /// <summary>
        /// Each enum value becomes a column once if at least one data object has that property, in
        /// Enum.GetValues order. Example: for an enum {A, B, C} where one object has A and another
        /// has C, parameters describes A and C. Each object then gets a two-value row read by
        /// GetPropertyValue for A and C, including for the property it lacks. dataObjects is
        /// enumerated once per enum value and once more, so it needs to be a re-enumerable
        /// sequence.
        /// </summary>
        public static void ExtractParametersFromDataObjects<T>(
            IEnumerable<DataObject<T>> dataObjects,
            out List<(string, DataType, int)> parameters,
            out List<List<string>> data)
            where T : Enum
        {
            var keys = new List<T>();
            parameters = new List<(string, DataType, int)>();
            data = new List<List<string>>();

            foreach (var key in Enum.GetValues(typeof(T)))
            {
                foreach (var component in dataObjects)
                {
                    if (component.ContainsProperty((T)key))
                    {
                        parameters.Add((
                            DataObject<T>.GetPropertyName((T)key),
                            DataObject<T>.GetPropertyType((T)key),
                            DataObject<T>.GetPropertyTypeSize((T)key)));

                        keys.Add((T)key);
                        // Breaking at the first object that has the property adds each key only
                        // once.
                        break;
                    }
                }
            }

            // Row values line up by position with parameters because both follow the keys list.
            foreach (DataObject<T> component in dataObjects)
            {
                var dataValues = new List<string>();
                foreach (var k in keys)
                {
                    dataValues.Add(component.GetPropertyValue(k));
                }
                data.Add(dataValues);
            }
        }
    }
}
