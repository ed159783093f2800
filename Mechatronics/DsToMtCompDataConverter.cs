using System;
using System.Collections.Specialized;
using System.Collections.ObjectModel;

using Autodesk.Mechatronics.Core;
using Autodesk.Electrical.Database;
using Autodesk.Electrical.Database.Managed;

#if AUTOCAD_RUNTIME
using Autodesk.AutoCAD.Internal;
#else
using Autodesk.AutoDrafter.Database.Managed;
using Autodesk.AutoDrafter.Internal;
#endif

namespace Autodesk.Electrical.Mechatronics
{
    /// <summary>
    /// Electrical-specific implementation of Mechtronics component converter helper class
    /// 
    /// This class is used to converting the AutoCAD Electrical component tags from the internal databases to Mechatronics component data.
    /// </summary>
    class DsToMtCompDataConverter : DsToMtDataConverter
    {
        protected ComponentTag _compTag;
        private Collection<ComponentOcc> _parentCompOccs;
        private Collection<ComponentOcc> _panelCompOccs;
        private Collection<ComponentOcc> _childCompOccs;

        protected MtDataCacheHelper _mtCache;

        protected DsToMtCompDataConverter()
        {
            _mtCache = null;
        }


        protected DsToMtCompDataConverter(MtDataCacheHelper cache)
        {
            _mtCache = cache;
        }


        public static DsToMtDataConverter CreateInstance(MtDataCacheHelper cache)
        {
            return new DsToMtCompDataConverter(cache);
        }

#region Public API 
        /// <summary>
        /// Convert the given component tag into compponent data for Mechatronics database
        /// </summary>
        /// <param name="compTag">The component tag</param>
        /// <param name="compOccs">Component occurrances</param>
        /// <param name="compDataGrpByDwgName">A collection of component data. These converted components will be added to this collection
        /// Note: this collection would be grouped with drawing name
        /// It maps Mechatronics component data to its location on the electrical sheets. For instance, this dictionary keeps track of the component name, 
        /// instance code and the location code 
        /// </param>
        /// <returns>Return true if the provided component tag is successfully converted to Mechatronics component data. Otherwise returns false</returns>
        public override bool Convert(ComponentTag compTag, Collection<ComponentOcc> compOccs, 
                                                                            ref OrderedDictionary compDataGrpByDwgName)
        {
            if (IsApplicable(compTag, compOccs))
            {
                _compTag = compTag;

                if (!SortCompOccsByType(compOccs))
                    return false;

                if (IsCreateSchematicData())
                    CreateSchematicData(ref compDataGrpByDwgName);

                if(IsCreatePanelOnlyData())
                    CreatePanelOnlyData(ref compDataGrpByDwgName);

                return true;
            }

            return false;
        }


        /// <summary>
        /// Convert the given component occurrence that is a panel-only item into Mechatronics' component data to the collection.
        /// Note: This API should be used for ad hoc addition to data conversion.
        /// </summary>
        /// <param name="panelComps">Input component occurrence that is a panel-only item</param>
        /// <param name="compDataGrpByDwgName">Output Mechatronics' component data stored in the collection</param>
        /// <returns>false if any error in the convertion, otherwise true</returns>
        public override bool ConvertToPanel(Collection<ComponentOcc> panelComps, ref OrderedDictionary compDataGrpByDwgName)
        {
            return CreateMtPanelComponentData(panelComps, ref compDataGrpByDwgName);
        }


        /// <summary>
        /// Determines whether occurrences of the given type can be converted into component data.
        /// </summary>
        /// <param name="occType">Occurrence type</param>
        /// <returns>Return ture is Mechatronics can convert the provided occurrence type into component data, otherwise returns false</returns>
        protected virtual bool IsApplicable(OccType occType)
        {
            switch (occType)
            {
                case OccType.occTypePanel:
                case OccType.occTypeSchematic:
                case OccType.occTypePlaceholder:
                    return true;

                case OccType.occTypeMisc:
                default:
                    return false ;
            }
        }


