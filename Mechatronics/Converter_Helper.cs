/*
 * Supplies the lookup and conversion helpers that connect electrical components to mechatronics
 * data. A factory picks a finder for a component by walking its type hierarchy to the nearest
 * registered type. The finder asks LinkHelper for matches by document name and object handle,
 * retries once after flushing the project database, and keeps the hits as pairs of component and
 * panel items. DsToMtDataConverter wraps abstract conversions: it copies typed occurrence lists
 * into base collections, then re-types each group of results into collections of the requested
 * data type. A shared list of catalog property names is also exposed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Autodesk.Mechatronics.Core;
using System.Collections.Specialized;
using Autodesk.Electrical.Database;
using Component = Autodesk.Mechatronics.Core.Component;
using Terminal = Autodesk.Mechatronics.Core.Terminal;

namespace Autodesk.Electrical.Mechatronics
{
    /// <summary>
    /// Pairs a ComponentData with the name of the document it belongs to; both values are set only
    /// in the constructor.
    /// </summary>
    class FinderDataItem
    {
        public FinderDataItem(string docName, ComponentData data)
        {
            DocName = docName;
            Data = data;
        }
        public string DocName
        {
            get;
            private set;
        }
        public ComponentData Data
        {
            get;
            private set;
        }
    }
    /// <summary>
    /// One search hit holding component and panel items; either may be null, and HasValidResult
    /// accepts the first hit when at least one is set.
    /// </summary>
    class FinderData
    {
        public FinderData(FinderDataItem compData , FinderDataItem panelData)
        {
            CompData = compData;
            PanelData = panelData;
        }
        public FinderDataItem CompData
        {
            get;
            private set;
        }
        public FinderDataItem PanelData
        {
            get;
            private set;
        }
    }


    class ComponentFinderFactory
    {
        /// <summary>
        /// Maps a component type to a function that builds a finder; filled by the static
        /// constructor and by RegisterFinderCreator.
        /// </summary>
        static Dictionary<Type, Func<ComponentFinder>> _finderCreators;
        static ComponentFinderFactory()
        {
            _finderCreators = new Dictionary<Type, Func<ComponentFinder>>();
            RegisterFinderCreator(typeof(Component), GenericComponentFinder.CreateInstance);
            RegisterFinderCreator(typeof(Terminal), TerminalFinder.CreateInstance);
            // Terminal and TerminalAccessory share TerminalFinder, which always searches as
            // Terminal.
            RegisterFinderCreator(typeof(TerminalAccessory), TerminalFinder.CreateInstance);
        }
        
        public static ComponentFinder CreateFinder(Component comp)
        {
            if (null == comp)
                return null;

            Func<ComponentFinder> creator = null;
            // Walks from the runtime type up through its base types, so the nearest registered
            // type wins. Example: a Component subclass with no entry of its own resolves to
            // Component and gets a GenericComponentFinder.
            for (Type t = comp.GetType() ; null != t ; t = t.BaseType)
            {
                if (_finderCreators.TryGetValue(t, out creator))
                    break;
            }

            // Reached when neither the type nor any of its bases is registered; the loop stops
            // once BaseType returns null above object.
            if (null == creator)
                return null;

            // With the registered creators, every call builds a new finder, so result lists are
            // not shared between lookups.
            return creator();
        }

        public static void RegisterFinderCreator(Type type, Func<ComponentFinder> creator)
        {
            // The indexer replaces any existing entry for the same type instead of throwing, so a
            // later registration overrides the defaults.
            _finderCreators[type] = creator;
        }
    }
    abstract class ComponentFinder
    {
        public abstract bool Find(String docName, String objHandle);
        /// <summary>
        /// Find overwrites this list on every call, including with null or an empty list.
        /// </summary>
        public Collection<FinderData> CompDataResults
        {
            get;
            set;
        }
        /// <summary>
        /// T selects the component kind LinkHelper searches for.
        /// </summary>
        protected bool Find<T>(String docName, String objHandle) where T : Component
        {
            Collection<FinderData> compDataResults;
            LinkHelper.FindComponent<T>(docName, objHandle, out compDataResults);

            //lets check whether it is valid or not
            if (null == compDataResults || compDataResults.Count == 0 || null == compDataResults[0].CompData)
            {
                // The retry runs whenever the first hit has no component data, even if it has
                // panel data. At most one retry happens, and its result is kept even if still
                // empty.
                ClientApp.FlushProjectDb(false);
                LinkHelper.FindComponent<T>(docName, objHandle, out compDataResults);
            }

            CompDataResults = compDataResults;

            // Validity is judged on the first entry alone; later entries are kept but not
            // inspected.
            return HasValidResult();
        }

        public bool HasValidResult()
        {
            // A panel-only first hit counts as valid here, even though it still triggers the retry
            // above.
            return CompDataResults != null && CompDataResults.Count != 0 && (null != CompDataResults[0].CompData || CompDataResults[0].PanelData != null);
        }

    }
    class GenericComponentFinder : ComponentFinder
    {
        public static ComponentFinder CreateInstance()
        {
            return new GenericComponentFinder();
        }
        public override bool Find(String docName, String objHandle)
        {
            return Find<Component>(docName, objHandle);
        }
    }
    class TerminalFinder : ComponentFinder
    {
        public static ComponentFinder CreateInstance()
        {
            return new TerminalFinder();
        }
        public override bool Find(String docName, String objHandle)
        {
            return Find<Terminal>(docName, objHandle);
        }
    }
    abstract class DsToMtDataConverter
    {
        /// <summary>
        /// Returns false when compOccs is null or the abstract Convert fails; otherwise it returns
        /// true and adds one re-typed group per key to the caller's dictionary.
        /// </summary>
        public bool Convert<T, S>(ComponentTag compTag, Collection<T> compOccs, ref OrderedDictionary compDataGrpByDwgName) 
            where T : ComponentOcc 
            where S : ComponentData
        {
            if (null != compOccs)
            {
                // The copy into Collection<ComponentOcc> is needed because a Collection<T> cannot
                // be passed where Collection<ComponentOcc> is expected.
                Collection<ComponentOcc> comps = new Collection<ComponentOcc>();
                foreach (T comp in compOccs)
                {
                    comps.Add(comp);
                }

                OrderedDictionary compDataGrpByTD = new OrderedDictionary();
                if (Convert(compTag, comps, ref compDataGrpByTD))
                {
                    var odEnum = compDataGrpByTD.GetEnumerator();
                    if (null != odEnum)
                    {
                        while (odEnum.MoveNext())
                        {
                            Collection<S> compDatas = null;
                            // A group value that is not a Collection<ComponentData> is still added
                            // under its key, but with a null value.
                            var compDataList = odEnum.Value as Collection<ComponentData>;
                            if (null != compDataList)
                            {
                                compDatas = new Collection<S>();
                                foreach (ComponentData compData in compDataList)
                                {
                                    // Items that are not S are dropped. Example: a group of three
                                    // items where one is another data type becomes a collection of
                                    // two.
                                    S item = compData as S;
                                    if (null != item)
                                        compDatas.Add(item);
                                }
                            }

                            // The caller's dictionary is created on demand and added to, never
                            // cleared, so a key it already holds makes OrderedDictionary.Add
                            // throw.
                            if (null == compDataGrpByDwgName)
                                compDataGrpByDwgName = new OrderedDictionary();

                            compDataGrpByDwgName.Add(odEnum.Key, compDatas);
                        }
                    }

                    // True even when the conversion produced no groups, in which case
                    // compDataGrpByDwgName can stay null.
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// Does the same copying and re-typing as Convert, but takes no component tag and calls the
        /// abstract ConvertToPanel.
        /// </summary>
        public bool ConvertToPanel<T, S>(Collection<T> panelComps, ref OrderedDictionary compDataGrpByDwgName)
            where T : ComponentOcc
            where S : ComponentData
        {
            if (null != panelComps)
            {
                Collection<ComponentOcc> comps = new Collection<ComponentOcc>();
                foreach (T comp in panelComps)
                {
                    comps.Add(comp);
                }

                OrderedDictionary compDataGrpByTD = new OrderedDictionary();
                if (ConvertToPanel(comps, ref compDataGrpByTD))
                {
                    var odEnum = compDataGrpByTD.GetEnumerator();
                    if (null != odEnum)
                    {
                        while (odEnum.MoveNext())
                        {
                            Collection<S> compDatas = null;
                            var compDataList = odEnum.Value as Collection<ComponentData>;
                            if (null != compDataList)
                            {
                                compDatas = new Collection<S>();
                                foreach (ComponentData compData in compDataList)
                                {
                                    S item = compData as S;
                                    if (null != item)
                                        compDatas.Add(item);
                                }
                            }

                            if (null == compDataGrpByDwgName)
                                compDataGrpByDwgName = new OrderedDictionary();

                            compDataGrpByDwgName.Add(odEnum.Key, compDatas);
                        }
                    }

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Implementations fill the dictionary with values of type Collection&lt;ComponentData&gt;
        /// for the typed wrappers above to re-type.
        /// </summary>
        public abstract bool Convert(ComponentTag compTag, Collection<ComponentOcc> compOccs, ref OrderedDictionary compDataGrpByDwgName);
        public abstract bool ConvertToPanel(Collection<ComponentOcc> panelComps, ref OrderedDictionary compDataGrpByDwgName);

        private string _catalogPath = String.Empty;

        private static Collection<string> _compProps;
        /// <summary>
        /// Built on first read and reused afterward; every caller gets the same mutable collection,
        /// so a change made by one caller is seen by all.
        /// </summary>
        public static Collection<string> ComponentProperties
        {
            get
            {
                if (null == _compProps)
                {
                    _compProps = new Collection<string>();
                    _compProps.Add("CAT");
                    _compProps.Add("ASSYCODE");
                    _compProps.Add("DESC1");
                    _compProps.Add("DESC2");
                    _compProps.Add("DESC3");
                    _compProps.Add("MFG");
                    _compProps.Add("ITEM");
                    _compProps.Add("RATING1");
                    _compProps.Add("RATING2");
                    // The leading asterisk is part of the stored name and has to be matched
                    // exactly as written.
                    _compProps.Add("*CATALOGCATEGORY");
                }
                return _compProps;
            }
        }
    }


}
