/*
 * Reads component, terminal, signal, connection and drawing data from a project database and turns
 * it into occurrence objects for the IProjectStoreOps interface. Every query is assembled by
 * QueryBuilder and run through the inherited execQuery. Schematic reads use COMP and TERMS, panel
 * reads use PNLCOMP and PNLTERM, and most are joined to PDS_DWGINDEX for drawing names.
 * Occurrences are grouped by tag in OrderedDictionary instances, and in IEC mode tags take each
 * drawing's IEC_INST and IEC_LOC as a base. Drawing name/index pairs, wire types and drawing
 * properties are cached in fields on first use while mCacheMode is set.
 */
namespace Autodesk.Electrical.Database
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.Data;
    using System.Linq;

    /// <summary>
    /// Holds three lazily filled caches and an optional CategoryEvaluator. Each method here that
    /// runs a query tests both the execQuery result and the row count, so a failed query and an
    /// empty result are handled the same way, as no data.
    /// </summary>
    internal class AccessDbProjectStore : AccessDbStore, IProjectStoreOps
    {
        /// <summary>
        /// Maps a boxed int drawing index to an OrderedDictionary of property name to value. A
        /// drawing's entry starts as the first batch read from WD_M, and later batches are merged
        /// into it, so an entry only grows while the store lives.
        /// </summary>
        private OrderedDictionary mDrawingPropertiesCache;
        /// <summary>
        /// Maps WireTypeId (a drawing index plus a layer name) to WireTypeData. The whole WIRETYPE
        /// table is read in one query the first time getWireType runs and is not reloaded
        /// afterwards.
        /// </summary>
        private OrderedDictionary mWireTypeCache;
        /// <summary>
        /// Two-way drawing name/index map, read whole from PDS_DWGINDEX on the first cached lookup.
        /// getDrawingIndex reads its Forward side and getDrawingName reads its Reverse side.
        /// </summary>
        private BiDwgNameIndexDict mDrawingNameIndexCache;
        /// <summary>
        /// Null until initCategoryEvaluator runs. While it is null, a requested *CATALOGCATEGORY
        /// attribute is still added, but with a null value.
        /// </summary>
        private CategoryEvaluator mCategoryEval;
        /// <summary>
        /// Only its MultiBOM flag is read in this class, in getRelatedSchComponentOccs, where it
        /// decides whether each related occurrence gets a catalog Component.
        /// </summary>
        private ProjectStoreOpMode mOpMode;
        /// <summary>
        /// Gates the three caches. When set, getDrawingIndex, getDrawingName and
        /// getDrawingProperties answer from the caches; otherwise they query or defer to the
        /// uncached helpers. getWireType has no uncached path and returns null when this is off.
        /// </summary>
        private bool mCacheMode = true;
        private string mCatalogDbPath = string.Empty;

        internal AccessDbProjectStore(string dbFileName) : base(dbFileName, null, true) { }

        /// <summary>
        /// Read at lookup time, so a changed value affects only lookups made after the change.
        /// </summary>
        public ProjectStoreOpMode OpMode
        {
            get { return this.mOpMode; }
            set { this.mOpMode = value; }
        }

        /// <summary>
        /// Runs up to three independent lookups, chosen by the flags in occType, and appends
        /// everything to one collection in this order: components sharing the tag, signals sharing
        /// the signal code, then terminals at the same terminal level. Each branch first resolves
        /// something about compOccId (its tag, its signal code or its terminal level tag) and is
        /// skipped when that fails. An unknown occurrence therefore yields an empty collection,
        /// never null.
        /// </summary>
        public Collection<ComponentOcc> getRelatedComponentOccs(OccType occType, OccID compOccId, bool isPinInfoRequired, bool includeSelf = false, Collection<string> attributeNames = null)
        {
            Collection<ComponentOcc> relatedCompOccs = new Collection<ComponentOcc>();

            // IsProjectInIECMode queries PDS_SETTINGS on every call because project settings are
            // not cached. The flag is read once here and passed down, so every tag built during
            // this call uses the same mode.
            bool bIECMode = this.IsProjectInIECMode();

            if (occType.HasFlag(OccType.GenericPanel) || occType.HasFlag(OccType.GenericParent) || occType.HasFlag(OccType.GenericChild))
            {
                // Tries COMP first and falls back to PNLCOMP, so a handle present in both tables
                // resolves to the schematic tag.
                ComponentTag tag = this.getComponentTag(bIECMode, compOccId);
                if (tag != null)
                {
                    this.getRelatedComponentOccs(bIECMode, occType, compOccId, tag, isPinInfoRequired, includeSelf, attributeNames, relatedCompOccs);
                }
            }

            if (occType.HasFlag(OccType.Source) || occType.HasFlag(OccType.Destination) || occType.HasFlag(OccType.SourceStandalone) || occType.HasFlag(OccType.DestinationStandalone))
            {
                // A DBNull SIGCODE comes back as an empty string and passes this null test.
                // getRelatedSignals then rejects it with its own IsNullOrEmpty check and adds
                // nothing.
                string signalCode = this.getSignalCode(compOccId);
                if (signalCode != null)
                {
                    this.getRelatedSignals(occType, compOccId, signalCode, includeSelf, relatedCompOccs);
                }
            }

            if (occType.HasFlag(OccType.SchematicTerminal) || occType.HasFlag(OccType.PanelTerminal))
            {
                // The terminal branch builds its own terminal level tag from TERMS or PNLTERM, so
                // it does not depend on the component tag resolved above.
                this.getRelatedTerminalOccs(bIECMode, occType, compOccId, includeSelf, relatedCompOccs);
            }

            return relatedCompOccs;

        }

        /// <summary>
        /// Reads the drawing list with a fresh join of PDS_DWGINDEX and FILETIME; the name/index
        /// cache is neither read nor filled here.
        /// </summary>
        public Collection<Drawing> getAllDrawings()
        {
            return this.getAllDrawingsByQuery();
        }

        /// <summary>
        /// Reads PDS_DWGINDEX directly on every call, bypassing mDrawingNameIndexCache. Rows with a
        /// non-positive index or an empty name are dropped, and when two rows share an index the
        /// first one read is kept. For example, rows (3, A.dwg), (3, B.dwg) and (0, C.dwg) give {3:
        /// A.dwg}.
        /// </summary>
        public Dictionary<int, string> getAllDrawingNames()
        {
            Dictionary<int, string> dwgDict = new Dictionary<int, string>();

            Collection<string> colSelect = new Collection<string>();
            colSelect.Add("DWGIDX");
            colSelect.Add("DWGNAME");

            string query = QueryBuilder.BuildBasicSelectQuery("PDS_DWGINDEX", colSelect);
            if (!string.IsNullOrWhiteSpace(query))
            {
                DataTable dt = null;
                if (this.execQuery(query, ref dt) && dt.Rows.Count > 0)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        // The unboxing cast needs DWGIDX to hold an int; a DBNull or a differently
                        // typed number throws InvalidCastException instead of being skipped.
                        int dwgIx = (int)dr["DWGIDX"];

                        string dwgName = dr["DWGNAME"].ToString();

                        if (dwgIx > 0 && !string.IsNullOrEmpty(dwgName) && !dwgDict.ContainsKey(dwgIx))
                        {
                            dwgDict.Add(dwgIx, dwgName);
                        }
                    }
                }
            }

            return dwgDict;
        }

        /// <summary>
        /// Fills compOccs with lists of occurrences keyed by tag for a single drawing. The result
        /// is true in every case. For an unknown drawing the dictionary is left as passed in, or
        /// empty when it is created here. Existing entries in a supplied dictionary are kept, and
        /// new occurrences with an equal tag are appended to their lists.
        /// </summary>
        public bool getComponentOccs(
            DrawingID dwgId,
            OccType occType,
            bool bIsPinInfoRequired,
            Collection<string> attributeNames,
            ref OrderedDictionary compOccs)
        {
            if (compOccs == null)
            {
                compOccs = new OrderedDictionary();
            }

            // getDrawingIndex yields 0 or -1 for an unknown drawing, depending on the path it
            // takes, so the test is for a positive index rather than for one particular sentinel
            // value.
            int dwgIndex = this.getDrawingIndex(dwgId);
            if (dwgIndex > 0)
            {
                bool bIECMode = this.IsProjectInIECMode();

                // The schematic read runs before the panel and terminal reads, so in each tag
                // group the schematic occurrences come first in the list.
                if (occType.HasFlag(OccType.GenericParent) || occType.HasFlag(OccType.GenericChild))
                {
                    this.getSchComponentOccs(bIECMode, dwgId, occType, bIsPinInfoRequired, attributeNames, compOccs);
                }

                if (occType.HasFlag(OccType.GenericPanel))
                {
                    this.getPanelComponentOccs(bIECMode, dwgId, attributeNames, compOccs);
                }

                if (occType.HasFlag(OccType.SchematicTerminal))
                {
                    this.getSchTerminalOccs(bIECMode, dwgId, attributeNames, compOccs);
                }

                if (occType.HasFlag(OccType.PanelTerminal))
                {
                    this.getPanelTerminalOccs(bIECMode, dwgId, attributeNames, compOccs);
                }

                // Must run after all four fills. It links schematic terminal occurrences to the
                // Terminal held by a panel terminal occurrence in the same tag group, and that
                // Terminal exists only once both kinds are in the dictionary. T must be
                // ComponentOcc because appendCompOccToDict stores Collection<ComponentOcc>; any
                // other T would make each 'as Collection<T>' cast yield null, and nothing would
                // change.
                this.overwriteTermInSchTermOccs<ComponentOcc>(compOccs);
            }

            return true;

        }

        /// <summary>
        /// Turns each WFRM2ALL row into one CompOccConn appended to conns. It returns false without
        /// touching conns when attributeNames is null or empty, or when the query finds no rows;
        /// conns is created only once rows exist. Drawing names for both ends and for the cable
        /// come from the name/index map. Wire colour and size come from the wire type cache, keyed
        /// by the first end's drawing index and its WLAY1 layer.
        /// </summary>
        public bool getComponentOccConns(Collection<string> attributeNames, ref Collection<CompOccConn> conns)
        {
            if (attributeNames != null && attributeNames.Count > 0)
            {
                Collection<string> colSelect = new Collection<string>();
                // These columns are always read. A requested attribute name that repeats one of
                // them, or is blank, is not added to the select list a second time.
                colSelect.Add("DWGIX1");
                colSelect.Add("DWGIX2");
                colSelect.Add("NAMHDL1");
                colSelect.Add("NAMHDL2");
                colSelect.Add("XTERMHDL1");
                colSelect.Add("XTERMHDL2");
                colSelect.Add("WLAY1");
                colSelect.Add("PIN1");
                colSelect.Add("PIN2");
                colSelect.Add("TERMDESC1");
                colSelect.Add("TERMDESC2");
                colSelect.Add("CBL_DWGIX");
                colSelect.Add("CBL_HDL");

                if (attributeNames != null)
                {
                    foreach (string attName in attributeNames)
                    {
                        if (!string.IsNullOrWhiteSpace(attName) && !colSelect.Contains(attName))
                        {
                            colSelect.Add(attName);
                        }

                    }
                }

                string query = QueryBuilder.BuildBasicSelectQuery("WFRM2ALL", colSelect);
                if (!string.IsNullOrWhiteSpace(query))
                {
                    DataTable dt = null;
                    if (this.execQuery(query, ref dt) && dt.Rows.Count > 0)
                    {
                        System.GC.Collect();

                        if (conns == null)
                        {
                            conns = new Collection<CompOccConn>();
                        }

                        foreach (DataRow dr in dt.Rows)
                        {
                            string dwgIx1Str = dr["DWGIX1"].ToString();
                            string dwgIx2Str = dr["DWGIX2"].ToString();
                            // parseInt returns -1 for a blank or non-numeric index. getDrawingName
                            // then returns null, so that end gets no OccID.
                            int dwgIx1 = this.parseInt(dwgIx1Str);
                            int dwgIx2 = this.parseInt(dwgIx2Str);

                            string dwgName1 = this.getDrawingName(dwgIx1);
                            string dwgName2 = this.getDrawingName(dwgIx2);

                            OccID occId1 = null;
                            OccID occId2 = null;

                            string comHandle1 = dr["NAMHDL1"].ToString();
                            string comHandle2 = dr["NAMHDL2"].ToString();
                            // An end's OccID is built only when both its drawing name and its
                            // NAMHDL handle are present; otherwise the connection point carries a
                            // null ID. XTERMHDL follows the same rule independently, so a point
                            // can have a terminal ID without a component ID.
                            if (!string.IsNullOrEmpty(dwgName1) && !string.IsNullOrEmpty(comHandle1))
                            {
                                occId1 = new OccID(dwgName1, comHandle1, dwgIx1);
                            }
                            if (!string.IsNullOrEmpty(dwgName2) && !string.IsNullOrEmpty(comHandle2))
                            {
                                occId2 = new OccID(dwgName2, comHandle2, dwgIx2);
                            }

                            string xTermHdl1 = dr["XTERMHDL1"].ToString();
                            string xTermHdl2 = dr["XTERMHDL2"].ToString();
                            OccID xtermId1 = null;
                            OccID xtermId2 = null;
                            if (!string.IsNullOrEmpty(dwgName1) && !string.IsNullOrEmpty(xTermHdl1))
                            {
                                xtermId1 = new OccID(dwgName1, xTermHdl1, dwgIx1);
                            }
                            if (!string.IsNullOrEmpty(dwgName2) && !string.IsNullOrEmpty(xTermHdl2))
                            {
                                xtermId2 = new OccID(dwgName2, xTermHdl2, dwgIx2);
                            }

                            CompOccConnPt pt1 = new CompOccConnPt(occId1, xtermId1);
                            CompOccConnPt pt2 = new CompOccConnPt(occId2, xtermId2);

                            string pin1 = dr["PIN1"].ToString();
                            string pin2 = dr["PIN2"].ToString();
                            string desc1 = dr["TERMDESC1"].ToString();
                            string desc2 = dr["TERMDESC2"].ToString();
                            // PIN and TERMDESC are applied only when non-empty, so an empty or
                            // DBNull column leaves the point's Name or Description as
                            // CompOccConnPt set them.
                            if (!string.IsNullOrEmpty(pin1))
                            {
                                pt1.Name = pin1;
                            }
                            if (!string.IsNullOrEmpty(pin2))
                            {
                                pt2.Name = pin2;
                            }
                            if (!string.IsNullOrEmpty(desc1))
                            {
                                pt1.Description = desc1;
                            }
                            if (!string.IsNullOrEmpty(desc2))
                            {
                                pt2.Description = desc2;
                            }

                            CompOccConn conn = new CompOccConn(pt1, pt2);

                            string cblDwgIxStr = dr["CBL_DWGIX"].ToString();
                            string cblHdl = dr["CBL_HDL"].ToString();
                            // A cable reference is attached only for a positive CBL_DWGIX together
                            // with a handle. For example, CBL_DWGIX '7' and CBL_HDL '2A4' give an
                            // OccID with drawing 7's name, handle 2A4 and index 7.
                            int cblDwgIx = this.parseInt(cblDwgIxStr);
                            string cblDwgName = this.getDrawingName(cblDwgIx);
                            if (cblDwgIx > 0 && !string.IsNullOrEmpty(cblHdl))
                            {
                                conn.CableOccId = new OccID(cblDwgName, cblHdl, cblDwgIx);
                            }

                            // Every requested attribute is copied. 'as string' turns DBNull, or a
                            // column that is not text, into null. Empty names are skipped.
                            foreach (string attName in attributeNames)
                            {
                                if (!string.IsNullOrEmpty(attName))
                                {
                                    conn.Attributes.Add(attName, dr[attName] as string);
                                }
                            }

                            {
                                // Always populate WLAY1 as attribute
                                string wireLayerStr = dr["WLAY1"].ToString();
                                if (!string.IsNullOrEmpty(wireLayerStr))
                                {
                                    // Assigned by key rather than added, so this also works when
                                    // attributeNames already asked for WLAY1.
                                    conn.Attributes["WLAY1"] = wireLayerStr;
                                }

                                if (dwgIx1 > 0 && !string.IsNullOrEmpty(wireLayerStr))
                                {
                                    // The key pairs the first end's drawing index with its layer
                                    // name. A pair absent from WIRETYPE returns null, and then
                                    // neither WIRECOLOR nor WIRESIZE is set. Values written here
                                    // are assigned after the requested columns, so they end up as
                                    // the value of any same-named attribute.
                                    WireTypeData wireTypeData = this.getWireType(new WireTypeId(dwgIx1, wireLayerStr));
                                    if (wireTypeData != null)
                                    {
                                        if (!string.IsNullOrEmpty(wireTypeData.Color))
                                        {
                                            conn.Attributes["WIRECOLOR"] = wireTypeData.Color;
                                        }
                                        if (!string.IsNullOrEmpty(wireTypeData.Gauge))
                                        {
                                            conn.Attributes["WIRESIZE"] = wireTypeData.Gauge;
                                        }
                                    }
                                }
                            }

                            conns.Add(conn);
                        }

                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Reads SETTING/VALUE pairs from PDS_SETTINGS for the given names, in row order. It
        /// returns null rather than an empty dictionary when nothing matches, so callers test for
        /// null. A SETTING returned twice makes OrderedDictionary.Add throw ArgumentException.
        /// Nothing is cached; each call queries.
        /// </summary>
        public OrderedDictionary getProjectProperties(Collection<string> propertyNames)
        {
            Collection<string> colSelect = new Collection<string>();
            colSelect.Add("SETTING");
            colSelect.Add("VALUE");

            Collection<Tuple<string, string, CompareOperator>> whereValues = new Collection<Tuple<string, string, CompareOperator>>();
            // The IN list is built by getCommaSeparatedWhereVals; a null or empty name collection
            // makes the value here null.
            whereValues.Add(new Tuple<string, string, CompareOperator>("SETTING", this.getCommaSeparatedWhereVals(propertyNames), CompareOperator.In));

            string query = QueryBuilder.BuildBasicSelectQuery("PDS_SETTINGS", colSelect, whereValues);
            if (!string.IsNullOrWhiteSpace(query))
            {
                DataTable dt = null;
                if (this.execQuery(query, ref dt) && dt.Rows.Count > 0)
                {
                    OrderedDictionary projProps = new OrderedDictionary();

                    foreach (DataRow dr in dt.Rows)
                    {
                        string propName = dr["SETTING"].ToString();
                        string propVal = dr["VALUE"].ToString();

                        projProps.Add(propName, propVal);
                    }

                    return projProps;
                }
            }

            return null;
        }

        /// <summary>
        /// Resolves the path to an index and then uses the cached property lookup. An unknown
        /// drawing or null names give null. The dictionary returned can hold fewer names than were
        /// requested when WD_M lacks some of them.
        /// </summary>
        public OrderedDictionary getDrawingProperties(DrawingID dwgId, Collection<string> propertyNames)
        {
            int dwgIndex = this.getDrawingIndex(dwgId);
            if (dwgIndex > 0 && propertyNames != null)
            {
                return this.getDrawingProperties(dwgIndex, propertyNames);
            }

            return null;
        }

        /// <summary>
        /// Replaces any previous evaluator. Catalog categories resolved afterwards use the new
        /// catalog files, while values already stored in attribute dictionaries stay as they were.
        /// </summary>
        public void initCategoryEvaluator(string catalogDbFileName, string altCatalogDbFileName)
        {
            this.mCategoryEval = new CategoryEvaluator(catalogDbFileName, altCatalogDbFileName);
        }

        #region Private Methods

        /// <summary>
        /// IEC mode is on only when the IECmode setting exists and is exactly the string '1'. A
        /// missing setting, an empty value, or any other text such as 'true' or ' 1' counts as off.
        /// </summary>
        private bool IsProjectInIECMode()
        {
            Collection<string> propVars = new Collection<string>();
            propVars.Add("IECmode");

            OrderedDictionary propValues = this.getProjectProperties(propVars);
            if (propValues != null)
            {
                string iecMode = propValues["IECmode"] as string;
                if (!string.IsNullOrWhiteSpace(iecMode) && iecMode == "1")
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Schematic first, panel second. Returns null only when the handle matches neither a COMP
        /// row nor a parent/child PNLCOMP row in that drawing.
        /// </summary>
        private ComponentTag getComponentTag(bool bIECMode, OccID compOccId)
        {
            if (compOccId != null)
            {
                ComponentTag compTag = this.getSchComponentTag(bIECMode, compOccId);
                if (compTag != null)
                {
                    return compTag;
                }

                return this.getPanelComponentTag(bIECMode, compOccId);
            }

            return null;
        }

        /// <summary>
        /// Finds the occurrence's own COMP row by drawing name and handle, and builds its tag from
        /// that row's TAGNAME, INST and LOC. When several rows match, only the first one returned
        /// is used.
        /// </summary>
        private ComponentTag getSchComponentTag(bool bIECMode, OccID compOccId)
        {
            if (compOccId != null)
            {
                Collection<string> colSelect = new Collection<string>();
                colSelect.Add("TAGNAME");
                colSelect.Add("INST");
                colSelect.Add("LOC");

                Collection<Tuple<string, string, CompareOperator>> dwgWhereClauses = new Collection<Tuple<string, string, CompareOperator>>();
                // The drawing-name condition is passed as the PDS_DWGINDEX where list and the
                // handle condition as the COMP where list; DWGIDX and DWGIX are passed as the key
                // columns that link them.
                dwgWhereClauses.Add(new Tuple<string, string, CompareOperator>("DWGNAME", QueryBuilder.GetQuotedValue(compOccId.DrawingPath, false), CompareOperator.In));

                Collection<Tuple<string, string, CompareOperator>> relWhereClauses = new Collection<Tuple<string, string, CompareOperator>>();
                relWhereClauses.Add(new Tuple<string, string, CompareOperator>("HDL", QueryBuilder.GetQuotedValue(compOccId.EntityHandle, false), CompareOperator.In));

                string query = QueryBuilder.BuildJoinQuery(
                    "PDS_DWGINDEX",
                    "COMP",
                    null,
                    colSelect,
                    "DWGIDX",
                    "DWGIX",
                    null,
                    "VAL({0})",
                    dwgWhereClauses,
                    relWhereClauses);
                if (!string.IsNullOrWhiteSpace(query))
                {
                    DataTable dt = null;
                    if (this.execQuery(query, ref dt) && dt.Rows.Count > 0)
                    {
                        string compTag = dt.Rows[0]["TAGNAME"].ToString();
                        string compInst = dt.Rows[0]["INST"].ToString();
                        string compLoc = dt.Rows[0]["LOC"].ToString();
                        return this.getComponentTag(bIECMode, compOccId.DrawingPath, compInst, compLoc, compTag);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Same lookup against PNLCOMP, restricted to PAR1_CHLD2 values '1' and '2', the two values
        /// that getCompOccTypeFromPar1Chld2Value maps to GenericParent and GenericChild.
        /// </summary>
        private ComponentTag getPanelComponentTag(bool bIECMode, OccID compOccId)
        {
            if (compOccId != null)
            {
                Collection<string> colSelect = new Collection<string>();
                colSelect.Add("TAGNAME");
                colSelect.Add("INST");
                colSelect.Add("LOC");

                Collection<Tuple<string, string, CompareOperator>> dwgWhereClauses = new Collection<Tuple<string, string, CompareOperator>>();
                dwgWhereClauses.Add(new Tuple<string, string, CompareOperator>("DWGNAME", QueryBuilder.GetQuotedValue(compOccId.DrawingPath, false), CompareOperator.In));

                Collection<Tuple<string, string, CompareOperator>> relWhereClauses = new Collection<Tuple<string, string, CompareOperator>>();
                relWhereClauses.Add(new Tuple<string, string, CompareOperator>("HDL", QueryBuilder.GetQuotedValue(compOccId.EntityHandle, false), CompareOperator.In));

                Collection<string> par1chld2Vals = new Collection<string>();
                par1chld2Vals.Add("1");
                par1chld2Vals.Add("2");
                relWhereClauses.Add(new Tuple<string, string, CompareOperator>("PAR1_CHLD2", this.getCommaSeparatedWhereVals(par1chld2Vals), CompareOperator.In));

                string query = QueryBuilder.BuildJoinQuery(
                    "PDS_DWGINDEX",
                    "PNLCOMP",
                    null,
                    colSelect,
                    "DWGIDX",
                    "DWGIX",
                    null,
                    "VAL({0})",
                    dwgWhereClauses,
                    relWhereClauses);
                if (!string.IsNullOrWhiteSpace(query))
                {
                    DataTable dt = null;
                    if (this.execQuery(query, ref dt) && dt.Rows.Count > 0)
                    {
                        string compTag = dt.Rows[0]["TAGNAME"].ToString();
                        string compInst = dt.Rows[0]["INST"].ToString();
                        string compLoc = dt.Rows[0]["LOC"].ToString();
                        return this.getComponentTag(bIECMode, compOccId.DrawingPath, compInst, compLoc, compTag);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Only Cable occurrences are denied pins; every other generic type, Unknown included, gets
        /// a pin lookup.
        /// </summary>
        private bool isPinApplicable(OccGenericType occGenType)
        {
            if (occGenType == OccGenericType.Cable)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Maps a CATEGORY code by exact, case-sensitive comparison: 'P' gives PLCIO, '2' gives
        /// ParaConnector, 'J' gives BasicConnector and 'C' gives Cable. Anything else, including
        /// 'p', 'PC' or an empty value, stays Unknown, which still allows pins.
        /// </summary>
        private OccGenericType getGenericTypeGivenComponentCategory(string inCompCategory)
        {
            OccGenericType retOccGenType = OccGenericType.Unknown;

            if (!string.IsNullOrEmpty(inCompCategory))
            {
                if (string.Compare(inCompCategory, "P", StringComparison.Ordinal) == 0)
                {
                    retOccGenType = OccGenericType.PLCIO;
                }
                else if (string.Compare(inCompCategory, "2", StringComparison.Ordinal) == 0)
                {
                    retOccGenType = OccGenericType.ParaConnector;
                }
                else if (string.Compare(inCompCategory, "J", StringComparison.Ordinal) == 0)
                {
                    retOccGenType = OccGenericType.BasicConnector;
                }
                else if (string.Compare(inCompCategory, "C", StringComparison.Ordinal) == 0)
                {
                    retOccGenType = OccGenericType.Cable;
                }
            }

            return retOccGenType;
        }

        /// <summary>
        /// Dispatches to the schematic and panel searches; both can run in one call and append to
        /// the same collection. The result is true in every case and does not say whether anything
        /// was found.
        /// </summary>
        private bool getRelatedComponentOccs(bool bIECMode, OccType occType, OccID compOccId, ComponentTag tag,
            bool isPinInfoRequired, bool includeSelf, Collection<string> attributeNames, Collection<ComponentOcc> compOccs)
        {
            if (occType.HasFlag(OccType.GenericParent) || occType.HasFlag(OccType.GenericChild))
            {
                this.getRelatedSchComponentOccs(
                    bIECMode,
                    occType,
                    compOccId,
                    tag,
                    isPinInfoRequired,
                    includeSelf,
                    attributeNames,
                    compOccs);
            }

            if (occType.HasFlag(OccType.GenericPanel))
            {
                this.getRelatedPanelComponentOccs(bIECMode, compOccId, tag, includeSelf, attributeNames, compOccs);
            }

            return true;

        }

        /// <summary>
        /// Finds schematic occurrences, across all drawings, whose full tag equals tag. The SQL
        /// narrows only by TAGNAME, PAR1_CHLD2 and WDTYPE. Each row's tag is then rebuilt from that
        /// row's drawing and compared, so a row with the same TAGNAME but a different resulting tag
        /// is dropped. Returns true whenever the query had rows, even if every row was filtered
        /// out.
        /// </summary>
        private bool getRelatedSchComponentOccs(bool bIECMode, OccType occType, OccID compOccId, ComponentTag tag,
            bool isPinInfoRequired, bool includeSelf, Collection<string> attributeNames, Collection<ComponentOcc> compOccs)
        {
            if (compOccId != null && tag != null && compOccs != null)
            {
                // Only the parent/child flags drive this query. For example, GenericChild|Source
                // masks to GenericChild, whose single value '2' is quoted into the PAR1_CHLD2 IN
                // list.
                OccType filteredOccType = occType & (OccType.GenericParent | OccType.GenericChild);
                Component multiBOMComponent = null;
                if (this.OpMode.HasFlag(ProjectStoreOpMode.MultiBOM))
                {
                    // Read once per call and shared: each occurrence added below gets this same
                    // Component object, or null when MultiBOM is off or no matching '301' row
                    // exists.
                    multiBOMComponent = this.getComponent(bIECMode, new DrawingID(compOccId.DrawingPath), tag);
                }

                string par1Chld2Value = this.getCommaSeparatedWhereVals(filteredOccType);

                Collection<string> colKeys = new Collection<string>();
                colKeys.Add("DWGNAME");

                Collection<string> colSelect = new Collection<string>();
                colSelect.Add("DWGIX");
                colSelect.Add("PAR1_CHLD2");
                colSelect.Add("TAGNAME");
                colSelect.Add("HDL");
                colSelect.Add("REF");
                colSelect.Add("CONTACT");
                colSelect.Add("INST");
                colSelect.Add("LOC");
                colSelect.Add("CATEGORY");

                bool bIncCatalogCategoryAtt;
                // Can add WDBLKNAM in place of *CATALOGCATEGORY; the out flag later tells
                // PopulateComponentOccAttributeValues to evaluate that column instead of reading a
                // column of that name.
                PopulateColumnSelect(attributeNames, ref colSelect, null, out bIncCatalogCategoryAtt);

                Collection<Tuple<string, string, CompareOperator>> relWhereClauses = new Collection<Tuple<string, string, CompareOperator>>();
                relWhereClauses.Add(new Tuple<string, string, CompareOperator>("TAGNAME", QueryBuilder.GetQuotedValue(tag.Tag, true), CompareOperator.In));
                relWhereClauses.Add(new Tuple<string, string, CompareOperator>("PAR1_CHLD2", par1Chld2Value, CompareOperator.In));
                relWhereClauses.Add(new Tuple<string, string, CompareOperator>("WDTYPE", null, CompareOperator.Equal));

                string query = QueryBuilder.BuildJoinQuery("PDS_DWGINDEX", "COMP", colKeys, colSelect,
                    "DWGIDX", "DWGIX", null, "VAL({0})", null, relWhereClauses);
                if (!string.IsNullOrWhiteSpace(query))
                {
                    DataTable dt = null;
                    if (this.execQuery(query, ref dt) && dt.Rows.Count > 0)
                    {
                        foreach (DataRow dr in dt.Rows)
                        {
                            // In IEC mode this reads the IEC_INST and IEC_LOC of the row's own
                            // drawing, so rows from different drawings can produce different tags
                            // for the same INST and LOC text.
                            ComponentTag relCompTag = this.getComponentTag(bIECMode, dr["DWGNAME"].ToString(), dr["INST"].ToString(),
                                dr["LOC"].ToString(), dr["TAGNAME"].ToString());
                            if (tag.Equals(relCompTag))
                            {
                                OccID relCompOccId = new OccID(dr["DWGNAME"].ToString(), dr["HDL"].ToString(),
                                    this.parseInt(dr["DWGIX"].ToString(), -1));

                                // Self is recognised through OccID.Equals, so a row is skipped
                                // only when the OccID rebuilt from it equals the one passed in.
                                if (!includeSelf && compOccId.Equals(relCompOccId))
                                {
                                    // ignore self
                                    continue;
                                }

                                string par1Chld2 = dr["PAR1_CHLD2"].ToString();
                                OccType relCompOccType = this.getCompOccTypeFromPar1Chld2Value(par1Chld2);

                                if (relCompOccType == OccType.Unknown)
                                {
                                    // ignore as can't determine occ type
                                    continue;
                                }

                                Collection<string> colSelectDwgAttrs = new Collection<string>();
                                colSelectDwgAttrs.Add("SHEET");
                                colSelectDwgAttrs.Add("SHEETDWGNAME");
                                colSelectDwgAttrs.Add("IEC_INST");
                                colSelectDwgAttrs.Add("IEC_LOC");
                                colSelectDwgAttrs.Add("IEC_PROJ");
                                // Sheet and IEC values come through the per-drawing property
                                // cache. When all five names exist for a drawing, its first
                                // occurrence costs one WD_M query and later occurrences on that
                                // drawing cost none.
                                OrderedDictionary propValues = this.getDrawingProperties(new DrawingID(relCompOccId.DrawingPath), colSelectDwgAttrs);
                                string sheet = null;
                                string sheetDwgName = null;
                                string iecInst = null;
                                string iecLoc = null;
                                string iecProj = null;
                                if (propValues != null)
                                {
                                    sheet = propValues["SHEET"] as string;
                                    sheetDwgName = propValues["SHEETDWGNAME"] as string;
                                    iecInst = propValues["IEC_INST"] as string;
                                    iecLoc = propValues["IEC_LOC"] as string;
                                    iecProj = propValues["IEC_PROJ"] as string;
                                }

                                string refStr = dr["REF"].ToString();
                                string contactStr = dr["CONTACT"].ToString();

                                ComponentOcc relCompOcc = new ComponentOcc(relCompOccType, relCompOccId);
                                relCompOcc.Tag = relCompTag;
                                relCompOcc.OccurrenceGenericType = this.getGenericTypeGivenComponentCategory(dr["CATEGORY"].ToString());
                                OrderedDictionary relCompAtt = relCompOcc.Attributes;
                                // REF and CONTACT are added before the requested attributes, so a
                                // request for either keeps these values instead of adding a
                                // duplicate key.
                                relCompAtt.Add("REF", refStr);
                                relCompAtt.Add("CONTACT", contactStr);
                                this.PopulateComponentOccAttributeValues(attributeNames, null, bIncCatalogCategoryAtt, dr, false, ref relCompAtt);
                                relCompOcc.DwgAttributes.Add("SHEET", sheet);
                                relCompOcc.DwgAttributes.Add("SHEETDWGNAME", sheetDwgName);
                                relCompOcc.DwgAttributes.Add("IEC_INST", iecInst);
                                relCompOcc.DwgAttributes.Add("IEC_LOC", iecLoc);
                                relCompOcc.DwgAttributes.Add("IEC_PROJ", iecProj);

                                if (isPinInfoRequired)
                                {
                                    // Pins are fetched with one query per occurrence. Cable
                                    // occurrences, and occurrences without pin rows, end up with
                                    // null Pins.
                                    relCompOcc.Pins = getPinOccs(relCompOccId, relCompOcc.OccurrenceGenericType);
                                }

                                relCompOcc.Component = multiBOMComponent;
                                compOccs.Add(relCompOcc);
                            }
                        }
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Panel counterpart of the schematic search. It looks in PNLCOMP for parent or child rows
        /// with the same TAGNAME across drawings and keeps those whose rebuilt tag equals tag.
        /// Every match is typed GenericPanel whatever its PAR1_CHLD2 value, gets only SHEET and
        /// SHEETDWGNAME as drawing values, and gets neither pins nor a Component.
        /// </summary>
        private bool getRelatedPanelComponentOccs(bool bIECMode, OccID compOccId, ComponentTag tag, bool includeSelf,
            Collection<string> attributeNames, Collection<ComponentOcc> compOccs)
        {
            if (compOccId != null && tag != null && compOccs != null)
            {
                Collection<string> colKeys = new Collection<string>();
                colKeys.Add("DWGNAME");

                Collection<string> colSelect = new Collection<string>();
                colSelect.Add("DWGIX");
                colSelect.Add("TAGNAME");
                colSelect.Add("HDL");
                colSelect.Add("REF");
                colSelect.Add("INST");
                colSelect.Add("LOC");

                bool bIncCatalogCategoryAtt;
                PopulateColumnSelect(attributeNames, ref colSelect, null, out bIncCatalogCategoryAtt);

                Collection<Tuple<string, string, CompareOperator>> relWhereClauses = new Collection<Tuple<string, string, CompareOperator>>();
                relWhereClauses.Add(new Tuple<string, string, CompareOperator>("TAGNAME", QueryBuilder.GetQuotedValue(tag.Tag, true), CompareOperator.In));

                Collection<string> par1chld2Vals = new Collection<string>();
                par1chld2Vals.Add("1");
                par1chld2Vals.Add("2");
                relWhereClauses.Add(new Tuple<string, string, CompareOperator>("PAR1_CHLD2", this.getCommaSeparatedWhereVals(par1chld2Vals), CompareOperator.In));

                string query = QueryBuilder.BuildJoinQuery("PDS_DWGINDEX", "PNLCOMP", colKeys, colSelect,
                    "DWGIDX", "DWGIX", null, "VAL({0})", null, relWhereClauses);
                if (!string.IsNullOrWhiteSpace(query))
                {
                    DataTable dt = null;
                    if (this.execQuery(query, ref dt) && dt.Rows.Count > 0)
                    {
                        foreach (DataRow dr in dt.Rows)
                        {
                            ComponentTag relCompTag = this.getComponentTag(bIECMode, dr["DWGNAME"].ToString(), dr["INST"].ToString(),
                                dr["LOC"].ToString(), dr["TAGNAME"].ToString());
                            if (tag.Equals(relCompTag))
                            {
                                OccID relCompOccId = new OccID(dr["DWGNAME"].ToString(), dr["HDL"].ToString(),
                                    this.parseInt(dr["DWGIX"].ToString(), -1));

                                if (!includeSelf && compOccId.Equals(relCompOccId))
                                {
                                    // ignore self
                                    continue;
                                }

                                Collection<string> colSelectDwgAttrs = new Collection<string>();
                                colSelectDwgAttrs.Add("SHEET");
                                colSelectDwgAttrs.Add("SHEETDWGNAME");
                                OrderedDictionary propValues = this.getDrawingProperties(new DrawingID(relCompOccId.DrawingPath), colSelectDwgAttrs);
                                string sheet = null;
                                string sheetDwgName = null;
                                if (propValues != null)
                                {
                                    sheet = propValues["SHEET"] as string;
                                    sheetDwgName = propValues["SHEETDWGNAME"] as string;
                                }

                                string refStr = dr["REF"].ToString();
                                ComponentOcc relCompOcc = new ComponentOcc(OccType.GenericPanel, relCompOccId);
                                relCompOcc.Tag = relCompTag;
                                OrderedDictionary relCompAtt = relCompOcc.Attributes;
                                relCompAtt.Add("REF", refStr);
                                // Passing isPanel as true makes a *CATALOGCATEGORY request
                                // evaluate the block name as a panel block.
                                this.PopulateComponentOccAttributeValues(attributeNames, null, bIncCatalogCategoryAtt, dr, true, ref relCompAtt);
                                relCompOcc.DwgAttributes.Add("SHEET", sheet);
                                relCompOcc.DwgAttributes.Add("SHEETDWGNAME", sheetDwgName);
                                compOccs.Add(relCompOcc);
                            }
                        }
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Reads the pins of one component occurrence by drawing index and handle. PLCIO
        /// occurrences read the PLCIO table and also its ADDR column; all others read COMPPINS and
        /// get an empty address. Returns null, never an empty collection, for a null ID, a Cable,
        /// an unknown drawing or no pin rows.
        /// </summary>
        private Collection<ComponentPinOcc> getPinOccs(OccID compOccId, OccGenericType inCompGenericType)
        {
            if (compOccId != null && this.isPinApplicable(inCompGenericType))
            {
                int dwgIx = this.getDrawingIndex(compOccId.DrawingPath);
                if (dwgIx > 0)
                {
                    bool bTermBlkPinInfoRequired = (inCompGenericType == OccGenericType.PLCIO);

                    Collection<string> colSelect = new Collection<string>();
                    colSelect.Add("TERM");
                    colSelect.Add("TERMDESC");
                    colSelect.Add("TERMCODE");
                    if (bTermBlkPinInfoRequired)
                    {
                        colSelect.Add("ADDR");
                    }
                    colSelect.Add("XTERMHDL");

                    Collection<Tuple<string, string, CompareOperator>> whereValues = new Collection<Tuple<string, string, CompareOperator>>();
                    whereValues.Add(new Tuple<string, string, CompareOperator>("DWGIX", QueryBuilder.GetQuotedValue(dwgIx.ToString(), false), CompareOperator.In));
                    whereValues.Add(new Tuple<string, string, CompareOperator>("HDL", QueryBuilder.GetQuotedValue(compOccId.EntityHandle, false), CompareOperator.In));

                    string pinTable = "COMPPINS";
                    if (bTermBlkPinInfoRequired)
                    {
                        pinTable = "PLCIO";
                    }

                    string query = QueryBuilder.BuildBasicSelectQuery(pinTable, colSelect, whereValues);
                    if (!string.IsNullOrWhiteSpace(query))
                    {
                        DataTable dt = null;
                        if (this.execQuery(query, ref dt) && dt.Rows.Count > 0)
                        {
                            Collection<ComponentPinOcc> pinOccs = new Collection<ComponentPinOcc>();

                            for (int i = 0; i < dt.Rows.Count; ++i)
                            {
                                string termStr = dt.Rows[i]["TERM"].ToString();
                                string termDesc = dt.Rows[i]["TERMDESC"].ToString();
                                string termTag = dt.Rows[i]["TERMCODE"].ToString();
                                string termAddr = (bTermBlkPinInfoRequired) ? dt.Rows[i]["ADDR"].ToString() : string.Empty;

                                // Each pin gets its own OccID from its XTERMHDL in the component's
                                // drawing, so pins can be addressed separately from the
                                // component's handle.
                                OccID pinOccId = new OccID(compOccId.DrawingPath, dt.Rows[i]["XTERMHDL"].ToString(), dwgIx);
                                pinOccs.Add(new ComponentPinOcc(pinOccId, OccType.SchematicPin, termStr, termDesc, termTag, termAddr));
                            }

                            return pinOccs;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Loads the parent/child COMP rows of one drawing chosen by occType, builds one occurrence
        /// per row and groups them by tag. retrieveMultiCatalog runs only after every row has been
        /// grouped, because it finds occurrences through those groups. Returns false when the
        /// drawing is unknown or no rows match, and in that case retrieveMultiCatalog does not run.
        /// </summary>
        private bool getSchComponentOccs(bool bIECMode, DrawingID dwgId, OccType occType, bool bIsPinInfoRequired,
            Collection<string> attributeNames, OrderedDictionary compOccs)
        {
            if (dwgId != null && compOccs != null)
            {
                int dwgIndex = this.getDrawingIndex(dwgId);
                if (dwgIndex > 0)
                {
                    OccType filteredOccType = occType & (OccType.GenericParent | OccType.GenericChild);

                    // GenericParent|GenericChild yields both '1' and '2'. With neither flag set
                    // the value would be null, but the only caller comes here only when one of
                    // them is set.
                    string par1Chld2Value = this.getCommaSeparatedWhereVals(filteredOccType);

                    Collection<string> colSelect = new Collection<string>();
                    colSelect.Add("HDL");
                    colSelect.Add("TAGNAME");
                    colSelect.Add("INST");
                    colSelect.Add("LOC");
                    colSelect.Add("PAR1_CHLD2");
                    colSelect.Add("CATEGORY");

                    bool bIncCatalogCategoryAtt;
                    PopulateColumnSelect(attributeNames, ref colSelect, null, out bIncCatalogCategoryAtt);

                    Collection<Tuple<string, string, CompareOperator>> whereValues = new Collection<Tuple<string, string, CompareOperator>>();
                    whereValues.Add(new Tuple<string, string, CompareOperator>("DWGIX", QueryBuilder.GetQuotedValue(dwgIndex.ToString(), false), CompareOperator.In));
                    whereValues.Add(new Tuple<string, string, CompareOperator>("PAR1_CHLD2", par1Chld2Value, CompareOperator.In));
                    whereValues.Add(new Tuple<string, string, CompareOperator>("WDTYPE", null, CompareOperator.Equal));

                    string query = QueryBuilder.BuildBasicSelectQuery("COMP", colSelect, whereValues);
                    if (!string.IsNullOrWhiteSpace(query))
                    {
                        DataTable dt = null;
                        if (this.execQuery(query, ref dt) && dt.Rows.Count > 0)
                        {
                            foreach (DataRow dr in dt.Rows)
                            {
                                string par1Chld2 = dr["PAR1_CHLD2"].ToString();
                                // A PAR1_CHLD2 other than '1' or '2', such as an empty or DBNull
                                // column, maps to Unknown and the row is skipped.
                                OccType compOccType = this.getCompOccTypeFromPar1Chld2Value(par1Chld2);

                                if (compOccType == OccType.Unknown)
                                {
                                    // ignore as can't determine occ type
                                    continue;
                                }

                                OccID compOccId = new OccID(dwgId.DrawingPath, dr["HDL"].ToString(), dwgIndex);
                                ComponentOcc compOcc = new ComponentOcc(compOccType, compOccId);
                                ComponentTag compTag = this.getComponentTag(bIECMode, dwgId.DrawingPath, dr["INST"].ToString(),
                                    dr["LOC"].ToString(), dr["TAGNAME"].ToString());
                                compOcc.Tag = compTag;
                                compOcc.OccurrenceGenericType = this.getGenericTypeGivenComponentCategory(dr["CATEGORY"].ToString());
                                OrderedDictionary compOccAtt = compOcc.Attributes;
                                this.PopulateComponentOccAttributeValues(attributeNames, null, bIncCatalogCategoryAtt, dr, false, ref compOccAtt);

                                if (bIsPinInfoRequired)
                                {                                    
                                    compOcc.Pins = getPinOccs(compOccId, compOcc.OccurrenceGenericType);                                   
                                }

                                // Occurrences with equal tags share one list; for example, a
                                // parent and two children with the same tag on this drawing become
                                // a three-item list under that tag.
                                this.appendCompOccToDict(compOccs, compTag, compOcc);
                            }

                            this.retrieveMultiCatalog(bIECMode, dwgId, attributeNames, compOccs);
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Same grouping for the parent and child PNLCOMP rows of one drawing. Every row becomes a
        /// GenericPanel occurrence, and no pins, category or catalog Component are attached.
        /// </summary>
        private bool getPanelComponentOccs(bool bIECMode, DrawingID dwgId, Collection<string> attributeNames, OrderedDictionary compOccs)
        {
            if (dwgId != null && compOccs != null)
            {
                int dwgIndex = this.getDrawingIndex(dwgId);
                if (dwgIndex > 0)
                {
                    Collection<string> colSelect = new Collection<string>();
                    colSelect.Add("HDL");
                    colSelect.Add("TAGNAME");
                    colSelect.Add("INST");
                    colSelect.Add("LOC");

                    bool bIncCatalogCategoryAtt;
                    PopulateColumnSelect(attributeNames, ref colSelect, null, out bIncCatalogCategoryAtt);

                    Collection<Tuple<string, string, CompareOperator>> whereValues = new Collection<Tuple<string, string, CompareOperator>>();
                    whereValues.Add(new Tuple<string, string, CompareOperator>("DWGIX", QueryBuilder.GetQuotedValue(dwgIndex.ToString(), false), CompareOperator.In));

                    Collection<string> par1Chld2Vals = new Collection<string>();
                    par1Chld2Vals.Add("1");
                    par1Chld2Vals.Add("2");
                    whereValues.Add(new Tuple<string, string, CompareOperator>("PAR1_CHLD2", this.getCommaSeparatedWhereVals(par1Chld2Vals), CompareOperator.In));

                    string query = QueryBuilder.BuildBasicSelectQuery("PNLCOMP", colSelect, whereValues);
                    if (!string.IsNullOrWhiteSpace(query))
                    {
                        DataTable dt = null;
                        if (this.execQuery(query, ref dt) && dt.Rows.Count > 0)
                        {
                            foreach (DataRow dr in dt.Rows)
                            {
                                OccID compOccId = new OccID(dwgId.DrawingPath, dr["HDL"].ToString(), dwgIndex);
                                ComponentOcc compOcc = new ComponentOcc(OccType.GenericPanel, compOccId);
                                ComponentTag compTag = this.getComponentTag(bIECMode, dwgId.DrawingPath, dr["INST"].ToString(),
                                    dr["LOC"].ToString(), dr["TAGNAME"].ToString());
                                compOcc.Tag = compTag;
                                OrderedDictionary compOccAtt = compOcc.Attributes;
                                this.PopulateComponentOccAttributeValues(attributeNames, null, bIncCatalogCategoryAtt, dr, true, ref compOccAtt);
                                this.appendCompOccToDict(compOccs, compTag, compOcc);
                            }

                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Builds the tag that comparison and grouping in this class rely on. Outside IEC mode the
        /// row's INST and LOC are used as they are. In IEC mode the drawing's IEC_INST and IEC_LOC
        /// form the base, and applyComponentOverride then applies the row's INST and LOC; a drawing
        /// with no such properties leaves the base values null.
        /// </summary>
        private ComponentTag getComponentTag(bool bIECMode, string dwgPath, string compInst, string compLoc, string compTag)
        {
            ComponentTag retCompTag = null;

            if (bIECMode)
            {
                DrawingID dwgId = new DrawingID(dwgPath);
                Collection<string> colSelect = new Collection<string>();
                colSelect.Add("IEC_INST");
                colSelect.Add("IEC_LOC");
                OrderedDictionary dwgProp = this.getDrawingProperties(dwgId, colSelect);

                string dwgIecInst = null;
                string dwgIecLoc = null;

                if (dwgProp != null)
                {
                    dwgIecInst = dwgProp["IEC_INST"] as string;
                    dwgIecLoc = dwgProp["IEC_LOC"] as string;
                }

                retCompTag = new ComponentTag(true, dwgIecInst, dwgIecLoc, compTag);
                retCompTag.applyComponentOverride(compInst, compLoc);
            }
            else
            {
                retCompTag = new ComponentTag(false, compInst, compLoc, compTag);
            }

            return retCompTag;
        }

        /// <summary>
        /// Turns each single flag set in occType into its quoted column value and joins them with
        /// commas, in a fixed order: parent, child, then the four signal kinds. Parent/child values
        /// and signal values go into the same list, so callers mask occType to the kind they query
        /// first. Source|DestinationStandalone gives the quoted 'S' and 'B'; with no matching flag
        /// the result is null.
        /// </summary>
        private string getCommaSeparatedWhereVals(OccType occType)
        {
            string par1Chld2Val = null;
            string sigTypeVal = null;

            Collection<string> commaSepWhereClause = new Collection<string>();

            if (occType.HasFlag(OccType.GenericParent))
            {
                par1Chld2Val = this.getPar1Chld2ValueFromCompOccType(OccType.GenericParent);
                if (!string.IsNullOrWhiteSpace(par1Chld2Val))
                {
                    commaSepWhereClause.Add(QueryBuilder.GetQuotedValue(par1Chld2Val, false));
                }
            }

            if (occType.HasFlag(OccType.GenericChild))
            {
                par1Chld2Val = this.getPar1Chld2ValueFromCompOccType(OccType.GenericChild);
                if (!string.IsNullOrWhiteSpace(par1Chld2Val))
                {
                    commaSepWhereClause.Add(QueryBuilder.GetQuotedValue(par1Chld2Val, false));
                }
            }

            if (occType.HasFlag(OccType.Source))
            {
                sigTypeVal = this.getSignalTypeValueFromCompOccType(OccType.Source);
                if (!string.IsNullOrWhiteSpace(sigTypeVal))
                {
                    commaSepWhereClause.Add(QueryBuilder.GetQuotedValue(sigTypeVal, false));
                }
            }

            if (occType.HasFlag(OccType.Destination))
            {
                sigTypeVal = this.getSignalTypeValueFromCompOccType(OccType.Destination);
                if (!string.IsNullOrWhiteSpace(sigTypeVal))
                {
                    commaSepWhereClause.Add(QueryBuilder.GetQuotedValue(sigTypeVal, false));
                }
            }

            if (occType.HasFlag(OccType.SourceStandalone))
            {
                sigTypeVal = this.getSignalTypeValueFromCompOccType(OccType.SourceStandalone);
                if (!string.IsNullOrWhiteSpace(sigTypeVal))
                {
                    commaSepWhereClause.Add(QueryBuilder.GetQuotedValue(sigTypeVal, false));
                }
            }

            if (occType.HasFlag(OccType.DestinationStandalone))
            {
                sigTypeVal = this.getSignalTypeValueFromCompOccType(OccType.DestinationStandalone);
                if (!string.IsNullOrWhiteSpace(sigTypeVal))
                {
                    commaSepWhereClause.Add(QueryBuilder.GetQuotedValue(sigTypeVal, false));
                }
            }

            if (commaSepWhereClause.Count > 0)
            {
                return string.Join(",", commaSepWhereClause.ToArray());
            }

            return null;
        }

        /// <summary>
        /// Quotes every candidate, blanks included, and joins them with commas, so '1' and '2'
        /// become GetQuotedValue('1') and GetQuotedValue('2') separated by a comma. Null or empty
        /// input returns null.
        /// </summary>
        private string getCommaSeparatedWhereVals(Collection<string> whereCandidates)
        {
            if (whereCandidates != null && whereCandidates.Count > 0)
            {
                Collection<string> commaSepWhereClause = new Collection<string>();

                foreach (string val in whereCandidates)
                {
                    commaSepWhereClause.Add(QueryBuilder.GetQuotedValue(val, false));
                }

                return string.Join(",", commaSepWhereClause.ToArray());

            }

            return null;
        }

        /// <summary>
        /// Inverse of getPar1Chld2ValueFromCompOccType for the two known values. Any other
        /// PAR1_CHLD2 text gives Unknown, and callers skip that row.
        /// </summary>
        private OccType getCompOccTypeFromPar1Chld2Value(string par1Chld2)
        {
            if (par1Chld2 == "1")
            {
                return OccType.GenericParent;
            }

            if (par1Chld2 == "2")
            {
                return OccType.GenericChild;
            }

            return OccType.Unknown;
        }

        /// <summary>
        /// Matches a single flag only; a combined value such as GenericParent|GenericChild returns
        /// null. That is why getCommaSeparatedWhereVals tests one flag at a time.
        /// </summary>
        private string getPar1Chld2ValueFromCompOccType(OccType occType)
        {
            if (occType == OccType.GenericParent)
            {
                return "1";
            }

            if (occType == OccType.GenericChild)
            {
                return "2";
            }

            return null;
        }

        /// <summary>
        /// Maps SIG TYP codes back to OccType: 'S' is Source, 'D' Destination, 'A' SourceStandalone
        /// and 'B' DestinationStandalone. The comparison is exact, so a lowercase code gives
        /// Unknown.
        /// </summary>
        private OccType getCompOccTypeFromSignalTypeValue(string signalType)
        {
            if (signalType == "S")
            {
                return OccType.Source;
            }

            if (signalType == "D")
            {
                return OccType.Destination;
            }

            if (signalType == "A")
            {
                return OccType.SourceStandalone;
            }

            if (signalType == "B")
            {
                return OccType.DestinationStandalone;
            }

            return OccType.Unknown;
        }


        /// <summary>
        /// Reads ATTR_NAME/ATTR_VAL pairs for one drawing from WD_M and adds them to
        /// propertyValues, creating it when null. Returns false for a non-positive index, null
        /// names or no matching rows, leaving propertyValues untouched. Two rows with the same
        /// ATTR_NAME make OrderedDictionary.Add throw ArgumentException.
        /// </summary>
        private bool getDrawingPropertiesByQuery(int dwgIndex, Collection<string> propertyNames, ref OrderedDictionary propertyValues)
        {
            if (dwgIndex > 0 && propertyNames != null)
            {
                Collection<string> colSelect = new Collection<string>();
                colSelect.Add("ATTR_NAME");
                colSelect.Add("ATTR_VAL");

                Collection<Tuple<string, string, CompareOperator>> whereValues = new Collection<Tuple<string, string, CompareOperator>>();
                whereValues.Add(new Tuple<string, string, CompareOperator>("ATTR_NAME", this.getCommaSeparatedWhereVals(propertyNames), CompareOperator.In));
                whereValues.Add(new Tuple<string, string, CompareOperator>("DWGIX", QueryBuilder.GetQuotedValue(dwgIndex.ToString(), false), CompareOperator.In));

                string query = QueryBuilder.BuildBasicSelectQuery("WD_M", colSelect, whereValues);
                if (!string.IsNullOrWhiteSpace(query))
                {
                    DataTable dt = null;
                    if (this.execQuery(query, ref dt) && dt.Rows.Count > 0)
                    {
                        if (propertyValues == null)
                        {
                            propertyValues = new OrderedDictionary();
                        }

                        foreach (DataRow dr in dt.Rows)
                        {
                            string attrName = dr["ATTR_NAME"].ToString();
                            string attrValue = dr["ATTR_VAL"].ToString();

                            propertyValues.Add(attrName, attrValue);
                        }

                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Splits propNames into names already cached for dwgIndex, whose values go into
        /// cachedPropValues, and the rest, listed in propNamesNotFound. Returns true only when
        /// nothing is left to fetch. Example: the cache holds SHEET for drawing 4 and the request
        /// is SHEET and IEC_LOC, giving {SHEET}, [IEC_LOC] and false. Null propNames give true with
        /// both outputs null; with caching off it returns true and leaves both outputs as passed.
        /// </summary>
        private bool getCachedDrawingProperties(int dwgIndex, Collection<string> propNames,
            ref OrderedDictionary cachedPropValues, ref Collection<string> propNamesNotFound)
        {
            if (this.mCacheMode)
            {
                cachedPropValues = null;
                propNamesNotFound = null;

                //checks cached values
                if (propNames != null)
                {
                    // 1. Separate valid and invalid values
                    cachedPropValues = new OrderedDictionary();
                    propNamesNotFound = new Collection<string>();

                    Collection<string> validPropList = new Collection<string>();
                    if (this.mDrawingPropertiesCache != null && this.mDrawingPropertiesCache.Contains(dwgIndex))
                    {
                        // The (object) cast selects OrderedDictionary's key indexer; without it,
                        // the int overload would treat dwgIndex as a position and return whichever
                        // drawing sits at that slot.
                        OrderedDictionary cachedDwgProps = this.mDrawingPropertiesCache[(object)dwgIndex] as OrderedDictionary;
                        if (cachedDwgProps != null)
                        {
                            foreach (string propertyName in propNames)
                            {
                                if (cachedDwgProps.Contains(propertyName))
                                {
                                    validPropList.Add(propertyName);
                                    // Requesting the same cached name twice makes this Add throw
                                    // ArgumentException.
                                    cachedPropValues.Add(propertyName, cachedDwgProps[propertyName]);
                                }
                            }
                        }
                    }

                    foreach (string propName in propNames)
                    {
                        if (!validPropList.Contains(propName))
                        {
                            propNamesNotFound.Add(propName);
                        }
                    }

                    return (propNamesNotFound.Count <= 0);
                }
            }

            return true;
        }

        /// <summary>
        /// Merges freshly read properties into the cache for dwgIndex, overwriting names already
        /// present. The first batch for a drawing is stored as the very dictionary passed in, not a
        /// copy, so later merges write into that object. getDrawingProperties passes a dictionary
        /// it never returns, so callers never see it change.
        /// </summary>
        private void cacheDrawingProperties(int dwgIndex, OrderedDictionary dwgProps)
        {
            if (this.mCacheMode)
            {
                if (dwgIndex > 0 && dwgProps != null)
                {
                    if (this.mDrawingPropertiesCache == null)
                    {
                        this.mDrawingPropertiesCache = new OrderedDictionary();
                    }

                    if (this.mDrawingPropertiesCache.Contains(dwgIndex))
                    {
                        // Same key-indexer cast as in the read path.
                        OrderedDictionary cacheDwgProps = this.mDrawingPropertiesCache[(object)dwgIndex] as OrderedDictionary;
                        if (cacheDwgProps != null)
                        {
                            IDictionaryEnumerator ie = dwgProps.GetEnumerator();
                            if (ie != null)
                            {
                                while (ie.MoveNext())
                                {
                                    if (cacheDwgProps.Contains(ie.Key))
                                    {
                                        cacheDwgProps[ie.Key] = ie.Value;
                                    }
                                    else
                                    {
                                        cacheDwgProps.Add(ie.Key, ie.Value);
                                    }
                                }

                                return;
                            }
                        }
                    }
                    else
                    {
                        this.mDrawingPropertiesCache.Add(dwgIndex, dwgProps);
                    }
                }
            }

        }

        /// <summary>
        /// Answers from the cache first and queries WD_M only for the names not cached, then
        /// merges; cached values keep priority and new rows fill the gaps. Returns null when
        /// neither source produced a value. Names missing from WD_M are not recorded as absent, so
        /// every later request for them queries again.
        /// </summary>
        private OrderedDictionary getDrawingProperties(int dwgIndex, Collection<string> propertyNames)
        {
            Collection<string> remainingPropNames = null;
            OrderedDictionary propValues = null;
            bool bHasCached = false;

            if (this.mCacheMode)
            {
                bHasCached = this.getCachedDrawingProperties(dwgIndex, propertyNames, ref propValues, ref remainingPropNames);
            }

            if (!this.mCacheMode || !bHasCached)
            {
                OrderedDictionary dbLookupPropValues = new OrderedDictionary();
                // In cache mode only the missing names are queried, such as just IEC_LOC in the
                // earlier example; without caching, all requested names are queried.
                if (this.getDrawingPropertiesByQuery(dwgIndex, (this.mCacheMode) ? remainingPropNames : propertyNames, ref dbLookupPropValues))
                {
                    if (propValues == null)
                    {
                        propValues = new OrderedDictionary();
                    }

                    IDictionaryEnumerator ie = dbLookupPropValues.GetEnumerator();
                    if (ie != null)
                    {
                        while (ie.MoveNext())
                        {
                            if (!propValues.Contains(ie.Key))
                            {
                                propValues.Add(ie.Key, ie.Value);
                            }
                        }
                    }

                    if (this.mCacheMode)
                    {
                        // Only the newly read values are cached; values that came from the cache
                        // are not written back.
                        this.cacheDrawingProperties(dwgIndex, dbLookupPropValues);
                    }
                }
            }

            return propValues;
        }

        /// <summary>
        /// A null ID gives 0; otherwise the path overload decides.
        /// </summary>
        private int getDrawingIndex(DrawingID dwgId)
        {
            if (dwgId != null)
            {
                return this.getDrawingIndex(dwgId.DrawingPath);
            }

            return 0;
        }

        /// <summary>
        /// In cache mode the whole name/index map is loaded once and the answer comes from its
        /// Forward side. Otherwise each call runs one PDS_DWGINDEX query, returning 0 when no row
        /// matches. An empty path gives -1.
        /// </summary>
        private int getDrawingIndex(string dwgPath)
        {
            if (!string.IsNullOrEmpty(dwgPath))
            {
                if (this.mCacheMode)
                {
                    this.cacheAllDrawingNameIndex();
                    if (this.mDrawingNameIndexCache != null)
                    {
                        return (this.mDrawingNameIndexCache.Forward[dwgPath]);
                    }
                }
                else
                {
                    return this.getDrawingIndexByQuery(dwgPath);
                }
            }

            return -1;
        }

        /// <summary>
        /// Answers from the Reverse side of the same map. An index of 0 or less returns null
        /// without loading the map.
        /// </summary>
        private string getDrawingName(int dwgIndex)
        {
            if (dwgIndex > 0)
            {
                if (this.mCacheMode)
                {
                    this.cacheAllDrawingNameIndex();
                    if (this.mDrawingNameIndexCache != null)
                    {
                        return (this.mDrawingNameIndexCache.Reverse[dwgIndex]);
                    }
                }
                else
                {
                    return this.getDrawingNameByQuery(dwgIndex);
                }
            }

            return null;
        }

        /// <summary>
        /// Fills the map on first use only. The loader never returns null, so even an empty result
        /// stays cached and PDS_DWGINDEX is not read again.
        /// </summary>
        private void cacheAllDrawingNameIndex()
        {
            if (this.mCacheMode)
            {
                if (this.mDrawingNameIndexCache == null)
                {
                    this.mDrawingNameIndexCache = this.getAllDrawingNameIndexByQuery();
                }
            }
        }

        /// <summary>
        /// Uncached path: reads the first DWGIDX for an exact DWGNAME match, or returns 0 when
        /// there is none.
        /// </summary>
        private int getDrawingIndexByQuery(string dwgPath)
        {
            if (!string.IsNullOrEmpty(dwgPath))
            {
                Collection<string> colSelect = new Collection<string>();
                colSelect.Add("DWGIDX");

                Collection<Tuple<string, string, CompareOperator>> whereValues = new Collection<Tuple<string, string, CompareOperator>>();
                whereValues.Add(new Tuple<string, string, CompareOperator>("DWGNAME", QueryBuilder.GetQuotedValue(dwgPath, false), CompareOperator.In));

                string query = QueryBuilder.BuildBasicSelectQuery("PDS_DWGINDEX", colSelect, whereValues);
                if (!string.IsNullOrWhiteSpace(query))
                {
                    DataTable dt = null;
                    if (this.execQuery(query, ref dt) && dt.Rows.Count > 0)
                    {
                        return (int)dt.Rows[0]["DWGIDX"];
                    }
                }
            }

            return 0;
        }

        private string getDrawingNameByQuery(int dwgIndex)
        {
            return null;
        }

        /// <summary>
        /// Builds one Drawing per row of the PDS_DWGINDEX and FILETIME join, skipping rows with a
        /// non-positive index or an empty name. STAMP is stored as raw text, and only when
        /// non-empty. Returns an empty collection, not null, when nothing matches.
        /// </summary>
        private Collection<Drawing> getAllDrawingsByQuery()
        {
            Collection<Drawing> dwgs = new Collection<Drawing>();

            Collection<string> colSelect1 = new Collection<string>();
            colSelect1.Add("DWGIDX");
            colSelect1.Add("DWGNAME");

            Collection<string> colSelect2 = new Collection<string>();
            colSelect2.Add("STAMP");

            string query = QueryBuilder.BuildJoinQuery("PDS_DWGINDEX", "FILETIME", colSelect1, colSelect2,
                "DWGIDX", "DWGIX", null, "VAL({0})");
            if (!string.IsNullOrWhiteSpace(query))
            {
                DataTable dt = null;
                if (this.execQuery(query, ref dt) && dt.Rows.Count > 0)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        int dwgIndex = (int)dr["DWGIDX"];
                        string dwgName = dr["DWGNAME"].ToString();

                        if (dwgIndex > 0 && !string.IsNullOrEmpty(dwgName))
                        {
                            Drawing dwg = new Drawing(new DrawingID(dwgName), dwgIndex);

                            string timestamp = dr["STAMP"].ToString();
                            if (!string.IsNullOrEmpty(timestamp))
                            {
                                dwg.LastModifiedTime = timestamp;
                            }

                            dwgs.Add(dwg);
                        }
                    }
                }
            }

            return dwgs;
        }

        /// <summary>
        /// Builds the two-way map from each PDS_DWGINDEX row that has a positive index and a
        /// non-empty name. It always returns an object, so cacheAllDrawingNameIndex runs it at most
        /// once per store.
        /// </summary>
        private BiDwgNameIndexDict getAllDrawingNameIndexByQuery()
        {
            BiDwgNameIndexDict nameIndexDict = new BiDwgNameIndexDict();

            Collection<string> colSelect = new Collection<string>();
            colSelect.Add("DWGIDX");
            colSelect.Add("DWGNAME");

            string query = QueryBuilder.BuildBasicSelectQuery("PDS_DWGINDEX", colSelect);
            if (!string.IsNullOrWhiteSpace(query))
            {
                DataTable dt = null;
                if (this.execQuery(query, ref dt) && dt.Rows.Count > 0)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        int dwgIndex = (int)dr["DWGIDX"];
                        string dwgName = dr["DWGNAME"].ToString();

                        if (dwgIndex > 0 && !string.IsNullOrEmpty(dwgName))
                        {
                            nameIndexDict.Add(dwgName, dwgIndex);
                        }
                    }
                }
            }

            return nameIndexDict;
        }

        /// <summary>
        /// Loads WIRETYPE into the cache on first use. An empty table still leaves a non-null,
        /// empty cache, so the table is not read again.
        /// </summary>
        private void cacheAllWireTypes()
        {
            if (this.mCacheMode)
            {
                if (this.mWireTypeCache == null)
                {
                    this.mWireTypeCache = this.getAllWireTypeByQuery();
                }
            }
        }

        /// <summary>
        /// Reads every WIRETYPE row and keys it by drawing index and layer name. DWGIX is read with
        /// 'as string', so it must come back as text: a numeric column gives null, parses to -1,
        /// and the row is skipped. Rows with an empty layer are skipped as well, and a later row
        /// with the same key replaces an earlier one.
        /// </summary>
        private OrderedDictionary getAllWireTypeByQuery()
        {
            OrderedDictionary wireTypeDict = new OrderedDictionary();

            Collection<string> colSelect = new Collection<string>();
            colSelect.Add("DWGIX");
            colSelect.Add("LAYNAME");
            colSelect.Add("WIRECOLOR");
            colSelect.Add("WIRESIZE");

            string query = QueryBuilder.BuildBasicSelectQuery("WIRETYPE", colSelect);
            if (!string.IsNullOrWhiteSpace(query))
            {
                DataTable dt = null;
                if (this.execQuery(query, ref dt) && dt.Rows.Count > 0)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        string dwgIndexStr = dr["DWGIX"] as string;
                        string layerName = dr["LAYNAME"] as string;
                        string color = dr["WIRECOLOR"] as string;
                        string size = dr["WIRESIZE"] as string;

                        int drawingIndex = this.parseInt(dwgIndexStr);
                        if (drawingIndex > 0 && !string.IsNullOrEmpty(layerName))
                        {
                            WireTypeId wtId = new WireTypeId(drawingIndex, layerName);
                            WireTypeData wtData = new WireTypeData();
                            if (!string.IsNullOrEmpty(color))
                            {
                                wtData.Color = color;
                            }
                            if (!string.IsNullOrEmpty(size))
                            {
                                wtData.Gauge = size;
                            }

                            // getWireType looks entries up with a newly built WireTypeId, so a hit
                            // depends on WireTypeId comparing equal by value.
                            wireTypeDict[wtId] = wtData;
                        }
                    }
                }
            }

            return wireTypeDict;
        }

        /// <summary>
        /// Answers only from the cache. With caching off, or for a pair absent from WIRETYPE, it
        /// returns null, and the connection then has no WIRECOLOR or WIRESIZE.
        /// </summary>
        private WireTypeData getWireType(WireTypeId wireTypeId)
        {
            if (wireTypeId != null)
            {
                if (this.mCacheMode)
                {
                    this.cacheAllWireTypes();
                    if (this.mWireTypeCache != null && this.mWireTypeCache.Contains(wireTypeId))
                    {
                        return this.mWireTypeCache[wireTypeId] as WireTypeData;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Groups occurrences by tag: the first occurrence for a tag creates a one-item list, and
        /// later ones are appended to it. Returns false, dropping the occurrence, when an argument
        /// is null or the value already stored under that tag is not a
        /// Collection&lt;ComponentOcc&gt;. Tags rebuilt elsewhere find the same list only through
        /// the tag type's equality.
        /// </summary>
        private bool appendCompOccToDict(OrderedDictionary dict, ComponentTag compTag, ComponentOcc compOcc)
        {
            if (dict != null && compTag != null && compOcc != null)
            {
                if (dict.Contains(compTag))
                {
                    Collection<ComponentOcc> compOccs = dict[compTag] as Collection<ComponentOcc>;
                    if (compOccs != null)
                    {
                        compOccs.Add(compOcc);
                        return true;
                    }
                }
                else
                {
                    Collection<ComponentOcc> compOccs = new Collection<ComponentOcc>();
                    compOccs.Add(compOcc);

                    dict[compTag] = compOccs;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Wraps int.TryParse with a fallback: '42' gives 42, while '', '4.5' or a value beyond
        /// int.MaxValue gives iDefault, which is -1 unless given. Callers treat -1 as no valid
        /// index or number.
        /// </summary>
        private int parseInt(string sValue, int iDefault = -1)
        {
            int iRet = 0;
            if (!int.TryParse(sValue, out iRet))
            {
                iRet = iDefault;
            }

            return iRet;
        }

        /// <summary>
        /// Returns null until initCategoryEvaluator has been called; after that it returns the
        /// evaluator's result for the block name, with bIsPanel passed through.
        /// </summary>
        private string GetCatalogCategoryFromWDBlockName(string wdBlkNam, bool bIsPanel)
        {
            if (this.mCategoryEval != null)
            {
                return this.mCategoryEval.evaluate(wdBlkNam, bIsPanel);
            }

            return null;
        }

        /// <summary>
        /// Appends requested attribute names to the select list, skipping blanks, names already
        /// present and names in filterAttributeNames. The pseudo-attribute *CATALOGCATEGORY,
        /// matched in any case, is not a column: it adds WDBLKNAM instead and sets the out flag.
        /// Example: a base list [HDL, TAGNAME] with requests [MFG, TAGNAME, *catalogcategory]
        /// becomes [HDL, TAGNAME, MFG, WDBLKNAM], and the flag is true.
        /// </summary>
        private static void PopulateColumnSelect(Collection<string> attributeNames, ref Collection<string> columnSelect, Collection<string> filterAttributeNames, out bool bIncCatalogCategoryAtt)
        {
            bIncCatalogCategoryAtt = false;
            if (attributeNames != null && columnSelect != null)
            {
                foreach (string attName in attributeNames)
                {
                    if (!string.IsNullOrWhiteSpace(attName) && !columnSelect.Contains(attName))
                    {
                        if (filterAttributeNames == null || !filterAttributeNames.Contains(attName))
                        {
                            if (string.Compare(attName, "*CATALOGCATEGORY", StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                bIncCatalogCategoryAtt = true;
                                columnSelect.Add("WDBLKNAM");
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

        /// <summary>
        /// Copies each requested attribute from the row into attributes, in request order. Blanks,
        /// filtered names and keys already present are skipped, so values the caller set beforehand
        /// win. *CATALOGCATEGORY is computed from the row's WDBLKNAM through the category
        /// evaluator, but only when the PopulateColumnSelect flag is set; other names are read as
        /// strings, giving null for DBNull.
        /// </summary>
        private void PopulateComponentOccAttributeValues(Collection<string> attributeNames, Collection<string> filterAttributeNames, bool bIncCatalogCategoryAtt, DataRow dr, bool isPanel, ref OrderedDictionary attributes)
        {
            if (attributeNames != null && dr != null && attributes != null)
            {
                foreach (string attName in attributeNames)
                {
                    if (!string.IsNullOrWhiteSpace(attName) && !attributes.Contains(attName))
                    {
                        if (filterAttributeNames == null || !filterAttributeNames.Contains(attName))
                        {
                            if (bIncCatalogCategoryAtt && string.Compare(attName, "*CATALOGCATEGORY", StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                string catalogBlockName = dr["WDBLKNAM"] as string;
                                string catalogCategory = GetCatalogCategoryFromWDBlockName(catalogBlockName, isPanel);
                                attributes.Add("*CATALOGCATEGORY", catalogCategory);
                            }
                            else
                            {
                                attributes.Add(attName, dr[attName] as string);
                            }
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Reads this drawing's COMP rows whose PAR1_CHLD2 is '301' and rebuilds each row's tag.
        /// When compOccsDict holds a group for that tag, the first GenericParent occurrence in the
        /// group gets a new Component made from the row's CAT, MFG and ASSYCODE. Rows with no
        /// matching group, and groups with no parent, change nothing. A later row with the same tag
        /// replaces the Component set by an earlier one.
        /// </summary>
        private void retrieveMultiCatalog(bool bIECMode, DrawingID dwgId, Collection<string> attributeNames, OrderedDictionary compOccsDict)
        {
            if (dwgId != null && compOccsDict != null)
            {
                // The index is not tested here; the only caller has already confirmed it is
                // positive.
                int dwgIndex = this.getDrawingIndex(dwgId);

                Collection<string> colSelect = new Collection<string>();

                colSelect.Add("TAGNAME");
                colSelect.Add("INST");
                colSelect.Add("LOC");
                colSelect.Add("CAT");
                colSelect.Add("MFG");
                colSelect.Add("ASSYCODE");

                bool bIncCatalogCategoryAtt;
                PopulateColumnSelect(attributeNames, ref colSelect, null, out bIncCatalogCategoryAtt);

                Collection<Tuple<string, string, CompareOperator>> whereValues = new Collection<Tuple<string, string, CompareOperator>>();
                whereValues.Add(new Tuple<string, string, CompareOperator>("DWGIX", QueryBuilder.GetQuotedValue(dwgIndex.ToString(), false), CompareOperator.In));
                whereValues.Add(new Tuple<string, string, CompareOperator>("PAR1_CHLD2", QueryBuilder.GetQuotedValue("301", false), CompareOperator.In));

                string query = QueryBuilder.BuildBasicSelectQuery("COMP", colSelect, whereValues, null);
                if (!string.IsNullOrWhiteSpace(query))
                {
                    DataTable dt = null;
                    if (this.execQuery(query, ref dt) && dt.Rows.Count > 0)
                    {                        
                        foreach (DataRow dr in dt.Rows)
                        {
                            ComponentTag multiBOMTag = this.getComponentTag(bIECMode, dwgId.DrawingPath,  dr["INST"].ToString(), dr["LOC"].ToString(), dr["TAGNAME"].ToString());
                            // Indexing an OrderedDictionary with an absent key returns null, so
                            // rows whose tag has no group are skipped.
                            if (compOccsDict[multiBOMTag] != null)
                            {
                                Collection<ComponentOcc> multiBOMOccs = compOccsDict[multiBOMTag] as Collection<ComponentOcc>;
                                foreach (ComponentOcc multiBOMOcc in multiBOMOccs)
                                {
                                    if (multiBOMOcc.OccurrenceType == OccType.GenericParent)
                                    {
                                        Component multiBOMComponent = this.makeComponent(dr);
                                        multiBOMOcc.Component = multiBOMComponent;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Finds the '301' COMP row for tag and returns a Component built from it, or null. The SQL
        /// filters only by TAGNAME, WDTYPE and PAR1_CHLD2, with no drawing condition. Each row's
        /// tag is rebuilt with dwgId's path, so in IEC mode the drawing values come from that
        /// drawing, and the first row whose tag equals tag wins.
        /// </summary>
        private Component getComponent(bool bIECMode, DrawingID dwgId, ComponentTag tag)
        {
            Collection<string> colSelect = new Collection<string>();

            colSelect.Add("TAGNAME");
            colSelect.Add("INST");
            colSelect.Add("LOC");
            colSelect.Add("CAT");
            colSelect.Add("MFG");
            colSelect.Add("ASSYCODE");

            Collection<Tuple<string, string, CompareOperator>> whereValues = new Collection<Tuple<string, string, CompareOperator>>();
            whereValues.Add(new Tuple<string, string, CompareOperator>("TAGNAME", QueryBuilder.GetQuotedValue(tag.Tag, true), CompareOperator.In));
            whereValues.Add(new Tuple<string, string, CompareOperator>("WDTYPE", null, CompareOperator.Equal));
            whereValues.Add(new Tuple<string, string, CompareOperator>("PAR1_CHLD2", QueryBuilder.GetQuotedValue("301", false), CompareOperator.In));

            string query = QueryBuilder.BuildBasicSelectQuery("COMP", colSelect, whereValues, null);
            if (!string.IsNullOrWhiteSpace(query))
            {
                DataTable dt = null;
                if (this.execQuery(query, ref dt) && dt.Rows.Count > 0)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        ComponentTag componentTag = this.getComponentTag(bIECMode, dwgId.DrawingPath, dr["INST"].ToString(), dr["LOC"].ToString(), dr["TAGNAME"].ToString());
                        if (tag.Equals(componentTag))
                        {
                            return makeComponent(dr);
                        }

                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Copies CAT, ASSYCODE and MFG as text; a DBNull column becomes an empty string, so all
        /// three keys are always assigned. Returns null only for a null row.
        /// </summary>
        private Component makeComponent(DataRow dr)
        {
            if (dr != null)
            {
                Component component = new Component();

                component.Attributes["CAT"] = dr["CAT"].ToString();
                component.Attributes["ASSYCODE"] = dr["ASSYCODE"].ToString();
                component.Attributes["MFG"] = dr["MFG"].ToString();
                
                return component;
            }
            return null;
        }

        #region Signal

        /// <summary>
        /// Finds SIG rows in all drawings that share signalCode and whose TYP is one of the
        /// requested signal kinds, and adds one occurrence per row with its REF and the drawing's
        /// sheet and IEC values. A row equal to compOccId is skipped unless includeSelf is set, and
        /// rows whose TYP maps to Unknown are skipped. Returns true whenever the inputs are valid,
        /// even if no row matched.
        /// </summary>
        private bool getRelatedSignals(OccType occType, OccID compOccId, string signalCode, bool includeSelf,
            Collection<ComponentOcc> compOccs)
        {
            if (compOccId != null && !string.IsNullOrEmpty(signalCode) && compOccs != null)
            {
                if (occType.HasFlag(OccType.Source) || occType.HasFlag(OccType.Destination) || occType.HasFlag(OccType.SourceStandalone)
                    || occType.HasFlag(OccType.DestinationStandalone))
                {
                    // For example, Source|GenericChild masks to Source and gives only the quoted
                    // 'S' for the TYP list, so parent/child flags never reach this query.
                    OccType filteredOccType = occType & (OccType.Source | OccType.Destination | OccType.SourceStandalone | OccType.DestinationStandalone);
                    string sigTypeValue = this.getCommaSeparatedWhereVals(filteredOccType);

                    Collection<string> colKeys = new Collection<string>();
                    colKeys.Add("DWGNAME");

                    Collection<string> colSelect = new Collection<string>();
                    colSelect.Add("DWGIX");
                    colSelect.Add("HDL");
                    colSelect.Add("REF");
                    colSelect.Add("TYP");

                    Collection<Tuple<string, string, CompareOperator>> whereValues = new Collection<Tuple<string, string, CompareOperator>>();
                    whereValues.Add(new Tuple<string, string, CompareOperator>("SIGCODE", QueryBuilder.GetQuotedValue(signalCode, false), CompareOperator.In));
                    whereValues.Add(new Tuple<string, string, CompareOperator>("TYP", sigTypeValue, CompareOperator.In));

                    string query = QueryBuilder.BuildJoinQuery("PDS_DWGINDEX", "SIG", colKeys, colSelect, "DWGIDX", "DWGIX", null, "VAL({0})", null, whereValues);
                    if (!string.IsNullOrWhiteSpace(query))
                    {
                        DataTable dt = null;
                        if (this.execQuery(query, ref dt) && dt.Rows.Count > 0)
                        {
                            foreach (DataRow dr in dt.Rows)
                            {
                                OccID relCompOccId = new OccID(dr["DWGNAME"].ToString(), dr["HDL"].ToString(),
                                    this.parseInt(dr["DWGIX"].ToString(), -1));

                                if (!includeSelf && compOccId.Equals(relCompOccId))
                                {
                                    // ignore self
                                    continue;
                                }

                                string typeValue = dr["TYP"].ToString();
                                OccType relCompOccType = this.getCompOccTypeFromSignalTypeValue(typeValue);

                                if (relCompOccType == OccType.Unknown)
                                {
                                    // ignore as can't determine occ type
                                    continue;
                                }

                                Collection<string> colSelectDwgAttrs = new Collection<string>();
                                colSelectDwgAttrs.Add("SHEET");
                                colSelectDwgAttrs.Add("SHEETDWGNAME");
                                colSelectDwgAttrs.Add("IEC_INST");
                                colSelectDwgAttrs.Add("IEC_LOC");
                                colSelectDwgAttrs.Add("IEC_PROJ");
                                // Uses the per-drawing property cache, so occurrences on one
                                // drawing reuse values already read.
                                OrderedDictionary propValues = this.getDrawingProperties(new DrawingID(relCompOccId.DrawingPath), colSelectDwgAttrs);
                                string sheet = null;
                                string sheetDwgName = null;
                                string iecInst = null;
                                string iecLoc = null;
                                string iecProj = null;
                                if (propValues != null)
                                {
                                    sheet = propValues["SHEET"] as string;
                                    sheetDwgName = propValues["SHEETDWGNAME"] as string;
                                    iecInst = propValues["IEC_INST"] as string;
                                    iecLoc = propValues["IEC_LOC"] as string;
                                    iecProj = propValues["IEC_PROJ"] as string;
                                }

                                string refStr = dr["REF"].ToString();

                                ComponentOcc relCompOcc = new ComponentOcc(relCompOccType, relCompOccId);
                                relCompOcc.Attributes.Add("REF", refStr);
                                relCompOcc.DwgAttributes.Add("SHEET", sheet);
                                relCompOcc.DwgAttributes.Add("SHEETDWGNAME", sheetDwgName);
                                relCompOcc.DwgAttributes.Add("IEC_INST", iecInst);
                                relCompOcc.DwgAttributes.Add("IEC_LOC", iecLoc);
                                relCompOcc.DwgAttributes.Add("IEC_PROJ", iecProj);
                                compOccs.Add(relCompOcc);
                            }
                        }
                    }

                }

                return true;
            }

            return false;

        }

        /// <summary>
        /// Returns the SIGCODE of the occurrence's own SIG row, found by drawing name and handle:
        /// null when no row exists, or an empty string when the column is empty or DBNull.
        /// </summary>
        private string getSignalCode(OccID compOccId)
        {
            if (compOccId != null)
            {
                Collection<string> colSelect = new Collection<string>();
                colSelect.Add("SIGCODE");

                Collection<Tuple<string, string, CompareOperator>> dwgWhereClauses = new Collection<Tuple<string, string, CompareOperator>>();
                dwgWhereClauses.Add(new Tuple<string, string, CompareOperator>("DWGNAME", QueryBuilder.GetQuotedValue(compOccId.DrawingPath, false), CompareOperator.In));

                Collection<Tuple<string, string, CompareOperator>> relWhereClauses = new Collection<Tuple<string, string, CompareOperator>>();
                relWhereClauses.Add(new Tuple<string, string, CompareOperator>("HDL", QueryBuilder.GetQuotedValue(compOccId.EntityHandle, false), CompareOperator.In));

                string query = QueryBuilder.BuildJoinQuery("PDS_DWGINDEX", "SIG", null, colSelect,
                    "DWGIDX", "DWGIX", null, "VAL({0})", dwgWhereClauses, relWhereClauses);
                if (!string.IsNullOrWhiteSpace(query))
                {
                    DataTable dt = null;
                    if (this.execQuery(query, ref dt) && dt.Rows.Count > 0)
                    {
                        return dt.Rows[0]["SIGCODE"].ToString();
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Inverse of getCompOccTypeFromSignalTypeValue. Like the PAR1_CHLD2 mapping, it matches a
        /// single flag only and returns null for a combined or other value.
        /// </summary>
        private string getSignalTypeValueFromCompOccType(OccType occType)
        {
            if (occType == OccType.Source)
            {
                return "S";
            }

            if (occType == OccType.Destination)
            {
                return "D";
            }

            if (occType == OccType.SourceStandalone)
            {
                return "A";
            }

            if (occType == OccType.DestinationStandalone)
            {
                return "B";
            }

            return null;
        }

        #endregion

        #endregion

        #region Terminals

        /// <summary>
        /// Returns the terminal occurrences on the same strip as termOccId, schematic ones before
        /// panel ones. The strip comes from termOccId's own TERMS row, or from its PNLTERM row when
        /// there is none. An unknown occurrence, or an occType with neither terminal flag, gives an
        /// empty collection.
        /// </summary>
        public Collection<TerminalOcc> getTerminalOccsInSameStrip(OccType occType, OccID termOccId, bool includeSelf = false)
        {
            Collection<TerminalOcc> termOccs = new Collection<TerminalOcc>();

            if (termOccId != null)
            {
                if (occType.HasFlag(OccType.PanelTerminal) || occType.HasFlag(OccType.SchematicTerminal))
                {
                    bool bIECMode = this.IsProjectInIECMode();
                    TerminalLevelTag tag = this.getTerminalLevelTag(bIECMode, termOccId);

                    if (tag != null)
                    {
                        if (occType.HasFlag(OccType.SchematicTerminal))
                        {
                            this.getSchTerminalOccsInSameStrip(bIECMode, termOccId, tag, includeSelf, termOccs);
                        }

                        if (occType.HasFlag(OccType.PanelTerminal))
                        {
                            this.getPanelTerminalOccsInSameStrip(bIECMode, termOccId, tag, includeSelf, termOccs);
                        }
                    }
                }
            }

            return termOccs;
        }

        /// <summary>
        /// Returns the occurrences that share termOccId's link terminal, schematic ones first.
        /// After both lists are in, overwriteTermInSchTermOccs gives the schematic occurrences the
        /// Terminal of the first panel occurrence, so both kinds point at one Terminal. A terminal
        /// level tag without a LinkTerm gives an empty collection, because the lookup below needs
        /// one.
        /// </summary>
        public Collection<TerminalOcc> getTerminalOccsForSameTerminal(OccType occType, OccID termOccId, Collection<string> attributeNames = null)
        {
            Collection<TerminalOcc> termOccs = new Collection<TerminalOcc>();

            if (termOccId != null)
            {
                if (occType.HasFlag(OccType.PanelTerminal) || occType.HasFlag(OccType.SchematicTerminal))
                {
                    bool bIECMode = this.IsProjectInIECMode();
                    TerminalLevelTag tag = this.getTerminalLevelTag(bIECMode, termOccId);

                    if (tag != null)
                    {
                        if (occType.HasFlag(OccType.SchematicTerminal))
                        {
                            this.getTerminalOccsForSameTerminal(bIECMode, tag, false, attributeNames, termOccs);
                        }

                        if (occType.HasFlag(OccType.PanelTerminal))
                        {
                            this.getTerminalOccsForSameTerminal(bIECMode, tag, true, attributeNames, termOccs);
                        }

                        this.overwriteTermInSchTermOccs<TerminalOcc>(termOccs);
                    }
                }
            }

            return termOccs;
        }

        /// <summary>
        /// Schematic first, then panel, in the same way as getComponentTag. Returns null when the
        /// handle has no parent/child row in either TERMS or PNLTERM for that drawing.
        /// </summary>
        private TerminalLevelTag getTerminalLevelTag(bool bIECMode, OccID termOccId)
        {
            if (termOccId != null)
            {
                TerminalLevelTag tag = this.getSchTerminalLevelTag(bIECMode, termOccId);
                if (tag != null)
                {
                    return tag;
                }

                return this.getPanelTerminalLevelTag(bIECMode, termOccId);
            }

            return null;
        }

        /// <summary>
        /// Reads the strip tag, INST, LOC, terminal number and link terminal from the first TERMS
        /// row with this drawing and handle and a PAR1_CHLD2 of '1' or '2', and builds the level
        /// tag from them.
        /// </summary>
        private TerminalLevelTag getSchTerminalLevelTag(bool bIECMode, OccID termOccId)
        {
            if (termOccId != null)
            {
                Collection<string> colSelect = new Collection<string>();
                colSelect.Add("TAGSTRIP");
                colSelect.Add("INST");
                colSelect.Add("LOC");
                colSelect.Add("TERM");
                colSelect.Add("LINKTERM");

                Collection<Tuple<string, string, CompareOperator>> dwgWhereClauses = new Collection<Tuple<string, string, CompareOperator>>();
                dwgWhereClauses.Add(new Tuple<string, string, CompareOperator>("DWGNAME", QueryBuilder.GetQuotedValue(termOccId.DrawingPath, false), CompareOperator.In));

                Collection<Tuple<string, string, CompareOperator>> relWhereClauses = new Collection<Tuple<string, string, CompareOperator>>();
                relWhereClauses.Add(new Tuple<string, string, CompareOperator>("HDL", QueryBuilder.GetQuotedValue(termOccId.EntityHandle, false), CompareOperator.In));

                Collection<string> par1chld2Vals = new Collection<string>();
                par1chld2Vals.Add("1");
                par1chld2Vals.Add("2");
                relWhereClauses.Add(new Tuple<string, string, CompareOperator>("PAR1_CHLD2", this.getCommaSeparatedWhereVals(par1chld2Vals), CompareOperator.In));

                string query = QueryBuilder.BuildJoinQuery(
                    "PDS_DWGINDEX",
                    "TERMS",
                    null,
                    colSelect,
                    "DWGIDX",
                    "DWGIX",
                    null,
                    "VAL({0})",
                    dwgWhereClauses,
                    relWhereClauses);
                if (!string.IsNullOrWhiteSpace(query))
                {
                    DataTable dt = null;
                    if (this.execQuery(query, ref dt) && dt.Rows.Count > 0)
                    {
                        string termStrip = dt.Rows[0]["TAGSTRIP"].ToString();
                        string termInst = dt.Rows[0]["INST"].ToString();
                        string termLoc = dt.Rows[0]["LOC"].ToString();
                        string termNo = dt.Rows[0]["TERM"].ToString();
                        string linkTerm = dt.Rows[0]["LINKTERM"].ToString();
                        return this.getTerminalLevelTag(bIECMode, termOccId.DrawingPath, termInst, termLoc, termStrip, termNo, linkTerm);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Same lookup as the schematic version, against PNLTERM.
        /// </summary>
        private TerminalLevelTag getPanelTerminalLevelTag(bool bIECMode, OccID termOccId)
        {
            if (termOccId != null)
            {
                Collection<string> colSelect = new Collection<string>();
                colSelect.Add("TAGSTRIP");
                colSelect.Add("INST");
                colSelect.Add("LOC");
                colSelect.Add("TERM");
                colSelect.Add("LINKTERM");

                Collection<Tuple<string, string, CompareOperator>> dwgWhereClauses = new Collection<Tuple<string, string, CompareOperator>>();
                dwgWhereClauses.Add(new Tuple<string, string, CompareOperator>("DWGNAME", QueryBuilder.GetQuotedValue(termOccId.DrawingPath, false), CompareOperator.In));

                Collection<Tuple<string, string, CompareOperator>> relWhereClauses = new Collection<Tuple<string, string, CompareOperator>>();
                relWhereClauses.Add(new Tuple<string, string, CompareOperator>("HDL", QueryBuilder.GetQuotedValue(termOccId.EntityHandle, false), CompareOperator.In));

                Collection<string> par1chld2Vals = new Collection<string>();
                par1chld2Vals.Add("1");
                par1chld2Vals.Add("2");
                relWhereClauses.Add(new Tuple<string, string, CompareOperator>("PAR1_CHLD2", this.getCommaSeparatedWhereVals(par1chld2Vals), CompareOperator.In));

                string query = QueryBuilder.BuildJoinQuery(
                    "PDS_DWGINDEX",
                    "PNLTERM",
                    null,
                    colSelect,
                    "DWGIDX",
                    "DWGIX",
                    null,
                    "VAL({0})",
                    dwgWhereClauses,
                    relWhereClauses);
                if (!string.IsNullOrWhiteSpace(query))
                {
                    DataTable dt = null;
                    if (this.execQuery(query, ref dt) && dt.Rows.Count > 0)
                    {
                        string termStrip = dt.Rows[0]["TAGSTRIP"].ToString();
                        string termInst = dt.Rows[0]["INST"].ToString();
                        string termLoc = dt.Rows[0]["LOC"].ToString();
                        string termNo = dt.Rows[0]["TERM"].ToString();
                        string linkTerm = dt.Rows[0]["LINKTERM"].ToString();
                        return this.getTerminalLevelTag(bIECMode, termOccId.DrawingPath, termInst, termLoc, termStrip, termNo, linkTerm);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Resolves the terminal level tag once and reuses it for both searches; the result is true
        /// in every case. Schematic matches are added before panel ones.
        /// </summary>
        private bool getRelatedTerminalOccs(bool bIECMode, OccType occType, OccID termOccId, bool includeSelf,
            Collection<ComponentOcc> compOccs)
        {
            if (occType.HasFlag(OccType.PanelTerminal) || occType.HasFlag(OccType.SchematicTerminal))
            {
                TerminalLevelTag termLevelTag = getTerminalLevelTag(bIECMode, termOccId);

                if (termLevelTag != null)
                {
                    if (occType.HasFlag(OccType.SchematicTerminal))
                    {
                        this.getRelatedSchTerminalOccs(bIECMode, termOccId, termLevelTag, includeSelf, compOccs);
                    }

                    if (occType.HasFlag(OccType.PanelTerminal))
                    {
                        this.getRelatedPanelTerminalOccs(bIECMode, termOccId, termLevelTag, includeSelf, compOccs);
                    }
                }

            }

            return true;

        }

        /// <summary>
        /// Finds TERMS rows in all drawings that are on the strip and are the same terminal as
        /// tLevelTag. When the starting terminal has a link terminal, rows are selected by
        /// LINKTERM; otherwise they are selected by terminal number. Each row must then pass the
        /// checks below. Matches become SchematicTerminal occurrences with LNUMBER and STRIPSEQ
        /// stored as ints, -1 when unparsable.
        /// </summary>
        private bool getRelatedSchTerminalOccs(bool bIECMode, OccID termOccId, TerminalLevelTag tLevelTag, bool includeSelf,
            Collection<ComponentOcc> compOccs)
        {
            if (termOccId != null && tLevelTag != null && compOccs != null)
            {

                Collection<string> colKeys = new Collection<string>();
                colKeys.Add("DWGNAME");

                Collection<string> colSelect = new Collection<string>();
                colSelect.Add("DWGIX");
                colSelect.Add("HDL");
                colSelect.Add("INST");
                colSelect.Add("LOC");
                colSelect.Add("TAGSTRIP");
                colSelect.Add("TERM");
                colSelect.Add("LINKTERM");
                colSelect.Add("LNUMBER");
                colSelect.Add("STRIPSEQ");

                Collection<Tuple<string, string, CompareOperator>> relWhereClauses = new Collection<Tuple<string, string, CompareOperator>>();
                relWhereClauses.Add(new Tuple<string, string, CompareOperator>("TAGSTRIP", QueryBuilder.GetQuotedValue(tLevelTag.Tag, false), CompareOperator.In));
                // Example: strip X1 with link terminal 'L5' selects the X1 rows whose LINKTERM is
                // 'L5', whatever their number; strip X1 terminal 3 with no link terminal selects
                // the X1 rows whose TERM is '3'.
                if (string.IsNullOrWhiteSpace(tLevelTag.LinkTerm))
                {
                    relWhereClauses.Add(new Tuple<string, string, CompareOperator>("TERM", QueryBuilder.GetQuotedValue(tLevelTag.Number, false), CompareOperator.In));
                }
                else
                {
                    relWhereClauses.Add(new Tuple<string, string, CompareOperator>("LINKTERM", QueryBuilder.GetQuotedValue(tLevelTag.LinkTerm, false), CompareOperator.In));
                }

                relWhereClauses.Add(new Tuple<string, string, CompareOperator>("WDTYPE", null, CompareOperator.Equal));

                Collection<string> par1chld2Vals = new Collection<string>();
                par1chld2Vals.Add("1");
                par1chld2Vals.Add("2");
                relWhereClauses.Add(new Tuple<string, string, CompareOperator>("PAR1_CHLD2", this.getCommaSeparatedWhereVals(par1chld2Vals), CompareOperator.In));

                string query = QueryBuilder.BuildJoinQuery(
                    "PDS_DWGINDEX",
                    "TERMS",
                    colKeys,
                    colSelect,
                    "DWGIDX",
                    "DWGIX",
                    null,
                    "VAL({0})",
                    null,
                    relWhereClauses);
                if (!string.IsNullOrWhiteSpace(query))
                {
                    DataTable dt = null;
                    if (this.execQuery(query, ref dt) && dt.Rows.Count > 0)
                    {
                        foreach (DataRow dr in dt.Rows)
                        {
                            string termStrip = dr["TAGSTRIP"].ToString();
                            string termInst = dr["INST"].ToString();
                            string termLoc = dr["LOC"].ToString();
                            string termNo = dr["TERM"].ToString();
                            string linkTerm = dr["LINKTERM"].ToString();
                            string dwgName = dr["DWGNAME"].ToString();

                            TerminalTag tTag = new TerminalTag(tLevelTag);
                            TerminalTag refTTag = this.getTerminalTag(bIECMode, dwgName, termInst, termLoc, termStrip, linkTerm);
                            // First check: the number-free TerminalTag built from the row, using
                            // its strip, INST, LOC, link terminal and, in IEC mode, its drawing's
                            // values, must equal the TerminalTag made from tLevelTag.
                            if (!tTag.Equals(refTTag))
                            {
                                continue;
                            }
                            else if (string.IsNullOrWhiteSpace(linkTerm) && string.IsNullOrWhiteSpace(tLevelTag.LinkTerm))
                            {
                                // If link terminal does not break at this level, check whole terminal
                                TerminalTag wholeTTag = this.getTerminalLevelTag(bIECMode, dwgName, termInst, termLoc, termStrip, termNo, linkTerm);
                                // With no link terminal on either side, the number is what
                                // identifies the terminal, so the level tag including TERM must
                                // match as well.
                                if (!tLevelTag.Equals(wholeTTag))
                                {
                                    continue;
                                }
                            }

                            OccID relTermOccId = new OccID(dr["DWGNAME"].ToString(), dr["HDL"].ToString(),
                                    this.parseInt(dr["DWGIX"].ToString(), -1));

                            if (!includeSelf && termOccId.Equals(relTermOccId))
                            {
                                // ignore self
                                continue;
                            }

                            string lnoStr = dr["LNUMBER"].ToString();
                            string stripSeqStr = dr["STRIPSEQ"].ToString();
                            int lno = this.parseInt(lnoStr, -1);
                            int stripSeq = this.parseInt(stripSeqStr, -1);

                            // LNUMBER and STRIPSEQ are stored as boxed ints rather than text.
                            TerminalOcc termOcc = new TerminalOcc(OccType.SchematicTerminal, relTermOccId);
                            termOcc.Tag = refTTag;
                            termOcc.Attributes.Add("LNUMBER", lno);
                            termOcc.Attributes.Add("STRIPSEQ", stripSeq);
                            compOccs.Add(termOcc);
                        }
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Panel counterpart of the schematic search, against PNLTERM, with the same two checks but
        /// no WDTYPE condition. Panel rows carry no line number, so LNUMBER is always -1.
        /// </summary>
        private bool getRelatedPanelTerminalOccs(bool bIECMode, OccID termOccId, TerminalLevelTag termLevelTag, bool includeSelf,
            Collection<ComponentOcc> compOccs)
        {
            if (termOccId != null && termLevelTag != null && compOccs != null)
            {
                Collection<string> colKeys = new Collection<string>();
                colKeys.Add("DWGNAME");

                Collection<string> colSelect = new Collection<string>();
                colSelect.Add("DWGIX");
                colSelect.Add("TAGSTRIP");
                colSelect.Add("HDL");
                colSelect.Add("INST");
                colSelect.Add("LOC");
                colSelect.Add("TERM");
                colSelect.Add("LINKTERM");
                colSelect.Add("STRIPSEQ");

                Collection<Tuple<string, string, CompareOperator>> relWhereClauses = new Collection<Tuple<string, string, CompareOperator>>();
                relWhereClauses.Add(new Tuple<string, string, CompareOperator>("TAGSTRIP", QueryBuilder.GetQuotedValue(termLevelTag.Tag, false), CompareOperator.In));
                if (string.IsNullOrWhiteSpace(termLevelTag.LinkTerm))
                {
                    relWhereClauses.Add(new Tuple<string, string, CompareOperator>("TERM", QueryBuilder.GetQuotedValue(termLevelTag.Number, false), CompareOperator.In));
                }
                else
                {
                    relWhereClauses.Add(new Tuple<string, string, CompareOperator>("LINKTERM", QueryBuilder.GetQuotedValue(termLevelTag.LinkTerm, false), CompareOperator.In));
                }


                Collection<string> par1chld2Vals = new Collection<string>();
                par1chld2Vals.Add("1");
                par1chld2Vals.Add("2");
                relWhereClauses.Add(new Tuple<string, string, CompareOperator>("PAR1_CHLD2", this.getCommaSeparatedWhereVals(par1chld2Vals), CompareOperator.In));

                string query = QueryBuilder.BuildJoinQuery(
                    "PDS_DWGINDEX",
                    "PNLTERM",
                    colKeys,
                    colSelect,
                    "DWGIDX",
                    "DWGIX",
                    null,
                    "VAL({0})",
                    null,
                    relWhereClauses);
                if (!string.IsNullOrWhiteSpace(query))
                {
                    DataTable dt = null;
                    if (this.execQuery(query, ref dt) && dt.Rows.Count > 0)
                    {
                        foreach (DataRow dr in dt.Rows)
                        {

                            string termStrip = dr["TAGSTRIP"].ToString();
                            string termInst = dr["INST"].ToString();
                            string termLoc = dr["LOC"].ToString();
                            string termNo = dr["TERM"].ToString();
                            string linkTerm = dr["LINKTERM"].ToString();
                            string dwgName = dr["DWGNAME"].ToString();

                            TerminalTag tTag = new TerminalTag(termLevelTag);
                            TerminalTag refTTag = this.getTerminalTag(bIECMode, dwgName, termInst, termLoc, termStrip, linkTerm);

                            if (!tTag.Equals(refTTag))
                            {
                                continue;
                            }
                            else if (string.IsNullOrWhiteSpace(linkTerm) && string.IsNullOrWhiteSpace(termLevelTag.LinkTerm))
                            {
                                // If link terminal does not break at this level, check whole terminal
                                TerminalTag wholeTTag = this.getTerminalLevelTag(bIECMode, dwgName, termInst, termLoc, termStrip, termNo, linkTerm);
                                if (!termLevelTag.Equals(wholeTTag))
                                {
                                    continue;
                                }
                            }

                            OccID relTermOccId = new OccID(dr["DWGNAME"].ToString(), dr["HDL"].ToString(),
                                    this.parseInt(dr["DWGIX"].ToString(), -1));

                            if (!includeSelf && termOccId.Equals(relTermOccId))
                            {
                                // ignore self
                                continue;
                            }

                            string stripSeqStr = dr["STRIPSEQ"].ToString();
                            int stripSeq = this.parseInt(stripSeqStr, -1);

                            TerminalOcc termOcc = new TerminalOcc(OccType.PanelTerminal, relTermOccId);
                            termOcc.Tag = refTTag;
                            termOcc.Attributes.Add("LNUMBER", -1);
                            termOcc.Attributes.Add("STRIPSEQ", stripSeq);
                            compOccs.Add(termOcc);
                        }
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Selects parent/child TERMS rows with the strip's TAGSTRIP across drawings. Each row's
        /// tag is rebuilt without number or link terminal, and the row is kept when
        /// sameTerminalStrip holds against tTag. No TERM or LINKTERM condition applies, so rows for
        /// any terminal number on the strip can be returned.
        /// </summary>
        private bool getSchTerminalOccsInSameStrip(bool bIECMode, OccID termOccId, TerminalLevelTag tTag, bool includeSelf,
            Collection<TerminalOcc> termOccs)
        {
            if (termOccId != null && tTag != null && termOccs != null)
            {
                Collection<string> colKeys = new Collection<string>();
                colKeys.Add("DWGNAME");

                Collection<string> colSelect = new Collection<string>();
                colSelect.Add("DWGIX");
                colSelect.Add("HDL");
                colSelect.Add("INST");
                colSelect.Add("LOC");
                colSelect.Add("TAGSTRIP");
                colSelect.Add("LNUMBER");
                colSelect.Add("STRIPSEQ");

                Collection<Tuple<string, string, CompareOperator>> relWhereClauses = new Collection<Tuple<string, string, CompareOperator>>();
                relWhereClauses.Add(new Tuple<string, string, CompareOperator>("TAGSTRIP", QueryBuilder.GetQuotedValue(tTag.Tag, false), CompareOperator.In));
                relWhereClauses.Add(new Tuple<string, string, CompareOperator>("WDTYPE", null, CompareOperator.Equal));

                Collection<string> par1chld2Vals = new Collection<string>();
                par1chld2Vals.Add("1");
                par1chld2Vals.Add("2");
                relWhereClauses.Add(new Tuple<string, string, CompareOperator>("PAR1_CHLD2", this.getCommaSeparatedWhereVals(par1chld2Vals), CompareOperator.In));

                string query = QueryBuilder.BuildJoinQuery(
                    "PDS_DWGINDEX",
                    "TERMS",
                    colKeys,
                    colSelect,
                    "DWGIDX",
                    "DWGIX",
                    null,
                    "VAL({0})",
                    null,
                    relWhereClauses);
                if (!string.IsNullOrWhiteSpace(query))
                {
                    DataTable dt = null;
                    if (this.execQuery(query, ref dt) && dt.Rows.Count > 0)
                    {
                        foreach (DataRow dr in dt.Rows)
                        {
                            string termStrip = dr["TAGSTRIP"].ToString();
                            string termInst = dr["INST"].ToString();
                            string termLoc = dr["LOC"].ToString();
                            string dwgName = dr["DWGNAME"].ToString();

                            TerminalLevelTag refTTag = this.getTerminalLevelTag(bIECMode, dwgName, termInst, termLoc, termStrip, null, null);
                            if (!refTTag.sameTerminalStrip(tTag))
                            {
                                continue;
                            }

                            OccID relTermOccId = new OccID(dr["DWGNAME"].ToString(), dr["HDL"].ToString(),
                                    this.parseInt(dr["DWGIX"].ToString(), -1));

                            if (!includeSelf && termOccId.Equals(relTermOccId))
                            {
                                // ignore self
                                continue;
                            }

                            string lnoStr = dr["LNUMBER"].ToString();
                            string stripSeqStr = dr["STRIPSEQ"].ToString();
                            int lno = this.parseInt(lnoStr, -1);
                            int stripSeq = this.parseInt(stripSeqStr, -1);

                            TerminalOcc termOcc = new TerminalOcc(OccType.SchematicTerminal, relTermOccId);
                            termOcc.Tag = refTTag;
                            termOcc.Attributes.Add("LNUMBER", lno);
                            termOcc.Attributes.Add("STRIPSEQ", stripSeq);
                            termOccs.Add(termOcc);
                        }
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Panel version over PNLTERM, with no WDTYPE condition; LNUMBER is fixed at -1, as in the
        /// other panel terminal reads.
        /// </summary>
        private bool getPanelTerminalOccsInSameStrip(bool bIECMode, OccID termOccId, TerminalLevelTag termTag, bool includeSelf,
            Collection<TerminalOcc> termOccs)
        {
            if (termOccId != null && termTag != null && termOccs != null)
            {
                Collection<string> colKeys = new Collection<string>();
                colKeys.Add("DWGNAME");

                Collection<string> colSelect = new Collection<string>();
                colSelect.Add("DWGIX");
                colSelect.Add("TAGSTRIP");
                colSelect.Add("HDL");
                colSelect.Add("INST");
                colSelect.Add("LOC");
                colSelect.Add("STRIPSEQ");

                Collection<Tuple<string, string, CompareOperator>> relWhereClauses = new Collection<Tuple<string, string, CompareOperator>>();
                relWhereClauses.Add(new Tuple<string, string, CompareOperator>("TAGSTRIP", QueryBuilder.GetQuotedValue(termTag.Tag, false), CompareOperator.In));

                Collection<string> par1chld2Vals = new Collection<string>();
                par1chld2Vals.Add("1");
                par1chld2Vals.Add("2");
                relWhereClauses.Add(new Tuple<string, string, CompareOperator>("PAR1_CHLD2", this.getCommaSeparatedWhereVals(par1chld2Vals), CompareOperator.In));

                string query = QueryBuilder.BuildJoinQuery(
                    "PDS_DWGINDEX",
                    "PNLTERM",
                    colKeys,
                    colSelect,
                    "DWGIDX",
                    "DWGIX",
                    null,
                    "VAL({0})",
                    null,
                    relWhereClauses);
                if (!string.IsNullOrWhiteSpace(query))
                {
                    DataTable dt = null;
                    if (this.execQuery(query, ref dt) && dt.Rows.Count > 0)
                    {
                        foreach (DataRow dr in dt.Rows)
                        {
                            string termStrip = dr["TAGSTRIP"].ToString();
                            string termInst = dr["INST"].ToString();
                            string termLoc = dr["LOC"].ToString();
                            string dwgName = dr["DWGNAME"].ToString();

                            TerminalLevelTag refTTag = this.getTerminalLevelTag(bIECMode, dwgName, termInst, termLoc, termStrip, null, null);
                            if (!refTTag.sameTerminalStrip(termTag))
                            {
                                continue;
                            }

                            OccID relTermOccId = new OccID(dr["DWGNAME"].ToString(), dr["HDL"].ToString(),
                                    this.parseInt(dr["DWGIX"].ToString(), -1));

                            if (!includeSelf && termOccId.Equals(relTermOccId))
                            {
                                // ignore self
                                continue;
                            }

                            string stripSeqStr = dr["STRIPSEQ"].ToString();
                            int stripSeq = this.parseInt(stripSeqStr, -1);

                            TerminalOcc termOcc = new TerminalOcc(OccType.PanelTerminal, relTermOccId);
                            termOcc.Tag = refTTag;
                            termOcc.Attributes.Add("LNUMBER", -1);
                            termOcc.Attributes.Add("STRIPSEQ", stripSeq);
                            termOccs.Add(termOcc);
                        }
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Adapter for one drawing: the where callback adds the DWGIX condition, and the drawing
        /// callback returns the same path and index for every row, so the shared reader needs no
        /// DWGIX column. Returns false for an unknown drawing.
        /// </summary>
        private bool getSchTerminalOccs(bool bIECMode, DrawingID dwgId, Collection<string> attributeNames, OrderedDictionary compOccs)
        {
            if (dwgId != null && compOccs != null)
            {
                int dwgIndex = this.getDrawingIndex(dwgId);
                if (dwgIndex > 0)
                {
                    Func<DataRow, Tuple<string, int>> getDrawingIdFunc = (DataRow dr) =>
                    {
                        return new Tuple<string, int>(dwgId.DrawingPath, dwgIndex);
                    };

                    Func<Collection<Tuple<string, string, CompareOperator>>, bool> getWhereValuesFunc = (Collection<Tuple<string, string, CompareOperator>> whereValues) =>
                    {
                        if (whereValues != null)
                        {
                            whereValues.Add(new Tuple<string, string, CompareOperator>("DWGIX", QueryBuilder.GetQuotedValue(dwgIndex.ToString(), false), CompareOperator.In));
                            return true;
                        }

                        return false;

                    };

                    return this.getSchTerminalOccs(bIECMode, getDrawingIdFunc, null, getWhereValuesFunc, attributeNames, compOccs);
                }
            }

            return false;
        }

        /// <summary>
        /// Panel adapter, arranged the same way as the schematic one.
        /// </summary>
        private bool getPanelTerminalOccs(bool bIECMode, DrawingID dwgId, Collection<string> attributeNames, OrderedDictionary compOccs)
        {
            if (dwgId != null && compOccs != null)
            {
                int dwgIndex = this.getDrawingIndex(dwgId);
                if (dwgIndex > 0)
                {
                    Func<DataRow, Tuple<string, int>> getDrawingIdFunc = (DataRow dr) =>
                    {
                        return new Tuple<string, int>(dwgId.DrawingPath, dwgIndex);
                    };

                    Func<Collection<Tuple<string, string, CompareOperator>>, bool> getWhereValuesFunc = (Collection<Tuple<string, string, CompareOperator>> whereValues) =>
                    {
                        if (whereValues != null)
                        {
                            whereValues.Add(new Tuple<string, string, CompareOperator>("DWGIX", QueryBuilder.GetQuotedValue(dwgIndex.ToString(), false), CompareOperator.In));
                            return true;
                        }

                        return false;
                    };

                    return this.getPanelTerminalOccs(bIECMode, getDrawingIdFunc, null, getWhereValuesFunc, attributeNames, compOccs);
                }
            }

            return false;
        }

        /// <summary>
        /// Shared TERMS reader. The callbacks can add columns and where conditions, and the rows
        /// then go to PopulateTerminalOccs with schematic-specific builders. A caller either passes
        /// getDrawingIdFunc, or leaves it null and adds DWGIX through getColumnSelectFunc so that
        /// each row can name its own drawing. Returns false when no rows come back.
        /// </summary>
        private bool getSchTerminalOccs(bool bIECMode, Func<DataRow, Tuple<string, int>> getDrawingIdFunc, Func<Collection<string>, bool> getColumnSelectFunc,
            Func<Collection<Tuple<string, string, CompareOperator>>, bool> getWhereValuesFunc, Collection<string> attributeNames, OrderedDictionary compOccs)
        {
            if (compOccs != null)
            {
                Collection<string> colSelect = new Collection<string>();
                colSelect.Add("HDL");
                colSelect.Add("TAGSTRIP");
                colSelect.Add("INST");
                colSelect.Add("LOC");
                colSelect.Add("PAR1_CHLD2");
                colSelect.Add("LINKTERM");
                colSelect.Add("TERM");
                colSelect.Add("LABEL");
                colSelect.Add("PINL");
                colSelect.Add("PINR");
                colSelect.Add("LNUMBER");
                colSelect.Add("TERMFLAG");
                colSelect.Add("WIRENO");

                if (getColumnSelectFunc != null)
                {
                    getColumnSelectFunc(colSelect);
                }

                // *CATALOGCATEGORY is kept out of both the select list and the row copy; terminals
                // get the fixed value 'TRMS' instead, added in getTermAttFunc below.
                Collection<string> filteredAttNames = new Collection<string>();
                filteredAttNames.Add("*CATALOGCATEGORY");

                bool bIncCatalogCategoryAtt;
                PopulateColumnSelect(attributeNames, ref colSelect, filteredAttNames, out bIncCatalogCategoryAtt);

                Collection<Tuple<string, string, CompareOperator>> relWhereClauses = new Collection<Tuple<string, string, CompareOperator>>();
                relWhereClauses.Add(new Tuple<string, string, CompareOperator>("WDTYPE", null, CompareOperator.Equal));
                if (getWhereValuesFunc != null)
                {
                    getWhereValuesFunc(relWhereClauses);
                }

                string query = QueryBuilder.BuildBasicSelectQuery(
                    "TERMS",
                    colSelect,
                    relWhereClauses,
                    null);
                if (!string.IsNullOrWhiteSpace(query))
                {
                    DataTable dt = null;
                    if (this.execQuery(query, ref dt) && dt.Rows.Count > 0)
                    {
                        Func<DataRow, OccID, ComponentOcc> makeTermOccFunc = (DataRow dr, OccID occId) =>
                        {
                            if (dr != null && occId != null)
                            {
                                string termStr = dr["TERM"].ToString();
                                int lino = this.parseInt(dr["LNUMBER"].ToString(), -1);

                                // A row with an empty TERM and a TERMFLAG of exactly '0' takes its
                                // number from WIRENO instead; TERM '', TERMFLAG '0' and WIRENO
                                // '105' give the number '105'.
                                if (string.IsNullOrEmpty(termStr) && string.Compare(dr["TERMFLAG"].ToString(), "0", StringComparison.Ordinal) == 0)
                                {
                                    termStr = dr["WIRENO"].ToString();
                                }

                                TerminalSchOcc termOcc = new TerminalSchOcc(occId, null, termStr, lino);
                                return termOcc;
                            }

                            return null;
                        };

                        Func<DataRow, OrderedDictionary, bool> getTermAttFunc = (DataRow dr, OrderedDictionary termAtt) =>
                        {
                            if (dr != null && termAtt != null)
                            {
                                this.PopulateComponentOccAttributeValues(attributeNames, filteredAttNames, bIncCatalogCategoryAtt, dr, false, ref termAtt);
                                if (attributeNames != null && attributeNames.Contains("*CATALOGCATEGORY"))
                                {
                                    termAtt.Add("*CATALOGCATEGORY", "TRMS");
                                }

                                return true;
                            }

                            return false;
                        };

                        // No level callback is passed, so schematic level rows carry only LABEL,
                        // PINL and PINR.
                        return this.PopulateTerminalOccs(dt.Rows, bIECMode, getDrawingIdFunc, makeTermOccFunc, getTermAttFunc, null, compOccs);
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Shared PNLTERM reader with the same callback shape. Panel rows have no WDTYPE condition
        /// and no LNUMBER, TERMFLAG or WIRENO; their CATEGORY column is always read and always
        /// stored, and each level also records its own TERM.
        /// </summary>
        private bool getPanelTerminalOccs(bool bIECMode, Func<DataRow, Tuple<string, int>> getDrawingIdFunc, Func<Collection<string>, bool> getColumnSelectFunc,
            Func<Collection<Tuple<string, string, CompareOperator>>, bool> getWhereValuesFunc, Collection<string> attributeNames, OrderedDictionary compOccs)
        {
            if (compOccs != null)
            {
                Collection<string> colSelect = new Collection<string>();
                colSelect.Add("HDL");
                colSelect.Add("TAGSTRIP");
                colSelect.Add("INST");
                colSelect.Add("LOC");
                colSelect.Add("PAR1_CHLD2");
                colSelect.Add("LINKTERM");
                colSelect.Add("TERM");
                colSelect.Add("LABEL");
                colSelect.Add("PINL");
                colSelect.Add("PINR");
                colSelect.Add("CATEGORY");

                if (getColumnSelectFunc != null)
                {
                    getColumnSelectFunc(colSelect);
                }

                Collection<string> filteredAttNames = new Collection<string>();
                // CATEGORY is filtered from the generic copy because getTermAttFunc adds it
                // unconditionally; copying it as well would make that later Add throw for a
                // duplicate key.
                filteredAttNames.Add("CATEGORY");
                filteredAttNames.Add("*CATALOGCATEGORY");

                bool bIncCatalogCategoryAtt = false;
                PopulateColumnSelect(attributeNames, ref colSelect, filteredAttNames, out bIncCatalogCategoryAtt);

                Collection<Tuple<string, string, CompareOperator>> relWhereClauses = new Collection<Tuple<string, string, CompareOperator>>();
                if (getWhereValuesFunc != null)
                {
                    getWhereValuesFunc(relWhereClauses);
                }

                string query = QueryBuilder.BuildBasicSelectQuery(
                    "PNLTERM",
                    colSelect,
                    relWhereClauses,
                    null);
                if (!string.IsNullOrWhiteSpace(query))
                {
                    DataTable dt = null;
                    if (this.execQuery(query, ref dt) && dt.Rows.Count > 0)
                    {
                        Func<DataRow, OccID, ComponentOcc> makeTermOccFunc = (DataRow dr, OccID occId) =>
                        {
                            if (dr != null && occId != null)
                            {
                                string termStr = dr["TERM"].ToString();

                                TerminalPanelOcc termOcc = new TerminalPanelOcc(occId, null, termStr);
                                return termOcc;
                            }

                            return null;
                        };

                        Func<DataRow, OrderedDictionary, bool> getTermAttFunc = (DataRow dr, OrderedDictionary termAtt) =>
                        {
                            if (dr != null && termAtt != null)
                            {
                                this.PopulateComponentOccAttributeValues(attributeNames, filteredAttNames, bIncCatalogCategoryAtt, dr, true, ref termAtt);
                                if (attributeNames != null && attributeNames.Contains("*CATALOGCATEGORY"))
                                {
                                    termAtt.Add("*CATALOGCATEGORY", "TRMS");
                                }

                                // 'as string' stores null when CATEGORY is DBNull; the key is
                                // added either way.
                                string category = dr["CATEGORY"] as string;
                                termAtt.Add("CATEGORY", category);
                                return true;
                            }

                            return false;
                        };

                        Func<DataRow, TermLevel, bool> getTermLevelAttFunc = (DataRow dr, TermLevel termLevel) =>
                        {
                            if (dr != null && termLevel != null)
                            {
                                string term = dr["TERM"].ToString();
                                // overwriteTermInSchTermOccs fills level 1's TERM from the
                                // occurrence number only when the value stored here is empty.
                                termLevel.Attributes.Add("TERM", term);

                                return true;
                            }

                            return false;
                        };

                        return this.PopulateTerminalOccs(dt.Rows, bIECMode, getDrawingIdFunc, makeTermOccFunc, getTermAttFunc, getTermLevelAttFunc, compOccs);
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Builds a terminal level tag in the same way getComponentTag builds component tags: in
        /// IEC mode it starts from the drawing's IEC_INST and IEC_LOC and applies the row's INST
        /// and LOC as overrides; otherwise it uses the row values directly. The strip searches pass
        /// a null number and link terminal to get a strip-only tag.
        /// </summary>
        private TerminalLevelTag getTerminalLevelTag(bool bIECMode, string dwgPath, string termInst, string termLoc, string termTag, string termNumber, string linkTerm)
        {
            TerminalLevelTag retTermLevelTag = null;

            if (bIECMode)
            {
                DrawingID dwgId = new DrawingID(dwgPath);
                Collection<string> colSelect = new Collection<string>();
                colSelect.Add("IEC_INST");
                colSelect.Add("IEC_LOC");
                OrderedDictionary dwgProp = this.getDrawingProperties(dwgId, colSelect);

                string dwgIecInst = null;
                string dwgIecLoc = null;

                if (dwgProp != null)
                {
                    dwgIecInst = dwgProp["IEC_INST"] as string;
                    dwgIecLoc = dwgProp["IEC_LOC"] as string;
                }

                retTermLevelTag = new TerminalLevelTag(true, dwgIecInst, dwgIecLoc, termTag, termNumber, linkTerm);
                retTermLevelTag.applyComponentOverride(termInst, termLoc);
            }
            else
            {
                retTermLevelTag = new TerminalLevelTag(false, termInst, termLoc, termTag, termNumber, linkTerm);
            }

            return retTermLevelTag;
        }

        /// <summary>
        /// Same construction without the terminal number. It is used as the grouping key for
        /// terminal occurrences and as the first, number-free check in the related terminal
        /// searches.
        /// </summary>
        private TerminalTag getTerminalTag(bool bIECMode, string dwgPath, string termInst, string termLoc, string termTag, string linkTerm)
        {
            TerminalTag retTermTag = null;

            if (bIECMode)
            {
                DrawingID dwgId = new DrawingID(dwgPath);
                Collection<string> colSelect = new Collection<string>();
                colSelect.Add("IEC_INST");
                colSelect.Add("IEC_LOC");
                OrderedDictionary dwgProp = this.getDrawingProperties(dwgId, colSelect);

                string dwgIecInst = null;
                string dwgIecLoc = null;

                if (dwgProp != null)
                {
                    dwgIecInst = dwgProp["IEC_INST"] as string;
                    dwgIecLoc = dwgProp["IEC_LOC"] as string;
                }

                retTermTag = new TerminalTag(true, dwgIecInst, dwgIecLoc, termTag, linkTerm);
                retTermTag.applyComponentOverride(termInst, termLoc);
            }
            else
            {
                retTermTag = new TerminalTag(false, termInst, termLoc, termTag, linkTerm);
            }

            return retTermTag;
        }

        // Terminal Component ID is stored only in panel terminals but not in schematic terminals
        // This function makes sure that Schematic terminals share the same Terminal Component iD with panel terminals of the same link terminal.
        private bool overwriteTermInSchTermOccs<T>(OrderedDictionary compOccsDict) where T : ComponentOcc
        {
            // Runs the collection overload on each tag group separately, so a panel terminal
            // shares its Terminal only with schematic occurrences grouped under the same tag.
            // Values that are not a Collection<T> are skipped. The result is true for any non-null
            // dictionary.
            if (compOccsDict != null)
            {
                IDictionaryEnumerator ie = compOccsDict.GetEnumerator();
                if (ie != null)
                {
                    while (ie.MoveNext())
                    {
                        Collection<T> termOccs = ie.Value as Collection<T>;
                        if (termOccs != null)
                        {
                            this.overwriteTermInSchTermOccs<T>(termOccs);
                        }
                    }
                }

                return true;
            }

            return false;
        }

        // Terminal Component ID is stored only in panel terminals but not in schematic terminals
        // This function makes sure that Schematic terminals share the same Terminal Component iD with panel terminals of the same link terminal.
        private bool overwriteTermInSchTermOccs<T>(Collection<T> compOccs) where T : ComponentOcc
        {
            // Uses the first occurrence in the list that is a TerminalPanelOcc typed
            // PanelTerminal. When that occurrence has a Terminal, each TerminalSchOcc typed
            // SchematicTerminal in the list gets that same object, replacing whatever Terminal it
            // had. A list without such a panel occurrence, or whose panel occurrence has no
            // Terminal, is left unchanged.
            if (compOccs != null)
            {
                Func<TerminalPanelOcc> findPanelTerm = () =>
                {
                    foreach (T termOccT in compOccs)
                    {
                        if (OccType.PanelTerminal == termOccT.OccurrenceType)
                        {
                            TerminalPanelOcc panelTermOcc = termOccT as TerminalPanelOcc;
                            if (panelTermOcc != null)
                            {
                                return panelTermOcc;
                            }
                        }
                    }

                    return null;
                };

                TerminalPanelOcc panelOcc = findPanelTerm();
                if (panelOcc != null)
                {
                    Terminal termBlock = panelOcc.Component as Terminal;
                    if (termBlock != null)
                    {
                        // Level 1 is read through the Terminal's indexer. When its TERM attribute
                        // is null or empty, the panel occurrence's Number fills it, so the shared
                        // Terminal carries a terminal number even when the level row had none.
                        TermLevel whTermLevel = termBlock[1];
                        if (whTermLevel != null && string.IsNullOrEmpty(whTermLevel.Attributes["TERM"] as string))
                        {
                            whTermLevel.Attributes["TERM"] = panelOcc.Number;
                        }

                        Func<bool> adjustSchOccs = () =>
                        {
                            foreach (T termOccT in compOccs)
                            {
                                if (OccType.SchematicTerminal == termOccT.OccurrenceType)
                                {
                                    TerminalSchOcc schOcc = termOccT as TerminalSchOcc;
                                    if (schOcc != null)
                                    {
                                        schOcc.Component = termBlock;
                                    }
                                }
                            }

                            return true;
                        };

                        adjustSchOccs();

                    }
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Stores the attribute dictionary for a link terminal, creating its Terminal if needed.
        /// Each occurrence row of the same link terminal replaces the previous dictionary, so the
        /// last row read decides the Terminal's attributes. Returns false for a null map, null
        /// attributes or an empty link terminal.
        /// </summary>
        private bool addTermAttributesToDict(Dictionary<string, Terminal> terminalMap, string linkTerm, OrderedDictionary attributes)
        {
            if (terminalMap != null && !string.IsNullOrEmpty(linkTerm) && attributes != null)
            {
                if (terminalMap.ContainsKey(linkTerm))
                {
                    Terminal term = terminalMap[linkTerm];
                    if (term != null)
                    {
                        term.Attributes = attributes;
                    }
                }
                else
                {
                    Terminal term = new Terminal();
                    term.Attributes = attributes;
                    terminalMap.Add(linkTerm, term);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Adds one level to the link terminal's Terminal, creating it if needed. A level number
        /// already present keeps its first data, and later rows for that number are ignored. Levels
        /// of 0 or less are rejected.
        /// </summary>
        private bool appendTermLevelDataToDict(Dictionary<string, Terminal> terminalMap, string linkTerm, int termLevel, TermLevel termLevelData)
        {
            if (terminalMap != null && !string.IsNullOrEmpty(linkTerm) && termLevel > 0 && termLevelData != null)
            {
                if (terminalMap.ContainsKey(linkTerm))
                {
                    Terminal existingTerm = terminalMap[linkTerm];

                    if (existingTerm != null && existingTerm.Levels != null && !existingTerm.Levels.ContainsKey(termLevel))
                    {
                        existingTerm.Levels.Add(termLevel, termLevelData);
                    }
                }
                else
                {
                    Terminal term = new Terminal();
                    if (term.Levels != null)
                    {
                        term.Levels.Add(termLevel, termLevelData);
                    }

                    terminalMap.Add(linkTerm, term);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Gives each collected occurrence the Terminal built for its tag's link terminal.
        /// Occurrences whose tag is not a TerminalTag, has no link terminal, or names one absent
        /// from the map keep their existing Component.
        /// </summary>
        private bool assignTermToTermOccs(Collection<ComponentOcc> terminalOccs, Dictionary<string, Terminal> terminalMap)
        {
            if (terminalOccs != null && terminalMap != null)
            {
                foreach (TerminalOcc termOcc in terminalOccs)
                {
                    if (termOcc != null)
                    {
                        TerminalTag tTag = termOcc.Tag as TerminalTag;
                        if (tTag != null && !string.IsNullOrEmpty(tTag.LinkTerm) && terminalMap.ContainsKey(tTag.LinkTerm))
                        {
                            Terminal term = terminalMap[tTag.LinkTerm];
                            if (term != null)
                            {
                                termOcc.Component = term;
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Builds terminals in two stages from TERMS or PNLTERM rows. During the scan, rows with
        /// PAR1_CHLD2 1 become occurrences grouped by terminal tag in compOccs, and their
        /// attributes go to a Terminal keyed by LINKTERM; rows from 401 to 499 become levels of
        /// that Terminal. Terminals are attached to occurrences only after the scan, so level rows
        /// may come before or after their occurrence rows.
        /// </summary>
        private bool PopulateTerminalOccs(DataRowCollection dRows, bool bIECMode, Func<DataRow, Tuple<string, int>> getDrawingIdFunc,
            Func<DataRow, OccID, ComponentOcc> makeTermOccFunc, Func<DataRow, OrderedDictionary, bool> getTermAttFunc,
            Func<DataRow, TermLevel, bool> getTermLevelAttFunc, OrderedDictionary compOccs)
        {
            if (dRows != null && compOccs != null)
            {
                Dictionary<string, Terminal> tempTermBlocks = new Dictionary<string, Terminal>();
                Collection<ComponentOcc> termOccsTemp = new Collection<ComponentOcc>();

                foreach (DataRow dr in dRows)
                {
                    if (dr != null)
                    {
                        // An empty link terminal skips the row outright, so terminals without one
                        // produce neither occurrences nor levels here.
                        string linkTerm = dr["LINKTERM"].ToString();
                        if (!string.IsNullOrEmpty(linkTerm))
                        {
                            // Any other value, including 2 and an unparsable column mapped to -1,
                            // is ignored.
                            int par1chld2 = this.parseInt(dr["PAR1_CHLD2"].ToString(), -1);
                            if (par1chld2 > 0)
                            {
                                if (par1chld2 == 1)
                                {
                                    string dwgName = null;
                                    int dwgIx = -1;
                                    // Without a drawing callback, the row's own DWGIX supplies the
                                    // index and the name/index map supplies the name. This needs
                                    // DWGIX in the select list, which
                                    // getTerminalOccsForSameTerminal adds.
                                    if (getDrawingIdFunc == null)
                                    {
                                        dwgIx = this.parseInt(dr["DWGIX"].ToString(), -1);
                                        dwgName = this.getDrawingName(dwgIx);
                                    }
                                    else
                                    {
                                        Tuple<string, int> drawingId = getDrawingIdFunc(dr);
                                        if (drawingId != null)
                                        {
                                            dwgName = drawingId.Item1;
                                            dwgIx = drawingId.Item2;
                                        }
                                    }

                                    if (!string.IsNullOrEmpty(dwgName) && dwgIx > 0 && makeTermOccFunc != null)
                                    {
                                        // a schematic terminal
                                        OccID termOccId = new OccID(dwgName, dr["HDL"].ToString(), dwgIx);
                                        ComponentOcc termOcc = makeTermOccFunc(dr, termOccId);
                                        // The grouping key is built from the strip tag and the
                                        // link terminal, without the terminal number.
                                        ComponentTag tag = this.getTerminalTag(bIECMode, dwgName, dr["INST"].ToString(),
                                            dr["LOC"].ToString(), dr["TAGSTRIP"].ToString(), dr["LINKTERM"].ToString());
                                        termOcc.Tag = tag;

                                        OrderedDictionary termAttributes = new OrderedDictionary();
                                        if (getTermAttFunc != null)
                                        {
                                            getTermAttFunc(dr, termAttributes);
                                        }

                                        addTermAttributesToDict(tempTermBlocks, linkTerm, termAttributes);

                                        termOccsTemp.Add(termOcc);
                                        this.appendCompOccToDict(compOccs, tag, termOcc);
                                    }
                                }
                                else if (par1chld2 > 400 && par1chld2 < 500)
                                {
                                    // a terminal def level
                                    string label = dr["LABEL"].ToString();
                                    string pinLeft = dr["PINL"].ToString();
                                    string pinRight = dr["PINR"].ToString();
                                    TermLevel termLevel = new TermLevel();
                                    termLevel.Attributes.Add("LABEL", label);
                                    termLevel.Attributes.Add("PINL", pinLeft);
                                    termLevel.Attributes.Add("PINR", pinRight);

                                    if (getTermLevelAttFunc != null)
                                    {
                                        getTermLevelAttFunc(dr, termLevel);
                                    }

                                    // Example: PAR1_CHLD2 402 gives level 2, and 401 gives level
                                    // 1, the level that overwriteTermInSchTermOccs reads.
                                    int level = par1chld2 - 400;
                                    appendTermLevelDataToDict(tempTermBlocks, linkTerm, level, termLevel);
                                }
                            }
                        }
                    }
                }

                assignTermToTermOccs(termOccsTemp, tempTermBlocks);

                return true;
            }

            return false;
        }
        
        /// <summary>
        /// Reads the TERMS or PNLTERM rows with tTag's LINKTERM from any drawing, so
        /// getDrawingIdFunc is null and DWGIX is selected so each row can name its drawing. The
        /// result is accepted only when its rows form exactly one tag group. Several groups, such
        /// as the same link terminal under two strip tags, return false and add nothing.
        /// </summary>
        private bool getTerminalOccsForSameTerminal(bool bIECMode, TerminalLevelTag tTag, bool bIsPanel, Collection<string> attributeNames, Collection<TerminalOcc> termOccs)
        {
            if (termOccs != null && tTag != null && !string.IsNullOrEmpty(tTag.LinkTerm))
            {
                Func<Collection<string>,bool> getColumnSelectFunc = (Collection<string> columnSelect) =>
                {
                    if (columnSelect != null)
                    {
                        columnSelect.Add("DWGIX");
                        return true;
                    }

                    return false;
                };

                Func<Collection<Tuple<string, string, CompareOperator>>, bool> getWhereValuesFunc = (Collection<Tuple<string, string, CompareOperator>> whereValues) =>
                {
                    if (whereValues != null)
                    {
                        whereValues.Add(new Tuple<string, string, CompareOperator>("LINKTERM", QueryBuilder.GetQuotedValue(tTag.LinkTerm, false), CompareOperator.In));
                        return true;
                    }

                    return false;
                };

                bool bRetVal = false;
                // A private dictionary is used so that the one-group check counts only this read,
                // not what the caller already holds.
                OrderedDictionary retCompOccsDict = new OrderedDictionary();

                if (bIsPanel)
                {
                    bRetVal = this.getPanelTerminalOccs(
                            bIECMode,
                            null,
                            getColumnSelectFunc,
                            getWhereValuesFunc,
                            attributeNames,
                            retCompOccsDict);
                }
                else
                {
                    bRetVal = this.getSchTerminalOccs(
                        bIECMode,
                        null,
                        getColumnSelectFunc,
                        getWhereValuesFunc,
                        attributeNames,
                        retCompOccsDict);
                }
                
                // bRetVal is true whenever the query returned rows, so this test also requires
                // those rows to fall under a single tag.
                if (bRetVal && 1 == retCompOccsDict.Count)
                {
                    //There should be only one entry since we are looking for terminals connected to a specific terminal
                    //with the same linkterm
                    IDictionaryEnumerator ie = retCompOccsDict.GetEnumerator();
                    if (ie != null)
                    {
                        while (ie.MoveNext())
                        {
                            Collection<ComponentOcc> termOccsInThisStrip = ie.Value as Collection<ComponentOcc>;
                            if (termOccsInThisStrip != null && termOccsInThisStrip.Count > 0)
                            {
                                foreach (ComponentOcc termOccTemp in termOccsInThisStrip)
                                {
                                    TerminalOcc termOcc = termOccTemp as TerminalOcc;
                                    if (termOcc != null)
                                    {
                                        termOccs.Add(termOcc);
                                    }
                                }

                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        #endregion
    }
}
