/*
 * Reads and writes an electrical project database by building SQL text with QueryBuilder and
 * running it through execQuery or mData, then turning the rows into occurrence, tag, connection,
 * drawing and setting objects. Most lookups first map a drawing path to its integer index through
 * PDS_DWGINDEX, then query component, terminal, signal or wire tables keyed by DWGIX. In IEC mode,
 * tags are rebuilt from the drawing's IEC_INST and IEC_LOC properties plus per-row overrides, so
 * SQL only gives a coarse filter and the final tag comparison happens in code. An optional mCache
 * holds the name-index map, drawing properties, wire types and a category evaluator, and writes
 * that can change drawing indices clear it. Write paths delete or upsert rows per drawing index,
 * and PDS_DWGINDEX rows are removed after the records that reference them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Autodesk.Electrical.Database;
using Autodesk.Electrical.Data;
using Autodesk.Electrical.Data.ProjectPrimitives;
using System.Data;
using System.Collections.Specialized;
using System.Data.Common;

namespace Autodesk.Electrical.Data
{
    #region DBProjectData Class

    /// <summary>
    /// <see cref="Autodesk.Electrical.Data.DBProjectData"/> implements the <see cref="Autodesk.Electrical.Data.IProjectDataAPI"/>.
    /// <para>
    /// <see cref="Autodesk.Electrical.Data.DBProjectData"/> contains the implementation to access data in
    /// the project database.
    /// </para>
    /// </summary>
    /// <see cref="Autodesk.Electrical.Data.ProjectDataFactory.CreateProjectData(DbStoreMode, string, bool, bool)"/>
    /// <see cref="Autodesk.Electrical.Data.IProjectDataAPI"/>
    internal abstract class DBProjectData :
        DBProjectDataInternal, IProjectDataAPI, IDisposable
    {
        #region Constructors

        /// <summary>
        /// <see cref="Autodesk.Electrical.Data.DBProjectData"/> implements the <see cref="Autodesk.Electrical.Data.IProjectDataAPI"/>.
        /// This constructor initializes the parameters that can define database connection.
        /// </summary>
        /// <param name="mode">The database store mode</param>
        /// <param name="connContext">The database connection context</param>
        /// <param name="enableCache">Does the opertion need to enable database caching</param>
        /// <param name="isConnectionPool">Does the operation required connection pooling</param>
        public DBProjectData(DbStoreMode mode, string connContext, bool enableCache, bool isConnectionPool) : 
            base(mode, connContext, isConnectionPool, enableCache)
        {
        }

        #endregion

        #region IDisposable Member Functions

        /// <summary>
        /// Disposes this object managed and unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            // Disposing mData and then setting it to null means a second Dispose call fails the
            // null check and does nothing.
            if (null != mData)
            {
                mData.Dispose();
                mData = null;
            }
        }

        #endregion

        #region IProjectDataAPI Member Functions - Components

        /// <summary>
        /// Retrieves list of component occurrences which are related to the passed component occurrence.
        /// </summary>
        /// <param name="occType">Occurrence type of the component</param>
        /// <param name="compOccId">Component occurrence entity id</param>
        /// <param name="isPinInfoRequired">does call require pin information </param>
        /// <param name="includeSelf">Include requesting component occurrence in result or not</param>
        /// <param name="attributeNames">Specific component occurrence attributes</param>
        /// <returns>List of related ComponentOcc</returns>
        /// <seealso cref="Autodesk.Electrical.Data.ComponentOcc"/>
        /// <seealso cref="Autodesk.Electrical.Data.OccType"/>
        /// <seealso cref="Autodesk.Electrical.Data.OccID"/>
        /// <seealso cref="Autodesk.Electrical.Data.IProjectDataAPI"/>
        public Collection<ComponentOcc> getRelatedComponentOccs(OccType occType, OccID compOccId, bool isPinInfoRequired,
            bool includeSelf = false, Collection<string> attributeNames = null)
        {
            // The three lookups below append to this one collection in a fixed order: generic
            // components first, then signals, then terminals. An id that matches nothing leaves
            // the collection empty; the method does not return null.
            Collection<ComponentOcc> result = new Collection<ComponentOcc>();

            // The IEC flag is read from PDS_SETTINGS once here and passed down. Every tag built
            // during this call therefore uses the same mode, even though each nested helper would
            // otherwise have to query the setting again.
            bool bIECMode = IsProjectInIECMode();

            // Component branch: the tag of compOccId is looked up in the schematic table first and
            // the panel table second. It then serves as the key for finding other occurrences
            // whose rebuilt tag is equal. When no tag is found, this branch adds nothing.
            if ((occType.HasFlag(OccType.GenericPanel)) ||
                (occType.HasFlag(OccType.GenericParent)) ||
                (occType.HasFlag(OccType.GenericChild)))
            {
                ComponentTag compTag = getComponentTag(bIECMode, compOccId);
                if (null != compTag)
                {
                    getRelatedComponentOccs(bIECMode, occType, compOccId,
                        compTag, isPinInfoRequired,
                        includeSelf, attributeNames, result);
                }
            }

            // Signal branch: related signal occurrences share the SIGCODE of compOccId. A null
            // code, which means no SIG row exists for this drawing and handle, skips the branch
            // entirely.
            if (occType.HasFlag(OccType.Source) || occType.HasFlag(OccType.Destination) ||
                occType.HasFlag(OccType.SourceStandalone) || occType.HasFlag(OccType.DestinationStandalone))
            {
                string signalCode = getSignalCode(compOccId);
                if (null != signalCode)
                {
                    getRelatedSignals(occType, compOccId, signalCode, includeSelf, result);
                }
            }

            // Terminal branch: compOccId is treated as a terminal occurrence id here.
            // getRelatedTerminalOccs resolves the terminal level tag itself, from TERMS and then
            // PNLTERM.
            if (occType.HasFlag(OccType.SchematicTerminal) || occType.HasFlag(OccType.PanelTerminal))
            {
                getRelatedTerminalOccs(bIECMode, occType, compOccId, includeSelf, result);
            }

            return result;
        }

        /// <summary>
        /// Retrieves the list of all drawings in the project.
        /// </summary>
        /// <returns>List of Drawing objects.</returns>
        /// <seealso cref="Autodesk.Electrical.Data.Drawing"/>
        /// <seealso cref="Autodesk.Electrical.Data.IProjectDataAPI"/>
        public Collection<Drawing> getAllDrawings()
        {
            // Delegates to a join of PDS_DWGINDEX with FILETIME, which also fills in each
            // drawing's last-modified stamp when FILETIME has one.
            return getAllDrawingsByQuery();
        }

        /// <summary>
        /// Retrieves the list of all drawing names with indices.
        /// </summary>
        /// <returns>List of drawing names with indices.</returns>
        /// <seealso cref="Autodesk.Electrical.Data.IProjectDataAPI"/>
        public Dictionary<int, string> getAllDrawingNames()
        {
            // Keys are drawing indices from PDS_DWGINDEX. Rows with an index of 0 or below, an
            // empty name, or an index already added are skipped, so the first row for a repeated
            // index wins. Example: rows (3,"A"), (3,"B") and (0,"C") give {3:"A"}.
            Dictionary<int, string> dwgNames = new Dictionary<int, string>();
            Collection<string> columnSelect = new Collection<string>();
            columnSelect.Add("DWGIDX");
            columnSelect.Add("DWGNAME");

            // No WHERE values are passed, so every registered drawing is read in a single query.
            string queryStr = QueryBuilder.BuildBasicSelectQuery("PDS_DWGINDEX", columnSelect, null, null);

            if (false == string.IsNullOrWhiteSpace(queryStr))
            {
                DataTable table = null;
                if (execQuery(queryStr, ref table))
                {
                    if (table.Rows.Count > 0)
                    {
                        foreach (DataRow dRow in table.Rows)
                        {
                            // The cast unboxes the field, so DWGIDX must come back as a 32-bit
                            // integer. A DBNull or a value of another numeric type throws at this
                            // cast.
                            int dwgIdx = (int)dRow["DWGIDX"];
                            string dwgNm = dRow["DWGNAME"].ToString();
                            if (dwgIdx > 0 && (!string.IsNullOrEmpty(dwgNm)) && (false == dwgNames.ContainsKey(dwgIdx)))
                            {
                                dwgNames.Add(dwgIdx, dwgNm);
                            }
                        }
                    }
                }
            }

            return dwgNames;
        }

        #endregion

        #region IProjectDataAPI Member Functions - Schematic and Panel Layout

        /// <summary>
        /// Retrieves component occurrences in particular occurrence type in a drawing.
        /// </summary>
        /// <param name="dwgId">The drawing Id</param>
        /// <param name="occType">The occurrence type to filter</param>
        /// <param name="bIsPinInfoRequired">Does caller need pin information</param>
        /// <param name="attributeNames">The required component occurrence attributes</param>
        /// <param name="compOccs">(output) list of component occurrences</param>
        /// <returns>true on success otherwise false</returns>
        /// <seealso cref="Autodesk.Electrical.Data.IProjectDataAPI"/>
        public bool getComponentOccs(DrawingID dwgId, OccType occType,
            bool bIsPinInfoRequired, Collection<string> attributeNames, ref OrderedDictionary compOccs)
        {
            // A null output dictionary is replaced so the helpers below can append into it. A
            // dictionary passed in is extended, not cleared, so earlier contents stay.
            if (null == compOccs)
            {
                compOccs = new OrderedDictionary();
            }

            // An unknown drawing (index 0 or -1) skips all lookups, yet the method still returns
            // true at the end. Callers must check the dictionary's contents rather than the return
            // value.
            if (0 < getDrawingIndex(dwgId))
            {
                // Each enabled flag adds its own rows to the same dictionary. Occurrences are
                // filed under their computed tag, each key holding a Collection<ComponentOcc>,
                // through DBProjectDataHelper.appendCompOccToDict.
                bool bIECMode = IsProjectInIECMode();

                // GenericParent and GenericChild rows come from COMP. The flags are masked inside
                // getSchComponentOccs, so only those two codes reach its PAR1_CHLD2 filter.
                if (occType.HasFlag(OccType.GenericParent) || occType.HasFlag(OccType.GenericChild))
                {
                    getSchComponentOccs(bIECMode, dwgId, occType, bIsPinInfoRequired, attributeNames, compOccs);
                }

                // GenericPanel rows come from PNLCOMP. Every one of them is typed GenericPanel,
                // whether its PAR1_CHLD2 is 1 or 2.
                if (occType.HasFlag(OccType.GenericPanel))
                {
                    getPanelComponentOccs(bIECMode, dwgId, attributeNames, compOccs);
                }

                // Schematic terminals come from the TERMS rows of this drawing. Their terminal
                // data is assembled from level rows that share a LINKTERM with the terminal
                // occurrence row.
                if (occType.HasFlag(OccType.SchematicTerminal))
                {
                    getSchTerminalOccs(bIECMode, dwgId, attributeNames, compOccs);
                }

                // Panel terminals come from PNLTERM in the same way. Their levels additionally
                // carry the TERM value.
                if (occType.HasFlag(OccType.PanelTerminal))
                {
                    getPanelTerminalOccs(bIECMode, dwgId, attributeNames, compOccs);
                }

                // Runs once, after all four sources are merged. It therefore sees schematic
                // terminals together with every other occurrence in the dictionary.
                DBProjectDataHelper.overwriteTermInSchTermOccs<ComponentOcc>(compOccs);
            }

            return true;
        }

        /// <summary>
        /// Retrieves component occurrence connection information.
        /// </summary>
        /// <param name="attributeNames">The required component occurrence attributes</param>
        /// <param name="conns">(output) list of component occurrence connections</param>
        /// <returns>true on success otherwise false</returns>
        /// <seealso cref="Autodesk.Electrical.Data.CompOccConn"/>
        /// <seealso cref="Autodesk.Electrical.Data.CompOccConnPt"/>
        /// <seealso cref="Autodesk.Electrical.Data.IProjectDataAPI"/>
        public bool getComponentOccConns(Collection<string> attributeNames, ref Collection<CompOccConn> conns)
        {
            // A null or empty attribute list makes the method return false without querying, and
            // conns is left exactly as it was passed in.
            if (null != attributeNames && 0 < attributeNames.Count)
            {
                // The fixed columns describe both endpoints of each WFRM2ALL row: drawing indices,
                // component handles (NAMHDL), terminal handles (XTERMHDL), pin names, terminal
                // descriptions, the first wire layer, and the cable's drawing index and handle.
                Collection<string> columnSelect = new Collection<string>();
                columnSelect.Add("DWGIX1");
                columnSelect.Add("DWGIX2");
                columnSelect.Add("NAMHDL1");
                columnSelect.Add("NAMHDL2");
                columnSelect.Add("XTERMHDL1");
                columnSelect.Add("XTERMHDL2");

                columnSelect.Add("WLAY1");

                columnSelect.Add("PIN1");
                columnSelect.Add("PIN2");
                columnSelect.Add("TERMDESC1");
                columnSelect.Add("TERMDESC2");

                columnSelect.Add("CBL_DWGIX");
                columnSelect.Add("CBL_HDL");

                if (null != attributeNames)
                {
                    // Requested attribute columns are appended once each. Blank names and names
                    // already selected are skipped, so the SELECT list never repeats a column.
                    foreach (string attName in attributeNames)
                    {
                        if (false == string.IsNullOrWhiteSpace(attName) && false == columnSelect.Contains(attName))
                        {
                            columnSelect.Add(attName);
                        }
                    }
                }

                // Every row of WFRM2ALL is read. There is no drawing filter, so the result covers
                // all connections in the project.
                string queryStr = QueryBuilder.BuildBasicSelectQuery("WFRM2ALL", columnSelect, null, null);

                if (false == string.IsNullOrWhiteSpace(queryStr))
                {
                    DataTable table = null;
                    if (execQuery(queryStr, ref table))
                    {
                        // With no rows the method returns false and conns is not created. A null
                        // conns on input therefore stays null in that case.
                        if (table.Rows.Count > 0)
                        {
                            if (null == conns)
                            {
                                conns = new Collection<CompOccConn>();
                            }

                            // Each row becomes exactly one CompOccConn. This happens even when
                            // both endpoints end up with null ids.
                            foreach (DataRow connDr in table.Rows)
                            {
                                string dwgIdx1Str = connDr["DWGIX1"].ToString();
                                string dwgIdx2Str = connDr["DWGIX2"].ToString();

                                // Indices are parsed from text with -1 as the fallback.
                                // getDrawingName returns null for any index of 0 or below, so
                                // unparsable values lead to null drawing names and the OccIDs
                                // below stay null.
                                int dwgIdx1 = DBProjectDataHelper.parseInt(dwgIdx1Str, -1);
                                int dwgIdx2 = DBProjectDataHelper.parseInt(dwgIdx2Str, -1);

                                string dwgName1 = getDrawingName(dwgIdx1);
                                string dwgName2 = getDrawingName(dwgIdx2);

                                OccID compOccId1 = null;
                                OccID compOccId2 = null;

                                string compOccHdl1 = connDr["NAMHDL1"].ToString();
                                string compOccHdl2 = connDr["NAMHDL2"].ToString();

                                // An endpoint's component id is built only when both the drawing
                                // name and the handle are present. Otherwise the connection point
                                // carries a null component id.
                                if (false == string.IsNullOrEmpty(dwgName1) && false == string.IsNullOrEmpty(compOccHdl1))
                                {
                                    compOccId1 = new OccID(dwgName1, compOccHdl1, dwgIdx1);
                                }

                                if (false == string.IsNullOrEmpty(dwgName2) && false == string.IsNullOrEmpty(compOccHdl2))
                                {
                                    compOccId2 = new OccID(dwgName2, compOccHdl2, dwgIdx2);
                                }

                                // Terminal handles reuse the endpoint's drawing name and index. A
                                // terminal id can therefore exist only when that endpoint's
                                // drawing is known.
                                string termOccHdl1 = connDr["XTERMHDL1"].ToString();
                                string termOccHdl2 = connDr["XTERMHDL2"].ToString();

                                OccID termOccId1 = null;
                                OccID termOccId2 = null;
                                if (false == string.IsNullOrEmpty(dwgName1) && false == string.IsNullOrEmpty(termOccHdl1))
                                {
                                    termOccId1 = new OccID(dwgName1, termOccHdl1, dwgIdx1);
                                }

                                if (false == string.IsNullOrEmpty(dwgName2) && false == string.IsNullOrEmpty(termOccHdl2))
                                {
                                    termOccId2 = new OccID(dwgName2, termOccHdl2, dwgIdx2);
                                }

                                // Each point pairs the component occurrence with the terminal
                                // occurrence at that end of the connection. Either of the two may
                                // be null.
                                CompOccConnPt connPt1 = new CompOccConnPt(compOccId1, termOccId1);
                                CompOccConnPt connPt2 = new CompOccConnPt(compOccId2, termOccId2);

                                // Pin names and descriptions are assigned only when non-empty.
                                // Empty columns leave the connection point's own defaults in
                                // place.
                                string pin1 = connDr["PIN1"].ToString();
                                string pin2 = connDr["PIN2"].ToString();

                                string termDesc1 = connDr["TERMDESC1"].ToString();
                                string termDesc2 = connDr["TERMDESC2"].ToString();

                                if (false == string.IsNullOrEmpty(pin1))
                                {
                                    connPt1.Name = pin1;
                                }
                                if (false == string.IsNullOrEmpty(pin2))
                                {
                                    connPt2.Name = pin2;
                                }

                                if (false == string.IsNullOrEmpty(termDesc1))
                                {
                                    connPt1.Description = termDesc1;
                                }
                                if (false == string.IsNullOrEmpty(termDesc2))
                                {
                                    connPt2.Description = termDesc2;
                                }

                                // The connection is built from its two points before cable and
                                // attribute data are added, so later steps only fill properties of
                                // this object.
                                CompOccConn conn = new CompOccConn(connPt1, connPt2);

                                // A cable id needs a positive drawing index and a non-empty
                                // handle. When cblDwgIdx parsed to -1, getDrawingName has already
                                // returned null and the check below skips the cable.
                                string cblDwgIdxStr = connDr["CBL_DWGIX"].ToString();
                                string cblHdlStr = connDr["CBL_HDL"].ToString();
                                int cblDwgIdx = DBProjectDataHelper.parseInt(cblDwgIdxStr, -1);
                                string cblDwgName = getDrawingName(cblDwgIdx);
                                if (cblDwgIdx > 0 && false == string.IsNullOrEmpty(cblHdlStr))
                                {
                                    conn.CableOccId = new OccID(cblDwgName, cblHdlStr, cblDwgIdx);
                                }

                                // Requested attributes are copied with an as cast. A column whose
                                // value is not a string, including DBNull, is stored as null.
                                foreach (string attName in attributeNames)
                                {
                                    if (false == string.IsNullOrEmpty(attName))
                                    {
                                        conn.Attributes.Add(attName, connDr[attName] as string);
                                    }
                                }

                                // WLAY1, WIRECOLOR and WIRESIZE are obtained from WFRM2ALL to WIRETYPE.
                                /////////////////////////////////////
                                string wlay1 = connDr["WLAY1"].ToString();
                                // WLAY1 is assigned through the indexer rather than with Add, so
                                // it does not collide with a WLAY1 entry already copied from the
                                // requested attributes.
                                if (false == string.IsNullOrEmpty(wlay1))
                                {
                                    conn.Attributes["WLAY1"] = wlay1;
                                }

                                // Wire colour and size come from the WIRETYPE row keyed by the
                                // first endpoint's drawing index and layer name. getWireType
                                // answers only when a cache exists, so without mCache these two
                                // attributes are never set.
                                if (dwgIdx1 > 0 && false == string.IsNullOrEmpty(wlay1))
                                {
                                    // The key pairs the drawing index with the layer text exactly
                                    // as stored. Matching depends on WireTypeId equality in the
                                    // cached dictionary.
                                    WireTypeId wireTypeId = new WireTypeId(dwgIdx1, wlay1);
                                    WireTypeData wireTypeData = getWireType(wireTypeId);
                                    if (null != wireTypeData)
                                    {
                                        if (false == string.IsNullOrEmpty(wireTypeData.Color))
                                        {
                                            conn.Attributes["WIRECOLOR"] = wireTypeData.Color;
                                        }

                                        if (false == string.IsNullOrEmpty(wireTypeData.Gauge))
                                        {
                                            conn.Attributes["WIRESIZE"] = wireTypeData.Gauge;
                                        }
                                    }
                                }
                                /////////////////////////////////////
                                // WLAY1, WIRECOLOR and WIRESIZE are obtained from WFRM2ALL to WIRETYPE.

                                conns.Add(conn);
                            }
                            // True once at least one row was converted. Rows are appended after
                            // anything the caller already had in conns.
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Retrieves project propeties.
        /// </summary>
        /// <param name="propertyNames">Project property names</param>
        /// <returns>Opject of OrderedDictionary, null on failure</returns>
        /// <seealso cref="Autodesk.Electrical.Data.IProjectDataAPI"/>
        public OrderedDictionary getProjectProperties(Collection<string> propertyNames)
        {
            // Reads name-value pairs from PDS_SETTINGS, filtered by SETTING IN the quoted,
            // comma-separated list built from propertyNames.
            Collection<string> columnSelect = new Collection<string>();
            columnSelect.Add("SETTING");
            columnSelect.Add("VALUE");

            Collection<Tuple<string, string, CompareOperator>> whereValues = new Collection<Tuple<string, string, CompareOperator>>();
            whereValues.Add(Tuple.Create<string, string, CompareOperator>("SETTING", getCommaSeparatedWhereVals(propertyNames), CompareOperator.In));

            string queryStr = QueryBuilder.BuildBasicSelectQuery("PDS_SETTINGS", columnSelect, whereValues, null);

            if (false == string.IsNullOrWhiteSpace(queryStr))
            {
                DataTable table = null;
                if (execQuery(queryStr, ref table))
                {
                    if (table.Rows.Count > 0)
                    {
                        // The dictionary is created only when rows exist, so an empty match
                        // returns null, the same as a failed query. OrderedDictionary.Add rejects
                        // a repeated key, so each SETTING must appear at most once in the result.
                        OrderedDictionary projProp = new OrderedDictionary();

                        foreach (DataRow dRow in table.Rows)
                        {
                            string propName = dRow["SETTING"].ToString();
                            string propValue = dRow["VALUE"].ToString();
                            projProp.Add(propName, propValue);
                        }
                        return projProp;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Retrieves drawing propeties.
        /// </summary>
        /// <param name="dwgId">Drawing Id</param>
        /// <param name="propertyNames">Drawing property names</param>
        /// <returns>Opject of OrderedDictionary, null on failure</returns>
        /// <seealso cref="Autodesk.Electrical.Data.IDrawingID"/>
        /// <seealso cref="Autodesk.Electrical.Data.IProjectDataAPI"/>
        public OrderedDictionary getDrawingProperties(DrawingID dwgId, Collection<string> propertyNames)
        {
            // An unknown drawing or a null name list returns null. Otherwise the index-based
            // overload answers, using the cache when there is one.
            int dwgIndex = getDrawingIndex(dwgId);
            if (0 < dwgIndex && null != propertyNames)
            {
                return getDrawingProperties(dwgIndex, propertyNames);
            }
            return null;
        }

        #endregion

        #region IProjectDataAPI Member Functions - Category Evaluator

        /// <summary>
        /// Call to initiliaze/reinitialize the category evaluation data.
        /// This (re)initializes the catalog database for the category evaluation.
        /// </summary>
        /// <param name="catalogDbFileName">name of the catalog database file</param>
        /// <param name="altCatalogDbFileName">name of the override (alternate) catalog database file</param>
        public void initCategoryEvaluator(string catalogDbFileName, string altCatalogDbFileName)
        {
            // The null-conditional assignment skips creating the evaluator when caching is off. In
            // that case *CATALOGCATEGORY evaluates to null through
            // GetCatalogCategoryFromWDBlockName.
            mCache?.CategoryEval = new Autodesk.Electrical.Data.CategoryEvaluator
                    (catalogDbFileName, altCatalogDbFileName);
        }

        #endregion

        #region IProjectDataAPI Member Functions - Terminals

        /// <summary>
        /// Retrieves list of terminal occurrences which are located on the same terminal strip
        /// as the specified terminal occurrence.
        /// </summary>
        /// <param name="occType">Occurrence type to filter</param>
        /// <param name="termOccId">Terminal occurrence Id</param>
        /// <param name="includeSelf">Does caller require self terminal occurrence in the list</param>
        /// <returns>List of terminal occurrences</returns>
        /// <seealso cref="Autodesk.Electrical.Data.IProjectDataAPI"/>
        public Collection<TerminalOcc> getTerminalOccsInSameStrip(OccType occType, OccID termOccId, bool includeSelf = false)
        {
            // An empty collection comes back for a null id, for flags that include neither
            // terminal type, or when the id matches no terminal row.
            Collection<TerminalOcc> result = new Collection<TerminalOcc>();
            if (null != termOccId)
            {
                if (occType.HasFlag(OccType.PanelTerminal) || occType.HasFlag(OccType.SchematicTerminal))
                {
                    // The level tag (strip tag, install, location, number and link) is looked up
                    // in TERMS first and PNLTERM second. It then serves as the strip key for both
                    // searches, so a schematic id can also find panel strip members.
                    bool bIECMode = IsProjectInIECMode();
                    TerminalLevelTag termLevelTag = getTerminalLevelTag(bIECMode, termOccId);
                    if (null != termLevelTag)
                    {
                        // Schematic strip members are added before panel ones. Both lists are
                        // appended to the same result.
                        if (occType.HasFlag(OccType.SchematicTerminal))
                        {
                            getSchTerminalOccsInSameStrip(bIECMode, termOccId, termLevelTag, includeSelf, result);
                        }

                        if (occType.HasFlag(OccType.PanelTerminal))
                        {
                            getPanelTerminalOccsInSameStrip(bIECMode, termOccId, termLevelTag, includeSelf, result);
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Retrieves list of all terminal occurrences of the same terminal as the specified terminal occurrence.
        /// </summary>
        /// <param name="occType">Occurrence type to filter</param>
        /// <param name="termOccId">Terminal occurrence Id</param>
        /// <param name="attributeNames">List of requested attibutes with each terminal occurrence</param>
        /// <returns>List of terminal occurrences</returns>
        /// <seealso cref="Autodesk.Electrical.Data.IProjectDataAPI"/>
        public Collection<TerminalOcc> getTerminalOccsForSameTerminal(OccType occType, OccID termOccId, Collection<string> attributeNames = null)
        {
            // Occurrences of the same terminal share its LINKTERM. The private overload therefore
            // needs the level tag's link value, and a tag without one yields no results.
            Collection<TerminalOcc> result = new Collection<TerminalOcc>();
            if (null != termOccId)
            {
                if (occType.HasFlag(OccType.PanelTerminal) || occType.HasFlag(OccType.SchematicTerminal))
                {
                    bool bIECMode = IsProjectInIECMode();
                    TerminalLevelTag termLevelTag = getTerminalLevelTag(bIECMode, termOccId);
                    if (null != termLevelTag)
                    {
                        // The private overload runs once per enabled kind. false selects the
                        // schematic TERMS table and true the panel PNLTERM table, and both append
                        // to result.
                        if (occType.HasFlag(OccType.SchematicTerminal))
                        {
                            getTerminalOccsForSameTerminal(bIECMode, termLevelTag, false, attributeNames, result);
                        }

                        if (occType.HasFlag(OccType.PanelTerminal))
                        {
                            getTerminalOccsForSameTerminal(bIECMode, termLevelTag, true, attributeNames, result);
                        }

                        // Applied once, to the merged schematic and panel list.
                        DBProjectDataHelper.overwriteTermInSchTermOccs<TerminalOcc>(result);
                    }
                }
            }
            return result;
        }

        #endregion

        #region IProjectDataAPI Member Functions - Drawings

        /// <summary>
        /// Stores the drawing properties in the database.
        /// </summary>
        /// <param name="dwgId">Drawing Id</param>
        /// <param name="drawingPropertiesTable">Table of drawing properties (name, field, value)</param>
        /// <returns>true on success, false otherwise</returns>
        public bool setDrawingProperties(DrawingID dwgId, PropertiesTable drawingPropertiesTable)
        {
            // The table must have exactly three columns (name, field and value, the order the WD_M
            // writer reads them in). Any other shape, or a null id, fails before the database is
            // touched.
            if (3 != drawingPropertiesTable.ColumnCount || null == dwgId)
            {
                return false;
            }

            // Writes happen only for a registered drawing with a positive index. getDrawingIndex
            // returns 0 or -1 for an unknown path.
            int dwgIndex = getDrawingIndex(dwgId);
            if (0 >= dwgIndex)
            {
                return false;
            }

            // WD_M is rewritten first. If that fails, FILETIME is not touched. A FILETIME failure
            // after a successful WD_M write still returns false, with WD_M already changed.
            if (false == setDrawingPropertiesToWdM(dwgIndex, drawingPropertiesTable))
            {
                return false;
            }

            if (false == setDrawingPropertiesToFileTime(dwgIndex, drawingPropertiesTable))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Deletes the specified drawing.
        /// </summary>
        /// <param name="dwgId">Drawing Id</param>
        /// <returns>true on success; false otherwise</returns>
        public bool deleteDrawing(DrawingID dwgId)
        {
            // Only the PDS_DWGINDEX row is removed. Records in other tables keyed by the old index
            // stay until deleteAllReferencesToDrawing or deleteAllNoReferencesToDrawings removes
            // them.
            Collection<Tuple<string, string, CompareOperator>> whereValues = new Collection<Tuple<string, string, CompareOperator>>();
            whereValues.Add(Tuple.Create<string, string, CompareOperator>("DWGNAME", dwgId.DrawingPath, CompareOperator.Equal));

            // An empty where expression stops the method before the cache is cleared or anything
            // is deleted.
            string whereStr = QueryBuilder.BuildQueryWhereExpression(null, whereValues, WhereUnionOp.And);
            if (string.IsNullOrWhiteSpace(whereStr))
            {
                return false;
            }

            // Drawing indices are invalidated. Clear cache
            if (null != mCache)
            {
                mCache.Clear();
            }

            string queryStr = QueryBuilder.BuildDeleteQuery("PDS_DWGINDEX", whereStr);
            return mData.executeNonQuery(queryStr);
        }

        /// <summary>
        /// Renames the specified drawing.
        /// </summary>
        /// <param name="dwgId">Drawing Id</param>
        /// <param name="newDwgId">New drawing Id</param>
        /// <returns>true on success; false otherwise</returns>
        public bool renameDrawing(DrawingID dwgId, DrawingID newDwgId)
        {
            // Both ids are required, and the old one must resolve to a positive index.
            if (null == dwgId || null == newDwgId)
            {
                return false;
            }

            int dwgIndex = getDrawingIndex(dwgId);
            if (0 >= dwgIndex)
            {
                return false;
            }

            // Only the name-index map is dropped, so it is reloaded on the next lookup. Drawing
            // properties and wire types stay cached because they are keyed by index, and a rename
            // does not change the index.
            if (mCache != null) mCache.DrawingNameIndex = null;
            // PDS_DWGINDEX is updated first, and the && skips the FILETIME update when that fails.
            // A false result can therefore mean that nothing changed or that only the first table
            // changed.
            return DBProjectDataHelper.updateDrawingDwgName(dwgIndex, newDwgId, mData) &&
                DBProjectDataHelper.updateFileTimeDwgName(dwgIndex, newDwgId, mData);
        }

        /// <summary>
        /// Verifies that the drawing is registered with the specified index,
        /// removing stale entries of the drawing and of the index.
        /// </summary>
        /// <param name="dwgId">Drawing Id</param>
        /// <param name="dwgIndex">Drawing index</param>
        /// <returns>true on success; false otherwise</returns>
        public bool verifyDrawingIndex(DrawingID dwgId, int dwgIndex)
        {
            // First step: remove every PDS_DWGINDEX row that has this drawing name but a different
            // index. Afterwards the path maps to no index other than dwgIndex.
            Collection<Tuple<string, string, CompareOperator>> whereValues = new Collection<Tuple<string, string, CompareOperator>>();
            whereValues.Add(Tuple.Create<string, string, CompareOperator>("DWGNAME", dwgId.DrawingPath, CompareOperator.Equal));
            whereValues.Add(Tuple.Create<string, string, CompareOperator>("DWGIDX", dwgIndex.ToString(), CompareOperator.NotIn));

            string whereStr = QueryBuilder.BuildQueryWhereExpression(null, whereValues, WhereUnionOp.And);
            if (string.IsNullOrWhiteSpace(whereStr))
            {
                return false;
            }

            // Drawing indices are invalidated. Clear cache
            if (null != mCache)
            {
                mCache.Clear();
            }

            string queryStr = QueryBuilder.BuildDeleteQuery("PDS_DWGINDEX", whereStr);
            // A failed delete returns false before the cache-cleared state is rebuilt; the next
            // lookup reloads the map from whatever the table now holds.
            if (false == mData.executeNonQuery(queryStr))
            {
                return false;
            }

            // Second step: check whether exactly one row pairs this name with this index. If so,
            // the registration is already correct.
            Collection<Tuple<string, string, CompareOperator>> matchWhereValues = new Collection<Tuple<string, string, CompareOperator>>();
            matchWhereValues.Add(Tuple.Create<string, string, CompareOperator>("DWGNAME", dwgId.DrawingPath, CompareOperator.Equal));
            matchWhereValues.Add(Tuple.Create<string, string, CompareOperator>("DWGIDX", dwgIndex.ToString(), CompareOperator.In));

            string matchWhereStr = QueryBuilder.BuildQueryWhereExpression(null, matchWhereValues, WhereUnionOp.And);
            if (string.IsNullOrWhiteSpace(matchWhereStr))
            {
                return false;
            }

            string selectQueryStr = QueryBuilder.BuildSelectQuery("PDS_DWGINDEX", "DWGIDX", matchWhereStr);
            DataTable table = null;
            if (false == mData.execQuery(selectQueryStr, ref table))
            {
                return false;
            }

            // Exactly one row means success. Otherwise, if no drawing uses the index the method
            // returns true without inserting anything. If another path holds the index, every
            // record keyed by it and its PDS_DWGINDEX row are deleted, leaving the index free.
            if (1 == table.Rows.Count)
            {
                return true;
            }

            // The index is used by another drawing. Remove it with all its references.
            return false == isDrawingIndexExist(dwgIndex) ||
                (deleteAllReferencesToDrawing(dwgIndex) && deleteDrawing(dwgIndex));
        }

        /// <summary>
        /// Checks whether the drawing index exists.
        /// </summary>
        /// <param name="dwgIndex">Drawing index</param>
        /// <returns>true if the index exists; false otherwise</returns>
        public bool isDrawingIndexExist(int dwgIndex)
        {
            // Any PDS_DWGINDEX row with this index counts, whatever its name. A query that cannot
            // be built or run also returns false.
            Collection<Tuple<string, string, CompareOperator>> whereValues = new Collection<Tuple<string, string, CompareOperator>>();
            whereValues.Add(Tuple.Create<string, string, CompareOperator>("DWGIDX", dwgIndex.ToString(), CompareOperator.In));

            string whereStr = QueryBuilder.BuildQueryWhereExpression(null, whereValues, WhereUnionOp.And);
            if (string.IsNullOrWhiteSpace(whereStr))
            {
                return false;
            }

            string queryStr = QueryBuilder.BuildSelectQuery("PDS_DWGINDEX", "DWGNAME", whereStr);
            DataTable table = null;
            if (false == mData.execQuery(queryStr, ref table))
            {
                return false;
            }

            return table.Rows.Count > 0;
        }

        /// <summary>
        /// Retrieves the drawing index given the drawing Id.
        /// </summary>
        /// <param name="dwgId">Drawing Id</param>
        /// <returns>drawing index if found, 0 or -1 otherwise</returns>
        public int getDrawingIndex(DrawingID dwgId)
        {
            // A null id returns 0. An unknown path gives -1 with the cache or 0 without it, so
            // callers treat any value of 0 or below as not found.
            if (null != dwgId)
            {
                return getDrawingIndex(dwgId.DrawingPath);
            }
            return 0;
        }

        /// <summary>
        /// Registers the drawing with the specified index.
        /// </summary>
        /// <param name="dwgId">Drawing Id</param>
        /// <param name="dwgIndex">Drawing index</param>
        /// <returns>true on success; false otherwise</returns>
        public bool setDrawingIndex(DrawingID dwgId, int dwgIndex)
        {
            // The index must be positive, because 0 and negatives are what the lookups return for
            // a missing drawing.
            if (null == dwgId)
            {
                return false;
            }

            if (0 >= dwgIndex)
            {
                return false;
            }

            Collection<Tuple<string, string, CompareOperator>> whereValues = new Collection<Tuple<string, string, CompareOperator>>();
            whereValues.Add(Tuple.Create<string, string, CompareOperator>("DWGNAME", dwgId.DrawingPath, CompareOperator.Equal));
            // The WHERE text is built only to check that the path yields a usable expression. The
            // statement below is an INSERT and does not use it.
            if (string.IsNullOrWhiteSpace(QueryBuilder.BuildQueryWhereExpression(null, whereValues, WhereUnionOp.And)))
            {
                return false;
            }

            // A new name-index row is inserted without checking for existing rows with the same
            // path or index. verifyDrawingIndex is the method that removes such rows.
            OrderedDictionary valDict = new OrderedDictionary();
            valDict.Add("DWGIDX", dwgIndex.ToString());
            valDict.Add("DWGNAME", dwgId.DrawingPath);

            string columns = null;
            string values = null;
            if (false == QueryBuilder.BuildQueryValuesExpression(valDict, out columns, out values))
            {
                return false;
            }

            // Drawing indices are invalidated. Clear cache
            if (null != mCache)
            {
                mCache.Clear();
            }

            // The cache was cleared just before this insert. The next path lookup rebuilds the map
            // and sees the new row.
            string queryStr = QueryBuilder.BuildInsertQuery("PDS_DWGINDEX", columns, values);
            return mData.executeNonQuery(queryStr);
        }

        /// <summary>
        /// Retrieves the CRC value of the drawing.
        /// </summary>
        /// <param name="dwgId">Drawing Id</param>
        /// <returns>CRC value, null if not found</returns>
        public string getDrawingCRC(DrawingID dwgId)
        {
            // Null is returned for a null id, a failed query, a missing row, or a DWGCRC value
            // that is not a string.
            if (null == dwgId)
            {
                return null;
            }

            Collection<Tuple<string, string, CompareOperator>> whereValues = new Collection<Tuple<string, string, CompareOperator>>();
            whereValues.Add(Tuple.Create<string, string, CompareOperator>("DWGNAME", dwgId.DrawingPath, CompareOperator.Equal));

            string whereStr = QueryBuilder.BuildQueryWhereExpression(null, whereValues, WhereUnionOp.And);
            if (string.IsNullOrWhiteSpace(whereStr))
            {
                return null;
            }

            string queryStr = QueryBuilder.BuildSelectQuery("PDS_DWGINDEX", "DWGCRC", whereStr);
            DataTable table = null;
            if (false == mData.execQuery(queryStr, ref table))
            {
                return null;
            }

            if (table.Rows.Count > 0)
            {
                // Only the first row is read if several rows share the drawing name.
                return table.Rows[0]["DWGCRC"] as string;
            }
            return null;
        }

        /// <summary>
        /// Stores the CRC value of the drawing.
        /// </summary>
        /// <param name="dwgId">Drawing Id</param>
        /// <param name="crcValue">CRC value</param>
        /// <returns>true on success; false otherwise</returns>
        public bool setDrawingCRC(DrawingID dwgId, string crcValue)
        {
            if (null == dwgId)
            {
                return false;
            }

            // Upserts the checksum. The row is looked up by DWGNAME; when none exists, a new row
            // holding only DWGCRC and DWGNAME is inserted. Otherwise DWGCRC is updated on every
            // row with that name.
            Collection<Tuple<string, string, CompareOperator>> whereValues = new Collection<Tuple<string, string, CompareOperator>>();
            whereValues.Add(Tuple.Create<string, string, CompareOperator>("DWGNAME", dwgId.DrawingPath, CompareOperator.Equal));

            string whereStr = QueryBuilder.BuildQueryWhereExpression(null, whereValues, WhereUnionOp.And);
            if (string.IsNullOrWhiteSpace(whereStr))
            {
                return false;
            }

            string queryStr = QueryBuilder.BuildSelectQuery("PDS_DWGINDEX", "DWGNAME", whereStr);
            DataTable table = null;
            if (false == mData.execQuery(queryStr, ref table))
            {
                return false;
            }

            if (0 == table.Rows.Count)
            {
                // The insert adds a PDS_DWGINDEX row whose DWGIDX this code does not set. The
                // cache is cleared because the name-index map may no longer match the table.
                OrderedDictionary valDict = new OrderedDictionary();
                valDict.Add("DWGCRC", crcValue);
                valDict.Add("DWGNAME", dwgId.DrawingPath);

                string columns = null;
                string values = null;
                if (false == QueryBuilder.BuildQueryValuesExpression(valDict, out columns, out values))
                {
                    return false;
                }

                // Drawing indices are invalidated. Clear cache
                if (null != mCache)
                {
                    mCache.Clear();
                }

                queryStr = QueryBuilder.BuildInsertQuery("PDS_DWGINDEX", columns, values);
                if (false == mData.executeNonQuery(queryStr))
                {
                    return false;
                }
            }
            else
            {
                // The update changes only DWGCRC. The name-index map stays valid, so the cache is
                // kept.
                OrderedDictionary valDict = new OrderedDictionary();
                valDict.Add("DWGCRC", crcValue);

                string colNameVal = QueryBuilder.BuildQuerySetExpression(valDict);
                queryStr = QueryBuilder.BuildUpdateQuery("PDS_DWGINDEX", colNameVal, whereStr);
                if (false == mData.executeNonQuery(queryStr))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Resets the CRC value of all drawings.
        /// </summary>
        /// <returns>true on success; false otherwise</returns>
        public bool resetCRC()
        {
            // There is no WHERE clause, so DWGCRC becomes the text "0" on every PDS_DWGINDEX row.
            OrderedDictionary valDict = new OrderedDictionary();
            valDict.Add("DWGCRC", "0");

            string colNameVal = QueryBuilder.BuildQuerySetExpression(valDict);
            string queryStr = QueryBuilder.BuildUpdateQuery("PDS_DWGINDEX", colNameVal, null);
            return mData.executeNonQuery(queryStr);
        }

        /// <summary>
        /// Marks all drawings as requiring the from-to update.
        /// </summary>
        /// <returns>true on success; false otherwise</returns>
        public bool resetFromToAll()
        {
            // Sets WSTAMP on every FILETIME row to the literal marker below.
            // getDrawingsReqFromToAllUpdate then lists each row whose WSTAMP is empty or differs
            // from its own STAMP.
            OrderedDictionary valDict = new OrderedDictionary();
            valDict.Add("WSTAMP", "???");

            string colNameVal = QueryBuilder.BuildQuerySetExpression(valDict);
            string queryStr = QueryBuilder.BuildUpdateQuery("FILETIME", colNameVal, null);
            if (false == mData.executeNonQuery(queryStr))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Deletes all records of the the specified type for the given drawing.
        /// </summary>
        /// <typeparam name="T">Data Primitives under AceCoreLib namesapace</typeparam>
        /// <param name="dwgId">Drawing Id</param>
        /// <returns>Return true if all specified drawing record are removed, false otherwise.</returns>
        public bool deleteObjects<T>(DrawingID dwgId) where T : Enum
        {
            // A null id fails. An unknown drawing resolves to 0 or -1, which the index overload
            // rejects without deleting anything.
            if (null == dwgId)
            {
                return false;
            }
            return deleteObjects<T>(getDrawingIndex(dwgId));
        }

        /// <summary>
        /// Deletes all references to the specified drawing.
        /// </summary>
        /// <param name="dwgId">Drawing Id</param>
        /// <returns>completion status</returns>
        public bool deleteAllReferencesToDrawing(DrawingID dwgId)
        {
            // A null or unknown id resolves to 0 or below, and the overload returns false without
            // deleting anything.
            return deleteAllReferencesToDrawing(getDrawingIndex(dwgId));
        }

        /// <summary>
        /// Deletes all records which don't belong to any of the specified drawing indices.
        /// </summary>
        /// <param name="dwgIndices">Drawing indices to keep</param>
        /// <returns>true on success; false otherwise</returns>
        public bool deleteAllNoReferencesToDrawings(ICollection<int> dwgIndices)
        {
            // Only positive indices are kept, as text. An empty result returns false, so nothing
            // is deleted when no drawing would be kept.
            Collection<string> dwgIndexList = new Collection<string>();
            foreach (int dwgIndex in dwgIndices)
            {
                if (dwgIndex > 0)
                {
                    dwgIndexList.Add(dwgIndex.ToString());
                }
            }

            if (0 == dwgIndexList.Count)
            {
                return false;
            }

            // Each call deletes the rows whose DWGIX (or either WFRM2ALL endpoint) lies outside
            // the kept list. Their results are not checked, so true only means the list was
            // non-empty.
            deleteWdMNotIn(dwgIndexList);
            deleteFileTimeNotIn(dwgIndexList);

            deleteWFRM2ALLNotIn(dwgIndexList);
            deleteWireFRM2_SNotIn(dwgIndexList);
            deleteWNETLSTNotIn(dwgIndexList);

            // The generic deletes use each primitive's table name from
            // DataObject<T>.GetObjectTypeName. Component is deleted after the other primitives.
            deleteObjectsNotIn<Data.ProjectPrimitives.Ladder>(dwgIndexList);
            deleteObjectsNotIn<Data.ProjectPrimitives.WireNo>(dwgIndexList);
            deleteObjectsNotIn<Data.ProjectPrimitives.WireConnectionData>(dwgIndexList);
            deleteObjectsNotIn<Data.ProjectPrimitives.WireFromTo>(dwgIndexList);

            deleteObjectsNotIn<Data.ProjectPrimitives.Terminal>(dwgIndexList);
            deleteObjectsNotIn<Data.ProjectPrimitives.PanelTerminal>(dwgIndexList);

            deleteObjectsNotIn<Data.ProjectPrimitives.Signal>(dwgIndexList);
            deleteObjectsNotIn<Data.ProjectPrimitives.User>(dwgIndexList);
            deleteObjectsNotIn<Data.ProjectPrimitives.CircuitBuilder>(dwgIndexList);
            deleteObjectsNotIn<Data.ProjectPrimitives.ComponentLink>(dwgIndexList);
            deleteObjectsNotIn<Data.ProjectPrimitives.Conduit>(dwgIndexList);
            deleteObjectsNotIn<Data.ProjectPrimitives.WireSegment>(dwgIndexList);
            deleteObjectsNotIn<Data.ProjectPrimitives.WireNet>(dwgIndexList);
            deleteObjectsNotIn<Data.ProjectPrimitives.WireTypeUser>(dwgIndexList);
            deleteObjectsNotIn<Data.ProjectPrimitives.WireType>(dwgIndexList);
            deleteObjectsNotIn<Data.ProjectPrimitives.PosList>(dwgIndexList);

            deleteObjectsNotIn<Data.ProjectPrimitives.PlcModule>(dwgIndexList);
            deleteObjectsNotIn<Data.ProjectPrimitives.TableReport>(dwgIndexList);

            deleteObjectsNotIn<Data.ProjectPrimitives.PanelComponent>(dwgIndexList);
            deleteObjectsNotIn<Data.ProjectPrimitives.PnlWDLev>(dwgIndexList);
            deleteObjectsNotIn<Data.ProjectPrimitives.PinList>(dwgIndexList);
            deleteObjectsNotIn<Data.ProjectPrimitives.ComponentPins>(dwgIndexList);

            deleteObjectsNotIn<Data.ProjectPrimitives.BlockName>(dwgIndexList);
            deleteObjectsNotIn<Data.ProjectPrimitives.BlockAttribute>(dwgIndexList);
            deleteObjectsNotIn<Data.ProjectPrimitives.WireError>(dwgIndexList);

            deleteObjectsNotIn<Data.ProjectPrimitives.AIPDefProp>(dwgIndexList);
            deleteObjectsNotIn<Data.ProjectPrimitives.AIPDef>(dwgIndexList);
            deleteObjectsNotIn<Data.ProjectPrimitives.AIPConnector>(dwgIndexList);

            deleteObjectsNotIn<Data.ProjectPrimitives.Component>(dwgIndexList);

            // Drawing-index rows go last, after every table keyed by DWGIX. deleteDrawingNotIn
            // also clears the cache, since the name-index map changes.
            deleteDrawingNotIn(dwgIndexList);
            return true;
        }

        /// <summary>
        /// Deletes the AIP connector data of the drawing.
        /// </summary>
        /// <param name="dwgId">Drawing Id</param>
        /// <param name="isComponent">Flag to indicate whether the data is for component or drawing</param>
        /// <returns>true on success; false otherwise</returns>
        public bool deleteAIPConnector(DrawingID dwgId, bool isComponent)
        {
            // The table name comes from the AIPConnector primitive, the same table that the
            // generic deletes use for that type.
            string tableName = DataObject<Data.ProjectPrimitives.AIPConnector>.GetObjectTypeName();

            int dwgIndex = getDrawingIndex(dwgId);
            if (0 >= dwgIndex)
            {
                return false;
            }

            Collection<Tuple<string, string, CompareOperator>> whereValues = new Collection<Tuple<string, string, CompareOperator>>();
            // Only this drawing's rows are targeted, and of those only the rows whose ISCMP flag
            // is 1 for component data or 0 for drawing data.
            whereValues.Add(Tuple.Create<string, string, CompareOperator>("DWGIX", dwgIndex.ToString(), CompareOperator.Equal));
            whereValues.Add(Tuple.Create<string, string, CompareOperator>("ISCMP", (isComponent ? 1 : 0).ToString(), CompareOperator.Equal));

            string whereCondStr = QueryBuilder.BuildQueryWhereExpression(null, whereValues, WhereUnionOp.And);
            if (string.IsNullOrWhiteSpace(whereCondStr))
            {
                return false;
            }

            string queryStr = QueryBuilder.BuildDeleteQuery(tableName, whereCondStr);
            if (false == mData.executeNonQuery(queryStr))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Adds a record of the specified type for the given drawing.
        /// </summary>
        /// <typeparam name="T">Data Primitives under AceCoreLib namesapace</typeparam>
        /// <param name="dwgId">Drawing Id</param>
        /// <param name="data">Record to add</param>
        /// <returns>true on success; false otherwise</returns>
        public bool addObject<T>(DrawingID dwgId, DataObject<T> data) where T : Enum
        {
            // Inserts one row into T's table. DWGIX comes first, then one column per property
            // enumerated from data, each named by DataObject<T>.GetPropertyName.
            if (null == dwgId)
            {
                return false;
            }

            int dwgIndex = getDrawingIndex(dwgId);
            if (0 >= dwgIndex)
            {
                return false;
            }

            string tableName = DataObject<T>.GetObjectTypeName();

            OrderedDictionary valDict = new OrderedDictionary();
            valDict.Add("DWGIX", dwgIndex.ToString());
            // OrderedDictionary.Add throws on a repeated key. A property named DWGIX, or two
            // properties with the same name, therefore throws here.
            foreach (T property in data)
            {
                valDict.Add(DataObject<T>.GetPropertyName(property), data.GetPropertyValue(property));
            }

            string columns = null;
            string values = null;
            if (false == QueryBuilder.BuildQueryValuesExpression(valDict, out columns, out values))
            {
                return false;
            }

            string queryStr = QueryBuilder.BuildInsertQuery(tableName, columns, values);
            if (false == mData.executeNonQuery(queryStr))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Adds records of the specified type for the given drawing.
        /// </summary>
        /// <typeparam name="T">Data Primitives under AceCoreLib namesapace</typeparam>
        /// <param name="dwgId">Drawing Id</param>
        /// <param name="dataObjects">Records to add</param>
        /// <returns>true on success; false otherwise</returns>
        public bool addObjects<T>(DrawingID dwgId, IEnumerable<DataObject<T>> dataObjects) where T : Enum
        {
            // Same preconditions as addObject: a non-null id whose drawing resolves to a positive
            // index.
            if (null == dwgId)
            {
                return false;
            }

            int dwgIndex = getDrawingIndex(dwgId);
            if (0 >= dwgIndex)
            {
                return false;
            }

            string tableName = DataObject<T>.GetObjectTypeName();

            // This dictionary supplies only the column names for the parameterized INSERT. DWGIX
            // is the one entry with a value; the null entries stand for the columns whose per-row
            // values are passed separately in data.
            Dictionary<string, string> valDict = new Dictionary<string, string>();
            valDict.Add("DWGIX", dwgIndex.ToString());

            List<(string, DataType, int)> parameters;
            List<List<string>> data;
            // The helper turns the objects into parameter descriptions (name, data type and an
            // integer) and rows of string values. Both are handed unchanged to
            // executeParametrizedQuery.
            DBProjectDataHelper.ExtractParametersFromDataObjects<T>(dataObjects, out parameters, out data);

            foreach (var parameter in parameters)
            {
                valDict.Add(parameter.Item1, null);
            }

            string columns = null;
            string values = null;
            if (false == QueryBuilder.BuildParametrizedQueryValuesExpression(valDict, out columns, out values))
            {
                return false;
            }

            string queryStr = QueryBuilder.BuildInsertQuery(tableName, columns, values);
            // One call carries all rows, so success or failure is reported for the batch as a
            // whole.
            return mData.executeParametrizedQuery(queryStr, parameters, data);
        }

        /// <summary>
        /// Marks the drawing as requiring the from-to update.
        /// </summary>
        /// <param name="dwgId">Drawing Id</param>
        /// <returns>true on success; false otherwise</returns>
        public bool resetFromToAllForDrawing(DrawingID dwgId)
        {
            // Marks one drawing's FILETIME row with the reset marker.
            // getDrawingsReqFromToAllUpdate then lists that drawing until setFromToAllUpdateDone
            // copies STAMP back into WSTAMP.
            if (null == dwgId)
            {
                return false;
            }

            int dwgIndex = getDrawingIndex(dwgId);
            if (0 >= dwgIndex)
            {
                return false;
            }

            // FormatSearchStringCriteria prepares the index text for the DWGIX comparison, the
            // same way the other FILETIME lookups in this class do.
            string dwgIndexCriteria = QueryBuilder.FormatSearchStringCriteria(dwgIndex.ToString());

            Collection<Tuple<string, string, CompareOperator>> whereValues = new Collection<Tuple<string, string, CompareOperator>>();
            whereValues.Add(Tuple.Create<string, string, CompareOperator>("DWGIX", dwgIndexCriteria, CompareOperator.Equal));
            string whereStr = QueryBuilder.BuildQueryWhereExpression(null, whereValues, WhereUnionOp.And);

            if (string.IsNullOrWhiteSpace(whereStr))
            {
                return false;
            }

            OrderedDictionary valDict = new OrderedDictionary();
            valDict.Add("WSTAMP", "???");

            string colNameVal = QueryBuilder.BuildQuerySetExpression(valDict);
            string queryStr = QueryBuilder.BuildUpdateQuery("FILETIME", colNameVal, whereStr);
            if (false == mData.executeNonQuery(queryStr))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Retrieves the drawings which require the from-to update.
        /// </summary>
        /// <returns>List of drawing Ids, null on failure</returns>
        public ICollection<DrawingID> getDrawingsReqFromToAllUpdate()
        {
            // A row qualifies when WSTAMP is empty or differs from the STAMP column of the same
            // row; the two conditions are joined with OR. Example: WSTAMP equal to STAMP is
            // skipped, while an empty WSTAMP, or the reset marker against a real stamp, is listed.
            Collection<Tuple<string, string, CompareOperator>> whereValues = new Collection<Tuple<string, string, CompareOperator>>();
            whereValues.Add(Tuple.Create<string, string, CompareOperator>("WSTAMP", string.Empty, CompareOperator.Equal));
            whereValues.Add(Tuple.Create<string, string, CompareOperator>("WSTAMP", "STAMP", CompareOperator.NotEqualColumn));
            string whereStr = QueryBuilder.BuildQueryWhereExpression("FILETIME", whereValues, WhereUnionOp.Or);

            if (string.IsNullOrWhiteSpace(whereStr))
            {
                return null;
            }

            string queryStr = QueryBuilder.BuildSelectQuery("FILETIME", "DWGNAME", whereStr);
            DataTable table = null;
            if (false == execQuery(queryStr, ref table))
            {
                return null;
            }

            // Returns an empty list when nothing qualifies, and null only when the query cannot be
            // built or run.
            List<DrawingID> dwgIds = new List<DrawingID>();
            foreach (DataRow dr in table.Rows)
            {
                dwgIds.Add(new DrawingID(dr["DWGNAME"].ToString()));
            }
            return dwgIds;
        }

        /// <summary>
        /// Marks the from-to update as done for all drawings.
        /// </summary>
        /// <returns>true on success; false otherwise</returns>
        public bool setFromToAllUpdateDone()
        {
            // Uses the same condition as getDrawingsReqFromToAllUpdate, so exactly the rows it
            // listed are the ones updated.
            Collection<Tuple<string, string, CompareOperator>> whereValues = new Collection<Tuple<string, string, CompareOperator>>();
            whereValues.Add(Tuple.Create<string, string, CompareOperator>("WSTAMP", "", CompareOperator.Equal));
            whereValues.Add(Tuple.Create<string, string, CompareOperator>("WSTAMP", "STAMP", CompareOperator.NotEqualColumn));
            string whereStr = QueryBuilder.BuildQueryWhereExpression("FILETIME", whereValues, WhereUnionOp.Or);

            if (string.IsNullOrWhiteSpace(whereStr))
            {
                return false;
            }

            // Copies each row's STAMP into its WSTAMP. Those rows then fail the condition on the
            // next check.
            string colNameVal = QueryBuilder.GetDbSafeColumnsAssignment("WSTAMP", "STAMP");
            string queryStr = QueryBuilder.BuildUpdateQuery("FILETIME", colNameVal, whereStr);
            return mData.executeNonQuery(queryStr);
        }

        /// <summary>
        /// Verifies that the drawing name stored in FILETIME matches the drawing path.
        /// </summary>
        /// <param name="dwgId">Drawing Id</param>
        /// <returns>true if the names match; false otherwise</returns>
        public bool verifyDrawingNameProperty(DrawingID dwgId)
        {
            // Succeeds only when three things hold: the drawing is registered, FILETIME has
            // exactly one row for its index, and that row's DWGNAME equals GetLispDrawingPath()
            // ignoring case.
            if (null == dwgId)
            {
                return false;
            }

            int dwgIndex = getDrawingIndex(dwgId);
            if (0 >= dwgIndex)
            {
                return false;
            }

            string dwgIndexCriteria = QueryBuilder.FormatSearchStringCriteria(dwgIndex.ToString());

            Collection<Tuple<string, string, CompareOperator>> whereValues = new Collection<Tuple<string, string, CompareOperator>>();
            whereValues.Add(Tuple.Create<string, string, CompareOperator>("DWGIX", dwgIndexCriteria, CompareOperator.Equal));
            string whereStr = QueryBuilder.BuildQueryWhereExpression(null, whereValues, WhereUnionOp.And);

            if (string.IsNullOrWhiteSpace(whereStr))
            {
                return false;
            }

            string queryStr = QueryBuilder.BuildSelectQuery("FILETIME", "DWGNAME", whereStr);
            DataTable table = null;
            if (false == execQuery(queryStr, ref table))
            {
                return false;
            }

            // Zero or several FILETIME rows for one index both count as a mismatch.
            if (1 != table.Rows.Count)
            {
                return false;
            }

            string dwgName = table.Rows[0]["DWGNAME"].ToString();
            return dwgId.GetLispDrawingPath().Equals(dwgName, StringComparison.OrdinalIgnoreCase);
        }

        #endregion

        #region IProjectDataAPI Member Functions - Database

        /// <summary>
        /// Verifies the database structure, updating the data model and creating
        /// missing tables and indexes.
        /// </summary>
        /// <returns>true on success; false otherwise</returns>
        public bool VerifyDataStructure()
        {
            // GetSchema is read twice: once to decide whether the data model must be upgraded, and
            // again afterwards because the upgrade can add tables.
            HashSet<string> schema = GetSchema();
            if (null == schema)
            {
                return false;
            }

            // The expected table and index names are loaded once and then reused across calls.
            if (null == SchemaTables || null == SchemaIndexes)
            {
                ReadSchemaToCreate();
            }

            // Without a DATAMODEL table, UpdateDatabase runs with false. With the table, it runs
            // with true when no row has a null UPDATETIME, or when none of those rows carries
            // DataSchemaVersion.
            if (false == schema.Contains("DATAMODEL"))
            {
                UpdateDatabase(false);
            }
            else
            {
                // Only rows whose UPDATETIME is null take part in the version comparison.
                Collection<Tuple<string, string, CompareOperator>> whereValues = new Collection<Tuple<string, string, CompareOperator>>()
                {
                    new Tuple<string, string, CompareOperator>("UPDATETIME", null, CompareOperator.Equal)
                };
                string whereStr = QueryBuilder.BuildQueryWhereExpression("DATAMODEL", whereValues, WhereUnionOp.And);
                string queryStr = QueryBuilder.BuildSelectQuery("DATAMODEL", "VERSION", whereStr);

                DataTable table = null;
                if (false == mData.execQuery(queryStr, ref table))
                {
                    return false;
                }

                if (0 == table.Rows.Count)
                {
                    UpdateDatabase(true);
                }
                else if (false == table.Rows.OfType<DataRow>().Select(dr => dr["VERSION"].ToString()).ToList().Contains(DBProjectDataConstants.DataSchemaVersion))
                {
                    UpdateDatabase(true);
                }
            }

            // Re-read after the possible upgrade, so the missing-item check sees the current
            // schema.
            schema = GetSchema();
            if (null == schema)
            {
                return false;
            }

            // Tables and indexes share one set, so a name listed as both is passed once. Nothing
            // is created, and true is returned, when nothing is missing.
            HashSet<string> missingItems = new HashSet<string>();
            foreach (string tableName in SchemaTables)
            {
                if (false == schema.Contains(tableName))
                {
                    missingItems.Add(tableName);
                }
            }

            foreach (string indexName in SchemaIndexes)
            {
                if (false == schema.Contains(indexName))
                {
                    missingItems.Add(indexName);
                }
            }

            if (0 == missingItems.Count)
            {
                return true;
            }

            return CreateTablesAndIndexes(missingItems);
        }

        /// <summary>
        /// Retrieves a project setting.
        /// </summary>
        /// <param name="name">Setting name</param>
        /// <param name="value">(output) Setting value</param>
        /// <returns>true if found; false otherwise</returns>
        public bool GetSetting(string name, ref string value)
        {
            // Reads VALUE from the first PDS_SETTINGS row whose SETTING equals name. value is left
            // unchanged when nothing matches or the query fails.
            string tableName = "PDS_SETTINGS";
            string whereStr = QueryBuilder.BuildQueryWhereExpression("PDS_SETTINGS",
                new Collection<Tuple<string, string, CompareOperator>>()
                {
                    new Tuple<string, string, CompareOperator>("SETTING", name, CompareOperator.Equal)
                }, WhereUnionOp.And);
            string queryStr = QueryBuilder.BuildSelectQuery(tableName, string.Empty, whereStr);

            DataTable table = null;
            if (false == string.IsNullOrWhiteSpace(queryStr) && execQuery(queryStr, ref table) && table.Rows.Count > 0)
            {
                value = table.Rows[0]["VALUE"].ToString();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Clears all cached data.
        /// </summary>
        public void ClearAllCache()
        {
            if (null != mCache)
            {
                mCache.Clear();
            }
        }

        /// <summary>
        /// Adds or updates a project setting.
        /// </summary>
        /// <param name="name">Setting name</param>
        /// <param name="value">Setting value</param>
        /// <returns>true on success; false otherwise</returns>
        public bool UpdateSetting(string name, string value)
        {
            // Empty names and empty values are rejected, so this method cannot clear a setting to
            // an empty string.
            if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(value))
            {
                return false;
            }

            string whereStr = QueryBuilder.BuildQueryWhereExpression("PDS_SETTINGS",
                new Collection<Tuple<string, string, CompareOperator>>()
                {
                    new Tuple<string, string, CompareOperator>("SETTING", name, CompareOperator.Equal)
                }, WhereUnionOp.And);

            DataTable table = new DataTable();
            if (false == mData.execQuery(QueryBuilder.BuildSelectQuery("PDS_SETTINGS", string.Empty, whereStr), ref table))
            {
                return false;
            }

            // For an existing setting, both SETTING and VALUE are rewritten on the matching rows.
            // Otherwise a new row is inserted with the two columns.
            if (table.Rows.Count > 0)
            {
                string colNameVal = QueryBuilder.BuildQuerySetExpression(new OrderedDictionary()
                {
                    { "SETTING", name },
                    { "VALUE", value }
                });
                string updateQueryStr = QueryBuilder.BuildUpdateQuery("PDS_SETTINGS", colNameVal, whereStr);
                return mData.executeNonQuery(updateQueryStr);
            }

            string columns = null;
            string values = null;
            if (false == QueryBuilder.BuildQueryValuesExpression(new OrderedDictionary()
                {
                    { "SETTING", name },
                    { "VALUE", value }
                }, out columns, out values))
            {
                return false;
            }

            string insertQueryStr = QueryBuilder.BuildInsertQuery("PDS_SETTINGS", columns, values);
            return mData.executeNonQuery(insertQueryStr);
        }

        /// <summary>
        /// Retrieves the database connection string.
        /// </summary>
        /// <returns>The connection string</returns>
        public string getInitString()
        {
            // Returns the connection string held by the underlying data object mData.
            return mData.ConnectionString;
        }

        #endregion

        #region Private Functions

        /// <summary>
        /// Returns true is current project mode is IEC
        /// </summary>
        /// <returns>Flag to indicate if project is in IEC mode</returns>
        private bool IsProjectInIECMode()
        {
            // Queries PDS_SETTINGS on every call. Only the exact text "1" counts as IEC mode; a
            // missing row, a blank value or any other text means non-IEC.
            Collection<string> columnSelect = new Collection<string>();
            columnSelect.Add("IECmode");

            OrderedDictionary projProps = getProjectProperties(columnSelect);
            if (null != projProps)
            {
                string iecModeFlag = projProps["IECmode"] as string;
                if (false == string.IsNullOrWhiteSpace(iecModeFlag))
                {
                    if (iecModeFlag == "1")
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Retrieves the component occurrence tag given the occurrence Id
        /// </summary>
        /// <param name="bIECmode">Flag to indicate if project is in IEC mode</param>
        /// <param name="compOccId">Component occurrence Id</param>
        /// <returns>Valid component occurrence tag, null otherwise</returns>
        private ComponentTag getComponentTag(bool bIECMode, OccID compOccId)
        {
            if (null != compOccId)
            {
                // Query PDS_DWGINDEX to COMP 
                // (JOIN: PDS_DWGINDEX.DWGIDX = COMP.DWGIX)
                // WHERE DWGNAME = compOccId.DrawingId AND HDL = compOccId.EntityHandle

                ComponentTag compTag = getSchComponentTag(bIECMode, compOccId);
                // Schematic COMP is searched before panel PNLCOMP, so an id found in both tables
                // yields the schematic tag.
                if (null != compTag)
                {
                    return compTag;
                }               

                return getPanelComponentTag(bIECMode, compOccId);
            }
            return null;
        }

        /// <summary>
        /// Retrieves the Schematic component occurrence tag given the occurrence Id
        /// </summary>
        /// <param name="bIECmode">Flag to indicate if project is in IEC mode</param>
        /// <param name="compOccId">Component occurrence Id</param>
        /// <returns>Valid component occurrence tag, null otherwise</returns>
        private ComponentTag getSchComponentTag(bool bIECMode, OccID compOccId)
        {
            if (null != compOccId)
            {
                // Query PDS_DWGINDEX to COMP 
                // (JOIN: PDS_DWGINDEX.DWGIDX = COMP.DWGIX)
                // WHERE DWGNAME = compOccId.DrawingId AND HDL = compOccId.EntityHandle

                Collection<string> columnSelect = new Collection<string>();
                // Selects tag name, install and location from the first COMP row that matches both
                // the drawing name (filtered on PDS_DWGINDEX) and the entity handle (filtered on
                // COMP).
                columnSelect.Add("TAGNAME");
                columnSelect.Add("INST");
                columnSelect.Add("LOC");

                Collection<Tuple<string, string, CompareOperator>> whereValues1 = new Collection<Tuple<string, string, CompareOperator>>();
                whereValues1.Add(Tuple.Create<string, string, CompareOperator>("DWGNAME", QueryBuilder.GetQuotedValue(compOccId.DrawingPath, false), CompareOperator.In));

                Collection<Tuple<string, string, CompareOperator>> whereValues2 = new Collection<Tuple<string, string, CompareOperator>>();
                whereValues2.Add(Tuple.Create<string, string, CompareOperator>("HDL", QueryBuilder.GetQuotedValue(compOccId.EntityHandle, false), CompareOperator.In));

                string queryStr = QueryBuilder.BuildJoinQuery("PDS_DWGINDEX", "COMP", null, columnSelect, "DWGIDX", "DWGIX",
                    null, "VAL({0})", whereValues1, whereValues2);
                if (false == string.IsNullOrWhiteSpace(queryStr))
                {
                    DataTable table = null;
                    if (execQuery(queryStr, ref table))
                    {
                        if (table.Rows.Count > 0)
                        {
                            // Only the first row is used. The raw values go through
                            // getComponentTag so that IEC mode can add the drawing's install and
                            // location.
                            string compTag = table.Rows[0]["TAGNAME"].ToString();
                            string compInst = table.Rows[0]["INST"].ToString();
                            string compLoc = table.Rows[0]["LOC"].ToString();

                            return getComponentTag(bIECMode, compOccId.DrawingPath, compInst, compLoc, compTag);
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Retrieves the Panel component occurrence tag given the occurrence Id
        /// </summary>
        /// <param name="bIECmode">Flag to indicate if project is in IEC mode</param>
        /// <param name="compOccId">Component occurrence Id</param>
        /// <returns>Valid component occurrence tag, null otherwise</returns>
        private ComponentTag getPanelComponentTag(bool bIECMode, OccID compOccId)
        {
            if (null != compOccId)
            {
                // Query PDS_DWGINDEX to PNLCOMP 
                // (JOIN: PDS_DWGINDEX.DWGIDX = PNLCOMP.DWGIX)
                // WHERE DWGNAME = compOccId.DrawingId AND HDL = compOccId.EntityHandle

                Collection<string> columnSelect = new Collection<string>();
                columnSelect.Add("TAGNAME");
                columnSelect.Add("INST");
                columnSelect.Add("LOC");

                Collection<Tuple<string, string, CompareOperator>> whereValues1 = new Collection<Tuple<string, string, CompareOperator>>();
                whereValues1.Add(Tuple.Create<string, string, CompareOperator>("DWGNAME", QueryBuilder.GetQuotedValue(compOccId.DrawingPath, false), CompareOperator.In));

                Collection<Tuple<string, string, CompareOperator>> whereValues2 = new Collection<Tuple<string, string, CompareOperator>>();
                whereValues2.Add(Tuple.Create<string, string, CompareOperator>("HDL", QueryBuilder.GetQuotedValue(compOccId.EntityHandle, false), CompareOperator.In));

                // Panel rows are limited to PAR1_CHLD2 values 1 and 2, the same values the panel
                // occurrence queries use.
                Collection<string> par1Chld2Values = new Collection<string>();
                par1Chld2Values.Add("1"); // OccType.GenericParent
                par1Chld2Values.Add("2"); // OccType.GenericChild
                whereValues2.Add(Tuple.Create<string, string, CompareOperator>("PAR1_CHLD2", getCommaSeparatedWhereVals(par1Chld2Values), CompareOperator.In));

                string queryStr = QueryBuilder.BuildJoinQuery("PDS_DWGINDEX", "PNLCOMP", null, columnSelect, "DWGIDX", "DWGIX",
                    null, "VAL({0})", whereValues1, whereValues2);
                if (false == string.IsNullOrWhiteSpace(queryStr))
                {
                    DataTable table = null;
                    if (execQuery(queryStr, ref table))
                    {
                        if (table.Rows.Count > 0)
                        {
                            string compTag = table.Rows[0]["TAGNAME"].ToString();
                            string compInst = table.Rows[0]["INST"].ToString();
                            string compLoc = table.Rows[0]["LOC"].ToString();

                            return getComponentTag(bIECMode, compOccId.DrawingPath, compInst, compLoc, compTag);
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Retrieves the list of related component occurrence.
        /// </summary>
        /// <param name="bIECMode">Flag to indicate if project is in IEC mode</param>
        /// <param name="occType">Occurrence type to filter</param>
        /// <param name="compOccId">Component occurrence Id</param>
        /// <param name="tag">Pre evaluated component tag instance</param>
        /// <param name="isPinInfoRequired">does call require pin information </param>
        /// <param name="includeSelf">Does caller require self component occurrence in the list</param>
        /// <param name="attributeNames">Specific component occurrence attributes</param>
        /// <param name="compOccs">(output) Related list of component occurrence</param>
        /// <returns>true on success, false otherwise</returns>
        private bool getRelatedComponentOccs(bool bIECMode, OccType occType, OccID compOccId, ComponentTag tag,
            bool isPinInfoRequired, bool includeSelf, Collection<string> attributeNames, Collection<ComponentOcc> compOccs)
        {
            // Schematic matches are gathered before panel matches, both into compOccs. The method
            // returns true whatever the helpers report.
            if ((occType.HasFlag(OccType.GenericParent)) ||
                (occType.HasFlag(OccType.GenericChild)))
            {
                getRelatedSchComponentOccs(bIECMode, occType, compOccId, tag,
                    isPinInfoRequired, includeSelf, attributeNames, compOccs);
            }

            if ((occType.HasFlag(OccType.GenericPanel)))
            {
                getRelatedPanelComponentOccs(bIECMode, compOccId, tag, includeSelf, attributeNames, compOccs);
            }
            return true;
        }

        /// <summary>
        /// Retrieves the list of related schematic component occurrence.
        /// </summary>
        /// <param name="bIECMode">Flag to indicate if project is in IEC mode</param>
        /// <param name="occType">Occurrence type to filter</param>
        /// <param name="compOccId">Component occurrence Id</param>
        /// <param name="tag">Pre evaluated component tag instance</param>
        /// <param name="isPinInfoRequired">does call require pin information </param>
        /// <param name="includeSelf">Does caller require self component occurrence in the list</param>
        /// <param name="attributeNames">Specific component occurrence attributes</param>
        /// <param name="compOccs">(output) Related list of component occurrence</param>
        /// <returns>true on success, false otherwise</returns>
        private bool getRelatedSchComponentOccs(bool bIECMode, OccType occType, OccID compOccId, ComponentTag tag,
            bool isPinInfoRequired, bool includeSelf, Collection<string> attributeNames, Collection<ComponentOcc> compOccs)
        {
            // Requires an id, a resolved tag and an output list; otherwise it returns false
            // without querying.
            if (null != compOccId && null != tag && null != compOccs)
            {
                // Query PDS_DWGINDEX to COMP 
                // (JOIN: PDS_DWGINDEX.DWGIDX = COMP.DWGIX)
                // WHERE TAGNAME = tag.Tag AND PAR1_CHLD2 IN OccType AND WDTYPE IS NULL
                // Exclude component occurrence DWGNAME = compOccId.DrawingId AND HDL = compOccId.EntityHandle

                OccType filteredOccType = occType & (OccType.GenericParent | OccType.GenericChild);

                // In MultiBOM mode, one Component is looked up for the tag and shared by every
                // occurrence added below. Otherwise it stays null.
                Component component = null;
                if (OpMode.HasFlag(ProjectOpMode.MultiBOM))
                {
                    component = getComponent(bIECMode, new DrawingID(compOccId.DrawingPath), tag);
                }

                // occType was masked to the parent and child flags, so only PAR1_CHLD2 codes reach
                // this IN list.
                string par1Chld2Vals = getCommaSeparatedWhereVals(filteredOccType);

                Collection<string> columnSelect1 = new Collection<string>();
                columnSelect1.Add("DWGNAME");

                Collection<string> columnSelect2 = new Collection<string>();
                columnSelect2.Add("DWGIX");
                columnSelect2.Add("PAR1_CHLD2");
                columnSelect2.Add("TAGNAME");
                columnSelect2.Add("HDL");
                columnSelect2.Add("REF");
                columnSelect2.Add("CONTACT");
                columnSelect2.Add("INST");
                columnSelect2.Add("LOC");
                columnSelect2.Add("CATEGORY");
                bool bIncCatalogCategoryAtt = false;
                // Requested attributes are merged into the COMP column list. The out flag reports
                // whether *CATALOGCATEGORY was asked for; that value is later computed from
                // WDBLKNAM instead of being read from a column.
                DBProjectDataHelper.PopulateColumnSelect(attributeNames, ref columnSelect2, null, out bIncCatalogCategoryAtt);

                Collection<Tuple<string, string, CompareOperator>> whereValues2 = new Collection<Tuple<string, string, CompareOperator>>();
                // SQL narrows rows to the same tag name, parent or child type, and null WDTYPE
                // across all drawings. Install and location are compared in code below because, in
                // IEC mode, they depend on each row's drawing.
                whereValues2.Add(Tuple.Create<string, string, CompareOperator>("TAGNAME", QueryBuilder.GetQuotedValue(tag.Tag, true), CompareOperator.In));
                whereValues2.Add(Tuple.Create<string, string, CompareOperator>("PAR1_CHLD2", par1Chld2Vals, CompareOperator.In));
                whereValues2.Add(Tuple.Create<string, string, CompareOperator>("WDTYPE", null, CompareOperator.Equal));

                string queryStr = QueryBuilder.BuildJoinQuery("PDS_DWGINDEX", "COMP", columnSelect1, columnSelect2, "DWGIDX", "DWGIX",
                    null, "VAL({0})", null, whereValues2);
                if (false == string.IsNullOrWhiteSpace(queryStr))
                {
                    DataTable table = null;
                    if (execQuery(queryStr, ref table))
                    {
                        if (table.Rows.Count > 0)
                        {
                            foreach (DataRow dr in table.Rows)
                            {
                                ComponentTag rTag = getComponentTag(bIECMode, dr["DWGNAME"].ToString(),
                                    dr["INST"].ToString(), dr["LOC"].ToString(), dr["TAGNAME"].ToString());
                                // Rows whose rebuilt tag differs are skipped, for example the same
                                // tag name under another install code.
                                if (tag.Equals(rTag))
                                {
                                    OccID rOccId = new OccID(
                                        dr["DWGNAME"].ToString(),
                                        dr["HDL"].ToString(),
                                        DBProjectDataHelper.parseInt(dr["DWGIX"].ToString(), -1));
                                    // The requesting occurrence is skipped unless includeSelf is
                                    // set. Equality is decided by OccID.
                                    if (includeSelf || (!compOccId.Equals(rOccId)))
                                    {
                                        OccType rOccType = DBProjectDataHelper.getCompOccTypeFromPar1Chld2Value(dr["PAR1_CHLD2"].ToString());
                                        // Rows whose PAR1_CHLD2 maps to Unknown are dropped.
                                        if (OccType.Unknown != rOccType)
                                        {
                                            Collection<string> dwgPropNames = new Collection<string>();
                                            dwgPropNames.Add("SHEET");
                                            dwgPropNames.Add("SHEETDWGNAME");
                                            dwgPropNames.Add("IEC_INST");
                                            dwgPropNames.Add("IEC_LOC");
                                            dwgPropNames.Add("IEC_PROJ");

                                            // Drawing properties are fetched for each row. With a
                                            // cache, a drawing whose properties were found once
                                            // can be served from mCache.DrawingProperties
                                            // afterwards.
                                            OrderedDictionary dwgProps = getDrawingProperties(new DrawingID(rOccId.DrawingPath), dwgPropNames);
                                            string sheet = null;
                                            string sheetDwgName = null;
                                            string iecInst = null;
                                            string iecLoc = null;
                                            string iecProj = null;
                                            if (null != dwgProps)
                                            {
                                                sheet = dwgProps["SHEET"] as string;
                                                sheetDwgName = dwgProps["SHEETDWGNAME"] as string;
                                                iecInst = dwgProps["IEC_INST"] as string;
                                                iecLoc = dwgProps["IEC_LOC"] as string;
                                                iecProj = dwgProps["IEC_PROJ"] as string;
                                            }

                                            string refVal = dr["REF"].ToString();
                                            string contactVal = dr["CONTACT"].ToString();

                                            // REF and CONTACT are added before the requested
                                            // attributes, so PopulateComponentOccAttributeValues
                                            // skips them if they are requested again.
                                            ComponentOcc occ = new ComponentOcc(rOccType, rOccId, null);
                                            occ.Tag = rTag;
                                            occ.OccurrenceGenericType = DBProjectDataHelper.getGenericTypeGivenComponentCategory(dr["CATEGORY"].ToString());
                                            
                                            OrderedDictionary compAttribs = occ.Attributes;
                                            compAttribs.Add("REF", refVal);
                                            compAttribs.Add("CONTACT", contactVal);
                                            PopulateComponentOccAttributeValues(attributeNames, null, bIncCatalogCategoryAtt, dr, false, ref compAttribs);

                                            // The five drawing attributes are always added, with
                                            // null values when the drawing has no such WD_M entry.
                                            occ.DwgAttributes.Add("SHEET", sheet);
                                            occ.DwgAttributes.Add("SHEETDWGNAME", sheetDwgName);
                                            occ.DwgAttributes.Add("IEC_INST", iecInst);
                                            occ.DwgAttributes.Add("IEC_LOC", iecLoc);
                                            occ.DwgAttributes.Add("IEC_PROJ", iecProj);

                                            // Pins are loaded only on request. getPinOccs returns
                                            // null when the generic type has no pins or no pin
                                            // rows exist.
                                            if (isPinInfoRequired)
                                            {
                                                occ.Pins = getPinOccs(rOccId, occ.OccurrenceGenericType);
                                            }

                                            occ.Component = component;
                                            compOccs.Add(occ);
                                        }
                                    }
                                }
                            }
                            // Returns true once rows came back, even if none of them matched the
                            // tag.
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Retrieves the list of related panal component occurrence.
        /// </summary>
        /// <param name="bIECMode">Flag to indicate if project is in IEC mode</param>
        /// <param name="compOccId">Component occurrence Id</param>
        /// <param name="tag">Pre evaluated component tag instance</param>
        /// <param name="includeSelf">Does caller require self component occurrence in the list</param>
        /// <param name="attributeNames">Specific component occurrence attributes</param>
        /// <param name="compOccs">(output) Related list of component occurrence</param>
        /// <returns>true on success, false otherwise</returns>
        private bool getRelatedPanelComponentOccs(bool bIECMode, OccID compOccId, ComponentTag tag,
            bool includeSelf, Collection<string> attributeNames, Collection<ComponentOcc> compOccs)
        {
            // Same flow as the schematic version, against PNLCOMP. There is no WDTYPE filter and
            // no occType mask, every match is typed GenericPanel, and only SHEET and SHEETDWGNAME
            // are attached as drawing attributes.
            if (null != compOccId && null != tag && null != compOccs)
            {
                // Query PDS_DWGINDEX to PNLCOMP 
                // (JOIN: PDS_DWGINDEX.DWGIDX = PNLCOMP.DWGIX)
                // WHERE TAGNAME = tag.Tag AND PAR1_CHLD2 IN OccType
                // Exclude component occurrence DWGNAME = compOccId.DrawingId AND HDL = compOccId.EntityHandle

                Collection<string> columnSelect1 = new Collection<string>();
                columnSelect1.Add("DWGNAME");

                Collection<string> columnSelect2 = new Collection<string>();
                columnSelect2.Add("DWGIX");
                columnSelect2.Add("TAGNAME");
                columnSelect2.Add("HDL");
                columnSelect2.Add("REF");
                columnSelect2.Add("INST");
                columnSelect2.Add("LOC");
                bool bNotNeeded = false;
                DBProjectDataHelper.PopulateColumnSelect(attributeNames, ref columnSelect2, null, out bNotNeeded);

                Collection<Tuple<string, string, CompareOperator>> whereValues2 = new Collection<Tuple<string, string, CompareOperator>>();
                whereValues2.Add(Tuple.Create<string, string, CompareOperator>("TAGNAME", QueryBuilder.GetQuotedValue(tag.Tag, true), CompareOperator.In));

                Collection<string> par1Chld2Values = new Collection<string>();
                par1Chld2Values.Add("1"); // OccType.GenericParent
                par1Chld2Values.Add("2"); // OccType.GenericChild
                whereValues2.Add(Tuple.Create<string, string, CompareOperator>("PAR1_CHLD2", getCommaSeparatedWhereVals(par1Chld2Values), CompareOperator.In));

                string queryStr = QueryBuilder.BuildJoinQuery("PDS_DWGINDEX", "PNLCOMP", columnSelect1, columnSelect2, "DWGIDX", "DWGIX",
                    null, "VAL({0})", null, whereValues2);
                if (false == string.IsNullOrWhiteSpace(queryStr))
                {
                    DataTable table = null;
                    if (execQuery(queryStr, ref table))
                    {
                        if (table.Rows.Count > 0)
                        {
                            foreach (DataRow dr in table.Rows)
                            {
                                ComponentTag rTag = getComponentTag(bIECMode, dr["DWGNAME"].ToString(),
                                    dr["INST"].ToString(), dr["LOC"].ToString(), dr["TAGNAME"].ToString());
                                // As in the schematic search, SQL matched the tag text only; this
                                // comparison adds install and location.
                                if (tag.Equals(rTag))
                                {
                                    OccID rOccId = new OccID(
                                        dr["DWGNAME"].ToString(),
                                        dr["HDL"].ToString(),
                                        DBProjectDataHelper.parseInt(dr["DWGIX"].ToString(), -1));
                                    if (includeSelf || (!compOccId.Equals(rOccId)))
                                    {
                                        Collection<string> dwgPropNames = new Collection<string>();
                                        dwgPropNames.Add("SHEET");
                                        dwgPropNames.Add("SHEETDWGNAME");
                                        OrderedDictionary dwgProps = getDrawingProperties(new DrawingID(rOccId.DrawingPath), dwgPropNames);
                                        string sheet = null;
                                        string sheetDwgName = null;
                                        if (null != dwgProps)
                                        {
                                            sheet = dwgProps["SHEET"] as string;
                                            sheetDwgName = dwgProps["SHEETDWGNAME"] as string;
                                        }

                                        string refVal = dr["REF"].ToString();

                                        ComponentOcc occ = new ComponentOcc(OccType.GenericPanel, rOccId, null);
                                        occ.Tag = rTag;

                                        OrderedDictionary compAttribs = occ.Attributes;
                                        compAttribs.Add("REF", refVal);
                                        // Passing isPanel as true makes *CATALOGCATEGORY evaluate
                                        // the block name as a panel block.
                                        PopulateComponentOccAttributeValues(attributeNames, null, bNotNeeded, dr, true, ref compAttribs);

                                        occ.DwgAttributes.Add("SHEET", sheet);
                                        occ.DwgAttributes.Add("SHEETDWGNAME", sheetDwgName);

                                        compOccs.Add(occ);
                                    }
                                }
                            }
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Retrieves list of pins given a component occurrence
        /// </summary>
        /// <param name="compOccId">component occurrence Id</param>
        /// <param name="inCompGenericType">component occurrence generic type</param>
        /// <returns>list of pins for the specified component occurrence</returns>
        private Collection<ComponentPinOcc> getPinOccs(OccID compOccId, OccGenericType inCompGenericType)
        {
            // Pins apply only to generic types accepted by isPinApplicable. PLC I/O components
            // read PLCIO with its ADDR column; others read COMPPINS.
            if (null != compOccId && DBProjectDataHelper.isPinApplicable(inCompGenericType))
            {
                bool bIsPlc = (inCompGenericType == OccGenericType.PLCIO);

                // The occurrence's own drawing index, together with its entity handle, scopes the
                // pin query.
                int dwgIdx = getDrawingIndex(compOccId.DrawingPath);
                if (0 < dwgIdx)
                {
                    Collection<string> columnSelect = new Collection<string>();
                    columnSelect.Add("TERM");
                    columnSelect.Add("TERMDESC");
                    columnSelect.Add("TERMCODE");
                    if (bIsPlc)
                    {
                        columnSelect.Add("ADDR");
                    }
                    columnSelect.Add("XTERMHDL");

                    Collection<Tuple<string, string, CompareOperator>> whereValues = new Collection<Tuple<string, string, CompareOperator>>();
                    whereValues.Add(Tuple.Create<string, string, CompareOperator>("DWGIX", QueryBuilder.GetQuotedValue(dwgIdx.ToString(), false), CompareOperator.In));
                    whereValues.Add(Tuple.Create<string, string, CompareOperator>("HDL", QueryBuilder.GetQuotedValue(compOccId.EntityHandle, false), CompareOperator.In));

                    string tableName = "COMPPINS";
                    if (bIsPlc)
                    {
                        // PLCIO table is only used for IO components.
                        tableName = "PLCIO";
                    }
                    string queryStr = QueryBuilder.BuildBasicSelectQuery(tableName, columnSelect, whereValues, null);
                    if (false == string.IsNullOrWhiteSpace(queryStr))
                    {
                        DataTable table = null;
                        if (execQuery(queryStr, ref table))
                        {
                            if (table.Rows.Count > 0)
                            {
                                Collection<ComponentPinOcc> pinList = new Collection<ComponentPinOcc>();
                                // Each row becomes a SchematicPin occurrence whose id uses the
                                // row's XTERMHDL in the component's drawing. Pins from COMPPINS
                                // get an empty address.
                                for (int i = 0; i < table.Rows.Count; ++i)
                                {
                                    string pinName = table.Rows[i]["TERM"].ToString();
                                    string pinDesc = table.Rows[i]["TERMDESC"].ToString();
                                    string pinCode = table.Rows[i]["TERMCODE"].ToString();
                                    string pinAddr = bIsPlc ? table.Rows[i]["ADDR"].ToString() : string.Empty;
                                    OccID termOccId = new OccID(compOccId.DrawingPath, table.Rows[i]["XTERMHDL"].ToString(), dwgIdx);
                                    pinList.Add(new ComponentPinOcc(termOccId, OccType.SchematicPin, pinName, pinDesc, pinCode, pinAddr));
                                }
                                return pinList;
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Retrieves list of component occurrences of schematic for the provided drawing and occurance type
        /// </summary>
        /// <param name="bIECMode">Flag to indicate if project is in IEC mode</param>
        /// <param name="dwgId">drawing Id</param>
        /// <param name="occType">occurrence type</param>
        /// <param name="bIsPinInfoRequired">does call require pin information </param>
        /// <param name="attributeNames">List of the attributes requested.</param>
        /// <param name="compOccs">(output)List of component occurrence.</param>
        /// <returns>true on success; false on failure</returns>
        private bool getSchComponentOccs(bool bIECMode, DrawingID dwgId, OccType occType,
            bool bIsPinInfoRequired, Collection<string> attributeNames, OrderedDictionary compOccs)
        {
            // Requires a registered drawing. Returns false when the drawing is unknown or has no
            // matching COMP rows, and in that case the multi-catalog pass is skipped as well.
            if (null != dwgId && null != compOccs)
            {
                int dwgIndex = getDrawingIndex(dwgId);
                if (0 < dwgIndex)
                {
                    // Only the parent and child bits are kept, so the IN list holds PAR1_CHLD2
                    // codes and no signal type codes.
                    OccType filteredOccType = occType & (OccType.GenericParent | OccType.GenericChild);

                    string par1Chld2Vals = getCommaSeparatedWhereVals(filteredOccType);

                    Collection<string> columnSelect = new Collection<string>();
                    columnSelect.Add("HDL");
                    columnSelect.Add("TAGNAME");

                    columnSelect.Add("INST");
                    columnSelect.Add("LOC");
                    columnSelect.Add("PAR1_CHLD2");
                    columnSelect.Add("CATEGORY");
                    bool bIncCatalogCategoryAtt = false;
                    DBProjectDataHelper.PopulateColumnSelect(attributeNames, ref columnSelect, null, out bIncCatalogCategoryAtt);

                    Collection<Tuple<string, string, CompareOperator>> whereValues = new Collection<Tuple<string, string, CompareOperator>>();
                    whereValues.Add(Tuple.Create<string, string, CompareOperator>("DWGIX", QueryBuilder.GetQuotedValue(dwgIndex.ToString(), false), CompareOperator.In));
                    whereValues.Add(Tuple.Create<string, string, CompareOperator>("PAR1_CHLD2", par1Chld2Vals, CompareOperator.In));
                    whereValues.Add(Tuple.Create<string, string, CompareOperator>("WDTYPE", null, CompareOperator.Equal));

                    string queryStr = QueryBuilder.BuildBasicSelectQuery("COMP", columnSelect, whereValues, null);
                    if (false == string.IsNullOrWhiteSpace(queryStr))
                    {
                        DataTable table = null;
                        if (execQuery(queryStr, ref table))
                        {
                            if (table.Rows.Count > 0)
                            {
                                foreach (DataRow dr in table.Rows)
                                {
                                    // Unknown PAR1_CHLD2 values are skipped. Every kept row yields
                                    // one occurrence, filed under its computed tag.
                                    OccType rOccType = DBProjectDataHelper.getCompOccTypeFromPar1Chld2Value(dr["PAR1_CHLD2"].ToString());
                                    if (OccType.Unknown != rOccType)
                                    {
                                        OccID occId = new OccID(dwgId.DrawingPath, dr["HDL"].ToString(), dwgIndex);

                                        ComponentOcc occ = new ComponentOcc(rOccType, occId, null);

                                        ComponentTag tag = getComponentTag(bIECMode, dwgId.DrawingPath,
                                            dr["INST"].ToString(), dr["LOC"].ToString(), dr["TAGNAME"].ToString());
                                        occ.Tag = tag;
                                        occ.OccurrenceGenericType = DBProjectDataHelper.getGenericTypeGivenComponentCategory(dr["CATEGORY"].ToString());
                                        OrderedDictionary occAttribs = occ.Attributes;
                                        PopulateComponentOccAttributeValues(attributeNames, null, bIncCatalogCategoryAtt, dr, false, ref occAttribs);

                                        if (bIsPinInfoRequired)
                                        {
                                            occ.Pins = getPinOccs(occId, occ.OccurrenceGenericType);
                                        }

                                        // Filing the occurrence under its tag is what lets
                                        // retrieveMultiCatalog find each tag group's GenericParent
                                        // afterwards.
                                        DBProjectDataHelper.appendCompOccToDict(compOccs, tag, occ);
                                    }
                                }

                                // Get Multi Catalog info
                                ////////////////////////////////
                                retrieveMultiCatalog(bIECMode, dwgId, attributeNames, compOccs);
                                ////////////////////////////////
                                // Get Multi Catalog info

                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Retrieves list of component occurrences of panel layout for the provided drawing and occurance type
        /// </summary>
        /// <param name="bIECMode">Flag to indicate if project is in IEC mode</param>
        /// <param name="dwgId">drawing Id</param>
        /// <param name="attributeNames">List of the attributes requested.</param>
        /// <param name="compOccs">(output)List of component occurrence.</param>
        /// <returns>true on success; false on failure</returns>
        private bool getPanelComponentOccs(bool bIECMode, DrawingID dwgId, Collection<string> attributeNames, 
            OrderedDictionary compOccs)
        {
            // Panel occurrences are all typed GenericPanel. PAR1_CHLD2 values 1 and 2 are both
            // accepted, and no pin or multi-catalog data is attached.
            if (null != dwgId && null != compOccs)
            {
                int dwgIndex = getDrawingIndex(dwgId);
                if (0 < dwgIndex)
                {
                    Collection<string> columnSelect = new Collection<string>();
                    columnSelect.Add("HDL");
                    columnSelect.Add("TAGNAME");

                    columnSelect.Add("INST");
                    columnSelect.Add("LOC");
                    bool bNotNeeded = false;
                    DBProjectDataHelper.PopulateColumnSelect(attributeNames, ref columnSelect, null, out bNotNeeded);

                    Collection<Tuple<string, string, CompareOperator>> whereValues = new Collection<Tuple<string, string, CompareOperator>>();
                    whereValues.Add(Tuple.Create<string, string, CompareOperator>("DWGIX", QueryBuilder.GetQuotedValue(dwgIndex.ToString(), false), CompareOperator.In));

                    Collection<string> par1Chld2Values = new Collection<string>();
                    par1Chld2Values.Add("1"); // OccType.GenericParent
                    par1Chld2Values.Add("2"); // OccType.GenericChild
                    whereValues.Add(Tuple.Create<string, string, CompareOperator>("PAR1_CHLD2", getCommaSeparatedWhereVals(par1Chld2Values), CompareOperator.In));

                    string queryStr = QueryBuilder.BuildBasicSelectQuery("PNLCOMP", columnSelect, whereValues, null);
                    if (false == string.IsNullOrWhiteSpace(queryStr))
                    {
                        DataTable table = null;
                        if (execQuery(queryStr, ref table))
                        {
                            if (table.Rows.Count > 0)
                            {
                                foreach (DataRow dr in table.Rows)
                                {
                                    OccID occId = new OccID(dwgId.DrawingPath, dr["HDL"].ToString(), dwgIndex);

                                    ComponentOcc occ = new ComponentOcc(OccType.GenericPanel, occId, null);

                                    ComponentTag tag = getComponentTag(bIECMode, dwgId.DrawingPath,
                                        dr["INST"].ToString(), dr["LOC"].ToString(), dr["TAGNAME"].ToString());
                                        occ.Tag = tag;
                                        OrderedDictionary occAttribs = occ.Attributes;
                                        PopulateComponentOccAttributeValues(attributeNames, null, bNotNeeded, dr, true, ref occAttribs);

                                    // Panel occurrences go into the same tag-keyed dictionary, so
                                    // a panel and a schematic occurrence with equal tags share a
                                    // group.
                                    DBProjectDataHelper.appendCompOccToDict(compOccs, tag, occ);
                                }
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Retrieves the component tag
        /// </summary>
        /// <param name="bIECMode">Flag to indicate if project is in IEC mode</param>
        /// <param name="dwgPath">drawing path</param>
        /// <param name="compInst">install code</param>
        /// <param name="compLoc">location code</param>
        /// <param name="compTag">tag uniquly identify a component</param>
        /// <returns>unique tag, null otherwise</returns>
        private ComponentTag getComponentTag(bool bIECMode, string dwgPath, string compInst, string compLoc, string compTag)
        {
            // In IEC mode, the tag starts from the drawing's IEC_INST and IEC_LOC, and
            // applyComponentOverride then applies the row's own INST and LOC. Outside IEC mode the
            // row values are used directly. Every IEC call reads drawing properties.
            ComponentTag result = null;
            if (bIECMode)
            {
                DrawingID dwgId = new DrawingID(dwgPath);

                Collection<string> dwgPropNames = new Collection<string>();
                dwgPropNames.Add("IEC_INST");
                dwgPropNames.Add("IEC_LOC");
                OrderedDictionary dwgProps = getDrawingProperties(dwgId, dwgPropNames);
                string dwgIecInst = null;
                string dwgIecLoc = null;
                if (null != dwgProps)
                {
                    dwgIecInst = dwgProps["IEC_INST"] as string;
                    dwgIecLoc = dwgProps["IEC_LOC"] as string;
                }

                result = new ComponentTag(true, dwgIecInst, dwgIecLoc, compTag);
                result.applyComponentOverride(compInst, compLoc);
            }
            else
            {
                result = new ComponentTag(false, compInst, compLoc, compTag);
            }
            return result;
        }

        /// <summary>
        /// Retrieves comma separated string for all the values. They are enclosed in string quotations.
        /// </summary>
        /// <param name="occType">The Occurrence type</param>
        /// <returns>comma separated string for all the values. They are enclosed in string quotations.</returns>
        private string getCommaSeparatedWhereVals(OccType occType)
        {
            // Builds one IN list from whichever flags are set, in the order parent, child, source,
            // destination, source standalone, destination standalone. Blank codes are dropped, and
            // no set flag gives null. Every caller masks occType first, so PAR1_CHLD2 codes and
            // signal TYP codes never share a list.
            string par1Chld2Val = null;
            string sigTypeVal = null;

            Collection<string> whereValList = new Collection<string>();
            if (occType.HasFlag(OccType.GenericParent))
            {
                par1Chld2Val = DBProjectDataHelper.getPar1Chld2ValueFromCompOccType(OccType.GenericParent);
                if (false == string.IsNullOrWhiteSpace(par1Chld2Val))
                {
                    whereValList.Add(QueryBuilder.GetQuotedValue(par1Chld2Val, false));
                }
            }
            if (occType.HasFlag(OccType.GenericChild))
            {
                par1Chld2Val = DBProjectDataHelper.getPar1Chld2ValueFromCompOccType(OccType.GenericChild);
                if (false == string.IsNullOrWhiteSpace(par1Chld2Val))
                {
                    whereValList.Add(QueryBuilder.GetQuotedValue(par1Chld2Val, false));
                }
            }
            if (occType.HasFlag(OccType.Source))
            {
                sigTypeVal = DBProjectDataHelper.getSignalTypeValueFromCompOccType(OccType.Source);
                if (false == string.IsNullOrWhiteSpace(sigTypeVal))
                {
                    whereValList.Add(QueryBuilder.GetQuotedValue(sigTypeVal, false));
                }
            }
            if (occType.HasFlag(OccType.Destination))
            {
                sigTypeVal = DBProjectDataHelper.getSignalTypeValueFromCompOccType(OccType.Destination);
                if (false == string.IsNullOrWhiteSpace(sigTypeVal))
                {
                    whereValList.Add(QueryBuilder.GetQuotedValue(sigTypeVal, false));
                }
            }
            if (occType.HasFlag(OccType.SourceStandalone))
            {
                sigTypeVal = DBProjectDataHelper.getSignalTypeValueFromCompOccType(OccType.SourceStandalone);
                if (false == string.IsNullOrWhiteSpace(sigTypeVal))
                {
                    whereValList.Add(QueryBuilder.GetQuotedValue(sigTypeVal, false));
                }
            }
            if (occType.HasFlag(OccType.DestinationStandalone))
            {
                sigTypeVal = DBProjectDataHelper.getSignalTypeValueFromCompOccType(OccType.DestinationStandalone);
                if (false == string.IsNullOrWhiteSpace(sigTypeVal))
                {
                    whereValList.Add(QueryBuilder.GetQuotedValue(sigTypeVal, false));
                }
            }

            if (0 < whereValList.Count)
            {
                return string.Join(",", whereValList.ToArray());
            }
            return null;
        }

        /// <summary>
        /// Retrieves comma separated string for all the values. They are enclosed in string quotations.
        /// </summary>
        /// <param name="whereCandidates">Input are.</param>
        /// <returns>comma separated string for all the values. They are enclosed in string quotations.</returns>
        private string getCommaSeparatedWhereVals(Collection<string> whereCandidates)
        {
            // Quotes each candidate with GetQuotedValue and joins the results with commas.
            // Example: {"SHEET","IEC_LOC"} gives the two quoted names separated by one comma. Null
            // or empty input gives null.
            if (null != whereCandidates && 0 < whereCandidates.Count)
            {
                Collection<string> whereValList = new Collection<string>();
                foreach (string candidate in whereCandidates)
                {
                    whereValList.Add(QueryBuilder.GetQuotedValue(candidate, false));
                }
                return string.Join(",", whereValList.ToArray());
            }
            return null;
        }

        /// <summary>
        /// Retrieves drawing properties
        /// </summary>
        /// <param name="dwgIndex">Drawing index</param>
        /// <param name="propertyNames">Drawing property names</param>
        /// <param name="propertyValues">(output) Drawing property values</param>
        /// <returns>true on success, false otherwise</returns>
        private bool getDrawingPropertiesByQuery(int dwgIndex, Collection<string> propertyNames, ref OrderedDictionary propertyValues)
        {
            // Reads ATTR_NAME and ATTR_VAL pairs from WD_M for one drawing index, limited to the
            // requested names, and appends them to propertyValues, which is created if null.
            if (0 < dwgIndex && null != propertyNames)
            {
                Collection<string> columnSelect = new Collection<string>();
                columnSelect.Add("ATTR_NAME");
                columnSelect.Add("ATTR_VAL");

                Collection<Tuple<string, string, CompareOperator>> whereValues = new Collection<Tuple<string, string, CompareOperator>>();
                whereValues.Add(Tuple.Create<string, string, CompareOperator>("ATTR_NAME", getCommaSeparatedWhereVals(propertyNames), CompareOperator.In));
                whereValues.Add(Tuple.Create<string, string, CompareOperator>("DWGIX", QueryBuilder.GetQuotedValue(dwgIndex.ToString(), false), CompareOperator.In));

                string queryStr = QueryBuilder.BuildBasicSelectQuery("WD_M", columnSelect, whereValues, null);

                if (false == string.IsNullOrWhiteSpace(queryStr))
                {
                    DataTable table = null;
                    if (execQuery(queryStr, ref table))
                    {
                        if (table.Rows.Count > 0)
                        {
                            // With no rows, false is returned and propertyValues is left as
                            // passed. OrderedDictionary.Add throws if WD_M holds two rows with the
                            // same name for this drawing.
                            if (null == propertyValues)
                            {
                                propertyValues = new OrderedDictionary();
                            }
                            foreach (DataRow dRow in table.Rows)
                            {
                                string attrName = dRow["ATTR_NAME"].ToString();
                                string attrVal = dRow["ATTR_VAL"].ToString();
                                propertyValues.Add(attrName, attrVal);
                            }
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Retrieves the cached drawing properties previously obtained. 
        /// </summary>
        /// <param name="dwgIndex">Drawing index</param>
        /// <param name="propNames">Drawing property name list</param>
        /// <param name="cachedPropValues">(output) Previously fetched and cached drawing property name-value pair list</param>
        /// <param name="propNamesNotFound">(output) Drawing property name list that was not found in the cache</param>
        /// <returns>true if all the specified property name list is found in the cache</returns>
        private bool getCachedDrawingProperties(int dwgIndex, Collection<string> propNames, 
            ref OrderedDictionary cachedPropValues, ref Collection<string> propNamesNotFound)
        {
            // Splits propNames into cached and uncached names for dwgIndex, and returns true only
            // when nothing is missing. Example: the cache holds SHEET for index 5 and the request
            // is SHEET and IEC_LOC; cachedPropValues gets SHEET, propNamesNotFound gets IEC_LOC,
            // and the result is false.
            if (null != mCache)
            {
                cachedPropValues = null;
                propNamesNotFound = null;
                // A null name list leaves both outputs null and returns true, which tells
                // getDrawingProperties not to query.
                if (null != propNames)
                {
                    cachedPropValues = new OrderedDictionary();
                    propNamesNotFound = new Collection<string>();

                    Collection<string> foundPropNames = new Collection<string>();
                    if (null != mCache.DrawingProperties &&
                        mCache.DrawingProperties.Contains(dwgIndex))
                    {
                        // A cache entry that is not an OrderedDictionary is treated as empty, so
                        // every requested name is reported as missing.
                        OrderedDictionary drawingProperties = mCache.DrawingProperties[(object)dwgIndex] as OrderedDictionary;
                        if (drawingProperties != null)
                        {
                            foreach (string attrName in propNames)
                            {
                                if (drawingProperties.Contains(attrName))
                                {
                                    foundPropNames.Add(attrName);
                                    cachedPropValues.Add(attrName, drawingProperties[attrName]);
                                }
                            }
                        }
                    }

                    foreach (string attrName in propNames)
                    {
                        if (false == foundPropNames.Contains(attrName))
                        {
                            propNamesNotFound.Add(attrName);
                        }
                    }

                    return (0 < propNamesNotFound.Count) ? false: true;
                }
            }
            // Without a cache the outputs are untouched and true is returned. getDrawingProperties
            // never reaches this path because it checks mCache itself.
            return true;
        }

        /// <summary>
        /// Caches drawing propeties.
        /// </summary>
        /// <param name="dwgIndex">Drawing index</param>
        /// <param name="dwgProps">Drawing property name-value pairs</param>
        private void cacheDrawingProperties(int dwgIndex, OrderedDictionary dwgProps)
        {
            // Stores only what the database returned. Names that had no WD_M row are not recorded,
            // so they are queried again on each later request.
            if (null != mCache && 0 < dwgIndex && null != dwgProps)
            {
                if (null == mCache.DrawingProperties)
                {
                    mCache.DrawingProperties = new OrderedDictionary();
                }

                // For an existing index, entries are merged key by key, and newer values replace
                // older ones.
                if (mCache.DrawingProperties.Contains(dwgIndex))
                {
                    OrderedDictionary drawingProperties = 
                        mCache.DrawingProperties[(object)dwgIndex] as OrderedDictionary;
                    if (null != drawingProperties)
                    {
                        IDictionaryEnumerator itr = dwgProps.GetEnumerator();
                        if (null != itr)
                        {
                            while (itr.MoveNext())
                            {
                                if (drawingProperties.Contains(itr.Key))
                                {
                                    drawingProperties[itr.Key] = itr.Value;
                                }
                                else
                                {
                                    drawingProperties.Add(itr.Key, itr.Value);
                                }
                            }
                            return;
                        }
                    }
                }
                else
                {
                    // A new index stores the given dictionary object itself, so later merges for
                    // this index write into that same object.
                    mCache.DrawingProperties.Add(dwgIndex, dwgProps);
                }
            }
        }

        /// <summary>
        /// Retrieves drawing properties
        /// </summary>
        /// <param name="dwgIndex">Drawing index</param>
        /// <param name="propertyNames">Drawing property names</param>
        /// <returns>Drawing properties name-value pairs</returns>
        private OrderedDictionary getDrawingProperties(int dwgIndex, Collection<string> propertyNames)
        {
            // Combines cache and database. Cached names are answered first, and only the missing
            // names are queried. Database values are added without overwriting cached ones, then
            // cached for next time.
            Collection<string> propNamesNotFoundInCache = null;
            OrderedDictionary dwgProps = null;
            bool bIsAnyPropertyNotFoundInCache = false;

            // First get what we need from the cache.

            if (null != mCache)
            {
                bIsAnyPropertyNotFoundInCache = getCachedDrawingProperties(dwgIndex, propertyNames, 
                    ref dwgProps, ref propNamesNotFoundInCache);
            }

            // getCachedDrawingProperties returns true when everything was cached, so the database
            // is queried only when there is no cache or some name is missing. Without a cache, the
            // full list is queried and nothing is stored.
            if (null == mCache ||
                false == bIsAnyPropertyNotFoundInCache)
            {
                OrderedDictionary dwgPropsInDb = new OrderedDictionary();
                if (getDrawingPropertiesByQuery(dwgIndex,
                    ((null != mCache) ? propNamesNotFoundInCache : propertyNames),
                    ref dwgPropsInDb))
                {
                    if (null == dwgProps)
                    {
                        dwgProps = new OrderedDictionary();
                    }

                    IDictionaryEnumerator itr = dwgPropsInDb.GetEnumerator();
                    if (null != itr)
                    {
                        while (itr.MoveNext())
                        {
                            if (false == dwgProps.Contains(itr.Key))
                            {
                                dwgProps.Add(itr.Key, itr.Value);
                            }
                        }

                    }

                    if (null != mCache)
                    {
                        cacheDrawingProperties(dwgIndex, dwgPropsInDb);
                    }
                }
            }
            // The result is null with no cache and no WD_M rows, or with a cache and a null name
            // list. With a cache and no database rows, it is the dictionary of cached values,
            // which can be empty.
            return dwgProps;
        }

        /// <summary>
        /// Retrieves the drawing index given the drawing path
        /// </summary>
        /// <param name="dwgPath">The drawing path</param>
        /// <returns>drawing index if found, -1 otherwise</returns>
        private int getDrawingIndex(string dwgPath)
        {
            // With a cache, the whole PDS_DWGINDEX map is loaded once and lookups match the path
            // exactly, returning -1 when absent. Without a cache each call queries and returns 0
            // when absent. An empty path gives -1.
            if (false == string.IsNullOrEmpty(dwgPath))
            {
                if (null != mCache)
                {
                    cacheAllDrawingNameIndex();
                    
                    if (mCache.DrawingNameIndex.ForwardContains(dwgPath))
                    {
                        return mCache.DrawingNameIndex.Forward[dwgPath ];
                    }
                    return -1;
                }

                return getDrawingIndexByQuery(dwgPath);
            }
            return -1;
        }

        /// <summary>
        /// Retrieves the drawing path given the drawing index.
        /// </summary>
        /// <param name="dwgIndex">The drawing index</param>
        /// <returns>drawing path if found, null otherwise</returns>
        private string getDrawingName(int dwgIndex)
        {
            // Only positive indices are looked up. With a cache, the reverse side of the loaded
            // map answers; without one, PDS_DWGINDEX is queried.
            if (0 < dwgIndex )
            {
                if (null != mCache)
                {
                    cacheAllDrawingNameIndex();

                    if (null != mCache.DrawingNameIndex)
                    {
                        return mCache.DrawingNameIndex.Reverse[dwgIndex];
                    }
                }
                else
                {
                    return getDrawingNameByQuery(dwgIndex);
                }
            }
            return null;
        }

        /// <summary>
        /// Retrieves and caches the cache drawing name-index info.
        /// </summary>
        private void cacheAllDrawingNameIndex()
        {
            // Loads the map only when it is absent. The drawing writers clear the whole cache and
            // renameDrawing nulls this map, so the next lookup reloads it.
            if (null != mCache)
            {
                if (null == mCache.DrawingNameIndex)
                {
                    mCache.DrawingNameIndex = getAllDrawingNameIndexByQuery();
                }
            }
        }

        /// <summary>
        /// Retrieves the drawing index, using database query,  given the drawing path
        /// </summary>
        /// <param name="dwgPath">The drawing path</param>
        /// <returns>drawing index if found, 0 otherwise</returns>
        private int getDrawingIndexByQuery(string dwgPath)
        {
            // Returns DWGIDX from the first row with the quoted path. Returns 0 when there is no
            // row, the path is empty, or the query fails.
            if (false == string.IsNullOrEmpty(dwgPath))
            {
                Collection<string> columnSelect = new Collection<string>();
                columnSelect.Add("DWGIDX");

                Collection<Tuple<string, string, CompareOperator>> whereValues = new Collection<Tuple<string, string, CompareOperator>>();
                whereValues.Add(Tuple.Create<string, string, CompareOperator>("DWGNAME", QueryBuilder.GetQuotedValue(dwgPath, false), CompareOperator.In));

                string queryStr = QueryBuilder.BuildBasicSelectQuery("PDS_DWGINDEX", columnSelect, whereValues, null);
                if (false == string.IsNullOrWhiteSpace(queryStr))
                {
                    DataTable table = null;
                    if (execQuery(queryStr, ref table))
                    {
                        if (table.Rows.Count > 0)
                        {
                            return (int)table.Rows[0]["DWGIDX"];
                        }
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Retrieves the drawing path, using database query, given the drawing index.
        /// </summary>
        /// <param name="dwgIndex">The drawing index</param>
        /// <returns>drawing path if found, null otherwise</returns>
        private string getDrawingNameByQuery(int dwgIndex)
        {
            // There is no positive-index check here; getDrawingName performs it before calling.
            Collection<string> columnSelect = new Collection<string>();
            columnSelect.Add("DWGNAME");

            Collection<Tuple<string, string, CompareOperator>> whereValues = new Collection<Tuple<string, string, CompareOperator>>();
            whereValues.Add(Tuple.Create<string, string, CompareOperator>("DWGIDX", dwgIndex.ToString(), CompareOperator.In));

            string queryStr = QueryBuilder.BuildBasicSelectQuery("PDS_DWGINDEX", columnSelect, whereValues, null);
            if (false == string.IsNullOrWhiteSpace(queryStr))
            {
                DataTable table = null;
                if (execQuery(queryStr, ref table) && table.Rows.Count > 0)
                {
                    return table.Rows[0]["DWGNAME"].ToString();
                }
            }
            return null;
        }

        /// <summary>
        /// Retrieves the list of all drawings in the project.
        /// </summary>
        /// <returns>List of Drawing objects.</returns>
        private Collection<Drawing> getAllDrawingsByQuery()
        {
            // The join links PDS_DWGINDEX.DWGIDX to FILETIME.DWGIX. Rows with a non-positive index
            // or an empty name are skipped, and LastModifiedTime is set only when STAMP is
            // non-empty.
            Collection<Drawing> dwgList = new Collection<Drawing>();

            Collection<string> columnSelect1 = new Collection<string>();
            columnSelect1.Add("DWGIDX");
            columnSelect1.Add("DWGNAME");

            Collection<string> columnSelect2 = new Collection<string>();
            columnSelect2.Add("STAMP");

            string queryStr = QueryBuilder.BuildJoinQuery("PDS_DWGINDEX", "FILETIME", columnSelect1, columnSelect2, "DWGIDX", "DWGIX",
                        null, "VAL({0})", null, null);

            if (false == string.IsNullOrWhiteSpace(queryStr))
            {
                DataTable table = null;
                if (execQuery(queryStr, ref table))
                {
                    if (table.Rows.Count > 0)
                    {
                        foreach (DataRow dRow in table.Rows)
                        {
                            // As in getAllDrawingNames, the unboxing cast requires DWGIDX to come
                            // back as a 32-bit integer.
                            int dwgIdx = (int)dRow["DWGIDX"];
                            string dwgName = dRow["DWGNAME"].ToString();

                            if (dwgIdx > 0 && false == string.IsNullOrEmpty(dwgName))
                            {
                                Drawing dwg = new Drawing(new DrawingID(dwgName), dwgIdx);

                                string timeStamp = dRow["STAMP"].ToString();
                                if (false == string.IsNullOrEmpty(timeStamp))
                                {
                                    dwg.LastModifiedTime = timeStamp;
                                }

                                dwgList.Add(dwg);
                            }
                        }
                    }
                }
            }

            return dwgList;
        }

        /// <summary>
        /// Retrieves entire drawing name-index info from database.
        /// </summary>
        /// <returns>Bimap of drawing name-index</returns>
        private BiDwgNameIndexDict getAllDrawingNameIndexByQuery()
        {
            // Builds the two-way name-index map used by the cache, skipping rows with non-positive
            // indices or empty names.
            BiDwgNameIndexDict result = new BiDwgNameIndexDict();

            Collection<string> columnSelect = new Collection<string>();
            columnSelect.Add("DWGIDX");
            columnSelect.Add("DWGNAME");

            string queryStr = QueryBuilder.BuildBasicSelectQuery("PDS_DWGINDEX", columnSelect, null, null);
            if (false == string.IsNullOrWhiteSpace(queryStr))
            {
                DataTable table = null;
                if (execQuery(queryStr, ref table))
                {
                    if (table.Rows.Count > 0)
                    {
                        foreach (DataRow dRow in table.Rows)
                        {
                            int dwgIdx = (int)dRow["DWGIDX"];
                            string dwgName = dRow["DWGNAME"].ToString();

                            if (dwgIdx > 0 && false == string.IsNullOrEmpty(dwgName))
                            {
                                result.Add(dwgName, dwgIdx);
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Retrieves and caches all wieretype info.
        /// </summary>
        private void cacheAllWireTypes()
        {
            // Loads the whole WIRETYPE table the first time any wire type is needed. Later calls
            // reuse it until the cache is cleared.
            if (null != mCache)
            {
                if (null == mCache.WireType)
                {
                    mCache.WireType = getAllWireTypeByQuery();
                }
            }
        }

        /// <summary>
        /// Retrieves all wiretype info from Database
        /// </summary>
        /// <returns>A table of WireTypeId and WireTypeData info</returns>
        private OrderedDictionary getAllWireTypeByQuery()
        {
            // Dict of WireTypeId and WireTypeData
            OrderedDictionary wireTypeList = new OrderedDictionary();

            // Keys are WireTypeId values built from the drawing index and the layer name. A later
            // row with an equal key replaces the earlier one through the indexer.
            Collection<string> columnSelect = new Collection<string>();
            columnSelect.Add("DWGIX");
            columnSelect.Add("LAYNAME");
            columnSelect.Add("WIRECOLOR");
            columnSelect.Add("WIRESIZE");

            string queryStr = QueryBuilder.BuildBasicSelectQuery("WIRETYPE", columnSelect, null, null);
            if (false == string.IsNullOrWhiteSpace(queryStr))
            {
                DataTable table = null;
                if (execQuery(queryStr, ref table))
                {
                    if (table.Rows.Count > 0)
                    {
                        foreach (DataRow dRow in table.Rows)
                        {
                            // All four columns are read with an as cast. DWGIX must arrive as
                            // text, because anything else becomes null, parseInt then returns -1,
                            // and the row is skipped. An empty colour or size leaves the
                            // WireTypeData default.
                            string dwgIndxStr = dRow["DWGIX"] as string;
                            string layNameStr = dRow["LAYNAME"] as string;
                            string wireColorStr = dRow["WIRECOLOR"] as string;
                            string wireSizeStr = dRow["WIRESIZE"] as string;

                            int dwgIdx = DBProjectDataHelper.parseInt(dwgIndxStr, -1);
                           
                            if (dwgIdx > 0 && (false == string.IsNullOrEmpty(layNameStr)))
                            {
                                WireTypeId id = new WireTypeId(dwgIdx, layNameStr);
                                WireTypeData data = new WireTypeData();
                                if (false == string.IsNullOrEmpty(wireColorStr))
                                {
                                    data.Color = wireColorStr;
                                }
                                if (false == string.IsNullOrEmpty(wireSizeStr))
                                {
                                    data.Gauge = wireSizeStr;
                                }

                                wireTypeList[id] = data;
                            }
                        }
                    }
                }
            }

            return wireTypeList;
        }

        /// <summary>
        /// Retrieves the cached wiretype info
        /// </summary>
        /// <param name="wireTypeId">Wire type Id (DRAWING INDEX and LAYER NAME)</param>
        /// <returns>WIRE TYPE DATA</returns>
        private WireTypeData getWireType(WireTypeId wireTypeId)
        {
            // Without mCache this always returns null, so wire colour and size lookups depend on
            // caching being enabled.
            if (null != wireTypeId && null != mCache)
            {
                cacheAllWireTypes();

                if (null != mCache.WireType && mCache.WireType.Contains(wireTypeId))
                {
                    return mCache.WireType[wireTypeId] as WireTypeData;
                }
            }
            return null;
        }

        /// <summary>
        /// Retrieves the component category from specified block bname.
        /// </summary>
        /// <param name="wdBlkNam">Rerference to the catalog database</param>
        /// <param name="bIsPanel">Flag to indicate if panel</param>
        /// <returns>Component category</returns>
        private string GetCatalogCategoryFromWDBlockName(string wdBlkNam, bool bIsPanel)
        {
            // Returns null unless initCategoryEvaluator has created an evaluator in the cache.
            if (null != mCache?.CategoryEval)
            {
                return mCache.CategoryEval.evaluate(wdBlkNam, bIsPanel);
            }
            return null;
        }


        /// <summary>
        /// Builds csv for containing all attribute names.
        /// </summary>
        /// <param name="attributeNames">List of attributes to include from result.</param>
        /// <param name="filterAttributeNames">After processing, there are certain attributes we needed to ignore, such as *CATALOGCATEGORY
        /// this must be attribute names in attNames so we can use this to ignore processing them from the calling methods.</param>
        /// <param name="bIncCatalogCategoryAtt">If *CATALOGCATEGORY explicitiliy requested, then this flag is set to true.</param>
        /// <param name="dr">Database reader instance.</param>
        /// <param name="isPanel">Flag to indicate if panel</param>
        /// <param name="attributes">(Output) ordered dictionary valid name-value pairs.</param>
        private void PopulateComponentOccAttributeValues(
            Collection<string> attributeNames,
            Collection<string> filterAttributeNames,
            bool bIncCatalogCategoryAtt,
            DataRow dr, bool isPanel,
            ref OrderedDictionary attributes)
        {
            // Copies each requested attribute into attributes at most once; blank names, names
            // already present and names in filterAttributeNames are skipped. *CATALOGCATEGORY,
            // matched case-insensitively, is computed from WDBLKNAM when the flag is set. Any
            // other name is read from the row, so the row must contain that column or the DataRow
            // indexer throws.
            if (null != attributeNames && null != dr && null != attributes)
            {
                foreach (string attName in attributeNames)
                {
                    if (false == string.IsNullOrWhiteSpace(attName) &&
                        false == attributes.Contains(attName))
                    {
                        if (null == filterAttributeNames ||
                            false == filterAttributeNames.Contains(attName))
                        {
                            if (bIncCatalogCategoryAtt &&
                                string.Compare("*CATALOGCATEGORY", attName, StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                // WDBLKNAM must be in the selected columns for this lookup. A
                                // non-string value becomes null before it is evaluated.
                                string wdBlkNam = dr["WDBLKNAM"] as string;
                                string val = GetCatalogCategoryFromWDBlockName(wdBlkNam, isPanel);
                                attributes.Add("*CATALOGCATEGORY", val);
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
        /// Retrieves Multi CATALOG information.
        /// </summary>
        /// <param name="bIECMode">Flag to indicate if project is in IEC mode</param>
        /// <param name="dwgId">Drawing Occurrence Id</param>
        /// <param name="attributeNames">List of the attributes requested.</param>
        /// <param name="compOccsDict">The Component Occurrence list to retrieve CATALOG information.</param>
        private void retrieveMultiCatalog(bool bIECMode, DrawingID dwgId, 
            Collection<string> attributeNames, OrderedDictionary compOccsDict)
        {
            // Attaches catalog data to parent occurrences of one drawing. COMP rows with
            // PAR1_CHLD2 "301" are matched to tag groups in compOccsDict, and the first
            // GenericParent in the matching group receives the Component built from that row.
            if (null != dwgId && null != compOccsDict)
            {
                int dwgIdx = getDrawingIndex(dwgId);

                Collection<string> columnSelect = new Collection<string>();
                columnSelect.Add("TAGNAME");
                columnSelect.Add("INST");
                columnSelect.Add("LOC");
                columnSelect.Add("CAT");
                columnSelect.Add("MFG");
                columnSelect.Add("ASSYCODE");
                bool bNotNeeded = false;
                DBProjectDataHelper.PopulateColumnSelect(attributeNames, ref columnSelect, null, out bNotNeeded);

                Collection<Tuple<string, string, CompareOperator>> whereValues = new Collection<Tuple<string, string, CompareOperator>>();
                whereValues.Add(Tuple.Create<string, string, CompareOperator>("DWGIX", QueryBuilder.GetQuotedValue(dwgIdx.ToString(), false), CompareOperator.In));
                whereValues.Add(Tuple.Create<string, string, CompareOperator>("PAR1_CHLD2", QueryBuilder.GetQuotedValue("301", false), CompareOperator.In));

                string queryStr = QueryBuilder.BuildBasicSelectQuery("COMP", columnSelect, whereValues, null);
                if (false == string.IsNullOrWhiteSpace(queryStr))
                {
                    DataTable table = null;
                    if (execQuery(queryStr, ref table))
                    {
                        if (table.Rows.Count > 0)
                        {
                            foreach (DataRow dr in table.Rows)
                            {
                                ComponentTag tag = getComponentTag (bIECMode, dwgId.DrawingPath,
                                    dr["INST"].ToString(), dr["LOC"].ToString(), dr["TAGNAME"].ToString());
                                // The OrderedDictionary indexer returns null for a missing key, so
                                // rows whose tag has no group are skipped.
                                if (null != compOccsDict[tag])
                                {
                                    Collection<ComponentOcc> compOccs = compOccsDict[tag] as Collection<ComponentOcc>;
                                    foreach (ComponentOcc comp in compOccs)
                                    {
                                        if (comp.OccurrenceType == OccType.GenericParent)
                                        {
                                            comp.Component = DBProjectDataHelper.makeComponent(dr);
                                            // Only the first parent in a group is updated. A tag
                                            // with several parents gets the Component on one of
                                            // them.
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Retrieves Component information given input tag.
        /// </summary>
        /// <param name="bIECMode">Flag to indicate if project is in IEC mode</param>
        /// <param name="dwgId">Drawing Occurrence Id</param>
        /// <param name="tag">Component Tag</param>
        /// <returns>Valid resulting component instance if any, null otherwise.</returns>
        private Component getComponent(bool bIECMode, DrawingID dwgId, ComponentTag tag)
        {
            // Searches the whole project, with no DWGIX filter, for COMP rows with this tag name,
            // null WDTYPE and PAR1_CHLD2 "301". Returns a Component built from the first row whose
            // rebuilt tag equals tag, or null.
            Collection<string> columnSelect = new Collection<string>();
            columnSelect.Add("TAGNAME");
            columnSelect.Add("INST");
            columnSelect.Add("LOC");
            columnSelect.Add("CAT");
            columnSelect.Add("MFG");
            columnSelect.Add("ASSYCODE");

            Collection<Tuple<string, string, CompareOperator>> whereValues = new Collection<Tuple<string, string, CompareOperator>>();
            whereValues.Add(Tuple.Create<string, string, CompareOperator>("TAGNAME", QueryBuilder.GetQuotedValue(tag.Tag, true), CompareOperator.In));
            whereValues.Add(Tuple.Create<string, string, CompareOperator>("WDTYPE", null, CompareOperator.Equal));
            whereValues.Add(Tuple.Create<string, string, CompareOperator>("PAR1_CHLD2", QueryBuilder.GetQuotedValue("301", false), CompareOperator.In));

            string queryStr = QueryBuilder.BuildBasicSelectQuery("COMP", columnSelect, whereValues, null);
            if (false == string.IsNullOrWhiteSpace(queryStr))
            {
                DataTable table = null;
                if (execQuery(queryStr, ref table))
                {
                    if (table.Rows.Count > 0)
                    {
                        foreach (DataRow dr in table.Rows)
                        {
                            // Every row's tag is rebuilt with dwgId's drawing path. In IEC mode
                            // the comparison therefore uses that drawing's IEC_INST and IEC_LOC
                            // rather than each row's own drawing.
                            ComponentTag rTag = getComponentTag(bIECMode, dwgId.DrawingPath,
                                dr["INST"].ToString(), dr["LOC"].ToString(), dr["TAGNAME"].ToString());
                            if (tag.Equals(rTag))
                            {
                                return DBProjectDataHelper.makeComponent(dr);
                            }
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Retrieves terminal level tag given the occurrence Id
        /// </summary>
        /// <param name="bIECmode">Flag to indicate if project is in IEC mode</param>
        /// <param name="termOccId">Termianl occurrence Id</param>
        /// <returns>Valid terminal level tag, null otherwise</returns>
        private TerminalLevelTag getTerminalLevelTag(bool bIECMode, OccID termOccId)
        {
            if (null != termOccId)
            {
                // Query PDS_DWGINDEX to TERMS 
                // (JOIN: PDS_DWGINDEX.DWGIDX = TERMS.DWGIX)
                // WHERE DWGNAME = termOccId.DrawingId AND HDL = termOccId.EntityHandle

                TerminalLevelTag compTermTag = getSchTerminalLevelTag(bIECMode, termOccId);
                // Schematic TERMS is searched before panel PNLTERM. The first table with a match
                // supplies the tag.
                if (null != compTermTag)
                {
                    return compTermTag;
                }

                return getPanelTerminalLevelTag(bIECMode, termOccId);
            }
            return null;
        }

        /// <summary>
        /// Retrieves Schematic terminal level tag given the occurrence Id
        /// </summary>
        /// <param name="bIECmode">Flag to indicate if project is in IEC mode</param>
        /// <param name="termOccId">Termianl occurrence Id</param>
        /// <returns>Valid terminal level tag, null otherwise</returns>
        private TerminalLevelTag getSchTerminalLevelTag(bool bIECMode, OccID termOccId)
        {
            if (null != termOccId)
            {
                // Query PDS_DWGINDEX to TERMS 
                // (JOIN: PDS_DWGINDEX.DWGIDX = TERMS.DWGIX)
                // WHERE DWGNAME = termOccId.DrawingId AND HDL = termOccId.EntityHandle

                Collection<string> columnSelect = new Collection<string>();
                // TERM and LINKTERM are selected alongside tag, install and location because the
                // level tag carries the terminal number and the link.
                columnSelect.Add("TAGSTRIP");
                columnSelect.Add("INST");
                columnSelect.Add("LOC");
                columnSelect.Add("TERM");
                columnSelect.Add("LINKTERM");

                Collection<Tuple<string, string, CompareOperator>> whereValues1 = new Collection<Tuple<string, string, CompareOperator>>();
                whereValues1.Add(Tuple.Create<string, string, CompareOperator>("DWGNAME", QueryBuilder.GetQuotedValue(termOccId.DrawingPath, false), CompareOperator.In));

                Collection<Tuple<string, string, CompareOperator>> whereValues2 = new Collection<Tuple<string, string, CompareOperator>>();
                whereValues2.Add(Tuple.Create<string, string, CompareOperator>("HDL", QueryBuilder.GetQuotedValue(termOccId.EntityHandle, false), CompareOperator.In));

                Collection<string> par1Chld2Values = new Collection<string>();
                par1Chld2Values.Add("1"); // OccType.SchematicTerminalOcc
                par1Chld2Values.Add("2"); // OccType.SchematicTerminalOcc
                whereValues2.Add(Tuple.Create<string, string, CompareOperator>("PAR1_CHLD2", getCommaSeparatedWhereVals(par1Chld2Values), CompareOperator.In));

                string queryStr = QueryBuilder.BuildJoinQuery("PDS_DWGINDEX", "TERMS", null, columnSelect, "DWGIDX", "DWGIX",
                    null, "VAL({0})", whereValues1, whereValues2);
                if (false == string.IsNullOrWhiteSpace(queryStr))
                {
                    DataTable table = null;
                    if (execQuery(queryStr, ref table))
                    {
                        if (table.Rows.Count > 0)
                        {
                            string tagVal = table.Rows[0]["TAGSTRIP"].ToString();
                            string instVal = table.Rows[0]["INST"].ToString();
                            string locVal = table.Rows[0]["LOC"].ToString();
                            string termNumVal = table.Rows[0]["TERM"].ToString();
                            string linkTermVal = table.Rows[0]["LINKTERM"].ToString();

                            // Only the first matching row is used, and its values go through the
                            // IEC-aware tag builder.
                            return getTerminalLevelTag(bIECMode, termOccId.DrawingPath, instVal, locVal, tagVal, termNumVal, linkTermVal);
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Retrieves panel terminal level tag given the occurrence Id
        /// </summary>
        /// <param name="bIECmode">Flag to indicate if project is in IEC mode</param>
        /// <param name="termOccId">Termianl occurrence Id</param>
        /// <returns>Valid terminal level tag, null otherwise</returns>
        private TerminalLevelTag getPanelTerminalLevelTag(bool bIECMode, OccID termOccId)
        {
            if (null != termOccId)
            {
                // Query PDS_DWGINDEX to PNLTERM
                // (JOIN: PDS_DWGINDEX.DWGIDX = PNLTERM.DWGIX)
                // WHERE DWGNAME = termOccId.DrawingId AND HDL = termOccId.EntityHandle

                Collection<string> columnSelect = new Collection<string>();
                columnSelect.Add("TAGSTRIP");
                columnSelect.Add("INST");
                columnSelect.Add("LOC");
                columnSelect.Add("TERM");
                columnSelect.Add("LINKTERM");

                Collection<Tuple<string, string, CompareOperator>> whereValues1 = new Collection<Tuple<string, string, CompareOperator>>();
                whereValues1.Add(Tuple.Create<string, string, CompareOperator>("DWGNAME", QueryBuilder.GetQuotedValue(termOccId.DrawingPath, false), CompareOperator.In));

                Collection<Tuple<string, string, CompareOperator>> whereValues2 = new Collection<Tuple<string, string, CompareOperator>>();
                whereValues2.Add(Tuple.Create<string, string, CompareOperator>("HDL", QueryBuilder.GetQuotedValue(termOccId.EntityHandle, false), CompareOperator.In));

                Collection<string> par1Chld2Values = new Collection<string>();
                par1Chld2Values.Add("1"); // OccType.GenericParent
                par1Chld2Values.Add("2"); // OccType.GenericChild
                whereValues2.Add(Tuple.Create<string, string, CompareOperator>("PAR1_CHLD2", getCommaSeparatedWhereVals(par1Chld2Values), CompareOperator.In));

                string queryStr = QueryBuilder.BuildJoinQuery("PDS_DWGINDEX", "PNLTERM", null, columnSelect, "DWGIDX", "DWGIX",
                    null, "VAL({0})", whereValues1, whereValues2);
                if (false == string.IsNullOrWhiteSpace(queryStr))
                {
                    DataTable table = null;
                    if (execQuery(queryStr, ref table))
                    {
                        if (table.Rows.Count > 0)
                        {
                            string tagVal = table.Rows[0]["TAGSTRIP"].ToString();
                            string instVal = table.Rows[0]["INST"].ToString();
                            string locVal = table.Rows[0]["LOC"].ToString();
                            string termNumVal = table.Rows[0]["TERM"].ToString();
                            string linkTermVal = table.Rows[0]["LINKTERM"].ToString();

                            // Same construction as the schematic lookup, from the first PNLTERM
                            // row.
                            return getTerminalLevelTag(bIECMode, termOccId.DrawingPath, instVal, locVal, tagVal, termNumVal, linkTermVal);
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Retrieves the list of related terminal occurrence.
        /// </summary>
        /// <param name="bIECMode">Flag to indicate if project is in IEC mode</param>
        /// <param name="occType">Occurrence type to filter</param>
        /// <param name="termOccId">Component occurrence Id</param>
        /// <param name="includeSelf">Does caller require self component occurrence in the list</param>
        /// <param name="compOccs">(output) Related list of component occurrence</param>
        /// <returns>true on success, false otherwise</returns>
        private bool getRelatedTerminalOccs(bool bIECMode, OccType occType, OccID termOccId, bool includeSelf, Collection<ComponentOcc> compOccs)
        {
            // Returns true whether or not anything was found. An id that is not a terminal gives
            // no level tag and adds nothing.
            if (occType.HasFlag(OccType.PanelTerminal) ||
               occType.HasFlag(OccType.SchematicTerminal))
            {
                TerminalLevelTag termLevelTag = getTerminalLevelTag(bIECMode, termOccId);
                if (null != termLevelTag)
                {
                    if (occType.HasFlag(OccType.SchematicTerminal))
                    {
                        getRelatedSchTerminalOccs(bIECMode, termOccId, termLevelTag, includeSelf, compOccs);
                    }

                    if (occType.HasFlag(OccType.PanelTerminal))
                    {
                        getRelatedPanelTerminalOccs(bIECMode, termOccId, termLevelTag, includeSelf, compOccs);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Retrieves the list of related Schematic terminal occurrence.
        /// </summary>
        /// <param name="bIECMode">Flag to indicate if project is in IEC mode</param>
        /// <param name="termOccId">Component occurrence Id</param>
        /// <param name="tLevelTag">Pre evaluated terminal tag instance</param>
        /// <param name="includeSelf">Does caller require self component occurrence in the list</param>
        /// <param name="compOccs">(output) Related list of component occurrence</param>
        /// <returns>true on success, false otherwise</returns>
        private bool getRelatedSchTerminalOccs(bool bIECMode, OccID termOccId, TerminalLevelTag tLevelTag, bool includeSelf, Collection<ComponentOcc> compOccs)
        {
            // Finds schematic occurrences of the same terminal. SQL selects rows on the same
            // TAGSTRIP with either the same TERM (when the source has no link) or the same
            // LINKTERM, null WDTYPE, and PAR1_CHLD2 of 1 or 2.
            if (null != termOccId && null != tLevelTag && null != compOccs)
            {
                // Query PDS_DWGINDEX to TERMS 
                // (JOIN: PDS_DWGINDEX.DWGIDX = TERMS.DWGIX)
                // WHERE TAGSTRIP = tLevelTag.Tag AND (TERM = tLevelTag.Number OR LINKTERM = tLevelTag.LinkTerm)

                Collection<string> columnSelect1 = new Collection<string>();
                columnSelect1.Add("DWGNAME");

                Collection<string> columnSelect2 = new Collection<string>();
                columnSelect2.Add("DWGIX");
                columnSelect2.Add("HDL");
                columnSelect2.Add("INST");
                columnSelect2.Add("LOC");
                columnSelect2.Add("TAGSTRIP");
                columnSelect2.Add("TERM");
                columnSelect2.Add("LINKTERM");

                columnSelect2.Add("LNUMBER");
                columnSelect2.Add("STRIPSEQ");

                Collection<Tuple<string, string, CompareOperator>> whereValues2 = new Collection<Tuple<string, string, CompareOperator>>();
                whereValues2.Add(Tuple.Create<string, string, CompareOperator>("TAGSTRIP", QueryBuilder.GetQuotedValue(tLevelTag.Tag, false), CompareOperator.In));
                // A linked source matches by LINKTERM alone; an unlinked one matches by terminal
                // number.
                if (string.IsNullOrWhiteSpace(tLevelTag.LinkTerm))
                {
                    whereValues2.Add(Tuple.Create<string, string, CompareOperator>("TERM", QueryBuilder.GetQuotedValue(tLevelTag.Number, false), CompareOperator.In));
                }
                else
                {
                    whereValues2.Add(Tuple.Create<string, string, CompareOperator>("LINKTERM", QueryBuilder.GetQuotedValue(tLevelTag.LinkTerm, false), CompareOperator.In));
                }
                whereValues2.Add(Tuple.Create<string, string, CompareOperator>("WDTYPE", null, CompareOperator.Equal));

                Collection<string> par1Chld2Values = new Collection<string>();
                par1Chld2Values.Add("1"); // OccType.SchematicTerminalOcc
                par1Chld2Values.Add("2"); // OccType.SchematicTerminalOcc
                whereValues2.Add(Tuple.Create<string, string, CompareOperator>("PAR1_CHLD2", getCommaSeparatedWhereVals(par1Chld2Values), CompareOperator.In));

                string queryStr = QueryBuilder.BuildJoinQuery("PDS_DWGINDEX", "TERMS", columnSelect1, columnSelect2, "DWGIDX", "DWGIX",
                    null, "VAL({0})", null, whereValues2);
                if (false == string.IsNullOrWhiteSpace(queryStr))
                {
                    DataTable table = null;
                    if (execQuery(queryStr, ref table))
                    {
                        if (table.Rows.Count > 0)
                        {
                            foreach (DataRow dr in table.Rows)
                            {
                                string rTagVal = dr["TAGSTRIP"].ToString();
                                string rInstVal = dr["INST"].ToString();
                                string rLocVal = dr["LOC"].ToString();
                                string rTermVal = dr["TERM"].ToString();
                                string rLinkTermVal = dr["LINKTERM"].ToString();
                                string rDwgName = dr["DWGNAME"].ToString();

                                //Tag/Strip are equal and terminal number are blank.
                                TerminalTag newTag = new TerminalTag(tLevelTag);
                                // The strip-level tag, built without a number, must match first.
                                // In IEC mode this also compares install and location.
                                TerminalTag resultTag = getTerminalTag(bIECMode, rDwgName, rInstVal, rLocVal,
                                                                        rTagVal, rLinkTermVal);
                                if (newTag.Equals(resultTag))
                                {
                                    // The extra check below runs only when both link values are
                                    // blank. A linked pair is accepted on the strip tag alone.
                                    if (string.IsNullOrWhiteSpace(rLinkTermVal) && 
                                        string.IsNullOrWhiteSpace(tLevelTag.LinkTerm))
                                    {
                                        // terminal number compare need to be performed for terminal level tag and not terminal tag
                                        // Since terminal tag don't have terminal number only terminal level tag have it.

                                        TerminalLevelTag resultTermLvlTag = getTerminalLevelTag(bIECMode, rDwgName, rInstVal, rLocVal,
                                                                                    rTagVal, rTermVal, rLinkTermVal);

                                        if (false == tLevelTag.Equals(resultTermLvlTag))
                                        {
                                            continue;
                                        }
                                    }
                                    
                                    OccID rOccId = new OccID(
                                        dr["DWGNAME"].ToString(),
                                        dr["HDL"].ToString(),
                                        DBProjectDataHelper.parseInt(dr["DWGIX"].ToString(), -1));
                                    // Self is excluded unless includeSelf is set. LNUMBER and
                                    // STRIPSEQ are stored as integers, with -1 when not numeric.
                                    if (includeSelf || (false == termOccId.Equals(rOccId)))
                                    {
                                        string lineNumberVal = dr["LNUMBER"].ToString();
                                        string stripSeqVal = dr["STRIPSEQ"].ToString();
                                        int lineNumber = DBProjectDataHelper.parseInt(lineNumberVal, -1);
                                        int stripSeq = DBProjectDataHelper.parseInt(stripSeqVal, -1);

                                        TerminalOcc occ = new TerminalOcc(OccType.SchematicTerminal, rOccId, null);
                                        occ.Tag = resultTag;
                                        occ.Attributes.Add("LNUMBER", lineNumber); // Used for TerminalOccEx
                                        occ.Attributes.Add("STRIPSEQ", stripSeq); // Used for TerminalOccEx
                                        compOccs.Add(occ);
                                    }
                                }
                            }
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Retrieves the list of related Panel terminal occurrence.
        /// </summary>
        /// <param name="bIECMode">Flag to indicate if project is in IEC mode</param>
        /// <param name="termOccId">Component occurrence Id</param>
        /// <param name="termLevelTag">Pre evaluated terminal tag instance</param>
        /// <param name="includeSelf">Does caller require self component occurrence in the list</param>
        /// <param name="compOccs">(output) Related list of component occurrence</param>
        /// <returns>true on success, false otherwise</returns>
        private bool getRelatedPanelTerminalOccs(bool bIECMode, OccID termOccId, TerminalLevelTag termLevelTag, bool includeSelf, Collection<ComponentOcc> compOccs)
        {
            // Panel counterpart reading PNLTERM. There is no WDTYPE filter, and LNUMBER is stored
            // as -1 because the PNLTERM query selects no line number.
            if (null != termOccId && null != termLevelTag && null != compOccs)
            {
                // Query PDS_DWGINDEX to PNLTERM 
                // (JOIN: PDS_DWGINDEX.DWGIDX = PNLTERM.DWGIX)
                // WHERE TAGSTRIP = termLevelTag.Tag AND (TERM = termLevelTag.Number OR LINKTERM = termLevelTag.LinkTerm)

                Collection<string> columnSelect1 = new Collection<string>();
                columnSelect1.Add("DWGNAME");

                Collection<string> columnSelect2 = new Collection<string>();
                columnSelect2.Add("DWGIX");
                columnSelect2.Add("TAGSTRIP");
                columnSelect2.Add("HDL");
                columnSelect2.Add("INST");
                columnSelect2.Add("LOC");
                columnSelect2.Add("TERM");
                columnSelect2.Add("LINKTERM");
                columnSelect2.Add("STRIPSEQ");

                Collection<Tuple<string, string, CompareOperator>> whereValues2 = new Collection<Tuple<string, string, CompareOperator>>();
                whereValues2.Add(Tuple.Create<string, string, CompareOperator>("TAGSTRIP", QueryBuilder.GetQuotedValue(termLevelTag.Tag, false), CompareOperator.In));
                if (string.IsNullOrWhiteSpace(termLevelTag.LinkTerm))
                {
                    whereValues2.Add(Tuple.Create<string, string, CompareOperator>("TERM", QueryBuilder.GetQuotedValue(termLevelTag.Number, false), CompareOperator.In));
                }
                else
                {
                    whereValues2.Add(Tuple.Create<string, string, CompareOperator>("LINKTERM", QueryBuilder.GetQuotedValue(termLevelTag.LinkTerm, false), CompareOperator.In));
                }

                Collection<string> par1Chld2Values = new Collection<string>();
                par1Chld2Values.Add("1"); // OccType.GenericParent
                par1Chld2Values.Add("2"); // OccType.GenericChild
                whereValues2.Add(Tuple.Create<string, string, CompareOperator>("PAR1_CHLD2", getCommaSeparatedWhereVals(par1Chld2Values), CompareOperator.In));

                string queryStr = QueryBuilder.BuildJoinQuery("PDS_DWGINDEX", "PNLTERM", columnSelect1, columnSelect2, "DWGIDX", "DWGIX",
                    null, "VAL({0})", null, whereValues2);
                if (false == string.IsNullOrWhiteSpace(queryStr))
                {
                    DataTable table = null;
                    if (execQuery(queryStr, ref table))
                    {
                        if (table.Rows.Count > 0)
                        {
                            foreach (DataRow dr in table.Rows)
                            {
                                string rTagVal = dr["TAGSTRIP"].ToString();
                                string rInstVal = dr["INST"].ToString();
                                string rLocVal = dr["LOC"].ToString();
                                string rTermVal = dr["TERM"].ToString();
                                string rLinkTermVal = dr["LINKTERM"].ToString();
                                string rDwgName = dr["DWGNAME"].ToString();
                       
                                TerminalTag newTag = new TerminalTag(termLevelTag);
                                TerminalTag resultTag = getTerminalTag(bIECMode, rDwgName, rInstVal, rLocVal,
                                        rTagVal, rLinkTermVal);
                                if (newTag.Equals(resultTag))
                                {
                                    if (string.IsNullOrWhiteSpace(rLinkTermVal) &&
                                        string.IsNullOrWhiteSpace(termLevelTag.LinkTerm))
                                    {
                                        // terminal number compare need to be performed for terminal level tag and not terminal tag
                                        // Since terminal tag don't have terminal number only terminal level tag have it.

                                        TerminalLevelTag resultTermLvlTag = getTerminalLevelTag(bIECMode, rDwgName, rInstVal, rLocVal,
                                                                                    rTagVal, rTermVal, rLinkTermVal);

                                        if (false == termLevelTag.Equals(resultTermLvlTag))
                                        {
                                            continue;
                                        }
                                    }
                                    
                                    OccID rOccId = new OccID(dr["DWGNAME"].ToString(), dr["HDL"].ToString(),
                                        DBProjectDataHelper.parseInt(dr["DWGIX"].ToString(), -1));
                                    if (includeSelf || (false == termOccId.Equals(rOccId)))
                                    {
                                        int stripSeq = DBProjectDataHelper.parseInt(dr["STRIPSEQ"].ToString(), -1);

                                        TerminalOcc occ = new TerminalOcc(OccType.PanelTerminal, rOccId, null);
                                        occ.Tag = resultTag;
                                        occ.Attributes.Add("LNUMBER", -1); // Used for TerminalOccEx
                                        occ.Attributes.Add("STRIPSEQ", stripSeq); // Used for TerminalOccEx

                                        compOccs.Add(occ);
                                    }
                                }
                            }
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Retrieves list of Schematic terminal component occurrences which are located
        /// on same terminal strip as specified terminal occurrence.
        /// </summary>
        /// <param name="bIECMode">Flag to indicate if project is in IEC mode</param>
        /// <param name="termOccId">Component occurrence Id</param>
        /// <param name="tTag">Pre evaluated terminal tag instance</param>
        /// <param name="includeSelf">Does caller require self component occurrence in the list</param>
        /// <param name="termOccs">(output) Related list of component occurrence</param>
        /// <returns>true on success, false otherwise</returns>
        private bool getSchTerminalOccsInSameStrip(bool bIECMode, OccID termOccId, TerminalLevelTag tTag,
            bool includeSelf, Collection<TerminalOcc> termOccs)
        {
            // Lists schematic terminals on the same strip. SQL matches TAGSTRIP, null WDTYPE and
            // PAR1_CHLD2 1 or 2; each row's tag, rebuilt without number or link, is then checked
            // with sameTerminalStrip against tTag.
            if (null != termOccId && null != tTag && null != termOccs)
            {
                Collection<string> columnSelect1 = new Collection<string>();
                columnSelect1.Add("DWGNAME");

                Collection<string> columnSelect2 = new Collection<string>();
                columnSelect2.Add("DWGIX");
                columnSelect2.Add("HDL");
                columnSelect2.Add("INST");
                columnSelect2.Add("LOC");
                columnSelect2.Add("TAGSTRIP");
                columnSelect2.Add("LNUMBER");
                columnSelect2.Add("STRIPSEQ");

                Collection<Tuple<string, string, CompareOperator>> whereValues2 = new Collection<Tuple<string, string, CompareOperator>>();
                whereValues2.Add(Tuple.Create<string, string, CompareOperator>("TAGSTRIP", QueryBuilder.GetQuotedValue(tTag.Tag, false), CompareOperator.In));
                whereValues2.Add(Tuple.Create<string, string, CompareOperator>("WDTYPE", null, CompareOperator.Equal));

                Collection<string> par1Chld2Values = new Collection<string>();
                par1Chld2Values.Add("1"); // OccType.SchematicTerminalOcc
                par1Chld2Values.Add("2"); // OccType.SchematicTerminalOcc
                whereValues2.Add(Tuple.Create<string, string, CompareOperator>("PAR1_CHLD2", getCommaSeparatedWhereVals(par1Chld2Values), CompareOperator.In));

                string queryStr = QueryBuilder.BuildJoinQuery("PDS_DWGINDEX", "TERMS", columnSelect1, columnSelect2, "DWGIDX", "DWGIX",
                    null, "VAL({0})", null, whereValues2);
                if (false == string.IsNullOrWhiteSpace(queryStr))
                {
                    DataTable table = null;
                    if (execQuery(queryStr, ref table))
                    {
                        if (table.Rows.Count > 0)
                        {
                            foreach (DataRow dr in table.Rows)
                            {
                                string tagVal = dr["TAGSTRIP"].ToString();
                                string instVal = dr["INST"].ToString();
                                string locVal = dr["LOC"].ToString();
                                string rDwgName = dr["DWGNAME"].ToString();

                                //Tag/Strip are equal and terminal number are blank.
                                TerminalLevelTag resultTag = getTerminalLevelTag(bIECMode, rDwgName, instVal, locVal,
                                                                        tagVal, null, null);
                                // The rebuilt tag is assigned to the occurrence, so strip members
                                // carry no terminal number or link in their tag.
                                if(null != resultTag)
                                {
                                    if (resultTag.sameTerminalStrip(tTag))
                                    {
                                        OccID rOccId = new OccID(
                                            dr["DWGNAME"].ToString(),
                                            dr["HDL"].ToString(),
                                            DBProjectDataHelper.parseInt(dr["DWGIX"].ToString(), -1));
                                        if (includeSelf || (false == termOccId.Equals(rOccId)))
                                        {
                                            string lineNumberVal = dr["LNUMBER"].ToString();
                                            string stripSeqVal = dr["STRIPSEQ"].ToString();
                                            int lineNumber = DBProjectDataHelper.parseInt(lineNumberVal, -1);
                                            int stripSeq = DBProjectDataHelper.parseInt(stripSeqVal, -1);

                                            TerminalOcc occ = new TerminalOcc(OccType.SchematicTerminal, rOccId, null);
                                            occ.Tag = resultTag;
                                            occ.Attributes.Add("LNUMBER", lineNumber); // Used for TerminalOccEx
                                            occ.Attributes.Add("STRIPSEQ", stripSeq); // Used for TerminalOccEx                    

                                            termOccs.Add(occ);
                                        }
                                    }
                                }
                            }
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Retrieves list of Panel terminal component occurrences which are located
        /// on same terminal strip as specified terminal occurrence.
        /// </summary>
        /// <param name="bIECMode">Flag to indicate if project is in IEC mode</param>
        /// <param name="termOccId">Component occurrence Id</param>
        /// <param name="termTag">Pre evaluated terminal tag instance</param>
        /// <param name="includeSelf">Does caller require self component occurrence in the list</param>
        /// <param name="termOccs">(output) Related list of component occurrence</param>
        /// <returns>true on success, false otherwise</returns>
        private bool getPanelTerminalOccsInSameStrip(bool bIECMode, OccID termOccId, TerminalLevelTag termTag,
            bool includeSelf, Collection<TerminalOcc> termOccs)
        {
            // Panel counterpart reading PNLTERM without a WDTYPE filter. LNUMBER is fixed at -1,
            // and STRIPSEQ is parsed with -1 as the fallback.
            if (null != termOccId && null != termTag && null != termOccs)
            {
                Collection<string> columnSelect1 = new Collection<string>();
                columnSelect1.Add("DWGNAME");

                Collection<string> columnSelect2 = new Collection<string>();
                columnSelect2.Add("DWGIX");
                columnSelect2.Add("TAGSTRIP");
                columnSelect2.Add("HDL");
                columnSelect2.Add("INST");
                columnSelect2.Add("LOC");
                columnSelect2.Add("STRIPSEQ");

                Collection<Tuple<string, string, CompareOperator>> whereValues2 = new Collection<Tuple<string, string, CompareOperator>>();
                whereValues2.Add(Tuple.Create<string, string, CompareOperator>("TAGSTRIP", QueryBuilder.GetQuotedValue(termTag.Tag, false), CompareOperator.In));

                Collection<string> par1Chld2Values = new Collection<string>();
                par1Chld2Values.Add("1"); // OccType.GenericParent
                par1Chld2Values.Add("2"); // OccType.GenericChild
                whereValues2.Add(Tuple.Create<string, string, CompareOperator>("PAR1_CHLD2", getCommaSeparatedWhereVals(par1Chld2Values), CompareOperator.In));

                string queryStr = QueryBuilder.BuildJoinQuery("PDS_DWGINDEX", "PNLTERM", columnSelect1, columnSelect2, "DWGIDX", "DWGIX",
                    null, "VAL({0})", null, whereValues2);
                if (false == string.IsNullOrWhiteSpace(queryStr))
                {
                    DataTable table = null;
                    if (execQuery(queryStr, ref table))
                    {
                        if (table.Rows.Count > 0)
                        {
                            foreach (DataRow dr in table.Rows)
                            {
                                string tagVal = dr["TAGSTRIP"].ToString();
                                string instVal = dr["INST"].ToString();
                                string locVal = dr["LOC"].ToString();
                                string rDwgName = dr["DWGNAME"].ToString();

                                TerminalLevelTag resultTag = getTerminalLevelTag(bIECMode, rDwgName, instVal, locVal,
                                        tagVal, null, null);
                                
                                if (null != resultTag)
                                {
                                    if (resultTag.sameTerminalStrip(termTag))
                                    {
                                        OccID rOccId = new OccID(
                                            dr["DWGNAME"].ToString(),
                                            dr["HDL"].ToString(),
                                            DBProjectDataHelper.parseInt(dr["DWGIX"].ToString(), -1));
                                        if (includeSelf || (false == termOccId.Equals(rOccId)))
                                        {
                                            int stripSeq = DBProjectDataHelper.parseInt(dr["STRIPSEQ"].ToString(), -1);

                                            TerminalOcc occ = new TerminalOcc(OccType.PanelTerminal, rOccId, null);
                                            occ.Tag = resultTag;
                                            occ.Attributes.Add("LNUMBER", -1); // Used for TerminalOccEx
                                            occ.Attributes.Add("STRIPSEQ", stripSeq); // Used for TerminalOccEx

                                            termOccs.Add(occ);
                                        }
                                    }
                                }
                            }
                            return true;
                        }
                    }
                }
            }
            return false;
        }


        /// <summary>
        /// Retrieves list of Schamatic terminal component occurrences given the drawing Id
        /// </summary>
        /// <param name="bIECMode">Flag to indicate if project is in IEC mode</param>
        /// <param name="dwgId">drawing Id</param>
        /// <param name="attributeNames">Collection of requested attribute names</param>
        /// <param name="compOccs">(output) list of component occurrences</param>
        /// <returns>true on success, false otherwise</returns>
        private bool getSchTerminalOccs(bool bIECMode, DrawingID dwgId, Collection<string> attributeNames, OrderedDictionary compOccs)
        {
            // Fixes the drawing path and index for every row and adds a DWGIX filter through the
            // callbacks, then hands off to the shared TERMS reader. Returns false for an unknown
            // drawing.
            if (null != dwgId && null != compOccs)
            {
                int dwgIndex = getDrawingIndex(dwgId);
                if (0 < dwgIndex)
                {
                    // Function to retrieve the drawing path and index.
                    Func<DataRow, Tuple<string, int>> getDrawingIdFunc = (DataRow dr) => { return new Tuple<string, int>(dwgId.DrawingPath, dwgIndex); };

                    // Function to retrieve where values.
                    // getWhereValuesFunc need to add these where clsuse mandatory or as specified by the caller.
                    Func<Collection<Tuple<string, string, CompareOperator>>, bool> getWhereValuesFunc =
                        (Collection<Tuple<string, string, CompareOperator>> whereValues) =>
                        {
                            if (null != whereValues)
                            {
                                whereValues.Add(Tuple.Create<string, string, CompareOperator>("DWGIX", QueryBuilder.GetQuotedValue(dwgIndex.ToString(), false), CompareOperator.In));
                                return true;
                            }
                            return false;
                        };

                    return getSchTerminalOccs(bIECMode, getDrawingIdFunc, null, getWhereValuesFunc, attributeNames, compOccs);
                }
            }
            return false;
        }


        /// <summary>
        /// Retrieves list of Panel terminal component occurrences given the drawing Id
        /// </summary>
        /// <param name="bIECMode">Flag to indicate if project is in IEC mode</param>
        /// <param name="dwgId">drawing Id</param>
        /// <param name="attributeNames">Collection of requested attribute names</param>
        /// <param name="compOccs">(output) list of component occurrences</param>
        /// <returns>true on success, false otherwise</returns>
        private bool getPanelTerminalOccs(bool bIECMode, DrawingID dwgId, Collection<string> attributeNames, OrderedDictionary compOccs)
        {
            // Same wiring as the schematic version, delegating to the shared PNLTERM reader.
            if (null != dwgId && null != compOccs)
            {
                int dwgIndex = getDrawingIndex(dwgId);
                if(0 < dwgIndex)
                {
                    // Function to retrieve the drawing path and index.
                    Func<DataRow, Tuple<string, int>> getDrawingIdFunc = (DataRow dr) => { return new Tuple<string, int>(dwgId.DrawingPath, dwgIndex); };

                    // Function to retrieve where values.
                    // getWhereValuesFunc need to add these where clsuse mandatory or as specified by the caller.
                    Func<Collection<Tuple<string, string, CompareOperator>>, bool> getWhereValuesFunc =
                        (Collection<Tuple<string, string, CompareOperator>> whereValues) =>
                        {
                            if (null != whereValues)
                            {
                                whereValues.Add(Tuple.Create<string, string, CompareOperator>("DWGIX", QueryBuilder.GetQuotedValue(dwgIndex.ToString(), false), CompareOperator.In));
                                return true;
                            }
                            return false;
                        };

                    return getPanelTerminalOccs(bIECMode, getDrawingIdFunc, null, getWhereValuesFunc, attributeNames, compOccs);
                }
            }
            return false;
        }

        /// <summary>
        /// Retrieves list of Schematic terminal component occurrences
        /// </summary>
        /// <param name="bIECMode">Flag to indicate if project is in IEC mode</param>
        /// <param name="getDrawingIdFunc">Function to get drawing Id and Index</param>
        /// <param name="getColumnSelectFunc">Function to provide any additional column selection.</param>
        /// <param name="getWhereValuesFunc">Function to provide any additional where clause.</param>
        /// <param name="attributeNames">Collection of requested attribute names</param>
        /// <param name="compOccs">(output) list of component occurrences</param>
        /// <returns>true on success, false otherwise</returns>
        private bool getSchTerminalOccs(bool bIECMode,
            Func<DataRow, Tuple<string, int>> getDrawingIdFunc,
            Func<Collection<string>, bool> getColumnSelectFunc,
            Func<Collection<Tuple<string, string, CompareOperator>>, bool> getWhereValuesFunc,
            Collection<string> attributeNames, OrderedDictionary compOccs)
        {
            // Shared TERMS reader, used both per drawing and project-wide. The fixed columns give
            // handle, strip tag, install, location, type, link, and the level columns LABEL, PINL
            // and PINR, while LNUMBER, TERMFLAG and WIRENO feed the occurrence. The callbacks may
            // add columns and WHERE terms.
            if (null != compOccs)
            {
                Collection<string> columnSelect = new Collection<string>();
                columnSelect.Add("HDL");
                columnSelect.Add("TAGSTRIP");

                columnSelect.Add("INST");
                columnSelect.Add("LOC");
                columnSelect.Add("PAR1_CHLD2");

                columnSelect.Add("LINKTERM");

                columnSelect.Add("TERM");
                columnSelect.Add("LABEL");
                columnSelect.Add("PINL");
                columnSelect.Add("PINR");

                //For Terminal Occurrence Ex
                columnSelect.Add("LNUMBER");
                columnSelect.Add("TERMFLAG");
                columnSelect.Add("WIRENO");

                // Called caller to build along with mandatory column selection.
                if (null != getColumnSelectFunc)
                {
                    getColumnSelectFunc(columnSelect);
                }

                // *CATALOGCATEGORY is kept out of the column list and out of the per-row copy.
                // When requested, it is set afterwards to the fixed value "TRMS".
                Collection<string> filteredAttNames = new Collection<string>();
                filteredAttNames.Add("*CATALOGCATEGORY");

                bool bIncCatalogCategoryAtt = false;
                DBProjectDataHelper.PopulateColumnSelect(attributeNames, ref columnSelect, filteredAttNames, out bIncCatalogCategoryAtt);

                Collection<Tuple<string, string, CompareOperator>> whereValues = new Collection<Tuple<string, string, CompareOperator>>();
                // WDTYPE IS NULL is always part of the filter; the callback adds terms to it
                // rather than replacing it.
                whereValues.Add(Tuple.Create<string, string, CompareOperator>("WDTYPE", null, CompareOperator.Equal));

                // Called caller to build along with where values.
                if (null != getWhereValuesFunc)
                {
                    getWhereValuesFunc(whereValues);
                }

                string queryStr = QueryBuilder.BuildBasicSelectQuery("TERMS", columnSelect, whereValues, null);
                if (false == string.IsNullOrWhiteSpace(queryStr))
                {
                    DataTable table = null;
                    if (execQuery(queryStr, ref table))
                    {
                        if (table.Rows.Count > 0)
                        {
                            Func<DataRow, OccID, ComponentOcc> makeTermOccFunc = (DataRow dr, OccID occId) =>
                            {
                                if (null != dr && null != occId)
                                {
                                    // An empty TERM falls back to WIRENO only when TERMFLAG is
                                    // exactly "0". Example: TERM "", TERMFLAG "0" and WIRENO "101"
                                    // give the term "101", while TERMFLAG "1" keeps the empty
                                    // term.
                                    string term = dr["TERM"].ToString();

                                    int lineNum = DBProjectDataHelper.parseInt(dr["LNUMBER"].ToString(), -1);

                                    if (string.IsNullOrEmpty(term))
                                    {
                                        if (0 == string.Compare(dr["TERMFLAG"].ToString(), "0", StringComparison.Ordinal))
                                        {
                                            term = dr["WIRENO"].ToString();
                                        }
                                    }

                                    return new TerminalSchOcc(occId, null, term, lineNum);
                                }
                                return null;
                            };

                            Func<DataRow, OrderedDictionary, bool> getTermAttFunc = (DataRow dr, OrderedDictionary termAtt) =>
                            {
                                if (null != dr && null != termAtt)
                                {
                                    PopulateComponentOccAttributeValues(attributeNames, filteredAttNames,
                                        bIncCatalogCategoryAtt, dr, false, ref termAtt);
                                    if (null != attributeNames && attributeNames.Contains("*CATALOGCATEGORY"))
                                    {
                                        termAtt.Add("*CATALOGCATEGORY", "TRMS");
                                    }
                                    return true;
                                }
                                return false;
                            };

                            // The reader's result is returned only when rows exist; no rows gives
                            // false.
                            return PopulateTerminalOccs(table.Rows, bIECMode, getDrawingIdFunc, makeTermOccFunc, getTermAttFunc, null, compOccs);
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Retrieves list of Panel terminal component occurrences
        /// </summary>
        /// <param name="bIECMode">Flag to indicate if project is in IEC mode</param>
        /// <param name="getDrawingIdFunc">Function to get drawing Id and Index</param>
        /// <param name="getColumnSelectFunc">Function to provide any additional column selection.</param>
        /// <param name="getWhereValuesFunc">Function to provide any additional where clause.</param>
        /// <param name="attributeNames">Collection of requested attribute names</param>
        /// <param name="compOccs">(output) list of component occurrences</param>
        /// <returns>true on success, false otherwise</returns>
        private bool getPanelTerminalOccs(bool bIECMode, 
            Func<DataRow, Tuple<string, int>> getDrawingIdFunc, 
            Func<Collection<string>, bool> getColumnSelectFunc,
            Func<Collection<Tuple<string, string, CompareOperator>>, bool> getWhereValuesFunc,
            Collection<string> attributeNames, OrderedDictionary compOccs)
        {
            // Panel counterpart reading PNLTERM with no WDTYPE filter. CATEGORY is always selected
            // but filtered from the requested-attribute copy, then added once per row by the
            // attribute callback.
            if (null != compOccs)
            {
                Collection<string> columnSelect = new Collection<string>();
                columnSelect.Add("HDL");
                columnSelect.Add("TAGSTRIP");

                columnSelect.Add("INST");
                columnSelect.Add("LOC");
                columnSelect.Add("PAR1_CHLD2");

                columnSelect.Add("LINKTERM");

                columnSelect.Add("TERM");
                columnSelect.Add("LABEL");
                columnSelect.Add("PINL");
                columnSelect.Add("PINR");
                columnSelect.Add("CATEGORY");
                
                // Called caller to build along with mandatory column selection.
                if (null != getColumnSelectFunc)
                {
                    getColumnSelectFunc(columnSelect);
                }

                Collection<string> filteredAttNames = new Collection<string>();
                filteredAttNames.Add("CATEGORY");
                filteredAttNames.Add("*CATALOGCATEGORY");

                bool bIncCatalogCategoryAtt = false;
                DBProjectDataHelper.PopulateColumnSelect(attributeNames, ref columnSelect, filteredAttNames, out bIncCatalogCategoryAtt);

                Collection<Tuple<string, string, CompareOperator>> whereValues = new Collection<Tuple<string, string, CompareOperator>>();
                
                // Called caller to build along with where values.
                if (null != getWhereValuesFunc)
                {
                    getWhereValuesFunc(whereValues);
                }

                string queryStr = QueryBuilder.BuildBasicSelectQuery("PNLTERM", columnSelect, whereValues, null);
                if (false == string.IsNullOrWhiteSpace(queryStr))
                {
                    DataTable table = null;
                    if (execQuery(queryStr, ref table))
                    {
                        if (table.Rows.Count > 0)
                        {
                            
                            Func<DataRow, OccID, ComponentOcc> makeTermOccFunc = (DataRow dr, OccID occId) =>
                            {
                                if (null != dr && null != occId)
                                {
                                    string term = dr["TERM"].ToString();
                             
                                    return new TerminalPanelOcc(occId, null, term);
                                }
                                return null;
                            };

                            Func<DataRow, OrderedDictionary, bool> getTermAttFunc = (DataRow dr, OrderedDictionary termAtt) =>
                            {
                                if (null != dr && null != termAtt)
                                {
                                    PopulateComponentOccAttributeValues(attributeNames, filteredAttNames, 
                                        bIncCatalogCategoryAtt, dr, true, ref termAtt);
                                    if (null != attributeNames && attributeNames.Contains("*CATALOGCATEGORY"))
                                    {
                                        termAtt.Add("*CATALOGCATEGORY", "TRMS");
                                    }
                                    
                                    string category = dr["CATEGORY"] as string;
                                    termAtt.Add("CATEGORY", category);
                                    
                                    return true;
                                }
                                return false;
                            };

                            // Level rows in PNLTERM also carry TERM, which is copied into each
                            // level's attributes. Schematic levels do not get it.
                            Func<DataRow, TermLevel, bool> getTermLevelAttFunc = (DataRow dr, TermLevel termLevel) =>
                            {
                                if (null != dr && null != termLevel)
                                {
                                    string term = dr["TERM"].ToString();
                                    termLevel.Attributes.Add("TERM", term);
                                    return true;
                                }
                                return false;
                            };

                            return PopulateTerminalOccs(table.Rows, bIECMode, getDrawingIdFunc, makeTermOccFunc,
                                getTermAttFunc, getTermLevelAttFunc, compOccs);
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Retrieves the Terminal tag on schematics or panel layout drawing
        /// </summary>
        /// <param name="bIECMode">Flag to indicate if project is in IEC mode</param>
        /// <param name="dwgPath">drawing path</param>
        /// <param name="termInst">install code</param>
        /// <param name="termLoc">location code</param>
        /// <param name="termTag">tag</param>
        /// <param name="termNumber">terminal number</param>
        /// <param name="linkTerm">linked terminal number</param>
        /// <returns>valid terminal tag, null otherwise</returns>
        private TerminalLevelTag getTerminalLevelTag(bool bIECMode, 
            string dwgPath, string termInst, string termLoc, string termTag, string termNumber, string linkTerm)
        {
            // Same pattern as the component-tag builder: IEC mode starts from the drawing's
            // IEC_INST and IEC_LOC and applies the row's install and location as overrides, while
            // non-IEC mode uses the row values directly. The number and link are kept on the level
            // tag.
            TerminalLevelTag result = null;
            if (bIECMode)
            {
                DrawingID dwgId = new DrawingID(dwgPath);

                Collection<string> dwgPropNames = new Collection<string>();
                dwgPropNames.Add("IEC_INST");
                dwgPropNames.Add("IEC_LOC");
                OrderedDictionary dwgProps = getDrawingProperties(dwgId, dwgPropNames);
                string dwgIecInst = null;
                string dwgIecLoc = null;
                if (null != dwgProps)
                {
                    dwgIecInst = dwgProps["IEC_INST"] as string;
                    dwgIecLoc = dwgProps["IEC_LOC"] as string;
                }

                result = new TerminalLevelTag(true, dwgIecInst, dwgIecLoc, termTag, termNumber, linkTerm);
                result.applyComponentOverride(termInst, termLoc);
            }
            else
            {
                result = new TerminalLevelTag(false, termInst, termLoc, termTag, termNumber, linkTerm);
            }
            return result;
        }

        /// <summary>
        /// Retrieves the Terminal tag on schematics or panel layout drawing
        /// </summary>
        /// <param name="bIECMode">Flag to indicate if project is in IEC mode</param>
        /// <param name="dwgPath">drawing path</param>
        /// <param name="termInst">install code</param>
        /// <param name="termLoc">location code</param>
        /// <param name="termTag">tag</param>
        /// <param name="linkTerm">linked terminal number</param>
        /// <returns>valid terminal tag, null otherwise</returns>
        private TerminalTag getTerminalTag(bool bIECMode,
            string dwgPath, string termInst, string termLoc, string termTag, string linkTerm)
        {
            // Like getTerminalLevelTag, but without a terminal number. This strip-plus-link tag is
            // the dictionary key for terminal occurrences in PopulateTerminalOccs.
            TerminalTag result = null;
            if (bIECMode)
            {
                DrawingID dwgId = new DrawingID(dwgPath);

                Collection<string> dwgPropNames = new Collection<string>();
                dwgPropNames.Add("IEC_INST");
                dwgPropNames.Add("IEC_LOC");
                OrderedDictionary dwgProps = getDrawingProperties(dwgId, dwgPropNames);
                string dwgIecInst = null;
                string dwgIecLoc = null;
                if (null != dwgProps)
                {
                    dwgIecInst = dwgProps["IEC_INST"] as string;
                    dwgIecLoc = dwgProps["IEC_LOC"] as string;
                }

                result = new TerminalTag(true, dwgIecInst, dwgIecLoc, termTag, linkTerm);
                result.applyComponentOverride(termInst, termLoc);
            }
            else
            {
                result = new TerminalTag(false, termInst, termLoc, termTag, linkTerm);
            }
            return result;
        }

        /// <summary>
        /// Retrieves list of terminal component occurrences
        /// </summary>
        /// <param name="dRows">Data set to populate the terminal occurrence</param>
        /// <param name="bIECMode">Flag to indicate if project is in IEC mode</param>
        /// <param name="getDrawingIdFunc">callback function to get the drwing Id and drawing index</param>
        /// <param name="makeTermOccFunc">callback function to terminal occurence instance</param>
        /// <param name="getTermAttFunc">callback function to terminal attributes</param>
        /// <param name="getTermLevelAttFunc">callback function to terminal level attributes</param>
        /// <param name="compOccs">(output) list of component occurrences</param>
        /// <returns>true on success, false otherwise</returns>
        private bool PopulateTerminalOccs(DataRowCollection dRows, bool bIECMode,
            Func<DataRow, Tuple<string, int>> getDrawingIdFunc,
            Func<DataRow, OccID, ComponentOcc> makeTermOccFunc,
            Func<DataRow, OrderedDictionary, bool> getTermAttFunc,
            Func<DataRow, TermLevel, bool> getTermLevelAttFunc,
            OrderedDictionary compOccs)
        {
            // Assembles terminals from two kinds of rows that share a LINKTERM. PAR1_CHLD2 of 1
            // creates a terminal occurrence, and 401 to 499 adds level data. Both go through
            // termLinkMap keyed by the link, and terminals are attached only after the loop, so
            // row order does not matter.
            if (null != dRows && null != compOccs)
            {
                Dictionary<string, Terminal> termLinkMap = new Dictionary<string, Terminal>();
                Collection<ComponentOcc> termOccs = new Collection<ComponentOcc>();
                foreach (DataRow dr in dRows)
                {
                    if (null != dr)
                    {
                        // Rows with an empty LINKTERM, or with PAR1_CHLD2 values outside 1 and 401
                        // to 499, are ignored.
                        string linkNumber = dr["LINKTERM"].ToString();
                        if (false == string.IsNullOrEmpty(linkNumber))
                        {
                            int par1Chld2 = DBProjectDataHelper.parseInt(dr["PAR1_CHLD2"].ToString(), -1);
                            if (par1Chld2 > 0)
                            {
                                if (par1Chld2 == 1) // Terminal Block Terminal Occurrence
                                {
                                    string compDwgPath = null;
                                    int compDwgIndex = -1;

                                    // Without a drawing callback, the row's own DWGIX supplies the
                                    // index and getDrawingName the path. This is why the
                                    // project-wide search adds DWGIX to the select list.
                                    if (null == getDrawingIdFunc)
                                    {
                                        compDwgIndex =
                                            DBProjectDataHelper.parseInt(dr["DWGIX"].ToString(), -1);
                                        compDwgPath =
                                            getDrawingName(compDwgIndex);
                                    }
                                    else
                                    {
                                        Tuple<string, int> dwgIdInfo = getDrawingIdFunc(dr);
                                        if (null != dwgIdInfo)
                                        {
                                            compDwgPath = dwgIdInfo.Item1;
                                            compDwgIndex = dwgIdInfo.Item2;
                                        }
                                    }

                                    // An occurrence is created only with a known path, a positive
                                    // index and a factory callback.
                                    if (false == string.IsNullOrEmpty(compDwgPath) &&
                                        0 < compDwgIndex &&
                                        null != makeTermOccFunc)
                                    {
                                        OccID termOccId = new OccID(compDwgPath, 
                                            dr["HDL"].ToString(), compDwgIndex);
                                        ComponentOcc occ = makeTermOccFunc(dr, termOccId);

                                        ComponentTag termTag = getTerminalTag(bIECMode, compDwgPath,
                                            dr["INST"].ToString(), dr["LOC"].ToString(),
                                            dr["TAGSTRIP"].ToString(),
                                            dr["LINKTERM"].ToString());
                                        occ.Tag = termTag;
                                        // Terminal attributes go into a separate dictionary filed
                                        // under the link number, not into occ.Attributes directly.
                                        OrderedDictionary occAttribs = new OrderedDictionary();

                                        if (null != getTermAttFunc)
                                        {
                                            getTermAttFunc(dr, occAttribs);
                                        }

                                        DBProjectDataHelper.addTermAttributesToDict(termLinkMap, linkNumber, occAttribs);

                                        termOccs.Add(occ);
                                        // Each occurrence is also kept in termOccs so that
                                        // assignTermToTermOccs can attach the assembled terminal
                                        // later.
                                        DBProjectDataHelper.appendCompOccToDict(compOccs, termTag, occ);
                                    }
                                }
                                else if (par1Chld2 > 400 && par1Chld2 < 500)	// Terminal Occurrence (Level 1-100)
                                {
                                    string label = dr["LABEL"].ToString();
                                    string pinL = dr["PINL"].ToString();
                                    string pinR = dr["PINR"].ToString();

                                    TermLevel termLevel = new TermLevel();
                                    termLevel.Attributes.Add("LABEL", label);
                                    termLevel.Attributes.Add("PINL", pinL);
                                    termLevel.Attributes.Add("PINR", pinR);

                                    if (null != getTermLevelAttFunc)
                                    {
                                        getTermLevelAttFunc(dr, termLevel);
                                    }

                                    // Example: PAR1_CHLD2 437 becomes level 37. The values 400 and
                                    // 500 fall outside the range and are ignored.
                                    int par1Chld2Val = par1Chld2 - 400; // 1 - 100
                                    DBProjectDataHelper.appendTermLevelDataToDict(termLinkMap, linkNumber, par1Chld2Val, termLevel);
                                }
                            }
                        }
                    }
                }

                // Runs after all rows are read, once every occurrence and level for each link has
                // been collected.
                DBProjectDataHelper.assignTermToTermOccs(termOccs, termLinkMap);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Retrieves list of all terminal occurrences with the same terminal number.
        /// </summary>
        /// <param name="bIECMode">Flag to indicate if project is in IEC mode</param>
        /// <param name="tTag">Pre evaluated terminal tag instance</param>
        /// <param name="bIsPanel">Flag to indicate if panel, otherwise schematic</param>
        /// <param name="attributeNames">List of requested attibutes with each terminal occurrence</param>
        /// <param name="termOccs">(output) Related list of component occurrence</param>
        /// <returns>true on success, false otherwise</returns>
        private bool getTerminalOccsForSameTerminal(bool bIECMode, TerminalLevelTag tTag, bool bIsPanel,
            Collection<string> attributeNames, Collection<TerminalOcc> termOccs)
        {
            // Needs a tag with a link value. The search runs across the whole project by LINKTERM
            // and adds DWGIX, so each row's own drawing can be resolved.
            if (null != termOccs && null != tTag && false == string.IsNullOrEmpty(tTag.LinkTerm))
            {
                Func<Collection<string>, bool> getColumnSelectFunc = (Collection<string> columnSelect) =>
                {
                    if (null != columnSelect)
                    {
                        columnSelect.Add("DWGIX");
                        return true;
                    }
                    return false;
                };

                Func<Collection<Tuple<string, string, CompareOperator>>, bool> getWhereValuesFunc =
                        (Collection<Tuple<string, string, CompareOperator>> whereValues) =>
                        {
                            if (null != whereValues)
                            {
                                whereValues.Add(Tuple.Create<string, string, CompareOperator>("LINKTERM", QueryBuilder.GetQuotedValue(tTag.LinkTerm, false), CompareOperator.In));
                                return true;
                            }
                            return false;
                        };

                bool bRetVal = false;
                // Results go to a temporary dictionary keyed by terminal tag. They are copied out
                // only when exactly one tag group came back, so a link value shared by differently
                // tagged terminals yields nothing and false.
                OrderedDictionary termOccsDict = new OrderedDictionary();
                if (bIsPanel)
                {
                    bRetVal = getPanelTerminalOccs(bIECMode, null, getColumnSelectFunc,
                        getWhereValuesFunc, attributeNames, termOccsDict);
                }
                else
                {
                    bRetVal = getSchTerminalOccs(bIECMode, null, getColumnSelectFunc,
                        getWhereValuesFunc, attributeNames, termOccsDict);
                }

                if (bRetVal && 1 == termOccsDict.Count)
                {
                    foreach (DictionaryEntry entry in termOccsDict)
                    {
                        Collection<ComponentOcc> occList = entry.Value as Collection<ComponentOcc>;
                        if(null != occList && 0 < occList.Count)
                        {
                            foreach (ComponentOcc compOcc in occList)
                            {
                                TerminalOcc termOcc = compOcc as TerminalOcc;
                                if (null != termOcc)
                                {
                                    termOccs.Add(termOcc);
                                }
                            }
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Retrieves related signal occurrences
        /// </summary>
        /// <param name="occType">Occurrence type to filter</param>
        /// <param name="compOccId">component occurrence Id</param>
        /// <param name="signalCode">signal code for the selected component occurrence</param>
        /// <param name="includeSelf">Does caller require self component occurrence in the list</param>
        /// <param name="compOccs">(output) list of component occurrences</param>
        /// <returns>true on success, false otherwise</returns>
        private bool getRelatedSignals(OccType occType, OccID compOccId, string signalCode,
            bool includeSelf, Collection<ComponentOcc> compOccs)
        {
            // A null id, an empty signal code or a null output returns false. Past this point the
            // method returns true even when no rows match.
            if (null == compOccId || string.IsNullOrEmpty(signalCode) || null == compOccs)
            {
                return false;
            }

            if (occType.HasFlag(OccType.Source) || occType.HasFlag(OccType.Destination) ||
                occType.HasFlag(OccType.SourceStandalone) || occType.HasFlag(OccType.DestinationStandalone))
            {
                // Query PDS_DWGINDEX to SIG 
                // (JOIN: PDS_DWGINDEX.DWGIDX = SIG.DWGIX)
                // WHERE SIGCODE = signalCode. Also exclude signal code related to compOccId
                OccType filteredOccType = occType & (OccType.Source | OccType.Destination | 
                    OccType.SourceStandalone | OccType.DestinationStandalone);

                // Only the four signal flags remain, so the TYP IN list holds signal type codes
                // only.
                string typVals = getCommaSeparatedWhereVals(filteredOccType);

                Collection<string> columnSelect1 = new Collection<string>();
                columnSelect1.Add("DWGNAME");

                Collection<string> columnSelect2 = new Collection<string>();
                columnSelect2.Add("DWGIX");
                columnSelect2.Add("HDL");
                columnSelect2.Add("REF");
                columnSelect2.Add("TYP");

                Collection<Tuple<string, string, CompareOperator>> whereValues2 = new Collection<Tuple<string, string, CompareOperator>>();
                // Matches every SIG row in the project with the same code and one of the requested
                // types. Each kept row gets REF plus the sheet and IEC drawing attributes.
                whereValues2.Add(Tuple.Create<string, string, CompareOperator>("SIGCODE", QueryBuilder.GetQuotedValue(signalCode, false), CompareOperator.In));
                whereValues2.Add(Tuple.Create<string, string, CompareOperator>("TYP", typVals, CompareOperator.In));

                string queryStr = QueryBuilder.BuildJoinQuery("PDS_DWGINDEX", "SIG", columnSelect1, columnSelect2, "DWGIDX", "DWGIX",
                    null, "VAL({0})", null, whereValues2);
                if (false == string.IsNullOrWhiteSpace(queryStr))
                {
                    DataTable table = null;
                    if (execQuery(queryStr, ref table))
                    {
                        if (table.Rows.Count > 0)
                        {
                            foreach (DataRow dr in table.Rows)
                            {
                                OccID rOccId = new OccID(dr["DWGNAME"].ToString(), dr["HDL"].ToString(),
                                    DBProjectDataHelper.parseInt(dr["DWGIX"].ToString(), -1));
                                if (includeSelf || (false == compOccId.Equals(rOccId)))
                                {
                                    // Rows whose TYP maps to Unknown are dropped.
                                    OccType rOccType = DBProjectDataHelper.getCompOccTypeFromSignalTypeValue(dr["TYP"].ToString());
                                    if (OccType.Unknown != rOccType)
                                    {
                                        Collection<string> dwgPropNames = new Collection<string>();
                                        dwgPropNames.Add("SHEET");
                                        dwgPropNames.Add("SHEETDWGNAME");
                                        dwgPropNames.Add("IEC_INST");
                                        dwgPropNames.Add("IEC_LOC");
                                        dwgPropNames.Add("IEC_PROJ");

                                        OrderedDictionary dwgProps = getDrawingProperties(new DrawingID(rOccId.DrawingPath), dwgPropNames);
                                        string sheet = null;
                                        string sheetDwgName = null;
                                        string iecInst = null;
                                        string iecLoc = null;
                                        string iecProj = null;
                                        if (null != dwgProps)
                                        {
                                            sheet = dwgProps["SHEET"] as string;
                                            sheetDwgName = dwgProps["SHEETDWGNAME"] as string;
                                            iecInst = dwgProps["IEC_INST"] as string;
                                            iecLoc = dwgProps["IEC_LOC"] as string;
                                            iecProj = dwgProps["IEC_PROJ"] as string;
                                        }

                                        string refVal = dr["REF"].ToString();

                                        ComponentOcc occ = new ComponentOcc(rOccType, rOccId, null);
                                        occ.Attributes.Add("REF", refVal);
                                        occ.DwgAttributes.Add("SHEET", sheet);
                                        occ.DwgAttributes.Add("SHEETDWGNAME", sheetDwgName);
                                        occ.DwgAttributes.Add("IEC_INST", iecInst);
                                        occ.DwgAttributes.Add("IEC_LOC", iecLoc);
                                        occ.DwgAttributes.Add("IEC_PROJ", iecProj);

                                        compOccs.Add(occ);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Retrieves the signal code given the occurrence Id
        /// </summary>
        /// <param name="compOccId">Component occurrence Id</param>
        /// <returns>valid signal code, null otherwise</returns>
        private string getSignalCode(OccID compOccId)
        {
            // Returns the SIGCODE of the first SIG row joined to the id's drawing name and handle,
            // or null when there is none.
            if (null != compOccId)
            {
                // Query PDS_DWGINDEX to SIG 
                // (JOIN: PDS_DWGINDEX.DWGIDX = SIG.DWGIX)
                // WHERE DWGNAME = compOccId.DrawingId AND HDL = compOccId.EntityHandle

                Collection<string> columnSelect = new Collection<string>();
                columnSelect.Add("SIGCODE");

                Collection<Tuple<string, string, CompareOperator>> whereValues1 = new Collection<Tuple<string, string, CompareOperator>>();
                whereValues1.Add(Tuple.Create<string, string, CompareOperator>("DWGNAME", QueryBuilder.GetQuotedValue(compOccId.DrawingPath, false), CompareOperator.In));

                Collection<Tuple<string, string, CompareOperator>> whereValues2 = new Collection<Tuple<string, string, CompareOperator>>();
                whereValues2.Add(Tuple.Create<string, string, CompareOperator>("HDL", QueryBuilder.GetQuotedValue(compOccId.EntityHandle, false), CompareOperator.In));

                string queryStr = QueryBuilder.BuildJoinQuery("PDS_DWGINDEX", "SIG", null, columnSelect, "DWGIDX", "DWGIX",
                    null, "VAL({0})", whereValues1, whereValues2);
                if (false == string.IsNullOrWhiteSpace(queryStr))
                {
                    DataTable table = null;
                    if (execQuery(queryStr, ref table))
                    {
                        if (table.Rows.Count > 0)
                        {
                            return table.Rows[0]["SIGCODE"].ToString();
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Stores the set of drawing properties to Database
        /// </summary>
        /// <param name="dwgIndex">drawing index</param>
        /// <param name="drawingPropertiesTable">Table containing drawing property information</param>
        /// <returns>true on success, false otherwise</returns>
        private bool setDrawingPropertiesToWdM(int dwgIndex, PropertiesTable drawingPropertiesTable)
        {
            // Rewrites all WD_M rows for the drawing: existing rows are deleted first, then one
            // parameterized INSERT writes a row per property. Keys in UniqueFileTimeColumn are
            // left out, because setDrawingPropertiesToFileTime writes them to FILETIME.
            IDictionary<string, int> keyIndexPairs = drawingPropertiesTable.GetKeyIndexPairs();

            // Delete all the existing properties from WD_M
            if (false == deleteWdM(dwgIndex))
            {
                // A failed delete stops the write before anything is inserted.
                return false;
            }

            // The INSERT's column names come from valDict. The per-row values are columns 0, 1 and
            // 2 of the properties table: name, field and value.
            Dictionary<string, string> valDict = new Dictionary<string, string>();
            valDict["DWGIX"] = dwgIndex.ToString();
            foreach (var item in DBProjectDataConstants.WdMDataParameters)
            {
                valDict[item.Item1] = null;
            }

            // Collection of data to insert.
            List<System.Collections.Generic.List<string>> data = new List<System.Collections.Generic.List<string>>();

            // [ DWGIX, ATTR_NAME, ATTR_ FLD, ATTR_VAL]
            foreach (var item in keyIndexPairs)
            {
                if (false == DBProjectDataConstants.UniqueFileTimeColumn.Contains(item.Key))
                {
                    List<string> row = new List<string>();

                    // ATTR_NAME
                    row.Add(drawingPropertiesTable[item.Value][0]);

                    // ATTR_ FLD
                    row.Add(drawingPropertiesTable[item.Value][1]);

                    // ATTR_VAL
                    row.Add(drawingPropertiesTable[item.Value][2]);

                    data.Add(row);
                }
            }

            string columns = null;
            string values = null;

            // Build insert query.
            if (false == QueryBuilder.BuildParametrizedQueryValuesExpression(valDict,
                out columns, out values))
            {
                return false;
            }

            string queryStr = QueryBuilder.BuildInsertQuery("WD_M", columns, values);

            return mData.executeParametrizedQuery(queryStr, DBProjectDataConstants.WdMDataParameters, data);
        }

        /// <summary>
        /// Stores the set of drawing properties to Database
        /// </summary>
        /// <param name="dwgIndex">drawing index</param>
        /// <param name="drawingPropertiesTable">Table containing drawing property information</param>
        /// <returns>true on success, false otherwise</returns>
        private bool setDrawingPropertiesToFileTime(int dwgIndex, PropertiesTable drawingPropertiesTable)
        {
            // Builds the FILETIME columns. Properties listed in WdMAttrNamesToFileTimeColumn copy
            // their value (column 2), cut to the mapped maximum length; keys in
            // UniqueFileTimeColumn copy column 1 instead.
            IDictionary<string, int> keyIndexPairs = drawingPropertiesTable.GetKeyIndexPairs();
            OrderedDictionary valDict = new OrderedDictionary();
            foreach (var item in DBProjectDataConstants.WdMAttrNamesToFileTimeColumn)
            {
                int val;
                if (keyIndexPairs.TryGetValue(item.Key, out val))
                {
                    string text = drawingPropertiesTable[val][2];
                    // Example: with a limit of 8, a 12-character value keeps its first 8
                    // characters, while a value of 8 or fewer is stored whole.
                    if (item.Value.Item2 < text.Length)
                    {
                        text = text.Substring(0, item.Value.Item2);
                    }
                    valDict.Add(item.Value.Item1, text);
                }
            }

            foreach (string columnName in DBProjectDataConstants.UniqueFileTimeColumn)
            {
                int val;
                if (keyIndexPairs.TryGetValue(columnName, out val))
                {
                    valDict.Add(columnName, drawingPropertiesTable[val][1]);
                }
            }

            // Nothing to write counts as success.
            if (0 == valDict.Count)
            {
                return true;
            }

            string dwgIndexCriteria = QueryBuilder.FormatSearchStringCriteria(dwgIndex.ToString());

            Collection<Tuple<string, string, CompareOperator>> whereValues = new Collection<Tuple<string, string, CompareOperator>>();
            whereValues.Add(Tuple.Create<string, string, CompareOperator>("DWGIX", dwgIndexCriteria, CompareOperator.Equal));
            string whereStr = QueryBuilder.BuildQueryWhereExpression(null, whereValues, WhereUnionOp.And);

            if (string.IsNullOrWhiteSpace(whereStr))
            {
                return false;
            }

            string queryStr = QueryBuilder.BuildSelectQuery("FILETIME", "DWGIX", whereStr);

            DataTable table = null;
            if (false == execQuery(queryStr, ref table))
            {
                return false;
            }
            
            // Upsert by DWGIX: an existing row has only the collected columns updated; otherwise a
            // new row is inserted with those columns.
            if (table.Rows.Count > 0)
            {
                // Update the requested columns.

                string colNameVal = QueryBuilder.BuildQuerySetExpression(valDict);

                queryStr = QueryBuilder.BuildUpdateQuery("FILETIME", colNameVal, whereStr);
                if(false == mData.executeNonQuery(queryStr))
                {
                    return false;
                }

            }
            else
            {
                string columns = null;
                string values = null;
                if (false == QueryBuilder.BuildQueryValuesExpression(valDict,
                    out columns, out values))
                {
                    return false;
                }
                 
                queryStr = QueryBuilder.BuildInsertQuery("FILETIME", columns, values);
                if (false == mData.executeNonQuery(queryStr))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Deletes all records of the the specified type for the given drawing.
        /// </summary>
        /// <typeparam name="T">Data Primitives under AceCoreLib namesapace</typeparam>
        /// <param name="dwgIndex">drawing index</param>
        /// <returns>Return true if all specified drawing record are removed, false otherwise.</returns>
        private bool deleteObjects<T>(int dwgIndex) where T : Enum
        {
            // The table name comes from T, and the index must be positive.
            string tableName = DataObject<T>.GetObjectTypeName();

            if (0 >= dwgIndex)
            {
                return false;
            }

            Collection<Tuple<string, string, CompareOperator>> whereValues = new Collection<Tuple<string, string, CompareOperator>>();
            whereValues.Add(Tuple.Create<string, string, CompareOperator>("DWGIX", dwgIndex.ToString(), CompareOperator.Equal));
            string whereCondStr = QueryBuilder.BuildQueryWhereExpression(null, whereValues, WhereUnionOp.And);

            if (string.IsNullOrWhiteSpace(whereCondStr))
            {
                return false;
            }

            string queryStr = QueryBuilder.BuildDeleteQuery(tableName, whereCondStr);

            if (false == mData.executeNonQuery(queryStr))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Deletes all records of the the specified type for the given drawing.
        /// </summary>
        /// <typeparam name="T">Data Primitives under AceCoreLib namesapace</typeparam>
        /// <param name="dwgIndices">A comma separate string of drawing paths</param>
        /// <returns>Return true if all specified drawing record are removed, false otherwise.</returns>
        private bool deleteObjectsNotIn<T>(Collection<string> dwgIndices) where T : Enum
        {
            // Deletes every row of T's table whose DWGIX is not in the quoted list of kept
            // indices.
            string tableName = DataObject<T>.GetObjectTypeName();

            Collection<Tuple<string, string, CompareOperator>> whereValues = new Collection<Tuple<string, string, CompareOperator>>();
            whereValues.Add(Tuple.Create<string, string, CompareOperator>("DWGIX", getCommaSeparatedWhereVals(dwgIndices), CompareOperator.NotIn));
            string whereCondStr = QueryBuilder.BuildQueryWhereExpression(null, whereValues, WhereUnionOp.And);

            if (string.IsNullOrWhiteSpace(whereCondStr))
            {
                return false;
            }

            string queryStr = QueryBuilder.BuildDeleteQuery(tableName, whereCondStr);

            if (false == mData.executeNonQuery(queryStr))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Deletes all references to the specified drawing.
        /// </summary>
        /// <param name="dwgIndex">drawing index</param>
        /// <returns>completion status</returns>
        private bool deleteAllReferencesToDrawing(int dwgIndex)
        {
            // Removes the drawing's rows from WD_M, FILETIME, the wire tables and every primitive
            // table, ignoring individual results, then clears the cache. Returns true for any
            // positive index, and leaves the PDS_DWGINDEX row for deleteDrawing.
            if (0 >= dwgIndex)
            {
                return false;
            }

            deleteWdM(dwgIndex);
            deleteFileTime(dwgIndex);

            deleteWFRM2ALL(dwgIndex);
            deleteWireFRM2_S(dwgIndex);
            deleteWNETLST(dwgIndex);

            deleteObjects<Data.ProjectPrimitives.Ladder>(dwgIndex);
            deleteObjects<Data.ProjectPrimitives.WireNo>(dwgIndex);
            deleteObjects<Data.ProjectPrimitives.WireConnectionData>(dwgIndex);
            deleteObjects<Data.ProjectPrimitives.WireFromTo>(dwgIndex);

            deleteObjects<Data.ProjectPrimitives.Terminal>(dwgIndex);
            deleteObjects<Data.ProjectPrimitives.PanelTerminal>(dwgIndex);
            
            deleteObjects<Data.ProjectPrimitives.Signal>(dwgIndex);
            deleteObjects<Data.ProjectPrimitives.User>(dwgIndex);
            deleteObjects<Data.ProjectPrimitives.CircuitBuilder>(dwgIndex);
            deleteObjects<Data.ProjectPrimitives.ComponentLink>(dwgIndex);
            deleteObjects<Data.ProjectPrimitives.Conduit>(dwgIndex);
            deleteObjects<Data.ProjectPrimitives.WireSegment>(dwgIndex);
            deleteObjects<Data.ProjectPrimitives.WireNet>(dwgIndex);
            deleteObjects<Data.ProjectPrimitives.WireTypeUser>(dwgIndex);
            deleteObjects<Data.ProjectPrimitives.WireType>(dwgIndex);
            deleteObjects<Data.ProjectPrimitives.PosList>(dwgIndex);

            deleteObjects<Data.ProjectPrimitives.PlcModule>(dwgIndex);
            deleteObjects<Data.ProjectPrimitives.TableReport>(dwgIndex);

            deleteObjects<Data.ProjectPrimitives.PanelComponent>(dwgIndex);
            deleteObjects<Data.ProjectPrimitives.PnlWDLev>(dwgIndex);
            deleteObjects<Data.ProjectPrimitives.PinList>(dwgIndex);
            deleteObjects<Data.ProjectPrimitives.ComponentPins>(dwgIndex);
            
            deleteObjects<Data.ProjectPrimitives.BlockName>(dwgIndex);
            deleteObjects<Data.ProjectPrimitives.BlockAttribute>(dwgIndex);
            deleteObjects<Data.ProjectPrimitives.WireError>(dwgIndex);

            deleteObjects<Data.ProjectPrimitives.AIPDefProp>(dwgIndex);
            deleteObjects<Data.ProjectPrimitives.AIPDef>(dwgIndex);
            deleteObjects<Data.ProjectPrimitives.AIPConnector>(dwgIndex);

            deleteObjects<Data.ProjectPrimitives.Component>(dwgIndex);

            // Clear cache
            if (null != mCache)
            {
                mCache.Clear();
            }
            return true;
        }

        /// <summary>
        /// Deletes the specified drawing.
        /// </summary>
        /// <param name="dwgIndex">drawing index</param>
        /// <returns>true on success; false otherwise</returns>
        private bool deleteDrawing(int dwgIndex)
        {
            // Removes only the PDS_DWGINDEX row for this index, clearing the cache first because
            // the cached maps refer to that index.
            Collection<Tuple<string, string, CompareOperator>> whereValues =
                new Collection<Tuple<string, string, CompareOperator>>();
            whereValues.Add(Tuple.Create<string, string, CompareOperator>
                ("DWGIDX", dwgIndex.ToString(), CompareOperator.In));

            string whereStr = QueryBuilder.BuildQueryWhereExpression(null, whereValues, WhereUnionOp.And);
            if (string.IsNullOrWhiteSpace(whereStr))
            {
                return false;
            }

            // Drawing indices are invalidated. Clear cache
            if (null != mCache)
            {
                mCache.Clear();
            }

            string queryStr = QueryBuilder.BuildDeleteQuery("PDS_DWGINDEX", whereStr);
            return mData.executeNonQuery(queryStr);
        }

        /// <summary>
        /// Deletes all the drawings not in the specified drawing index list.
        /// </summary>
        /// <param name="dwgIndices">comma separated string of drawing indices</param>
        /// <returns>true on success; false otherwise</returns>
        private bool deleteDrawingNotIn(Collection<string> dwgIndices)
        {
            Collection<Tuple<string, string, CompareOperator>> whereValues = new Collection<Tuple<string, string, CompareOperator>>();

            // The kept indices are joined here as plain text, unlike the DWGIX deletes, which
            // quote each value through getCommaSeparatedWhereVals.
            whereValues.Add(Tuple.Create<string, string, CompareOperator>("DWGIDX", string.Join(",", dwgIndices), CompareOperator.NotIn));
            string whereStr = QueryBuilder.BuildQueryWhereExpression(null, whereValues, WhereUnionOp.And);

            if (string.IsNullOrWhiteSpace(whereStr))
            {
                return false;
            }

            // Drawing indices are invalidated. Clear cache
            if (null != mCache)
            {
                mCache.Clear();
            }

            string queryStr = QueryBuilder.BuildDeleteQuery("PDS_DWGINDEX", whereStr);
            return mData.executeNonQuery(queryStr);
        }

        /// <summary>
        /// Deletes all records in WD_M for the specified drawing index.
        /// </summary>
        /// <param name="dwgIndex">drawing index</param>
        /// <returns>true on success; false otherwise</returns>
        private bool deleteWdM(int dwgIndex)
        {
            // Used both for the full cleanup of a drawing and before rewriting its WD_M
            // properties.
            Collection<Tuple<string, string, CompareOperator>> whereValues = new Collection<Tuple<string, string, CompareOperator>>();

            whereValues.Add(Tuple.Create<string, string, CompareOperator>("DWGIX", dwgIndex.ToString(), CompareOperator.Equal));
            string whereStr = QueryBuilder.BuildQueryWhereExpression(null, whereValues, WhereUnionOp.And);

            if (string.IsNullOrWhiteSpace(whereStr))
            {
                return false;
            }

            string queryStr = QueryBuilder.BuildDeleteQuery("WD_M", whereStr);
            return mData.executeNonQuery(queryStr);
        }

        /// <summary>
        /// Deletes all records in WD_M for the excluding the specified drawing indices.
        /// </summary>
        /// <param name="dwgIndices">comma separated string of drawing indices</param>
        /// <returns>true on success; false otherwise</returns>
        private bool deleteWdMNotIn(Collection<string> dwgIndices)
        {
            // Removes WD_M rows of every drawing outside the kept list.
            Collection<Tuple<string, string, CompareOperator>> whereValues = new Collection<Tuple<string, string, CompareOperator>>();

            whereValues.Add(Tuple.Create<string, string, CompareOperator>("DWGIX", getCommaSeparatedWhereVals(dwgIndices), CompareOperator.NotIn));
            string whereStr = QueryBuilder.BuildQueryWhereExpression(null, whereValues, WhereUnionOp.And);

            if (string.IsNullOrWhiteSpace(whereStr))
            {
                return false;
            }

            string queryStr = QueryBuilder.BuildDeleteQuery("WD_M", whereStr);
            return mData.executeNonQuery(queryStr);
        }

        /// <summary>
        /// Deletes all records in FILETiME for the specified drawing index.
        /// </summary>
        /// <param name="dwgIndex">drawing index</param>
        /// <returns>true on success; false otherwise</returns>
        private bool deleteFileTime(int dwgIndex)
        {
            // Removes the drawing's FILETIME row, including its stamps and the columns written by
            // setDrawingPropertiesToFileTime.
            Collection<Tuple<string, string, CompareOperator>> whereValues = new Collection<Tuple<string, string, CompareOperator>>();

            whereValues.Add(Tuple.Create<string, string, CompareOperator>("DWGIX", dwgIndex.ToString(), CompareOperator.Equal));
            string whereStr = QueryBuilder.BuildQueryWhereExpression(null, whereValues, WhereUnionOp.And);

            if (string.IsNullOrWhiteSpace(whereStr))
            {
                return false;
            }

            string queryStr = QueryBuilder.BuildDeleteQuery("FILETIME", whereStr);
            return mData.executeNonQuery(queryStr);
        }

        /// <summary>
        /// Deletes all records in FILETiME for the excluding the specified drawing indices.
        /// </summary>
        /// <param name="dwgIndices">comma separated string of drawing indices</param>
        /// <returns>true on success; false otherwise</returns>
        private bool deleteFileTimeNotIn(Collection<string> dwgIndices)
        {
            // Removes FILETIME rows of every drawing outside the kept list.
            Collection<Tuple<string, string, CompareOperator>> whereValues = new Collection<Tuple<string, string, CompareOperator>>();

            whereValues.Add(Tuple.Create<string, string, CompareOperator>("DWGIX", getCommaSeparatedWhereVals(dwgIndices), CompareOperator.NotIn));
            string whereStr = QueryBuilder.BuildQueryWhereExpression(null, whereValues, WhereUnionOp.And);

            if (string.IsNullOrWhiteSpace(whereStr))
            {
                return false;
            }

            string queryStr = QueryBuilder.BuildDeleteQuery("FILETIME", whereStr);
            return mData.executeNonQuery(queryStr);
        }

        /// <summary>
        /// Deletes all records in WIREFRM2_S for the specified drawing index.
        /// </summary>
        /// <param name="dwgIndex">drawing index</param>
        /// <returns>true on success; false otherwise</returns>
        private bool deleteWireFRM2_S(int dwgIndex)
        {
            // Removes WIREFRM2_S rows keyed by this drawing index.
            Collection<Tuple<string, string, CompareOperator>> whereValues = new Collection<Tuple<string, string, CompareOperator>>();

            whereValues.Add(Tuple.Create<string, string, CompareOperator>("DWGIX", dwgIndex.ToString(), CompareOperator.Equal));
            string whereStr = QueryBuilder.BuildQueryWhereExpression(null, whereValues, WhereUnionOp.And);

            if (string.IsNullOrWhiteSpace(whereStr))
            {
                return false;
            }

            string queryStr = QueryBuilder.BuildDeleteQuery("WIREFRM2_S", whereStr);
            return mData.executeNonQuery(queryStr);
        }

        /// <summary>
        /// Deletes all records in WIREFRM2_S for the excluding the specified drawing indices.
        /// </summary>
        /// <param name="dwgIndices">comma separated string of drawing indices</param>
        /// <returns>true on success; false otherwise</returns>
        private bool deleteWireFRM2_SNotIn(Collection<string> dwgIndices)
        {
            // Removes WIREFRM2_S rows of every drawing outside the kept list.
            Collection<Tuple<string, string, CompareOperator>> whereValues = new Collection<Tuple<string, string, CompareOperator>>();

            whereValues.Add(Tuple.Create<string, string, CompareOperator>("DWGIX", getCommaSeparatedWhereVals(dwgIndices), CompareOperator.NotIn));
            string whereStr = QueryBuilder.BuildQueryWhereExpression(null, whereValues, WhereUnionOp.And);

            if (string.IsNullOrWhiteSpace(whereStr))
            {
                return false;
            }

            string queryStr = QueryBuilder.BuildDeleteQuery("WIREFRM2_S", whereStr);
            return mData.executeNonQuery(queryStr);
        }

        /// <summary>
        /// Deletes all records in WNETLST for the specified drawing index.
        /// </summary>
        /// <param name="dwgIndex">drawing index</param>
        /// <returns>true on success; false otherwise</returns>
        private bool deleteWNETLST(int dwgIndex)
        {
            // Removes WNETLST rows keyed by this drawing index.
            Collection<Tuple<string, string, CompareOperator>> whereValues = new Collection<Tuple<string, string, CompareOperator>>();

            whereValues.Add(Tuple.Create<string, string, CompareOperator>("DWGIX", dwgIndex.ToString(), CompareOperator.Equal));
            string whereStr = QueryBuilder.BuildQueryWhereExpression(null, whereValues, WhereUnionOp.And);

            if (string.IsNullOrWhiteSpace(whereStr))
            {
                return false;
            }

            string queryStr = QueryBuilder.BuildDeleteQuery("WNETLST", whereStr);
            return mData.executeNonQuery(queryStr);
        }

        /// <summary>
        /// Deletes all records in WNETLST for the excluding the specified drawing indices.
        /// </summary>
        /// <param name="dwgIndices">comma separated string of drawing indices</param>
        /// <returns>true on success; false otherwise</returns>
        private bool deleteWNETLSTNotIn(Collection<string> dwgIndices)
        {
            // Removes WNETLST rows of every drawing outside the kept list.
            Collection<Tuple<string, string, CompareOperator>> whereValues = new Collection<Tuple<string, string, CompareOperator>>();

            whereValues.Add(Tuple.Create<string, string, CompareOperator>("DWGIX", getCommaSeparatedWhereVals(dwgIndices), CompareOperator.NotIn));
            string whereStr = QueryBuilder.BuildQueryWhereExpression(null, whereValues, WhereUnionOp.And);

            if (string.IsNullOrWhiteSpace(whereStr))
            {
                return false;
            }

            string queryStr = QueryBuilder.BuildDeleteQuery("WNETLST", whereStr);
            return mData.executeNonQuery(queryStr);
        }

        /// <summary>
        /// Deletes all records in WFRM2ALL for the specified drawing index.
        /// </summary>
        /// <param name="dwgIndex">drawing index</param>
        /// <returns>true on success; false otherwise</returns>
        private bool deleteWFRM2ALL(int dwgIndex)
        {
            // A connection row is removed when either endpoint lies on this drawing, because the
            // two conditions are joined with OR.
            Collection<Tuple<string, string, CompareOperator>> whereValues = new Collection<Tuple<string, string, CompareOperator>>();

            whereValues.Add(Tuple.Create<string, string, CompareOperator>("DWGIX1", dwgIndex.ToString(), CompareOperator.Equal));
            whereValues.Add(Tuple.Create<string, string, CompareOperator>("DWGIX2", dwgIndex.ToString(), CompareOperator.Equal));
            string whereStr = QueryBuilder.BuildQueryWhereExpression(null, whereValues, WhereUnionOp.Or);

            if (string.IsNullOrWhiteSpace(whereStr))
            {
                return false;
            }

            string queryStr = QueryBuilder.BuildDeleteQuery("WFRM2ALL", whereStr);
            return mData.executeNonQuery(queryStr);
        }

        /// <summary>
        /// Deletes all records in WFRM2ALL for the excluding the specified drawing indices.
        /// </summary>
        /// <param name="dwgIndices">comma separated string of drawing indices</param>
        /// <returns>true on success; false otherwise</returns>
        private bool deleteWFRM2ALLNotIn(Collection<string> dwgIndices)
        {
            Collection<Tuple<string, string, CompareOperator>> whereValues = new Collection<Tuple<string, string, CompareOperator>>();

            // A row is removed when either endpoint is outside the kept list. Example: keeping 3
            // and 4, a row from 3 to 7 is removed and a row from 3 to 4 stays.
            whereValues.Add(Tuple.Create<string, string, CompareOperator>("DWGIX1", getCommaSeparatedWhereVals(dwgIndices), CompareOperator.NotIn));
            whereValues.Add(Tuple.Create<string, string, CompareOperator>("DWGIX2", getCommaSeparatedWhereVals(dwgIndices), CompareOperator.NotIn));
            string whereStr = QueryBuilder.BuildQueryWhereExpression(null, whereValues, WhereUnionOp.Or);

            if (string.IsNullOrWhiteSpace(whereStr))
            {
                return false;
            }

            string queryStr = QueryBuilder.BuildDeleteQuery("WFRM2ALL", whereStr);
            return mData.executeNonQuery(queryStr);
        }
        #endregion

        
    }
    #endregion
}