        /// <summary>
        /// Sorts the given component occurrences and places them in their respective members, ie. parent, panel and child
        /// </summary>
        /// <param name="compOccs">The component occurrences to be sorted</param>
        protected virtual bool SortCompOccsByType(Collection<ComponentOcc> compOccs)
        {
            _parentCompOccs = null;
            _panelCompOccs = null;
            _childCompOccs = null;

            if(compOccs != null && compOccs.Count > 0)
            {
                foreach(ComponentOcc compOcc in compOccs)
                {
                    if(compOcc != null)
                    {
                        switch (compOcc.OccurrenceType)
                        {
                            case OccType.occTypeSchematic:
                                if (_parentCompOccs == null)
                                    _parentCompOccs = new Collection<ComponentOcc>();

                                _parentCompOccs.Add(compOcc);
                                break;
                            case OccType.occTypePanel:
                                if (_panelCompOccs == null)
                                    _panelCompOccs = new Collection<ComponentOcc>();

                                _panelCompOccs.Add(compOcc);
                                break;
                            case OccType.occTypePlaceholder:
                                if (_childCompOccs == null)
                                    _childCompOccs = new Collection<ComponentOcc>();
                                _childCompOccs.Add(compOcc);
                                break;
                            default:
                                break;
                        }
                    }
                }

                return true;
            }

            return false;
        }


        /// <summary>
        /// Determines if schematic should be extracted and converted to component data
        /// </summary>
        /// <returns>Returns true if the schematic should be extracted and converted to component data</returns>
        protected virtual bool IsCreateSchematicData()
        {
            if (_parentCompOccs != null && _parentCompOccs.Count > 0)
                return true;

            return false;
        }


        /// <summary>
        /// Determines if panel-only item should be extracted and converted to component data
        /// </summary>
        /// <returns>Returns true if the panel-only item should be extracted and converted to component data</returns>
        protected virtual bool IsCreatePanelOnlyData()
        {
            bool bCreateSchematic = IsCreateSchematicData();
            bool bPanel = false;

            if (_panelCompOccs != null && _panelCompOccs.Count > 0)
                bPanel = true;

            bool bPanelOnly = false;
            // Consider a panel to be panel-only if it is a panel and does not contain an assignment in its label
            if (_compTag != null && string.IsNullOrEmpty(_compTag.Tag))
            {
                bPanelOnly = true;
            }


            if ((!bCreateSchematic || bPanelOnly) && bPanel == true)
                return true;

            return false;
        }


        /// <summary>
        /// Converts the schematic into a Mechatronics component data and adds it to the collection
        /// </summary>
        /// <param name="compDataGrpByDwgName">The collection of Mechatronics component data objects</param>
        /// <returns>Returns true if the schematic was successfully extracted and converted to Mechatronics component data</returns>
        protected virtual bool CreateSchematicData(ref OrderedDictionary compDataGrpByDwgName)
        {
            CreateMtParentComponentData(_parentCompOccs, _childCompOccs, ref compDataGrpByDwgName);

            return true;
        }


        /// <summary>
        /// Converts the panel into a Mechatronics component data and adds it to the collection
        /// </summary>
        /// <param name="compDataGrpByDwgName">The collection of Mechatronics component data objects</param>
        /// <returns>Returns true if the panel item was successfully extracted and converted to Mechatronics component data</returns>
        protected virtual bool CreatePanelOnlyData(ref OrderedDictionary compDataGrpByDwgName)
        {
            // Convert the Panel into component data
            CreateMtPanelComponentData(_panelCompOccs, ref compDataGrpByDwgName);

            return true;
        }


        /// <summary>
        /// Converts a component occurrence into a Mechatronics component data
        /// </summary>
        /// <param name="compOcc">The component occurrence to be converted</param>
        /// <param name="bInsertPinOcc">Boolean indicating if pin occurrences need to be extracted</param>
        /// <returns>Retruns the converted Mechatronics component data</returns>
        protected virtual ComponentData CreateData(ComponentOcc compOcc, bool bInsertPinOcc)
        {
            return CreateMtComponentData(compOcc, bInsertPinOcc);
        }

#endregion

