/*
 * Converts terminal occurrences into TerminalData records grouped by drawing path, covering both
 * schematic terminals and panel terminal-diagram occurrences. The inherited flow runs through the
 * overrides in order. SortCompOccsByType splits the input into the two private collections.
 * IsCreateSchematicData and IsCreatePanelOnlyData then read those collections, and
 * CreateSchematicData or CreatePanelOnlyData builds the record, so sorting must come before the
 * other three. ConvertToPanel skips the sort and builds panel data straight from its argument.
 * Both paths read the per-level TERM, LABEL, PINL and PINR attributes from the Terminal component
 * and finish in CreateMtTerminalData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Electrical.Database;
using Autodesk.Mechatronics.Core;
using System.Collections.Specialized;
using System.Collections.ObjectModel;
using Terminal = Autodesk.Electrical.Database.Terminal;

namespace Autodesk.Electrical.Mechatronics
{
    class DsToMtTermDataConverter : DsToMtCompDataConverter
    {
        /// <summary>
        /// Filled only by SortCompOccsByType and reset to null on each call. A collection stays
        /// null when no occurrence of its type was seen.
        /// </summary>
        private Collection<ComponentOcc> _schTermOccs;
        private Collection<ComponentOcc> _panelTermOccs;

        protected DsToMtTermDataConverter()
            : base(null)
        {
            // no op
        }

        protected DsToMtTermDataConverter(MtDataCacheHelper cache)
            : base(cache)
        {
            // no op
        }

        /// <summary>
        /// Creates a DsToMtTermDataConverter component of Mechatronics.DesignElementData
        /// </summary>
        /// <param name="cache"></param>
        /// <returns></returns>
        public static DsToMtDataConverter CreateInstance(MtDataCacheHelper cache)
        {
            return new DsToMtTermDataConverter(cache);
        }

        /// <summary>
        /// Works on panelComps directly, so it neither depends on nor changes the sorted
        /// collections.
        /// </summary>
        public override bool ConvertToPanel(Collection<ComponentOcc> panelComps,
            ref OrderedDictionary compDataGrpByDwgName)
        {
            return CreateMtPanelTerminalData(panelComps, ref compDataGrpByDwgName);
        }

        //Terminal
        protected override bool IsApplicable(OccType occType)
        {
            // Only schematic terminal and terminal diagram occurrences are handled; every other
            // occurrence type is rejected.
            switch (occType)
            {
                case OccType.SchTerminal:
                case OccType.TerminalDiagram:
                    return true;
                default:
                    break;
            }
            return false;
        }

        /// <summary>
        /// Returns true for any non-empty input even when nothing matched, in which case both
        /// collections stay null. Other occurrence types and null entries are dropped.
        /// </summary>
        protected override bool SortCompOccsByType(Collection<ComponentOcc> compOccs)
        {
            _schTermOccs = null;
            _panelTermOccs = null;
            if (compOccs != null && compOccs.Count > 0)
            {
                foreach (ComponentOcc componentOcc in compOccs)
                {
                    if (null != componentOcc)
                    {
                        switch (componentOcc.OccurrenceType)
                        {
                            // SchTerminal occurrences feed the schematic path and TerminalDiagram
                            // ones feed the panel path. Each collection is created on its first
                            // match.
                            case OccType.SchTerminal:
                                if (null == _schTermOccs)
                                {
                                    _schTermOccs = new Collection<ComponentOcc>();
                                }
                                _schTermOccs.Add(componentOcc);
                                break;

                            case OccType.TerminalDiagram:
                                if (null == _panelTermOccs)
                                {
                                    _panelTermOccs = new Collection<ComponentOcc>();
                                }
                                _panelTermOccs.Add(componentOcc);
                                break;
                        }
                    }
                }

                return true;
            }

            return false;
        }

        protected override bool IsCreateSchematicData()
        {
            if (null != _schTermOccs && 0 < _schTermOccs.Count)
                return true;

            return false;
        }

        /// <summary>
        /// Panel data is produced only when there is no schematic data, so a selection holding both
        /// kinds is handled as schematic.
        /// </summary>
        protected override bool IsCreatePanelOnlyData()
        {
            bool isCreateSch = IsCreateSchematicData();

            if (!isCreateSch && null != _panelTermOccs && 0 < _panelTermOccs.Count)
                return true;

            return false;
        }

        /// <summary>
        /// Returns true regardless of what CreateMtSchTerminalData returns.
        /// </summary>
        protected override bool CreateSchematicData(ref OrderedDictionary compDataGrpByDwgName)
        {
            CreateMtSchTerminalData(_schTermOccs, ref compDataGrpByDwgName);
            return true;
        }

        protected override bool CreatePanelOnlyData(ref OrderedDictionary compDataGrpByDwgName)
        {
            CreateMtPanelTerminalData(_panelTermOccs, ref compDataGrpByDwgName);
            return true;
        }

        /// <summary>
        /// Create terminal data from schematic terminal occurrences
        /// </summary>
        /// <param name="schTerms"></param>
        /// <param name="compDataGrpByDwgName"></param>
        /// <returns></returns>
        private bool CreateMtSchTerminalData(Collection<ComponentOcc> schTerms, ref OrderedDictionary compDataGrpByDwgName)
        {
            // Every non-null element must be a TerminalSchOcc, because the foreach casts each
            // element to that type.
            if (schTerms != null && schTerms.Count > 0)
            {
                TerminalSchOcc schToLevel0 = null;
                int schToLvl0Idx = -1;

                // There may be some occurrences on the same level that have differenc TERM
                // because the TERM value will be re-calculated for each occurrence.
                // In order to keep consistency, we need to pick up terms from the occ on level 0,
                // instead of the one that user selected.
                Dictionary<int, string> schTermsByLvl = new Dictionary<int, string>();
                foreach (TerminalSchOcc schTerm in schTerms)
                {
                    if (null != schTerm)
                    {
                        // Only the first occurrence seen on each positive level is kept.
                        // Duplicates, nulls and non-positive levels are left out of schTermsByLvl,
                        // which makes its count fall short of schTerms.Count. The kept occurrence
                        // with the lowest level index becomes schToLevel0.
                        if (schTerm.LevelIndex > 0 && !schTermsByLvl.ContainsKey(schTerm.LevelIndex))
                        {
                            schTermsByLvl.Add(schTerm.LevelIndex, schTerm.Number);

                            if (schToLvl0Idx < 0 || schTerm.LevelIndex < schToLvl0Idx)
                            {
                                schToLvl0Idx = schTerm.LevelIndex;
                                schToLevel0 = schTerm;
                            }
                        }
                    }
                }

                Collection<TerminalLevelData> mtTermLvlData = null;

                // Support save to primary terminal strip as discrete terms
                if (schTerms.Count == schTermsByLvl.Count && null != schToLevel0)
                {
                    // Reached only when every occurrence sits on its own positive level, for
                    // example three occurrences on levels 1, 2 and 3. Two occurrences on level 1
                    // fall through to the else branch instead.
                    Terminal term = schToLevel0.Component as Terminal;

                    if (null != term)
                    {
                        int termLevelCount = term.LevelCount;

                        // A terminal with zero levels gets no level list here and ends up in the
                        // single-level fallback below.
                        if (0 < termLevelCount)
                        {
                            Collection<TerminalLevelData> termLvlData = new Collection<TerminalLevelData>();
                            bool getTermLvlData = true;
                            for (int i = 1; i <= termLevelCount; i++)  // Level index starting from 1
                            {
                                TermLevel termLevel = term[i];

                                if (null != termLevel)
                                {
                                    TerminalLevelData level = new TerminalLevelData();
                                    string number = null;
                                    // A selected occurrence's Number wins for its level, and
                                    // unselected levels take the TERM attribute. So with levels 1
                                    // and 3 selected on a three-level terminal, only level 2 reads
                                    // TERM.
                                    if (schTermsByLvl.ContainsKey(i))
                                        number = schTermsByLvl[i];
                                    else
                                        number = termLevel.Attributes["TERM"] as string;

                                    // Get other attributes from term level on level 0
                                    string label = termLevel.Attributes["LABEL"] as string;
                                    string internalPinName = termLevel.Attributes["PINL"] as string;
                                    string externalPinName = termLevel.Attributes["PINR"] as string;
                                    level.SetAttributeValue(TerminalLevelData.NUMBER, number);
                                    level.SetAttributeValue(TerminalLevelData.LABEL, label);
                                    level.SetAttributeValue(TerminalLevelData.INTERNALPINNAME, internalPinName);
                                    level.SetAttributeValue(TerminalLevelData.EXTERNALPINNAME, externalPinName);
                                    termLvlData.Add(level);
                                }
                                else
                                {
                                    // One missing level discards all levels collected so far, and
                                    // the record falls back to the single-level data built below.
                                    getTermLvlData = false;
                                    break;
                                }
                            }

                            if (getTermLvlData)
                                mtTermLvlData = termLvlData;
                        }
                    }
                }
                // If there are unselected terminals in primary strip, or just need to save to terminal block,
                // we need to use selected occurrence only.
                else if(0 < schTerms.Count && null != schTerms[0])
                {
                    // Otherwise only the first occurrence is used. The as-cast gives null for
                    // anything that is not a TerminalSchOcc, and in that case nothing is written.
                    schToLevel0 = schTerms[0] as TerminalSchOcc;
                }

                if (null != schToLevel0)
                {
                    // The single-level fallback uses the occurrence's own Number. It covers a
                    // missing Terminal component, zero levels, a missing level and the
                    // first-occurrence branch.
                    if (null == mtTermLvlData)
                    {
                        mtTermLvlData = new Collection<TerminalLevelData>();
                        TerminalLevelData level = new TerminalLevelData();
                        level.SetAttributeValue(TerminalLevelData.NUMBER, schToLevel0.Number);
                        mtTermLvlData.Add(level);
                    }

                    // The record is keyed by the drawing path of schToLevel0. If
                    // AddMtCompDataToDict reports failure, the method returns false and nothing is
                    // cached.
                    TerminalData mtCompData = CreateMtTerminalData(schToLevel0, mtTermLvlData);
                    if (null != mtCompData &&
                        AddMtCompDataToDict(ref compDataGrpByDwgName, schToLevel0.ID.DrawingPath, mtCompData))
                    {
                        // The cache is updated only after the record has been added, and it is
                        // linked to all the passed occurrences, not just schToLevel0.
                        CacheCompData(mtCompData, schTerms);
                        return true;
                    }
                }
            }

            return false;
        }

        private bool CreateMtPanelTerminalData(Collection<ComponentOcc> panelTerms,
            ref OrderedDictionary compDataGrpByDwgName)
        {
            // Every non-null element must be a TerminalPanelOcc, because the foreach casts each
            // element to that type.
            if (null != panelTerms)
            {
                TerminalPanelOcc panelToLevel0 = null;

                //For block terminal strip,
                //  we want to write out only selected occs
                foreach (TerminalPanelOcc tpo in panelTerms)
                {
                    if (null != tpo)
                    {
                        Terminal term = tpo.Component as Terminal;
                        if (null != term)
                        {
                            // Only CATEGORY "1" or "3" qualifies. There is no break, so the last
                            // qualifying occurrence in the list is the one used.
                            string category = term.Attributes["CATEGORY"] as string;
                            if (!string.IsNullOrEmpty(category))
                            {
                                //only write out primary terminals, and auxiliary terminals
                                if (string.Compare(category, "1") == 0 || string.Compare(category, "3") == 0)
                                {
                                    //still need to use the selected occ
                                    panelToLevel0 = tpo;
                                }
                            }
                        }
                    }
                }

                // When no occurrence has category 1 or 3, including when the list is empty,
                // nothing is written and false is returned.
                if (null != panelToLevel0)
                {
                    Terminal term = panelToLevel0.Component as Terminal;

                    Collection<TerminalLevelData> mtTermLvlData = null;

                    //For terminal block, user may select occurrence on any level. We need to know all levels.
                    //Note: This may not cover all cases, but should be ok for blocks.
                    if (null != term)
                    {
                        int termLevelCount = term.LevelCount;

                        if (0 < termLevelCount)
                        {
                            Collection<TerminalLevelData> termLvlData = new Collection<TerminalLevelData>();
                            bool getTermLvlData = true;
                            // Level indexes run from 1 to LevelCount inclusive, the same range the
                            // schematic path uses.
                            for (int i = 1; i <= termLevelCount; i++)  // Level index starting from 1
                            {
                                TermLevel termLevel = term[i];

                                if (null != termLevel)
                                {
                                    TerminalLevelData level = new TerminalLevelData();
                                    // Unlike the schematic path, every level number comes from the
                                    // TERM attribute, because the selected occurrence's level is
                                    // not known here.
                                    string number = termLevel.Attributes["TERM"] as string;
                                    
                                    // Get other attributes from term level on level 0
                                    string label = termLevel.Attributes["LABEL"] as string;
                                    string internalPinName = termLevel.Attributes["PINL"] as string;
                                    string externalPinName = termLevel.Attributes["PINR"] as string;
                                    level.SetAttributeValue(TerminalLevelData.NUMBER, number);
                                    level.SetAttributeValue(TerminalLevelData.LABEL, label);
                                    level.SetAttributeValue(TerminalLevelData.INTERNALPINNAME, internalPinName);
                                    level.SetAttributeValue(TerminalLevelData.EXTERNALPINNAME, externalPinName);
                                    termLvlData.Add(level);
                                }
                                else
                                {
                                    getTermLvlData = false;
                                    break;
                                }
                            }

                            if (getTermLvlData)
                                mtTermLvlData = termLvlData;
                        }

                        // An accessory with no level data keeps a null LevelData. Any other
                        // terminal gets one level numbered from the occurrence.
                        if (null == mtTermLvlData && !term.IsAccessory)
                        {
                            mtTermLvlData = new Collection<TerminalLevelData>();
                            TerminalLevelData level = new TerminalLevelData();
                            level.SetAttributeValue(TerminalLevelData.NUMBER, panelToLevel0.Number);
                            mtTermLvlData.Add(level);
                        }

                        // This path makes no cache update, unlike CreateMtSchTerminalData.
                        TerminalData mtCompData = CreateMtTerminalData(panelToLevel0, mtTermLvlData);
                        if (null != mtCompData &&
                            AddMtCompDataToDict(ref compDataGrpByDwgName, panelToLevel0.ID.DrawingPath, mtCompData))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns null when termOcc is null or when its component is not a Terminal.
        /// </summary>
        private TerminalData CreateMtTerminalData(TerminalOcc termOcc, Collection<TerminalLevelData> termLevelData)
        {
            if (null != termOcc)
            {
                Terminal term = termOcc.Component as Terminal;
                if (null != term)
                {
                    // Occurrence values are populated before the catalog attributes from
                    // term.Attributes. The level data passed in is attached as is and may be null.
                    TerminalData mtCompData = new TerminalData();

                    // Populate data from occurrence
                    PopulateMtComponentDataFromOcc(termOcc, mtCompData);

                    // Populate data from catalog tables
                    PopulateMtComponentDataFromAttDict(term.Attributes, mtCompData);

                    mtCompData.LevelData = termLevelData;
                    // Accessories also carry the occurrence Number as ACCESSORYNAME.
                    if (term.IsAccessory)
                        mtCompData.SetAttributeValue(TerminalData.ACCESSORYNAME, termOcc.Number);

                    return mtCompData;
                }
            }

            return null;
        }
    }
}
