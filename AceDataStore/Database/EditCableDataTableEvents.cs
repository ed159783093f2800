/*
 * Handles row and column change events of a cable edit DataTable. It remembers rows as they are
 * added, so that the first change to a new row's TERMPROP_LEVELS column loads that row's conductor
 * list from the store and writes it back when it is not empty. Changes to the first two columns of
 * an already modified row ask the store for the conductor list again. The conductor-list
 * dictionary is shared with whoever built this object, and deleting a row drops it from that
 * dictionary and from the added-row list.
 */
using System;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Data;

namespace Autodesk.Electrical.Database
{
    class EditCableDataTableEvents
    {
        ICatalogStore mStore;
        Dictionary<DataRow, OrderedDictionary> mConductorLists;
        /// <summary>
        /// Holds rows reported as added whose TERMPROP_LEVELS column has not changed yet; the
        /// initial capacity of 10 is only a sizing hint.
        /// </summary>
        List<DataRow> mAddedRows = new List<DataRow>(10);

        public EditCableDataTableEvents(ICatalogStore store, Dictionary<DataRow,OrderedDictionary> conductorLists)
        {
            this.mStore = store;
            this.mConductorLists = conductorLists;
        }

        public void RowChanging(object sender, DataRowChangeEventArgs e)
        {
            if (e.Action == DataRowAction.Add)
            {
                setNewlyAddedRow(e.Row);
            }
         }
        public void RowChanged(object sender, DataRowChangeEventArgs e) 
        {
        
        }
        public void ColumnChanging(object sender, DataColumnChangeEventArgs e) 
        { }

        public void ColumnChanged(object sender, DataColumnChangeEventArgs e)
        {
            // Ordinals 0 and 1 are the columns the inner comment calls Manufacturer and PartNum; a
            // change there skips the TERMPROP_LEVELS check below.
            if (e.Column.Ordinal == 0
                || e.Column.Ordinal == 1)
            {
                // Only Modified rows trigger the fetch; rows still in Added or Unchanged state do
                // not.
                if (DataRowState.Modified == e.Row.RowState)
                {
                    // check conductor list after Manufacturer or PartNum change
                    OrderedDictionary clrGaugelist = null;
                    mStore.getConductorList(e.Row, out clrGaugelist);
                }
            }
            else 
            {
                // The TERMPROP_LEVELS ordinal is asked of the store on every change rather than
                // cached here.
                if (e.Column.Ordinal
                == mStore.getExtendedAttributeIndex(ExtendedEditAttrib.TERMPROP_LEVELS))
                {
                    if (isNewlyAddedRow(e.Row))
                    {
                        // The row is unmarked before the fetch, so later edits to this column on
                        // the same row do not load the list again.
                        setNewlyAddedRow(e.Row,false);
                        OrderedDictionary conductorList = null;
                        mStore.getConductorList(e.Row, out conductorList);
                        // An empty list is not written back to the store.
                        if (conductorList.Count > 0)
                            mStore.setConductorList(e.Row, conductorList);
                    }
                }
            }
        }
        public void RowDeleting(object sender, DataRowChangeEventArgs e)
        { }
        public void RowDeleted(object sender, DataRowChangeEventArgs e) 
        {
            // List.Remove and Dictionary.Remove both return false for a row they do not hold, so
            // deleting an untracked row is harmless.
            mAddedRows.Remove(e.Row);
            mConductorLists.Remove(e.Row);
        }

        bool isNewlyAddedRow(DataRow row)
        {
            return mAddedRows.Contains(row);
        }

        void setNewlyAddedRow(DataRow row,bool isNew = true)
        {
            if (isNew)
                mAddedRows.Add(row);
            else
                mAddedRows.Remove(row);
        }
    }
}