        protected bool AddPinInfoToDataCollection(ref Collection<ComponentPinData> pDataCollection, int pinIndex, ComponentPinOcc pO)
        {
            bool bPinOccValid = true;

            if (pinIndex > 0)
            {
                ComponentPinData compPinData = new ComponentPinData();

                compPinData.SetAttributeValue(ComponentPinData.INDEX, pinIndex);

                if (!string.IsNullOrEmpty(pO.Term))
                {
                    compPinData.SetAttributeValue(ComponentPinData.NAME, pO.Term);
                }

                if (!string.IsNullOrEmpty(pO.Address))
                {
                    compPinData.SetAttributeValue(ComponentPinData.ADDR, pO.Address);
                }
                
                if ( 0 != pO.ID.HexEntityHandle)
                {
                    compPinData.AddDocHdlToCol(new DocHdlData(pO.ID.DrawingIndex, pO.ID.HexEntityHandle));
                }
                else
                    bPinOccValid = false;


                if (pDataCollection == null)
                    pDataCollection = new Collection<ComponentPinData>();

                pDataCollection.Add(compPinData);
            }
            else
                bPinOccValid = false;


            return bPinOccValid;
        }


        /// <summary>
        /// Converts a collection of schematic pins into pin data
        /// </summary>
        /// <param name="pinOccs">The pins occurrences to be converted</param>
        protected virtual Collection<ComponentPinData> CreateMtComponentPinData(Collection<ComponentPinOcc> pinOccs)
        {
            Collection<ComponentPinData> pDataCollection = null;

            if (pinOccs != null)
            {
                int pinIndex;

                foreach (ComponentPinOcc pO in pinOccs)
                {
                    if (pO != null && !string.IsNullOrEmpty(pO.TermCode) && pO.ID != null && pO.ID.DrawingIndex > 0)
                    {
                        pinIndex = -1;
                        if (!Int32.TryParse(pO.TermCode, out pinIndex))
                            pinIndex = -1;

                        AddPinInfoToDataCollection(ref pDataCollection, pinIndex, pO);
                    }
                }
            }

            return pDataCollection;
        }


        /// <summary>
        /// Generates Component Pin Data for Mechatronics from all the component occurrences which are children
        /// </summary>
        /// <param name="parentCompData">The parent component data</param>
        /// <param name="childComps">The child component occurrences</param>
        protected virtual bool AddMtChildPinData(ComponentData parentCompData, Collection<ComponentOcc> childComps)
        {
            if (parentCompData != null && childComps != null)
            {
                Collection<ComponentPinData> pinData = null;
                foreach(ComponentOcc child in childComps)
                {
                    if(child != null)
                    {
                        pinData = CreateMtComponentPinData(child.Pins);
                        if(pinData != null)
                        {
                            AddMtPinData(parentCompData, pinData, true);
                        }
                    }
                }
                return true;
            }
            return false;
        }


        protected virtual ComponentData InstantiateCompData()
        {
            return new ComponentData();
        }


        protected virtual bool CacheCompData(ComponentData compData, Collection<ComponentOcc> compOccs)
        {
            if (_mtCache != null && _mtCache.CacheCompData(compData, compOccs))
                return true;
            else
                return false;
        }
        

