using System;
using System.Collections.ObjectModel;
using System.IO;
using Autodesk.Electrical.Database;
using Autodesk.Mechatronics.Core;
using ComponentData = Autodesk.Mechatronics.Core.ComponentData;

namespace Autodesk.Electrical.Mechatronics {
    /// <summary>
    /// Descendant from DsToMtCompDataConverter. This class is used to convert Connector
    /// components from Electrical to Mechatronics subsystem.
    /// </summary>
    class DsToMtConnectorDataConverter : DsToMtCompDataConverter {
        // define private local variables here..
        private const string    PLUGIDENTIFIER = "P";
        private const string    JACKIDENTIFIER = "J";

        private string mCatalogDBPath = string.Empty;
        /// <summary>
        /// Static, so one store is shared by every instance of this converter. It is built from the
        /// CatalogDBPath of the first instance that needs a lookup, and later instances reuse it
        /// whatever their own path is.
        /// </summary>
        private static AccessDbCatalogStore mCatDbStore;

        // define protected/internal constructors here..
        protected DsToMtConnectorDataConverter() : base(null) { }
        protected DsToMtConnectorDataConverter(MtDataCacheHelper cache) : base(cache) { }

        //define public static methods here..
        /// <summary>
        /// Creates an instance of this class.
        /// </summary>
        /// <param name="cache">the data cache helper</param>
        /// <returns>converter object for this type of component</returns>
        public static DsToMtDataConverter CreateInstance(MtDataCacheHelper cache) {
            return new DsToMtConnectorDataConverter(cache);
        }

        //define public fields here..
        public string CatalogDBPath {
            get {
                return mCatalogDBPath;
            }
            set {
                mCatalogDBPath = value;
            }
        }

        //define non-public non-static methods here..
        /// <summary>
        /// Sorts the supplied component occurrences using comp occ attributes.
        /// </summary>
        /// <param name="compOccs">component occurrences</param>
        /// <returns>true if successful, else false</returns>
        protected override bool SortCompOccsByType(Collection<ComponentOcc> compOccs) {
            // A null or empty collection returns false without reaching the base sort.
            if((compOccs != null) && (compOccs.Count > 0)) {
                Collection<ComponentOcc> compOccsCol = new Collection<ComponentOcc>();

                foreach(ComponentOcc cO in compOccs) {
                    if(cO != null) {
                        // A paired connector becomes two deep clones, one for the plug and one for
                        // the jack. arrangePins replaces Pins and can rewrite TermCode on the pin
                        // objects, so each half needs its own pins. Tag "X1" yields "X1 : [P]" and
                        // "X1 : [J]".
                        if(isPairedConnector(cO)) {
                            ComponentOcc cOJack = Utils.DeepClone<ComponentOcc>(cO);
                            ComponentOcc cOPlug = Utils.DeepClone<ComponentOcc>(cO);
                            string dispNamePlug = string.Format("{0} : [{1}]", cOPlug.Tag.Tag, PLUGIDENTIFIER);
                            string dispNameJack = string.Format("{0} : [{1}]", cOJack.Tag.Tag, JACKIDENTIFIER);
                            cOPlug.Attributes["DISPNAME"] = dispNamePlug;
                            cOJack.Attributes["DISPNAME"] = dispNameJack;

                            arrangePins(cOPlug, PLUGIDENTIFIER);
                            arrangePins(cOJack, JACKIDENTIFIER);
                            // Catalog values go only onto the jack clone; the plug keeps the
                            // original's attributes. With no Component and no ASSYCODE, the jack
                            // gets empty strings.
                            string catalogNo = string.Empty, mfg = string.Empty, altAsmCode = string.Empty;
                            if(cO.Component != null) {
                                catalogNo = cO.Component.Attributes["CAT"] as string;
                                mfg = cO.Component.Attributes["MFG"] as string;
                                altAsmCode = cO.Component.Attributes["ASSYCODE"] as string;
                            }
                            else {
                                // The lookup leaves empty strings when it fails, and its return
                                // value is ignored.
                                if(!string.IsNullOrEmpty(cO.Attributes["ASSYCODE"] as string)) {
                                    retrieveCorrespondingAssembly(cO, out catalogNo, out mfg, out altAsmCode);
                                }
                            }
                            cOJack.Attributes["CAT"] = catalogNo;
                            cOJack.Attributes["MFG"] = mfg;
                            cOJack.Attributes["ASSYCODE"] = altAsmCode;

                            compOccsCol.Add(cOPlug);
                            compOccsCol.Add(cOJack);
                        }
                        else {
                            // Not paired, so both filters run on the same occurrence, plug first.
                            // A filter with no hits keeps the pins unchanged, so an all-plug or
                            // all-jack connector keeps its pins.
                            arrangePins(cO, PLUGIDENTIFIER);
                            arrangePins(cO, JACKIDENTIFIER);
                            compOccsCol.Add(cO);
                        }
                    }
                }

                // The base sort sees the plug and jack halves as separate occurrences, with the
                // plug added first.
                return base.SortCompOccsByType(compOccsCol);
            }

            return false;
        }

