/*
 * Looks up mechatronics data for a drawing entity identified by drawing and handle. It opens a
 * project store from the client database and the catalog files, then tries component occurrences
 * first and falls back to terminal occurrences. Each lookup converts the related occurrences into
 * an OrderedDictionary keyed by document name and picks the item matching the handle. Panel-side
 * occurrences are converted separately, so a result pairs a schematic item with an optional panel
 * item. Connector components skip the panel pairing and yield one result per connector item.
 */
using System;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Autodesk.Electrical.Database;
using Autodesk.ACE.LispUtil;
using Autodesk.Mechatronics.Core;
using client = Autodesk.Electrical.Mechatronics.ClientGlobalData;
using AceMgdUtils;

namespace Autodesk.Electrical.Mechatronics
{
    internal class LinkHelper
    {
        #region Link Related Methods
        /// <summary>
        /// Fixes the type argument to Component and returns whatever the generic overload returns.
        /// </summary>
        public static bool FindComponent(string dwg, string handle, out Collection<FinderData> compDataResults)
        {
            return FindComponent<Autodesk.Mechatronics.Core.Component>(dwg, handle, out compDataResults);
        }
        /// <summary>
        /// Flattens each result to its first item (the one passed first to FinderData), so panel
        /// items are dropped. compData stays null when the inner call yields no collection. Null
        /// entries are skipped, so the collection can be empty even when true is returned.
        /// </summary>
        public static bool FindComponent(string dwg, string handle, out Collection<FinderDataItem> compData)
        {
            compData = null;
            Collection<FinderData> compDataResults = null;
            bool findResult = FindComponent(dwg, handle, out compDataResults);
            if (compDataResults != null)
            {
                compData = new Collection<FinderDataItem>();
                foreach (FinderData data in compDataResults)
                {
                    if (data != null && data.CompData != null)
                    {
                        compData.Add(data.CompData);
                    }
                }
            }
            return findResult;
        }

        /// <summary>
        /// The catalog and alternate catalog paths are read before the store is created. The helper
        /// is disposed by the using block on every return path, and false is returned when it or
        /// its store could not be created.
        /// </summary>
        public static bool FindComponent<T>(string dwg, string handle, out Collection<FinderData> compDataResults) where T : Autodesk.Mechatronics.Core.Component
        {
            compDataResults = null;
            bool findResult = false;
            string catalogFile = LispUtil.getCatalogFile();
            string altCatalogFile = ProjectUtil.GetAltCatalogFile();
            using (ProjectStoreHelper helper = ProjectStoreHelper.CreateInstance(client.GetInstance().GetClientFullDbPath(), catalogFile, altCatalogFile))
            {
                if (helper == null || helper.ProjectStore == null)
                {
                    return false;
                }
                // Set before either lookup, so the component query and the terminal fallback both
                // run in this mode.
                helper.ProjectStore.OpMode = ProjectStoreOpMode.MultiBOM;
                findResult = FindComponentData(helper.ProjectStore, dwg, handle, out compDataResults);
                // The terminal lookup runs only when the component lookup fails, for example when
                // the handle has no related component occurrences or their conversion fails.
                if (!findResult)
                {
                    findResult = FindTerminalData(helper.ProjectStore, dwg, handle, out compDataResults);
                }
            }
            return findResult;
        }

        #endregion

        #region Helper

