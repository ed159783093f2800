/*
 * Records the ids of objects that are appended, erased or modified in one drawing database between
 * BeginMonitoring and EndMonitoring, by subscribing to three of that database's object events. Ids
 * collect in one list with repeats, and DirtyEntitIds gives each id once. While a database is
 * attached, BeginMonitoring does nothing, so EndMonitoring must run before monitoring a different
 * database.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.Electrical.AceCatalogBrowser
{
    public class DatabaseMonitor
    {
        private Autodesk.AutoCAD.DatabaseServices.Database m_database;
        /// <summary>
        /// Ids are kept in event order, with repeats when one object raises several events; the
        /// list is cleared when monitoring starts.
        /// </summary>
        private Collection<ObjectId> m_dirtyEntityIds = new Collection<ObjectId>();

        public DatabaseMonitor()
        {
        }

        public IEnumerable<ObjectId> DirtyEntitIds
        {
            // Distinct is deferred and runs again on each enumeration, so an object that is
            // appended and then modified is listed once.
            get { return m_dirtyEntityIds.Distinct(); }
        }

        public void BeginMonitoring(Autodesk.AutoCAD.DatabaseServices.Database db)
        {
            // Returning early keeps the handlers from being subscribed twice to the same or
            // another database.
            if (m_database != null)
            {
                return;
            }
            if (db == null)
            {
                return;
            }
            m_database = db;
            // Clearing here keeps ids from an earlier session out of the new one.
            ClearEntities();
            m_database.ObjectAppended += ObjectAppendedHandler;
            m_database.ObjectErased += ObjectErasedHandler;
            m_database.ObjectModified += ObjectModifiedHandler;
        }

        public void EndMonitoring()
        {
            if (m_database == null)
            {
                return;
            }
            // Detaching lets BeginMonitoring attach again; the collected ids stay readable after
            // this.
            m_database.ObjectAppended -= ObjectAppendedHandler;
            m_database.ObjectErased -= ObjectErasedHandler;
            m_database.ObjectModified -= ObjectModifiedHandler;
            m_database = null;
        }

        public void ClearEntities()
        {
            m_dirtyEntityIds.Clear();
        }

        private void ObjectAppendedHandler(object sender, ObjectEventArgs e)
        {
            m_dirtyEntityIds.Add(e.DBObject.Id);
        }

        private void ObjectErasedHandler(object sender, ObjectErasedEventArgs e)
        {
            //to ensure removing the copied emx when deleting symbol from drawing using command
            m_dirtyEntityIds.Add(e.DBObject.Id);
        }

        private void ObjectModifiedHandler(object sender, ObjectEventArgs e)
        {
            m_dirtyEntityIds.Add(e.DBObject.Id);
        }
    }
}
