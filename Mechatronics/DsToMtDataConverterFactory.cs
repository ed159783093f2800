using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Autodesk.Electrical.Database;
using Autodesk.Mechatronics.Core;

namespace Autodesk.Electrical.Mechatronics
{
    /// <summary>
    /// Maps an occurrence's runtime type plus generic type to a creator for its converter. The
    /// table is filled only by the static constructor and is only read after that.
    /// </summary>
    class DsToMtDataConverterFactory
    {
        /// <summary>
        /// key = ComponentOcc type
        /// value = Creator method for this type
        /// </summary>
        private static Dictionary<ComponentTypes, Func<MtDataCacheHelper, DsToMtDataConverter>> _cvtCreators;

        /// <summary>
        /// Initializer
        /// </summary>
        static DsToMtDataConverterFactory()
        {
            _cvtCreators = new Dictionary<ComponentTypes, Func<MtDataCacheHelper, DsToMtDataConverter>>();

            // This key carries no generic type, so it serves plain component occurrences. PLC,
            // connector, plug and cable occurrences each get their own key.
            ComponentTypes componentsOcc = new ComponentTypes(typeof(ComponentOcc));
            ComponentTypes plcComps = new ComponentTypes(typeof(ComponentOcc), OccGenericType.PLC);
            ComponentTypes connectors = new ComponentTypes(typeof(ComponentOcc), OccGenericType.Connector);
            // Plugs are served by the connector converter, so they also get the catalog path
            // fallback in CreateCvt.
            ComponentTypes plugs = new ComponentTypes(typeof(ComponentOcc), OccGenericType.Plug);
            ComponentTypes cables = new ComponentTypes(typeof(ComponentOcc), OccGenericType.Cable);
            ComponentTypes schemTerminal = new ComponentTypes(typeof(TerminalSchOcc));
            ComponentTypes panelTerminal = new ComponentTypes(typeof(TerminalPanelOcc));
            
            RegisterCvtCreator(componentsOcc, DsToMtCompDataConverter.CreateInstance);
            //generic type PLC
            RegisterCvtCreator(plcComps, DsToMtPlcDataConverter.CreateInstance);
            //generic type Connector
            RegisterCvtCreator(connectors, DsToMtConnectorDataConverter.CreateInstance);
            //generic type Plug
            RegisterCvtCreator(plugs, DsToMtConnectorDataConverter.CreateInstance);
            //generic type Cable
            RegisterCvtCreator(cables, DsToMtCableDataConverter.CreateInstance);
            //TerminalSchOcc 
            RegisterCvtCreator(schemTerminal, DsToMtTermDataConverter.CreateInstance);
            //TerminalPanelOcc
            RegisterCvtCreator(panelTerminal, DsToMtTermDataConverter.CreateInstance);

            // Add new converters here
        }

        /// <summary>
        /// Try to get a converter for the collection of ComponentOcc object
        /// </summary>
        /// <typeparam name="T">any object derived from ComponentOcc</typeparam>
        /// <param name="compOccs">collection of ComponentOcc objects</param>
        /// <returns>an DsToMtDataConverter instance; null if no applicable converter exists.</returns>
        public static DsToMtDataConverter CreateCvt<T>(Collection<T> compOccs, MtDataCacheHelper cacheHelper = null, string catalogDbPath = "") where T : ComponentOcc
        {
            ComponentOcc compOcc = null;
            if (compOccs != null && compOccs.Count > 0)
            {
                // The representative is the first element, unless a connector or plug with a
                // non-NULL generic type is found. In that case the first such one wins.
                compOcc = compOccs[0];

                // In some cases, only the connector graphics have catalog attributes, and the connector pins do not.
                // For these cases, let the converter based on the generic type of the connector graphics
                // be created.  We also need to check all comp occs to find the one with non-zero generic type.
                foreach (T comp in compOccs)
                {
                    if (OccType.Connector == comp.OccurrenceType || OccType.Plug == comp.OccurrenceType)
                    {
                        if (comp.OccurrenceGenericType != OccGenericType.NULL)
                        {
                            compOcc = comp;
                            break;
                        }
                    }
                }
            }

            // A null or empty collection yields null.
            if (null == compOcc)
                return null;

            Func<MtDataCacheHelper, DsToMtDataConverter> cvtCreator = null;
            DsToMtDataConverter converter = null;

            // The key uses the chosen occurrence's runtime type, not T.
            ComponentTypes compType = new ComponentTypes(compOcc.GetType(), compOcc.OccurrenceGenericType);
            if (_cvtCreators.TryGetValue(compType, out cvtCreator) && cvtCreator != null)
            {
                // cacheHelper may be null and is passed to the creator as is. The catalog path is
                // applied only when the result is exactly DsToMtConnectorDataConverter and the
                // path is non-empty.
                converter = cvtCreator(cacheHelper);

                // Assign default catalog db path when connector doesn't have catalog db path, which may happen before 2013.
                if (converter.GetType() == typeof(DsToMtConnectorDataConverter) && !string.IsNullOrEmpty(catalogDbPath))
                {
                    (converter as DsToMtConnectorDataConverter).CatalogDBPath = catalogDbPath;
                }
            }

            // Null when no creator is registered for the key.
            return converter;
        }

        private static void RegisterCvtCreator(ComponentTypes type, Func<MtDataCacheHelper, DsToMtDataConverter> creator)
        {
            // Indexer assignment overwrites, so registering the same key twice keeps the last
            // creator.
            _cvtCreators[type] = creator;
        }
    }
}