        /// <summary>
        /// Returns false only when no occurrences are found or conversion fails. After a successful
        /// conversion it returns true even if the chosen items are null.
        /// </summary>
        private static bool FindComponentData(ProjectStore projStore, string dwg, string handle, out Collection<FinderData> compDataResults)
        {
            compDataResults = null;
            FinderDataItem panelCompData = null;
            FinderDataItem devBoardCompData = null;

            // get the associated componentOccs
            Collection<ComponentOcc> cOccs = projStore.getRelatedComponentOccs(OccType.LogCompInstance, new OccID(dwg, handle, -1), true, true, DsToMtDataConverter.ComponentProperties);
            // An empty set means the handle is not a component. Returning false here lets the
            // caller fall back to terminals.
            if (cOccs.Count == 0)
            {
                return false;
            }
            OrderedDictionary revMtData = null;
            // The converter is built from every occurrence, but the first occurrence's Tag drives
            // Convert. The dictionary helpers below read a result only when it has exactly one
            // document entry.
            var converter = DsToMtDataConverterFactory.CreateCvt<ComponentOcc>(cOccs, null, "");
            if (converter == null || !converter.Convert(cOccs[0].Tag, cOccs, ref revMtData))
            {
                return false;
            }
            // if is connector, return the connector unpackage cache directly
            if (HasConnectorCompDataFromDic(revMtData))
            {
                // Each connector item becomes a FinderData with no panel item. If this returns
                // null, the results stay null even though the method returns true.
                var connectorData = GetConnectorCompDataFromDic(revMtData);
                if (connectorData != null)
                {
                    foreach (var cd in connectorData)
                    {
                        if (compDataResults == null)
                        {
                            compDataResults = new Collection<FinderData>();
                        }
                        compDataResults.Add(new FinderData(cd, null));
                    }
                }
            }
            else
            {
                // get mtdata from revMt
                devBoardCompData = GetCompDataFromDic<ComponentData>(revMtData, handle);

                // get panelcomponent related component occ
                Collection<ComponentOcc> panelOccs = new Collection<ComponentOcc>();
                // Panel instances are selected from the same related set so they can be converted
                // separately.
                foreach (ComponentOcc cOcc in cOccs)
                {
                    if (cOcc.OccurrenceType == OccType.PanelCompInstance)
                    {
                        panelOccs.Add(cOcc);
                    }
                }
                // convert panelcomponent related occs
                if (panelOccs.Count > 0)
                {
                    // Cleared so ConvertToPanel fills a fresh dictionary instead of the schematic
                    // one.
                    revMtData = null;
                    if (converter.ConvertToPanel(panelOccs, ref revMtData))
                    {
                        // panelCompData stays null when panel conversion fails.
                        panelCompData = GetCompDataFromDic<ComponentData>(revMtData, handle);
                    }
                }
                // The non-connector path always produces exactly one entry, and either item in it
                // may be null.
                compDataResults = new Collection<FinderData>();
                compDataResults.Add(new FinderData(devBoardCompData, panelCompData));
            }
            return true;
        }
        /// <summary>
        /// Mirrors FindComponentData for terminals: it gathers occurrences of the same terminal and
        /// treats TerminalDiagram occurrences as the panel side. Each found item is rebuilt from
        /// its DocName and Data.
        /// </summary>
        private static bool FindTerminalData(ProjectStore projStore, string dwg, string handle, out Collection<FinderData> compDataResults)
        {
            compDataResults = null;
            FinderDataItem panelCompData = null;
            FinderDataItem devBoardCompData = null;

            // get the associated componentOccs
            Collection<TerminalOcc> cOccs = projStore.getTerminalOccsForSameTerminal(OccType.Terminal, new OccID(dwg, handle, -1), DsToMtDataConverter.ComponentProperties);
            if (cOccs.Count == 0)
            {
                return false;
            }
            OrderedDictionary revMtData = null;
            var converter = DsToMtDataConverterFactory.CreateCvt<TerminalOcc>(cOccs, null, "");
            if (converter == null || !converter.Convert<TerminalOcc, TerminalData>(cOccs[0].Tag, cOccs, ref revMtData))
            {
                return false;
            }
            // get mtdata from revMt
            var devData = GetCompDataFromDic<TerminalData>(revMtData, handle);
            if (devData != null)
            {
                devBoardCompData = new FinderDataItem(devData.DocName, devData.Data);
            }

            // get panelcomponent related component occ
            Collection<TerminalOcc> panelOccs = new Collection<TerminalOcc>();
            foreach (TerminalOcc cOcc in cOccs)
            {
                if (cOcc.OccurrenceType == OccType.TerminalDiagram)
                {
                    panelOccs.Add(cOcc);
                }
            }
            // convert panelcomponent related occs
            if (panelOccs.Count > 0)
            {
                revMtData = null;
                if (converter.ConvertToPanel<TerminalOcc, TerminalData>(panelOccs, ref revMtData))
                {
                    var panelData = GetCompDataFromDic<TerminalData>(revMtData, handle);
                    if (panelData != null)
                    {
                        panelCompData = new FinderDataItem(panelData.DocName, panelData.Data);
                    }
                }
            }
            compDataResults = new Collection<FinderData>();
            compDataResults.Add(new FinderData(devBoardCompData, panelCompData));
            return true;
        }

