/*
 * Creates catalog tables in an Access database through the inherited store. Each method fills a
 * fixed CREATE TABLE statement with a table name, runs it with DbStore.executeNonQuery and returns
 * that call's success flag.
 */
using System;
using System.Data.OleDb;

namespace Autodesk.Electrical.Database
{
    public class AccessDbCatalogStoreImpl : DbCatalogStoreImpl
    {
        public AccessDbCatalogStoreImpl(ICatalogStore Parent)
            : base(Parent, DbStoreMode.AccessMode)
        {
        }

        /// <summary>
        /// Constructor specifing file name of the contructor
        /// </summary>
        /// <param name="fileName">the filename, if no path supplied then will be created under the project folder.</param>
        public AccessDbCatalogStoreImpl(ICatalogStore Parent, string fileName)
            : base(Parent, DbStoreMode.AccessMode, fileName)
        {
        }
        protected override bool createMiscCatTable(string miscCat)
        {
            // {0} is replaced by the table name after the line breaks are flattened. RECNUM
            // AUTOINCREMENT gives each row a generated record number. miscCat is inserted exactly
            // as passed, so any bracketing must already be on it.
            string query = @"CREATE TABLE {0} (
            [CATALOG] TEXT(60),
            [MANUFACTURER] TEXT(24),
            [DESCRIPTION] TEXT(150),
            [RATING] TEXT(100),
            [TYPE] TEXT(100),
            [MISCELLANEOUS1] TEXT(100),
            [MISCELLANEOUS2] TEXT(100),
            [ASSEMBLYCODE] TEXT(60),
            [ASSEMBLYLIST] TEXT(60),
            [ASSEMBLYQUANTITY] TEXT(8),
            [USER1] TEXT(100),
            [USER2] TEXT(100),
            [USER3] TEXT(100),
            [TEXTVALUE] TEXT(255),
            [WEBLINK] TEXT(255),
            [WDBLKNAM] TEXT(60),
            [SYMBOL2D] MEMO,
            [SYMBOL3D] MEMO,
            [RECNUM] AUTOINCREMENT);";
            query = query.Replace("\r\n", " ");
            int numberOfRowsAffected = 0;
            return DbStore.executeNonQuery(string.Format(query, miscCat), ref numberOfRowsAffected);
        }

        public override bool createNewCatTable(string tableName)
        {
            // Same shape as the miscellaneous table, except for the DESCRIPTION length and the
            // QUERY2, QUERY3, MISC1 and MISC2 columns that take the place of the MISCELLANEOUS
            // ones.
            string query = @"CREATE TABLE {0} (
            [CATALOG] TEXT(60),
            [MANUFACTURER] TEXT(24),
            [DESCRIPTION] TEXT(255),
            [QUERY2] TEXT(100),
            [QUERY3] TEXT(100),            
            [MISC1] TEXT(100),
            [MISC2] TEXT(100),
            [ASSEMBLYCODE] TEXT(60),
            [ASSEMBLYLIST] TEXT(60),
            [ASSEMBLYQUANTITY] TEXT(8),
            [USER1] TEXT(100),
            [USER2] TEXT(100),
            [USER3] TEXT(100),
            [TEXTVALUE] TEXT(255),
            [WEBLINK] TEXT(255),
            [WDBLKNAM] TEXT(60),
            [SYMBOL2D] MEMO,
            [SYMBOL3D] MEMO,
            [RECNUM] AUTOINCREMENT);";

            query = query.Replace("\r\n", " ");
            int rowsAffected = 0;
            // Wraps the name in brackets and doubles any closing bracket so that it stays one
            // identifier: "A]B" becomes "[A]]B]". A null name gives "[]".
            tableName = "[" + tableName?.Replace("]", "]]") + "]";
            return DbStore.executeNonQuery(string.Format(query, tableName), ref rowsAffected);
        }

        public override int getCommandTimeout()
        {
            // Always reports -1, and setCommandTimeout ignores its argument, so this class keeps
            // no timeout.
            return -1;
        }

        public override void setCommandTimeout(int timeout)
        {
        }
    }
}