        /// <summary>
        /// Populates the Mechatronics component data from a specific component tag or occurrence
        /// Requires that the member _compTag be populated by the caller
        /// </summary>
        /// <param name="compOcc">The component occurrence</param>
        /// <param name="compData">The component data for Mechatronics</param>
        /// <returns>Wether the component data was created successfully</returns>
        protected static bool PopulateMtComponentDataFromOcc(ComponentOcc compOcc, ComponentData compData)
        {
            const string TARGET_DISPNAME_ATTRIBUTE = "DISPNAME";
            if (compOcc != null && compData != null)
            {
                ComponentTag compTag = compOcc.Tag;

                if (compTag != null)
                {
                    // The component name is in the 'Tag' property of the component tag
                    string name = compTag.Tag;
                    if (!string.IsNullOrEmpty(name))
                        compData.SetAttributeValue(ComponentData.NAME, name);

                    //Get the attribute DISPNAME from the component occurrence:
                    if(compOcc.OccurrenceType == OccType.occTypeSchematic 
                        || compOcc.OccurrenceType == OccType.occTypePlaceholder)
                    {
                        string dispName = compOcc.Attributes[TARGET_DISPNAME_ATTRIBUTE] as string;

                        if(!string.IsNullOrEmpty(dispName))
                        {
                            compData.SetAttributeValue(ComponentData.DISPNAME, dispName);
                            compData.SetAttributeValue(ComponentData.ISDISPLACEID, true);
                        }
                    }

                    string cabinet = compTag.Installation;
                    if (!string.IsNullOrEmpty(cabinet))
                        compData.SetAttributeValue(ComponentData.INSTCODE, cabinet);

                    string location = compTag.Location;
                    if (!string.IsNullOrEmpty(location))
                        compData.SetAttributeValue(ComponentData.LOCCODE, location);
                }


                if (compOcc.ID != null && compOcc.ID.DrawingIndex > 0 && compOcc.ID.HexEntityHandle != 0)
                {
                    compData.DocHdl = new DocHdlData(compOcc.ID.DrawingIndex, compOcc.ID.HexEntityHandle);
                }

                return true;
            }

            return false;
        }


        /// <summary>
        /// Populates the Mechatronics component data from a dictionary of attributes.
        /// </summary>
        /// <param name="compAttributes">A dictionary of attributes</param>
        /// <param name="compData">The component data for Mechatronics</param>
        /// <returns>Wether the component data was populated successfully</returns>
        protected static bool PopulateMtComponentDataFromAttDict(OrderedDictionary compAttributes, ComponentData compData)
        {
            if (compAttributes != null && compData != null)
            {
                //ATTDICT, CAT, MFG, assycode, desc1, desc2, desc3, category, item, rating-1, rating-2
                //Get the catalog number
                string catNum = compAttributes["CAT"] as string;
                if (!string.IsNullOrEmpty(catNum))
                    compData.SetAttributeValue(ComponentData.CATALOGNUM, catNum);

                //Get the manufacturer
                string manuf = compAttributes["MFG"] as string;
                if (!string.IsNullOrEmpty(manuf))
                    compData.SetAttributeValue(ComponentData.MFG, manuf);

                //Get the assembly code
                string assycode = compAttributes["ASSYCODE"] as string;
                if (!string.IsNullOrEmpty(assycode))
                    compData.SetAttributeValue(ComponentData.ASSMCODE, assycode);

                //Get the category
                string category = compAttributes["*CATALOGCATEGORY"] as string;
                if (!string.IsNullOrEmpty(category))
                    compData.SetAttributeValue(ComponentData.CATEGORY, category);

                //Get the desc1
                string desc1 = compAttributes["DESC1"] as string;
                if (!string.IsNullOrEmpty(desc1))
                    compData.SetAttributeValue(ComponentData.DESC1, desc1);
                //Get the desc2
                string desc2 = compAttributes["DESC2"] as string;
                if (!string.IsNullOrEmpty(desc2))
                    compData.SetAttributeValue(ComponentData.DESC2, desc2);
                //Get the desc3
                string desc3 = compAttributes["DESC3"] as string;
                if (!string.IsNullOrEmpty(desc3))
                    compData.SetAttributeValue(ComponentData.DESC3, desc3);

                //Get the item
                string item = compAttributes["ITEM"] as string;
                if (!string.IsNullOrEmpty(item))
                    compData.SetAttributeValue(ComponentData.ITEM, item);

                //get the rating1
                string rating1 = compAttributes["RATING1"] as string;
                if (!string.IsNullOrEmpty(rating1))
                    compData.SetAttributeValue(ComponentData.RATING1, rating1);

                //get the rating2
                string rating2 = compAttributes["RATING2"] as string;
                if (!string.IsNullOrEmpty(rating2))
                    compData.SetAttributeValue(ComponentData.RATING2, rating2);

                return true;
            }

            return false;
        }