        /// <summary>
        /// True only when the dictionary has exactly one entry, its value is a
        /// Collection&lt;ComponentData&gt;, and at least one element is exactly ConnectorCompData.
        /// Subclasses do not count, and several drawing entries give false.
        /// </summary>
        private static bool HasConnectorCompDataFromDic(OrderedDictionary mtCompDataGrpByDwgName)
        {
            if (mtCompDataGrpByDwgName != null && mtCompDataGrpByDwgName.Count == 1)
            {
                System.Collections.IDictionaryEnumerator enumerator = mtCompDataGrpByDwgName.GetEnumerator();
                // The MoveNext result needs no check because Count is exactly 1.
                enumerator.MoveNext();
                var cpDataCol = enumerator.Value as Collection<ComponentData>;
                if (cpDataCol != null && cpDataCol.Count > 0)
                {
                    foreach (ComponentData cpData in cpDataCol)
                    {
                        if (cpData.GetType() == typeof(ConnectorCompData))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Repeats the single-entry checks. Every connector item is tagged with that entry's key as
        /// its document name, and non-connector items in the same collection are skipped.
        /// </summary>
        private static Collection<FinderDataItem> GetConnectorCompDataFromDic(OrderedDictionary mtCompDataGrpByDwgName)
        {
            Collection<FinderDataItem> result = null;
            if (HasConnectorCompDataFromDic(mtCompDataGrpByDwgName) && 
                mtCompDataGrpByDwgName != null && mtCompDataGrpByDwgName.Count == 1)
            {
                System.Collections.IDictionaryEnumerator enumerator = mtCompDataGrpByDwgName.GetEnumerator();
                enumerator.MoveNext();
                var cpDataCol = enumerator.Value as Collection<ComponentData>;
                string docName = enumerator.Key as string;
                if (cpDataCol != null && cpDataCol.Count > 0)
                {
                    foreach (ComponentData cpData in cpDataCol)
                    {
                        if (cpData.GetType() == typeof(ConnectorCompData))
                        {
                            if (result == null)
                            {
                                result = new Collection<FinderDataItem>();
                            }
                            result.Add(new FinderDataItem(docName, cpData));
                        }
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Returns null unless there is exactly one entry whose runtime value is exactly
        /// Collection&lt;T&gt;; a Collection&lt;ComponentData&gt; does not match
        /// Collection&lt;TerminalData&gt;. Otherwise the first item whose handle equals the
        /// converted handle wins. If none matches, the first item is used, so three unmatched items
        /// yield item 0.
        /// </summary>
        private static FinderDataItem GetCompDataFromDic<T>(OrderedDictionary mtCompDataGrpByDwgName, string handle) where T : ComponentData
        {
            FinderDataItem result = null;
            if (mtCompDataGrpByDwgName != null && mtCompDataGrpByDwgName.Count == 1)
            {
                System.Collections.IDictionaryEnumerator enumerator = mtCompDataGrpByDwgName.GetEnumerator();
                enumerator.MoveNext();
                var cpDataCol = enumerator.Value as Collection<T>;
                string docName = enumerator.Key as string;
                if (cpDataCol != null && cpDataCol.Count > 0)
                {
                    foreach (var cpData in cpDataCol)
                    {
                        // The string handle is converted with ToHexEntityHandle so it compares in
                        // the same form as DocHdl.Handle.
                        if (cpData.DocHdl.Handle == OccID.ToHexEntityHandle(handle))
                        {
                            result = new FinderDataItem(docName, cpData);
                            break;
                        }
                    }
                    if (result == null)
                    {
                        result = new FinderDataItem(docName, cpDataCol[0]);
                    }
                }
            }
            return result;
        }
        #endregion
    }
}
