/*
 * Keeps an in-memory cache of mechatronics component data keyed by document index plus handle.
 * CacheCompData routes each item by type into one of four ordered maps. Each item is stored under
 * its own handle and under the handles of its occurrences, and pins of regular components are also
 * indexed per pin handle. GetCachedCompData checks the regular, terminal and connector maps in
 * that order. GetCachedCompPinData builds terminal and connector pins on demand but reads regular
 * pins from the pin map. Clear empties all four maps together.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Collections.ObjectModel;
using Autodesk.Mechatronics.Core;
using Autodesk.Electrical.Database;

namespace Autodesk.Electrical.Mechatronics
{
    internal class MtDataCacheHelper
    {
        #region Methods
        /// <summary>
        /// Returns false only when compData or its DocHdl is null or invalid; a null or empty
        /// occurrence list is accepted. Terminal types are tested before connectors. Regular and
        /// terminal entries overwrite earlier data for the same handle.
        /// </summary>
        public bool CacheCompData(ComponentData compData, Collection<ComponentOcc> compOccs)
        {
            if (compData != null && compData.DocHdl != null && compData.DocHdl.IsValid())
            {
                DocHdlData compDataHdl = new DocHdlData(compData.DocHdl.DocIndex, compData.DocHdl.Handle);

                if (IsTerminalType(compData))
                {
                    _termHdlToTermData[compDataHdl] = compData;
                    CacheCompOccs(compData, _termHdlToTermData, compOccs);
                }
                else if (IsConnectorType(compData))
                {
                    // The OrderedDictionary indexer returns null for a missing key, so the first
                    // connector for a handle starts a new list. Later calls append, so one handle
                    // can hold several connector items.
                    Collection<ComponentData> connCol = _compHdlToConnectorData[compDataHdl] as Collection<ComponentData>;
                    if (connCol == null)
                    {
                        connCol = new Collection<ComponentData>();
                    }
                    connCol.Add(compData);
                    // Reassigning stores a newly created list and is harmless when the list
                    // already existed.
                    _compHdlToConnectorData[compDataHdl] = connCol;
                    CacheConnectorCompOccs(compData, _compHdlToConnectorData, compOccs);
                }
                else
                {
                    _compHdlToCompData[compDataHdl] = compData;
                    CacheCompOccs(compData, _compHdlToCompData, compOccs);
                    CachePinData(compData);
                }
                return true;
            }
            return false;
        }
        /// <summary>
        /// Get cached components.
        /// </summary>
        /// <returns>ComponentData or a list of connector data components(not combine in one, connector may appear several times for combining different subclass of this connector)</returns>
        public object GetCachedCompData(DocHdlData compDocHdl)
        {
            // A null handle returns null. Callers must test whether the result is a ComponentData
            // or a Collection<ComponentData>. If a handle sat in more than one map, the regular
            // map would win.
            if (compDocHdl != null)
            {
                if (_compHdlToCompData.Contains(compDocHdl))
                {
                    return _compHdlToCompData[compDocHdl] as ComponentData;
                }
                if (_termHdlToTermData.Contains(compDocHdl))
                {
                    return _termHdlToTermData[compDocHdl] as ComponentData;
                }
                if (_compHdlToConnectorData.Contains(compDocHdl))
                {
                    return _compHdlToConnectorData[compDocHdl] as Collection<ComponentData>;
                }
            }
            return null;
        }
        /// <summary>
        /// Get cached component pin data, or null if not found; the owning component data is returned in compData.
        /// </summary>
        public ComponentPinData GetCachedCompPinData(DocHdlData compDataDocHdl, DocHdlData compPinDocHdl, string compPinName, string compPinDescription, out ComponentData compData)
        {
            // For a connector list, compData is set to each item in turn. If no item yields a pin,
            // the method returns null with compData left as the last item.
            compData = null;
            // for connector property components, there is different pindata in the same comppindoc
            // for the main component property there is not pindata
            object compDataResult = GetCachedCompData(compDataDocHdl);
            if (compDataResult != null)
            {
                // A list result can only come from the connector map, so each item is tried until
                // one holds the pin handle.
                if (compDataResult is ICollection<ComponentData>)
                {
                    Collection<ComponentData> cNpCol = compDataResult as Collection<ComponentData>;
                    foreach (var cp in cNpCol)
                    {
                        compData = cp;
                        if (compData != null && compPinDocHdl != null)
                        {
                            if (IsConnectorType(compData))
                            {
                                var ret = CreateConnectorPinData(compData as ConnectorCompData, compPinDocHdl);
                                if (ret != null)
                                {
                                    return ret;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Regular components get their pin by pin handle alone from the pin map filled
                    // by CachePinData.
                    compData = compDataResult as ComponentData;
                    if (compData != null && compPinDocHdl != null)
                    {
                        if (IsTerminalType(compData))
                        {
                            // Terminal pins are never cached; they are built each call from the
                            // terminal number and pin description.
                            return CreateTerminalPinData(compData as TerminalData, compPinDocHdl, compPinName, compPinDescription);
                        }
                        else
                        {
                            if (_pinHdlToPinData.Contains(compPinDocHdl))
                            {
                                return _pinHdlToPinData[compPinDocHdl] as ComponentPinData;
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// All four maps are cleared together, so none keeps entries that point at discarded data.
        /// </summary>
        public void Clear()
        {
            _compHdlToCompData.Clear();
            _pinHdlToPinData.Clear();
            _termHdlToTermData.Clear();
            _compHdlToConnectorData.Clear();
        }
        #endregion
        #region Helper Methods
        /// <summary>
        /// Skips occurrences with no ID, a drawing index of 0 or less, or a zero handle. A later
        /// occurrence with the same handle overwrites the earlier one. The result is always true.
        /// </summary>
        private bool CacheCompOccs(ComponentData compData, OrderedDictionary cache, Collection<ComponentOcc> cOccs)
        {
            if (cache != null && cOccs != null && cOccs.Count > 0)
            {
                foreach (ComponentOcc cOcc in cOccs)
                {
                    if (cOcc != null && cOcc.ID != null && cOcc.ID.DrawingIndex > 0 && cOcc.ID.HexEntityHandle != 0)
                    {
                        DocHdlData cOccHdl = new DocHdlData(cOcc.ID.DrawingIndex, cOcc.ID.HexEntityHandle);
                        cache[cOccHdl] = compData;
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Uses the same occurrence filter but appends to a list per occurrence handle without a
        /// duplicate check. Caching the same connector twice therefore adds it twice.
        /// </summary>
        private bool CacheConnectorCompOccs(ComponentData compData, OrderedDictionary cache, Collection<ComponentOcc> cOccs)
        {
            if (cache != null && cOccs != null && cOccs.Count > 0)
            {
                foreach (ComponentOcc cOcc in cOccs)
                {
                    if (cOcc != null && cOcc.ID != null && cOcc.ID.DrawingIndex > 0 && cOcc.ID.HexEntityHandle != 0)
                    {
                        DocHdlData cOccHdl = new DocHdlData(cOcc.ID.DrawingIndex, cOcc.ID.HexEntityHandle);
                        if (IsConnectorType(compData))
                        {
                            Collection<ComponentData> connCol = cache[cOccHdl] as Collection<ComponentData>;
                            if (connCol == null)
                            {
                                connCol = new Collection<ComponentData>();
                            }
                            connCol.Add(compData);
                            cache[cOccHdl] = connCol;
                        }
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Cache ComponentPinData into _pinHdlToPinData and set the docHdl as the key, in most cases for Module(not connector) MtData
        /// </summary>
        private bool CachePinData(ComponentData compData)
        {
            // A pin with several handles is stored once per valid handle. Each entry is a new
            // ComponentPinData with DocHdl set to that handle and DocHdlCol cleared, so a pin with
            // two handles gives two entries.
            if (compData != null && compData.Pins != null && compData.Pins.Count > 0)
            {
                foreach (ComponentPinData pinData in compData.Pins)
                {
                    if (pinData != null)
                    {
                        Collection<DocHdlData> docHdlCol = pinData.DocHdlCol; //Pin DocHdl
                        if (docHdlCol != null)
                        {
                            foreach (DocHdlData docHdl in docHdlCol)
                            {
                                if (docHdl != null && docHdl.IsValid())
                                {
                                    ComponentPinData cacheData = new ComponentPinData(pinData);
                                    cacheData.DocHdl = docHdl;
                                    cacheData.DocHdlCol = null;
                                    _pinHdlToPinData[docHdl] = cacheData;
                                }
                            }
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Accepts TerminalData and any subclass of it.
        /// </summary>
        private bool IsTerminalType(ComponentData compData)
        {
            if (compData != null)
            {
                if (compData.GetType().IsSubclassOf(typeof(TerminalData)) || compData.GetType() == typeof(TerminalData))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Only the exact ConnectorCompData type counts; subclasses are treated as regular
        /// components.
        /// </summary>
        private bool IsConnectorType(ComponentData compData)
        {
            if (compData != null && compData.GetType() == typeof(ConnectorCompData))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Null, empty or exactly "I" (case-sensitive) counts as internal; any other description is
        /// external.
        /// </summary>
        private bool IsInternalPinDescription(string pinDescription)
        {
            if (string.IsNullOrEmpty(pinDescription) || string.Compare(pinDescription, "I") == 0)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Walks the levels with a 1-based counter and stops at the first level whose NUMBER equals
        /// termNumber, where both empty also counts as a match. Internal pins get index 2×count−1
        /// and external pins 2×count, so the third level gives 5 or 6. It returns null when no
        /// level matches. When the chosen name is empty, the pin is returned with an index but no
        /// NAME.
        /// </summary>
        private ComponentPinData CreateTerminalPinData(TerminalData termData, DocHdlData termPinDocHdl, string termNumber, string pinDescription)
        {
            ComponentPinData PinData = null;
            if (termData != null && termPinDocHdl != null && termData.LevelData != null)
            {
                int count = 1;//base level Renumber property on TerminalLevelData
                foreach (TerminalLevelData data in termData.LevelData) //LevelData
                {
                    // A null level ends the search instead of being skipped, so later levels are
                    // never checked.
                    if (data == null)
                    {
                        break;
                    }

                    string num = data.GetAttributeValue(TerminalLevelData.NUMBER) as string;
                    string intPinName = data.GetAttributeValue(TerminalLevelData.INTERNALPINNAME) as string;
                    string extPinName = data.GetAttributeValue(TerminalLevelData.EXTERNALPINNAME) as string;

                    // Internal Pin: NUMBER == CacheTermNum && INTERNALPINNAME == CacheTermDesc (for this level)
                    // External Pin: NUMBER == CacheTermNum && EXTERNALPINNAME == CacheTermDesc (for next level)
                    if ((string.IsNullOrEmpty(termNumber) && string.IsNullOrEmpty(num)) || (!string.IsNullOrEmpty(termNumber) && !string.IsNullOrEmpty(num) && string.Compare(termNumber, num) == 0))
                    {
                        int index = -1;
                        string name = null;
                        if (IsInternalPinDescription(pinDescription))
                        {
                            index = count * 2 - 1;
                            name = intPinName;
                        }
                        else
                        {
                            index = count * 2;
                            name = extPinName;
                        }

                        PinData = new ComponentPinData();
                        PinData.DocHdl = termPinDocHdl;
                        PinData.DocHdlCol = null;
                        PinData.SetAttributeValue(ComponentPinData.INDEX, index);
                        if (string.IsNullOrEmpty(name))
                        {
                            break;
                        }
                        PinData.SetAttributeValue(ComponentPinData.NAME, name);
                        break;
                    }
                    // The counter advances only past non-matching levels, so it equals the matched
                    // level's position.
                    count++;
                }
            }
            return PinData;
        }

        /// <summary>
        /// Returns the first pin whose valid handle equals the requested one, as a new object with
        /// a single DocHdl. The result is not cached.
        /// </summary>
        private ComponentPinData CreateConnectorPinData(ConnectorCompData compData, DocHdlData compPinDocHdl)
        {
            if (compData == null || compData.Pins == null)
            {
                return null;
            }
            foreach (ComponentPinData pinData in compData.Pins)
            {
                if (pinData != null)
                {
                    Collection<DocHdlData> docHdlCol = pinData.DocHdlCol; //Pin DocHdl
                    if (docHdlCol != null)
                    {
                        foreach (DocHdlData docHdl in docHdlCol)
                        {
                            if (docHdl != null && docHdl.IsValid() && docHdl.Equals(compPinDocHdl))
                            {
                                ComponentPinData cacheData = new ComponentPinData(pinData);
                                cacheData.DocHdl = docHdl;
                                cacheData.DocHdlCol = null;
                                return cacheData;
                            }
                        }
                    }
                }
            }
            return null;
        }
        #endregion

        #region Member Variables
        /// <summary>
        /// Regular components, keyed by their own handle and by their occurrence handles.
        /// </summary>
        private OrderedDictionary _compHdlToCompData = new OrderedDictionary();
        /// <summary>
        /// Per-handle pin entries built by CachePinData for regular components.
        /// </summary>
        private OrderedDictionary _pinHdlToPinData = new OrderedDictionary();
        /// <summary>
        /// Terminal data, keyed by the terminal handle and its occurrence handles.
        /// </summary>
        private OrderedDictionary _termHdlToTermData = new OrderedDictionary();
        /// <summary>
        /// Each value is a Collection&lt;ComponentData&gt; of connector items sharing one handle.
        /// </summary>
        private OrderedDictionary _compHdlToConnectorData = new OrderedDictionary();
        #endregion
    }
}
