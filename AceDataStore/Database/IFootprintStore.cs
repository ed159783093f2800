/*
 * Contract for a footprint store that exposes its DataStore. It has schema reads, raw queries and
 * non-query commands, record counts per table, table creation, and an edit cycle. Edits go through
 * createEditView, updateEditTable and insertEditTable, with acceptEditChanges returning a bool and
 * rejectEditChanges returning nothing.
 */
using System.Collections.Generic;
using System.Data;

namespace Autodesk.Electrical.Database
{
    public interface IFootprintStore
    {
        DataStore DbStore { get; }
        DataTable getSchemaTable(string tableName);

        DataTable fillSchemaSource(string tableName);

        string[] getTableNames();

        bool execFootprintNonQueryCmd(string cmdText);

        DataTable queryFootprintEntries(string query);
        int getFootprintRecordCount(string tblName);

        void clearFootprintCache();

        bool createNewFootprintTable(string tableName);

        // Returns the schema (column names, etc.) from the requested table
        DataTable getTableSchema(string tableName);

        /// <summary>
        /// Records are addressed by a manufacturer name plus an array of FootprintItemID, much as
        /// catalog entries use a category name and CatalogItemID.
        /// </summary>
        DataTable getFootprintEntries(
            string manufacturerName,
            FootprintItemID[] records);

        /// <summary>
        /// The view is built for one manufacturer from an existing search view.
        /// </summary>
        DataView createEditView(string manufacturerName, DataView searchView);

        bool acceptEditChanges();

        void rejectEditChanges();

        bool updateEditTable(
            DataTable editTable,
            Dictionary<string, string> data
            );


        bool insertEditTable(
            DataTable editTable,
            Dictionary<string, string> data
            );
    }
}