        /// <summary>
        /// Adds the component data to a dictionary based on a key which is most likely the name of the DWG where it's located 
        /// </summary>
        /// <param name="dict">The dictionary</param>
        /// <param name="key">The key</param>
        /// <param name="cData">The component data</param>
        /// <returns>Wether the data was added successfully</returns>
        protected static bool AddMtCompDataToDict(ref OrderedDictionary dict, string key, ComponentData cData)
        {
            if (!string.IsNullOrEmpty(key) && cData != null)
            {
                if (dict == null)
                    dict = new OrderedDictionary();

                if (dict.Contains(key))
                {
                    Collection<ComponentData> compData = dict[key] as Collection<ComponentData>;
                    if (compData != null)
                    {
                        compData.Add(cData);
                    }
                    else
                    {
                        compData = new Collection<ComponentData>();
                        compData.Add(cData);
                        dict[key] = compData;
                    }
                }
                else
                {
                    Collection<ComponentData> compData = new Collection<ComponentData>();
                    compData.Add(cData);
                    dict[key] = compData;
                }

                return true;
            }

            return false;
        }


        /// <summary>
        /// Adds pin data (converted from pins) to the incoming Mechatronics based component data
        /// </summary>
        /// <param name="targetCompData">The component data to whom the pin data has to be added</param>
        /// <param name="pinDataCollection">The collection of pin data</param>
        /// <returns>Wether the pin data was successfully added to the incoming component data</returns>
        protected bool AddMtPinData(ComponentData targetCompData, 
                        Collection<ComponentPinData> pinDataCollection,
                        bool bGeneratePinIndex = false)
        {
            bool bResult = false;

            if (targetCompData != null && pinDataCollection != null && pinDataCollection.Count > 0)
            {
                Collection<ComponentPinData> cleanPinDataCol = ExtractPinDataWithUniqueIndex(pinDataCollection);
                if(cleanPinDataCol != null && cleanPinDataCol.Count > 0)
                {
                    int pinDataIndex = 0;

                    if(targetCompData.Pins == null)
                    {
                        targetCompData.Pins = new Collection<ComponentPinData>();
                    }
                    else
                    {
                        pinDataIndex = targetCompData.Pins.Count;
                    }

                    foreach(ComponentPinData cpd in cleanPinDataCol)
                    {
                        if(cpd != null)
                        {
                            if (bGeneratePinIndex)
                            {
                                pinDataIndex++;
                                cpd.SetAttributeValue(ComponentPinData.INDEX, pinDataIndex);
                            }

                            targetCompData.Pins.Add(cpd);
                        }                        
                    }
                }
                bResult = true;
            }

            return bResult ;
        }


        protected Collection<ComponentPinData> ExtractPinDataWithUniqueIndex(Collection<ComponentPinData> srcPinData)
        {
            Collection<ComponentPinData> pinDataCol = null;

            if(srcPinData != null && srcPinData.Count > 0)
            {
                OrderedDictionary tempDict = new OrderedDictionary();
                int pinIndex;
                ComponentPinData tgtCPD;

                foreach(ComponentPinData cpd in srcPinData)
                {
                    if(cpd != null)
                    {
                        pinIndex = (int)cpd.GetAttributeValue(ComponentPinData.INDEX);
                        if(pinIndex > 0)
                        {
                            if(tempDict.Contains(pinIndex))
                            {
                                tgtCPD = tempDict[(object)pinIndex] as ComponentPinData;
                                if (tgtCPD != null)
                                {
                                    //compile outstanding cpd's doc handle info (which shouldn't be said to be duplicating info) into 
                                    //  one ComponentPinData
                                    AddDocHdlColToPinData(tgtCPD, cpd.DocHdlCol);
                                }
                            }
                            else
                            {
                                tempDict.Add(pinIndex, cpd);
                            }
                        }
                    }
                }

                foreach(System.Collections.DictionaryEntry entry in tempDict)
                {
                    tgtCPD = entry.Value as ComponentPinData;
                    if(tgtCPD != null)
                    {
                        if (pinDataCol == null)
                            pinDataCol = new Collection<ComponentPinData>();

                        pinDataCol.Add(tgtCPD);
                    }
                }
            }

            return pinDataCol;
        }

