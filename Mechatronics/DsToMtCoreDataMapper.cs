/*
 * Converts an electrical project database into Mechatronics drawing and connection data in one run
 * driven by UpdateMtDataStore. The run opens a ProjectStore and creates a fresh MtDataCacheHelper.
 * It then prepares drawings: it reads drawing properties and component occurrences, hands each
 * occurrence group to a converter built with that shared cache, and wraps the results per drawing
 * path. Connections are prepared after drawings because their endpoints and cables are resolved
 * through cache entries that the converters added. Afterwards the cache is dropped, the store is
 * disconnected, and the results are published. OnCheckCancel is raised between items so
 * subscribers can react during long loops.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Autodesk.Mechatronics.Core;
using Autodesk.Electrical.Database;
using ComponentData = Autodesk.Mechatronics.Core.ComponentData;
using DrawingData = Autodesk.Mechatronics.Core.DrawingData;
using SAxisType = Autodesk.Electrical.Database.AxisType;
using SCenterlineType = Autodesk.Electrical.Database.CenterlineType;
using SConduitType = Autodesk.Electrical.Database.ConduitType;
using SPinView = Autodesk.Electrical.Database.PinView;
using SPowerRail = Autodesk.Electrical.Database.PowerRail;
using XPoint = Autodesk.Electrical.Database.XPoint;
using DPoint = Autodesk.Mechatronics.Core.DPoint;

namespace Autodesk.Electrical.Mechatronics {    
    /// <summary>
    /// One instance holds the settings and results of a conversion; set the catalog paths before
    /// calling UpdateMtDataStore.
    /// </summary>
    internal class DsToMtCoreDataMapper {
        #region private inner class...

        /// <summary>
        /// Keeps a drawing together with its installation and location codes, so drawing data can
        /// be built from a single lookup keyed by drawing path.
        /// </summary>
        private class DrawingProperties {
            public DrawingProperties(Drawing dg, InstallationLocation il) {
                Drawing = dg;
                InstallationLocation = il;
            }

            public Drawing Drawing {
                get;
                private set;
            }

            public InstallationLocation InstallationLocation {
                get;
                private set;
            }
        }

        #endregion

        #region private vars...

        /// <summary>
        /// Project database path; when it is empty, UpdateMtDataStore returns false without opening
        /// anything.
        /// </summary>
        private string _dbPath = string.Empty;
        private string _catalogDbPath = string.Empty;
        private string _altcatalogDbPath = string.Empty;

        /// <summary>
        /// Set only while UpdateMtDataStore runs; both Prepare methods dereference it, so they must
        /// not be called outside that window.
        /// </summary>
        private MtDataCacheHelper _mtCacheHelper;

        #endregion

        #region public vars...
        /// <summary>
        /// Both sets start empty and are replaced only when a run produces a non-null result, so a
        /// step that yields nothing leaves the previous set in place.
        /// </summary>
        public Collection<DrawingData> DrawingDataSet = new Collection<DrawingData>();
        public Collection<ConnectionData> ConnectionDataSet = new Collection<ConnectionData>();
        #endregion

        #region constructor...

        public DsToMtCoreDataMapper(string dbPath) {
            _dbPath = dbPath;
        }

        #endregion

        #region public fields...
        /// <summary>
        /// Used for the category evaluator and also passed to every converter the factory creates.
        /// </summary>
        public string CatalogDbPath {
            get {
                return _catalogDbPath;
            }
            set {
                _catalogDbPath = value;
            }
        }

        /// <summary>
        /// Used only to initialise the category evaluator.
        /// </summary>
        public string AltCatalogDbPath {
            get {
                return _altcatalogDbPath;
            }
            set {
                _altcatalogDbPath = value;
            }
        }
        #endregion

        #region public methods...

        /// <summary>
        /// Updates the Mechatronics data store
        /// </summary>
        /// <returns>true if successful, else false</returns>
        public bool UpdateMtDataStore() {
            if(string.IsNullOrEmpty(_dbPath))
                return false;

            ProjectStore projStore = new ProjectStore(_dbPath);
            // The category evaluator is initialised with both catalog paths before connecting, so
            // it is ready before any occurrence is read.
            projStore.initCategoryEvaluator(_catalogDbPath, _altcatalogDbPath);
            if(projStore.connect()) {
                System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
                sw.Start();

                //Step 1. Read all ds comp data into AdMtCore
                bool retStep1 = true;
                // A new cache per run; the drawing step fills it and the connection step reads
                // from it, so this order must hold.
                _mtCacheHelper = new MtDataCacheHelper();
                Collection<DrawingData> mtDwgData = null;
                if(!PrepareDrawingData(projStore, ref mtDwgData)) {
                    retStep1 = false;
                }
                Collection<ConnectionData> mtConnData = null;
                // The connection step runs even when the drawing step failed; retStep1 is false if
                // either step failed.
                if(!PrepareConnectionData(projStore, ref mtConnData)) {
                    retStep1 = false;
                }

                sw.Stop();
                TimeSpan ts = sw.Elapsed;
                string elapsedTime = String.Format("{0:00}:{1:00}:{2:00}.{3:00}", ts.Hours, ts.Minutes, ts.Seconds, ts.Milliseconds / 10);

                // The cache is released and the store disconnected before the results are
                // published; the cancel check then gets one last chance before the public sets
                // change.
                _mtCacheHelper = null;
                projStore.disconnect();
                CheckCancelToken();
                // When the drawing step aborts early, mtDwgData stays null and the old
                // DrawingDataSet is kept.
                if(mtDwgData != null)
                    DrawingDataSet = mtDwgData;
                if(mtConnData != null)
                    ConnectionDataSet = mtConnData;
                return retStep1;
            }
            // A failed connect returns false and changes nothing.
            return false;
        }
        
        /// <summary>
        /// Removes the drawings from the host application
        /// </summary>
        /// <param name="application">an application instance</param>
        /// <param name="dwgs">mtDrawings to remove</param>
        /// <returns>true if successful, else false</returns>
        public static bool RemoveDrawings(Autodesk.Mechatronics.Core.Application application, Collection<string> dwgs) {
            // Returns false and does nothing when either argument is null.
            if(application != null && dwgs != null) {
                application.RemoveDocuments(dwgs);
                return true;
            }
            return false;
        }
        #endregion

        #region event handler logic...

        /// <summary>
        /// Raised once per drawing, component group and connection, and once after disconnecting.
        /// </summary>
        public event EventHandler<System.EventArgs> OnCheckCancel;

        private void CheckCancelToken() {
            // Without subscribers the check does nothing.
            if(OnCheckCancel != null)
                OnCheckCancel(this, System.EventArgs.Empty);
        }
        #endregion

        #region private methods...

        /// <summary>
        /// Prepare drawing data
        /// </summary>
        /// <param name="projStore">a project store instance</param>
        /// <param name="mtDwgData">a collection of drawing data instances to be filled</param>
        /// <returns>true if successful, else false</returns>
        private bool PrepareDrawingData(ProjectStore projStore, ref Collection<DrawingData> mtDwgData) {
            InstallationLocation install = new InstallationLocation();
            if(projStore != null) {
                Collection<Drawing> dwgs = projStore.getAllDrawings();
                if(dwgs != null && dwgs.Count > 0) {
                    // Maps each drawing path to its DrawingProperties in the order getAllDrawings
                    // returns them; it also stops a repeated path from being read twice.
                    OrderedDictionary dsCompDataGrpByDwgName = new OrderedDictionary();
                    // Passed by ref to getComponentOccs, which accumulates into it across
                    // drawings; the loop below reads its keys as ComponentTag and its values as
                    // occurrence collections, so it is grouped by component, not by drawing.
                    OrderedDictionary dsMTCompDataGrpByDwgName = null;
                    foreach(Drawing dg in dwgs) {
                        CheckCancelToken();
                        // Skips null drawings, drawings without a path, and later duplicates of a
                        // path already seen, so the first one wins.
                        if(dg != null && dg.ID != null && !string.IsNullOrEmpty(dg.ID.DrawingPath) && !dsCompDataGrpByDwgName.Contains(dg.ID.DrawingPath)) {
                            Collection<string> filterTags = new Collection<string>();
                            filterTags.Add("IEC_INST");
                            filterTags.Add("IEC_LOC");
                            // A new instance for each drawing, so no two DrawingProperties share
                            // one location object.
                            install = new InstallationLocation();
                            OrderedDictionary orderedDict = projStore.getDrawingProperties(dg.ID, filterTags);
                            if(orderedDict != null) {
                                string instCode = orderedDict["IEC_INST"] as string;
                                string locCode = orderedDict["IEC_LOC"] as string;
                                // Codes are copied only when both properties came back and at
                                // least one is non-empty. For example, "A" and "" are both copied,
                                // while "" and "" leave the defaults.
                                if(instCode != null && locCode != null) {
                                    if(!string.IsNullOrEmpty(instCode) || !string.IsNullOrEmpty(locCode)) {
                                        install.InstallationCode = instCode;
                                        install.LocationCode = locCode;
                                    }
                                }
                            }
                            dsCompDataGrpByDwgName[dg.ID.DrawingPath] = new DrawingProperties(dg,install);

                            //if comp data did not get converted properly..
                            if(!projStore.getComponentOccs(dg.ID, OccType.ALL_COMPONENTS, true, DsToMtDataConverter.ComponentProperties, ref dsMTCompDataGrpByDwgName)) {
                                return false;
                            }
                        }
                    }

                    // The converters fill this by ref, grouped by drawing path with ComponentData
                    // collections as values, as CreateMtDrawingData reads it.
                    OrderedDictionary mtCompDataGrpByDwgName = null;
                    // When no occurrences were returned, an empty dictionary gives an empty
                    // enumeration instead of a null dereference.
                    IDictionaryEnumerator ide = (dsMTCompDataGrpByDwgName ?? new OrderedDictionary()).GetEnumerator();
                    while(ide.MoveNext()) {
                        CheckCancelToken();
                        ComponentTag ctag = ide.Key as ComponentTag;
                        Collection<ComponentOcc> compOccs = ide.Value as Collection<ComponentOcc>;
                        if(ctag != null && compOccs != null && compOccs.Count > 0) {
                            // Only the first occurrence is checked for null; the factory chooses
                            // the converter from the whole collection.
                            ComponentOcc dCO = compOccs[0];
                            if(dCO == null)
                                continue;
                            DsToMtDataConverter Cvt = DsToMtDataConverterFactory.CreateCvt<ComponentOcc>(compOccs, _mtCacheHelper, CatalogDbPath);
                            // Any missing converter or failed conversion aborts the drawing step
                            // before any drawing data is built.
                            if(Cvt == null || !Cvt.Convert(ctag, compOccs, ref mtCompDataGrpByDwgName))
                            return false;
                        }
                    }

                    if(!CreateMtDrawingData(mtCompDataGrpByDwgName, dsCompDataGrpByDwgName, ref mtDwgData))
                        return false;
                }
                // Also returns true when the project has no drawings, leaving mtDwgData null.
                return true;
            }
            return false;
        }

        /// <summary>
        /// Create collection of MT drawing data
        /// </summary>
        /// <param name="dsMTCompDataGrpByDwgName">comp data set keyed on drawing name</param>
        /// <param name="dwgNameMap">map of drawing name and drawing properties</param>
        /// <param name="dwgDataCollection">a collection of drawing data structures</param>
        /// <returns>true if successful, else false</returns>
        private bool CreateMtDrawingData(OrderedDictionary dsMTCompDataGrpByDwgName,
                                         OrderedDictionary dwgNameMap,
                                         ref Collection<DrawingData> dwgDataCollection) {
            if(dwgNameMap != null) {
                // Records the paths already emitted, so that the second pass adds only drawings
                // that received no components.
                Collection<string> convertedDrQueue = new Collection<string>();
                if(dsMTCompDataGrpByDwgName != null) {
                    IDictionaryEnumerator ide = dsMTCompDataGrpByDwgName.GetEnumerator();
                    while(ide.MoveNext()) {
                        CheckCancelToken();
                        string dwgPath = ide.Key as string;
                        Collection<ComponentData> compDataCol = ide.Value as Collection<ComponentData>;
                        if(!string.IsNullOrEmpty(dwgPath) && compDataCol != null) {
                            // Component groups whose path is not a known drawing are dropped.
                            if(dwgNameMap.Contains(dwgPath)) {
                                DrawingData dData = CreateMtDrawingData(dwgNameMap[dwgPath] as DrawingProperties);
                                if(dData != null) {
                                    dData.Comps = compDataCol;
                                    if(dwgDataCollection == null) {
                                        dwgDataCollection = new Collection<DrawingData>();
                                    }
                                    dwgDataCollection.Add(dData);
                                    convertedDrQueue.Add(dwgPath);
                                }
                            }
                        }
                    }
                }

                // Drawings without converted components still get a DrawingData with no Comps
                // assigned. The output therefore lists drawings with components in converter order
                // first, then the rest in project order.
                IDictionaryEnumerator ide1 = dwgNameMap.GetEnumerator();
                while(ide1.MoveNext()) {
                    CheckCancelToken();
                    string dwgPath = ide1.Key as string;
                    if(!string.IsNullOrEmpty(dwgPath) && !convertedDrQueue.Contains(dwgPath)) {
                        DrawingData dData = CreateMtDrawingData(ide1.Value as DrawingProperties);
                        if(dData != null) {
                            if(dwgDataCollection == null) {
                                dwgDataCollection = new Collection<DrawingData>();
                            }
                            dwgDataCollection.Add(dData);
                        }
                    }
                }
            }
            // Always true; a null dwgNameMap simply leaves the collection untouched.
            return true;
        }

        /// <summary>
        /// Create MT drawing data
        /// </summary>
        /// <param name="dp">drawing properties</param>
        /// <returns>MT drawing data instance</returns>
        private DrawingData CreateMtDrawingData(DrawingProperties dp) {
            if(dp.Drawing != null) {
                DrawingData dwgData = new DrawingData();
                dwgData.SetAttributeValue(DrawingData.INDEX, dp.Drawing.Index);
                // NAME is the drawing index as text; for example, index 3 gives "3".
                dwgData.SetAttributeValue(DrawingData.NAME, dp.Drawing.Index.ToString());
                dwgData.SetAttributeValue(DrawingData.INSTALLATION, dp.InstallationLocation.InstallationCode);
                dwgData.SetAttributeValue(DrawingData.LOCATION, dp.InstallationLocation.LocationCode);

                return dwgData;
            }
            return null; 
        }

        /// <summary>
        /// Prepare connection data
        /// </summary>
        /// <param name="projStore">a project store instance</param>
        /// <param name="mtConnData">a collection of connection data instances to be filled</param>
        /// <returns>true if successful, else false</returns>
        private bool PrepareConnectionData(ProjectStore projStore, ref Collection<ConnectionData> mtConnData) {
            if(projStore != null) {
                // Asks the store for these extra connection attributes; the other attributes below
                // are read from the same attribute set.
                Collection<string> miscAttrTags = new Collection<string>();
                miscAttrTags.Add("WIRENO");
                miscAttrTags.Add("CBL_WCLR");
                Collection<CompOccConn> compOccCons = null;
                // If compOccCons stays null, no connections are produced, the method still returns
                // true and mtConnData stays null.
                projStore.getComponentOccConns(miscAttrTags, ref compOccCons);
                if(compOccCons != null) {
                    foreach(CompOccConn coConn in compOccCons) {
                        CheckCancelToken();
                        if(coConn != null) {
                            // Resolves an endpoint to cached component and pin data through the
                            // drawing index and hex handle of both. Incomplete endpoints give
                            // null. A pin that is not found also clears the component, so an
                            // endpoint never names a component without its pin.
                            Func<CompOccConnPt, ConnectionPtData> getConnPtDataFromCompOccConnPt
                                = new Func<CompOccConnPt, ConnectionPtData>((connPt) => {
                                    if(connPt != null && connPt.CompOccId != null && connPt.PinOccId != null) {
                                        DocHdlData dh_comp = new DocHdlData(connPt.CompOccId.DrawingIndex,
                                                                            connPt.CompOccId.HexEntityHandle
                                                                            );
                                        DocHdlData dh_pin = new DocHdlData(connPt.PinOccId.DrawingIndex,
                                                                           connPt.PinOccId.HexEntityHandle
                                                                           );
                                        ComponentData comp;
                                        ComponentPinData pin = _mtCacheHelper.GetCachedCompPinData(
                                            dh_comp, dh_pin, connPt.Name, connPt.Description, out comp
                                            );
                                        if(pin == null)
                                            comp = null;
                                        return new ConnectionPtData(comp, pin);
                                    }
                                    return null;
                                });
                            ConnectionPtData cptAtStart = getConnPtDataFromCompOccConnPt(coConn.ConnPtAtStart);
                            ConnectionPtData cptAtEnd = getConnPtDataFromCompOccConnPt(coConn.ConnPtAtEnd);
                            // The connection is created even when one or both endpoints resolved
                            // to null.
                            ConnectionData connData = new ConnectionData(cptAtStart, cptAtEnd);

                            string attrWireNo = coConn.Attributes["WIRENO"] as string;
                            string attrWireColor = coConn.Attributes["WIRECOLOR"] as string;
                            string attrWireGauge = coConn.Attributes["WIRESIZE"] as string;
                            string attrWireCatalogNumber = coConn.Attributes["WLAY1"] as string;
                            string attrCableColor = coConn.Attributes["CBL_WCLR"] as string;

                            string attrCableName = string.Empty, attrCableInst = string.Empty, attrCableLoc = string.Empty;
                            if(coConn.CableOccId != null) {
                                int idnx = coConn.CableOccId.DrawingIndex;
                                string eHandle = coConn.CableOccId.EntityHandle;
                                // The cable is looked up only for a non-empty handle on a positive
                                // drawing index; for example, index 0 skips the lookup.
                                if(!string.IsNullOrEmpty(eHandle) && idnx > 0) {
                                    // The handle is converted to hex form so that it matches the
                                    // keys used for component and pin lookups.
                                    DocHdlData dh_cbl = new DocHdlData(idnx, OccID.ToHexEntityHandle(eHandle));
                                    ComponentData dso_cbl = _mtCacheHelper.GetCachedCompData(dh_cbl) as ComponentData;
                                    // An exact type match is required, so subclasses of CableData
                                    // do not supply cable attributes.
                                    if(dso_cbl != null && dso_cbl.GetType() == typeof(CableData)) {
                                        attrCableName = dso_cbl.GetAttributeValue(ComponentData.NAME) as string;
                                        attrCableInst = dso_cbl.GetAttributeValue(ComponentData.INSTCODE) as string;
                                        attrCableLoc = dso_cbl.GetAttributeValue(ComponentData.LOCCODE) as string;
                                    }
                                }
                            }

                            // Only non-empty values are set, so a missing attribute leaves the
                            // connection attribute unset rather than empty.
                            if(!string.IsNullOrEmpty(attrWireNo))
                                connData.SetAttributeValue(ConnectionData.WIRENO, attrWireNo);
                            if(!string.IsNullOrEmpty(attrWireColor))
                                connData.SetAttributeValue(ConnectionData.COLOR, attrWireColor);
                            if(!string.IsNullOrEmpty(attrWireGauge))
                                connData.SetAttributeValue(ConnectionData.GAUGE, attrWireGauge);
                            if(!string.IsNullOrEmpty(attrWireCatalogNumber))
                                connData.SetAttributeValue(ConnectionData.CATALOGNUM, attrWireCatalogNumber);

                            if(!string.IsNullOrEmpty(attrCableName))
                                connData.SetAttributeValue(ConnectionData.CABLE, attrCableName);
                            if(!string.IsNullOrEmpty(attrCableInst))
                                connData.SetAttributeValue(ConnectionData.CABLEINST, attrCableInst);
                            if(!string.IsNullOrEmpty(attrCableLoc))
                                connData.SetAttributeValue(ConnectionData.CABLELOC, attrCableLoc);
                            if(!string.IsNullOrEmpty(attrCableColor))
                                connData.SetAttributeValue(ConnectionData.CABLECOLOR, attrCableColor);

                            // Created lazily, so a project without connections leaves mtConnData
                            // null.
                            if(mtConnData == null) {
                                mtConnData = new Collection<ConnectionData>();
                            }
                            mtConnData.Add(connData);
                        }
                    }
                }
                return true;
            }
            return false;
        }

        #endregion
    }
}
