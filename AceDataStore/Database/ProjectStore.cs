using System.Collections.Specialized;
using System.Collections.ObjectModel;
using System.Collections.Generic;

namespace Autodesk.Electrical.Database
{
    /// <summary>
    /// Schematic Project database class - i.e.  electbase.edb
    /// 
    /// </summary>
    public class ProjectStore
    {
        // a reference to the data store object.
        private DataStore mDataStore;

        /// <summary>
        /// This constructor is used for clients to set up their database connection.
        /// </summary>
        /// <param name="dbFileName"></param>
        public ProjectStore(string dbFileName)
        {
            // If the file does not exist, no store is created and mDataStore stays null. Then
            // connect returns false, queries return null or false, and setters do nothing.
            if (System.IO.File.Exists(dbFileName))
            {
                mDataStore = new AccessDbProjectStore(dbFileName);
            }
        }

        /// <summary>
        /// This function opens a connection to a data store.
        /// </summary>
        /// <returns></returns>
        public bool connect()
        {
            // Short-circuit keeps connect from being called on a missing store.
            return (mDataStore != null && mDataStore.connect());
        }

        /// <summary>
        /// This function closes an open connection to a data store.
        /// </summary>
        public void disconnect()
        {
            if (mDataStore != null)
            {
                // Does nothing when no store was created.
                mDataStore.disconnect();
            }
        }

        public ProjectStoreOpMode OpMode
        {
            get
            {
                // Only a store implementing IProjectStoreOps supports the operations in this
                // class. Any other store, or none, reads as None and ignores writes.
                var ipcOps = mDataStore as IProjectStoreOps;
                if (ipcOps != null)
                {
                    return ipcOps.OpMode;
                }
                return ProjectStoreOpMode.None;
            }
            set
            {
                var ipcOps = mDataStore as IProjectStoreOps;
                if (ipcOps != null)
                {
                    ipcOps.OpMode = value;
                }
            }
        }

        /// <summary>
        /// Get components in all drawings
        /// </summary>
        public Collection<ComponentOcc> getRelatedComponentOccs(OccType occType, OccID compOccId, bool isPinInfoRequired, bool includeSelf = false, Collection<string> attributeNames = null)
        {
            var ipcOps = mDataStore as IProjectStoreOps;
            // Null is returned when there is no store implementing IProjectStoreOps.
            return (ipcOps != null) ? ipcOps.getRelatedComponentOccs(occType, compOccId, isPinInfoRequired, includeSelf, attributeNames) : null;
        }

        /// <summary>
        /// Get Terminal Occurrences in the same strip
        /// </summary>
        public Collection<TerminalOcc> getTerminalOccsInSameStrip(OccType occType, OccID termOccId, bool includeSelf = false)
        {
            var ipcOps = mDataStore as IProjectStoreOps;
            return (ipcOps != null) ? ipcOps.getTerminalOccsInSameStrip(occType, termOccId, includeSelf) : null;
        }

        /// <summary>
        /// Get Terminal Occurrences for connections at the same terminal
        /// </summary>
        public Collection<TerminalOcc> getTerminalOccsForSameTerminal(OccType occType, OccID termOccId, Collection<string> attributeNames = null)
        {
            var ipcOps = mDataStore as IProjectStoreOps;
            return (ipcOps != null) ? ipcOps.getTerminalOccsForSameTerminal(occType, termOccId, attributeNames) : null;
        }

        /// <summary>
        /// 
        /// </summary>
        public Collection<Drawing> getAllDrawings()
        {
            var ipcOps = mDataStore as IProjectStoreOps;
            return (ipcOps != null) ? ipcOps.getAllDrawings() : null;
        }

        /// <summary>
        /// 
        /// </summary>
        public System.Collections.Generic.Dictionary<int, string> getAllDrawingNames()
        {
            var ipcOps = mDataStore as IProjectStoreOps;
            return (ipcOps != null) ? ipcOps.getAllDrawingNames() : null;
        }

        /// <summary>
        /// 
        /// </summary>
        public bool getComponentOccs(DrawingID dwgId, OccType occType, bool bIsPinInfoRequired, Collection<string> attributeNames, ref OrderedDictionary compOccs)
        {
            var ipcOps = mDataStore as IProjectStoreOps;
            // compOccs is passed through by reference. Without a capable store it is left
            // untouched and false is returned.
            return (ipcOps != null) && ipcOps.getComponentOccs(dwgId, occType, bIsPinInfoRequired, attributeNames, ref compOccs);
        }

        /// <summary>
        /// 
        /// </summary>
        public bool getComponentOccConns(Collection<string> attributeNames, ref Collection<CompOccConn> conns)
        {
            var ipcOps = mDataStore as IProjectStoreOps;
            // Same rule as getComponentOccs: conns is untouched and false is returned when no
            // capable store exists.
            return (ipcOps != null) && ipcOps.getComponentOccConns(attributeNames, ref conns);
        }

        /// <summary>
        /// 
        /// </summary>
        public OrderedDictionary getDrawingProperties(DrawingID dwgId, Collection<string> propertyNames)
        {
            var ipcOps = mDataStore as IProjectStoreOps;
            return (ipcOps != null) ? ipcOps.getDrawingProperties(dwgId, propertyNames) : null;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="catalogDbFileName"></param>
        /// <param name="altCatalogDbFileName"></param>
        public void initCategoryEvaluator(string catalogDbFileName, string altCatalogDbFileName)
        {
            // Without a capable store this call is skipped silently, so the caller cannot tell
            // whether the evaluator was initialized.
            var ipcOps = mDataStore as IProjectStoreOps;
            if (ipcOps != null)
            {
                ipcOps.initCategoryEvaluator(catalogDbFileName, altCatalogDbFileName);
            }
        }
    }
}