        #region Private methods

        private bool IsApplicable(ComponentTag compTag, Collection<ComponentOcc> compOccs)
        {
            return (compTag != null && compOccs != null && compOccs.Count > 0 && compOccs[0] != null 
                            && IsApplicable(compOccs[0].OccurrenceType));
        }


        /// <summary>
        /// Converts the component occurrences into parent Mechatronics component data and creates as many child pin data as there are child occurrences
        /// </summary>
        /// <param name="parentComps">The collection of the parent component occurrence to be converted</param>
        /// <param name="childComps">The collection of the child component occurrences for which the pin data needs to be generated</param>
        /// <param name="compDataGrpByDwgName">The collection of Mechatronics component data objects</param>
        private bool CreateMtParentComponentData(Collection<ComponentOcc> parentComps, Collection<ComponentOcc> childComps, 
                                                                                            ref OrderedDictionary compDataGrpByDwgName)
        {
            if (parentComps != null)
            {
                bool bResult = true;

                bool containsChildren = false;
                if(childComps != null && childComps.Count > 0)
                {
                    containsChildren = true;
                }

                foreach (ComponentOcc parentComp in parentComps)
                {
                    if (parentComp != null && parentComp.ID != null && parentComp.ID.DrawingIndex > 0 && !string.IsNullOrEmpty(parentComp.ID.DrawingPath))
                    {
                        ComponentData parentD = CreateData(parentComp, true);
                        if (parentD != null)
                        {
                            if (containsChildren)
                                AddMtChildPinData(parentD, childComps);

                            if (!AddMtCompDataToDict(ref compDataGrpByDwgName, parentComp.ID.DrawingPath, parentD))
                            {
                                bResult = false;
                            }

                            CacheCompData(parentD, childComps);
                        }
                    }
                }

                return bResult;
            }

            return false;
        }


        /// <summary>
        /// Converts the panel occurrence into Mechatronics component data
        /// </summary>
        /// <param name="panelComps">The panel component occurrences</param>
        /// <param name="compDataGrpByDwgName">The converted component data collection which is grouped by a drawing name</param>
        /// <returns>Return true if the panel is convrted successfully, otherwise false</returns>
        private bool CreateMtPanelComponentData(Collection<ComponentOcc> panelComps, ref OrderedDictionary compDataGrpByDwgName)
        {
            if (panelComps != null)
            {
                bool bResult = true;

                foreach (ComponentOcc panelComp in panelComps)
                {
                    if (panelComp != null && panelComp.ID != null && !string.IsNullOrEmpty(panelComp.ID.DrawingPath))
                    {
                        ComponentData compData = CreateData(panelComp, false);

                        if (compData != null)
                        {
                            compData.SetAttributeValue(ComponentData.ISPANEL, true);
                            if (!AddMtCompDataToDict(ref compDataGrpByDwgName, panelComp.ID.DrawingPath, compData))
                                bResult = false;
                        }
                    }
                }

                return bResult;
            }

            return false;
        }


        private ComponentData CreateMtComponentData(ComponentOcc compOcc, bool bInsertPinOccs)
        {
            if(compOcc != null)
            {
                ComponentData compData = InstantiateCompData();

                // populate the Mechatronics component data with Electrical component data
                PopulateMtComponentDataFromOcc(compOcc, compData);

                // populate the Mechatronics component data with Electrical attribute data
                PopulateMtComponentDataFromAttDict(compOcc.Attributes, compData);

                if (bInsertPinOccs)
                    AddMtPinData(compData, CreateMtComponentPinData(compOcc.Pins));

                return compData;
            }

            return null;
        }


        private bool AddDocHdlColToPinData(ComponentPinData tgtPinData, Collection<DocHdlData> docHdlCol)
        {
            if(tgtPinData != null && docHdlCol != null && docHdlCol.Count > 0)
            {
                foreach(DocHdlData dhd in docHdlCol)
                {
                    if (dhd.IsValid())
                        tgtPinData.AddDocHdlToCol(dhd);
                }
            }

            return true;
        }

        #endregion
    }
}