        /// <summary>
        /// Adds the supplied occurrences' Pin data as child of the supplied
        /// component data.
        /// </summary>
        /// <param name="parentCompData">a parent component data to add pin data under</param>
        /// <param name="childComps">child occurrences to create corresponding pin data</param>
        /// <returns>true if successful, else false</returns>
        protected override bool AddMtChildPinData(ComponentData parentCompData, Collection<ComponentOcc> childComps) {
            // Pins are attached when the display names match or when either side has none, so
            // occurrences that were never split attach to any parent. Returns true even when
            // nothing was added.
            if((parentCompData != null) && (childComps != null)) {
                string sLookupDispName = parentCompData.GetAttributeValue(ComponentData.DISPNAME) as string;

                foreach(ComponentOcc childComp in childComps) {
                    if(childComp != null) {
                        string sDispName = childComp.Attributes["DISPNAME"] as string;
                        if(string.IsNullOrEmpty(sLookupDispName) || string.IsNullOrEmpty(sDispName) || sLookupDispName.Equals(sDispName)) {
                            Collection<ComponentPinData> pins = CreateMtComponentPinData(childComp.Pins);
                            if(pins != null)
                                AddMtPinData(parentCompData, pins, true);
                        }
                    }
                }
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// Instantiates comp data instance
        /// </summary>
        /// <returns>a comp data instance</returns>
        protected override ComponentData InstantiateCompData() {
            return new ConnectorCompData();
        }

        /// <summary>
        /// Caches comp data and occ
        /// </summary>
        /// <param name="compData">a comp data instance</param>
        /// <param name="compOccs">occurrences</param>
        /// <returns>true if successful, else false</returns>
        protected override bool CacheCompData(ComponentData compData, Collection<ComponentOcc> compOccs) {
            if(_mtCache != null) {
                // This filter is stricter than AddMtChildPinData. An occurrence is kept only when
                // both names are set and equal, or both are empty. A null compOccs is passed to
                // the cache as null.
                string sLookupDispName = compData.GetAttributeValue(ComponentData.DISPNAME) as string;

                Collection<ComponentOcc> filteredCompOccs = null;
                if(compOccs != null) {
                    filteredCompOccs = new Collection<ComponentOcc>();

                    foreach(ComponentOcc cO in compOccs) {
                        string sDispName = cO.Attributes["DISPNAME"] as string;
                        if(!string.IsNullOrEmpty(sLookupDispName) && !string.IsNullOrEmpty(sDispName)) {
                            if(sLookupDispName.Equals(sDispName)) {
                                filteredCompOccs.Add(cO);
                            }
                        }
                        else if(string.IsNullOrEmpty(sLookupDispName) && string.IsNullOrEmpty(sDispName)) {
                            filteredCompOccs.Add(cO);
                        }
                    }
                }

                return _mtCache.CacheCompData(compData, filteredCompOccs);
            }
            return false;
        }

        /// <summary>
        /// Detects if the comp occ is a paired connector or not.
        /// </summary>
        /// <param name="cO">component occurrence to test</param>
        /// <returns>true if it does, else false</returns>
        private bool isPairedConnector(ComponentOcc cO) {
            // Paired only when at least one plug pin and at least one jack pin exist. Generic
            // types other than CONNECTORPLUG and CONNECTORMATE never match a pin, so they are
            // never paired.
            bool hasPlugPin = false;
            bool hasJackPin = false;
            if(cO.Pins != null) {
                foreach(ComponentPinOcc pin in cO.Pins) {
                    if(checkRelevantPin(cO.OccurrenceGenericType, pin, PLUGIDENTIFIER)) {
                        hasPlugPin = true;
                        break;
                    }
                }
                foreach(ComponentPinOcc pin in cO.Pins) {
                    if(checkRelevantPin(cO.OccurrenceGenericType, pin, JACKIDENTIFIER)) {
                        hasJackPin = true;
                        break;
                    }
                }

                if(hasPlugPin)
                    return hasJackPin;
            }
            return false;
        }

        /// <summary>
        /// Keeps only the PinOccs of the supplied comp occ that belong to the supplied connector type.
        /// </summary>
        /// <param name="cO">component occurrence</param>
        /// <param name="connectorType">the connector type plug or jack </param>
        private void arrangePins(ComponentOcc cO, string connectorType) {
            // Pins are replaced only when at least one pin matches. Otherwise the original
            // collection stays in full.
            if(cO.Pins == null)
                return;

            Collection<ComponentPinOcc> pinsCol = new Collection<ComponentPinOcc>();
            Collection<ComponentPinOcc> pinCollection = cO.Pins;

            foreach(ComponentPinOcc pin in pinCollection) {
                if(checkRelevantPin(cO.OccurrenceGenericType, pin, connectorType)) {
                    if(cO.OccurrenceGenericType == OccGenericType.CONNECTORMATE) {
                        // For mates, TermCode is cut before the first case-insensitive hit of the
                        // identifier. "12P" becomes "12", and "J4" becomes an empty string. The
                        // pin object itself is changed.
                        int pinndx = pin.TermCode.IndexOf(connectorType, StringComparison.CurrentCultureIgnoreCase);
                        pin.TermCode = pin.TermCode.Substring(0, pinndx);
                    }
                    pinsCol.Add(pin);
                }
            }

            if(pinsCol.Count > 0)
                cO.Pins = pinsCol;
        }

        /// <summary>
        /// check for relevant pin
        /// </summary>
        /// <param name="occType">the generic occurrence type</param>
        /// <param name="pin">the pin to check</param>
        /// <param name="pinToFilter">the connector type plug or jack</param>
        /// <returns>true if the pin belongs to the connector type, else false</returns>
        private bool checkRelevantPin(OccGenericType occType, ComponentPinOcc pin, string pinToFilter) {
            // Plug type matches when the whole TermDesc equals "P" or "J", ignoring case. Mate
            // type matches when the letter appears anywhere in TermCode.
            if(occType == OccGenericType.CONNECTORPLUG) {
                if(pin.TermDesc.Equals(pinToFilter, StringComparison.CurrentCultureIgnoreCase)) {
                    return true;
                }
            }
            else if(occType == OccGenericType.CONNECTORMATE) {
                if(pin.TermCode.IndexOf(pinToFilter, StringComparison.CurrentCultureIgnoreCase) != -1) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Retrieve a corresponding assembly in this Admt project to the input component occurrence with an ASSEMBLYCODE attribute.
        /// </summary>
        /// <param name="compOcc">component occurrence</param>
        /// <param name="altCatalogNo">the catalog (CAT) number</param>
        /// <param name="altMfg">the catalog manufacturer (MFG) name</param>
        /// <param name="altAsmCode">the assembly code of catalog item</param>
        /// <returns>true if successful, else false</returns>
        private bool retrieveCorrespondingAssembly(ComponentOcc compOcc, out string altCatalogNo, out string altMfg, out string altAsmCode) {
            // The out values are set before any early return, so every exit leaves empty strings
            // at least.
            altCatalogNo = altMfg = altAsmCode = string.Empty;

            if(string.IsNullOrEmpty(CatalogDBPath) || !File.Exists(CatalogDBPath))
                return false;

            if(mCatDbStore == null)
                mCatDbStore = new AccessDbCatalogStore(CatalogDBPath);

            // connect() runs on every lookup, not only when the store is created.
            if(!mCatDbStore.connect())
                return false;

            string catalogNo = compOcc.Attributes["CAT"] as string;
            string mfg = compOcc.Attributes["MFG"] as string;
            string asmCode = compOcc.Attributes["ASSYCODE"] as string;
            string category = compOcc.Attributes["*CATALOGCATEGORY"] as string;

            CatalogItemID id = new CatalogItemID(mfg, catalogNo, asmCode);
            // Only the first returned sub-assembly is used. Returns true even when no alternates
            // come back, leaving the outputs empty.
            Collection<CatalogItemID> altIDs = mCatDbStore.getSubAssemblies(id, category);
            if(altIDs != null) {
                altCatalogNo = altIDs[0].CatalogNumber;
                altMfg = altIDs[0].Manufacturer;
                altAsmCode = altIDs[0].AssemblyCode;
            }

            return true;
        }
    }
}
