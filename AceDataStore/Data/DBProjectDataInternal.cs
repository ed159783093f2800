/*
 * Base for a project database backed by a DataStore. The constructor gets the store from
 * DataStoreCreator and shares its query builder, and the schema methods read SQL from an embedded
 * resource whose path the subclass supplies. ReadResourceFile splits that script into statements
 * ending with the builder's command splitter and filters them. Callers run the accepted statements
 * in order and stop at the first failure. FillDBStructure runs the whole script,
 * CreateTablesAndIndexes runs only statements for named objects, UpdateDatabase runs the update
 * script and records the version in DATAMODEL, and GetSchema lists existing tables and indexes.
 */
using Autodesk.Electrical.Database;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

namespace Autodesk.Electrical.Data
{
	/// <summary>
	/// Class to house the base functionality for interaction with the Database.
	/// </summary>
	/// <remarks>Related to DBProjectData</remarks>
	abstract class DBProjectDataInternal
	{
		/// <summary>
		/// The error log is created first because the store creator receives it. If creation yields
		/// null, QueryBuilder is null too and HasValidData is false; the access manager discards
		/// such instances.
		/// </summary>
		public DBProjectDataInternal(DbStoreMode mode, string connContext, Boolean isConnectionPool, Boolean enableCache = true)
		{
			this.ErrorDataLog = new ErrorDataLog();
			// aal database
			mData = DataStoreCreator.Instance.Create(mode, connContext, this.ErrorDataLog, false, true, isConnectionPool);
			QueryBuilder = mData?.QueryBuilder;
			if(mData != null)
            {
                mData.CheckWriteAccessEnabled = false;
            }
						
			// With caching disabled, mCache stays null, so subclasses have to test it before use.
			if (enableCache)
            {
                mCache = new ProjectDataCache();
            }
		}
        #region Properties
        public ErrorDataLog ErrorDataLog { get; }
        /// <summary>
        /// Operational mode
        /// </summary>
        /// <remarks>We want a Data API that can support Projects which can be
        /// HCS / PnPP / PDMC
        /// </remarks>
        public ProjectOpMode OpMode { get; set; }
        /// <summary>
        /// Query Builder to build Query Expressions
        /// </summary>
        internal IQueryBuilder QueryBuilder { get; }
        public Boolean HasValidData => mData != null;
        #endregion
        #region Methods
        internal Boolean FillDBStructure()
        {
            return ExecuteDBStructureNonQueries();
        }

        protected
        Boolean execQuery(string cmdText, ref DataTable dtResult)
        {
            // Returns false without touching dtResult when no store was created.
            if (mData == null)
            {
                return false;
            }

            return mData.execQuery(cmdText, ref dtResult);
        }
        /// <summary>
        /// Runs every statement of the schema script, then a DATAMODEL insert with the current
        /// version and time. It stops at the first failing statement and returns false, and
        /// statements already run are not undone here. A missing or unreadable resource returns
        /// false before anything runs.
        /// </summary>
        protected virtual Boolean ExecuteDBStructureNonQueries()
        {
            List<string> resourceQuries = ReadResourceFile(GetDataSchemaResourcePath(), query => true);
            if (resourceQuries == null)
            {
                return false;
            }

            resourceQuries.Add(BuildDateTimeInsertQuery());

            foreach (var query in resourceQuries)
            {
                var x = 0;
                if(!mData.executeNonQuery(query, ref x))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns the union of table and index names, or an empty set if either schema table came
        /// back null. Returns null when connecting or reading the schema throws, with the error
        /// logged as a connection error.
        /// </summary>
        protected virtual HashSet<string> GetSchema()
        {
            HashSet<string> objects = new HashSet<string>();
            DataTable dtTables = null;
			DataTable dtIndexes = null;

            try
			{
			    mData.connect();
			    dtTables = mData.GetSchema("Tables");
			    dtIndexes = mData.GetSchema("Indexes");

			    mData.disconnect();
			}
			catch (Exception e)
			{
			     handleException(e, ErrorType.StorageConnection);
                 return null;
            }
			
            // The sets compare names case-sensitively with the default comparer, which matters for
            // the Contains checks in CreateTablesAndIndexes.
            HashSet<string> indexes = dtIndexes?.Rows.OfType<DataRow>().Select(v => v["INDEX_NAME"].ToString()).ToHashSet();
            HashSet<string> tables = dtTables?.Rows.OfType<DataRow>().Select(v => v["TABLE_NAME"].ToString()).ToHashSet();            

            if(tables != null && indexes != null)
            {
                objects = tables.Concat(indexes).ToHashSet();
            }

            return objects;
        }

        /// <summary>
        /// objects is the set of names to create. A statement is kept when the builder's table
        /// regex or index regex matches a name in it that is in the set. Example: with {"WD_M"},
        /// only statements whose matched name equals WD_M run. A DATAMODEL insert is added only
        /// when DATAMODEL itself is being created. The store is disconnected in finally on every
        /// exit, including exceptions from regex construction.
        /// </summary>
        protected virtual Boolean CreateTablesAndIndexes(HashSet<string> objects)
        {
            Regex tableRegex;
            Regex indexNameRegex;

            try
            {
                tableRegex = new Regex(QueryBuilder.TableNameFromCreateTableRegex);
                indexNameRegex = new Regex(QueryBuilder.IndexNameRegex);

                List<String> resourceQuries = ReadResourceFile(GetDataSchemaResourcePath(), query =>
                {
                    Match tableMatch = tableRegex.Match(query);
                    Match indexMatch = indexNameRegex.Match(query);
                    // && binds tighter than ||, so either a table match or an index match alone is
                    // enough.
                    return tableMatch.Success && objects.Contains(tableMatch.Value) ||
                    indexMatch.Success && objects.Contains(indexMatch.Value);
                });

                if (resourceQuries != null)
                {
                    if(objects.Contains(DBProjectDataConstants.TableDataModel))
                    {
                        resourceQuries.Add(BuildDateTimeInsertQuery());
                    }

                    foreach (String query in resourceQuries)
                    {
                        var x = 0;
                        if(!mData.executeNonQuery(query, ref x))
                        {
                            return false;
                        }
                    }

                    return true;
                }
                else
                {
                    return false;
                }
            }
            finally
            {
                mData.disconnect();
            }
        }

        /// <summary>
        /// Reads Resource sql file to figure out contents of Schema we need to use to construct project database.
        /// </summary>
        /// <remarks>Ideally SchemaTables/Indexes would be private members</remarks>
        protected virtual void ReadSchemaToCreate()
        {
            // Initial SchemaTables based on script.
            Regex tableRegex = new Regex(QueryBuilder.TableNameFromCreateTableRegex);
            Regex indexNameRegex = new Regex(QueryBuilder.IndexNameRegex);
            // New sets replace any earlier contents. A statement can add to both sets, and if the
            // resource cannot be read both sets stay empty.
            SchemaTables = new HashSet<string>();
            SchemaIndexes = new HashSet<string>();
            List<String> resourceQries = ReadResourceFile(GetDataSchemaResourcePath(), str => true);
            if (resourceQries != null)
            {
                foreach (String query in resourceQries)
                {
                    Match tblMatch = tableRegex.Match(query);
                    if (tblMatch.Success)
                    {
                        // Matches are trimmed before storing.
                        SchemaTables.Add(tblMatch.Value.Trim());
                    }
                    Match idxMatch = indexNameRegex.Match(query);
                    if (idxMatch.Success)
                    {
                        SchemaIndexes.Add(idxMatch.Value.Trim());
                    }
                }
            }
        }

        /// <summary>
        /// Reads Custom Resource sql file to update the existing database to latest version.
        /// </summary>
        protected virtual Boolean UpdateDatabase(Boolean isDataModelExist)
        {
            // Runs the update script. When DATAMODEL exists, it also stamps UPDATETIME with the
            // current time on the rows selected by a null UPDATETIME condition, then inserts a
            // fresh version row, so each successful call with isDataModelExist true adds one
            // DATAMODEL row. Any failing statement returns false and leaves earlier statements
            // applied, and finally disconnects the store.
            try
            {
                List<String> customResourceQries = ReadResourceFile(GetUpdateDataSchemaResourcePath(), query => true);
                if (customResourceQries == null)
                {
                    return false;
                }

                foreach (String query in customResourceQries)
                {
                    var x = 0;
                    if(!mData.executeNonQuery(query, ref x))
                    {
                        return false;
                    }
                }

                // Without DATAMODEL there is nothing to stamp or insert into, so the method ends
                // after the script.
                if (!isDataModelExist)
                {
                    return true;
                }

                Collection<Tuple<string, string, CompareOperator>> filterSchemaWhere = new Collection<Tuple<string, string, CompareOperator>>
                {
                    new Tuple<string, string, CompareOperator>(DBProjectDataConstants.DataModelColumnUpdateTime, null, CompareOperator.Equal)
                };
                string whereExpr = QueryBuilder.BuildQueryWhereExpression(DBProjectDataConstants.TableDataModel, filterSchemaWhere, WhereUnionOp.And);
                string sq = QueryBuilder.BuildSelectQuery(DBProjectDataConstants.TableDataModel, DBProjectDataConstants.DataModelColumnVersion, whereExpr);
                DataTable dt = null;
                if(!mData.execQuery(sq, ref dt))
                    return false;

                List<String> customQueryList = new List<string>();

                string setExpr = QueryBuilder.BuildQuerySetExpression(new OrderedDictionary
                {
                    { DBProjectDataConstants.DataModelColumnUpdateTime, DateTime.Now.ToString() }
                });
                // The UPDATE is queued only when the select found rows, and it reuses the same
                // WHERE text as the select.
                if (dt.Rows.Count > 0)
                {
                    customQueryList.Add(QueryBuilder.BuildUpdateQuery(DBProjectDataConstants.TableDataModel, setExpr, whereExpr));
                }

                // The insert comes after the UPDATE, so the new row, whose UPDATETIME is not set
                // here, is not stamped by it.
                customQueryList.Add(BuildDateTimeInsertQuery());

                foreach (String query in customQueryList)
                {
                    var x = 0;
                    if(!mData.executeNonQuery(query, ref x))
                    {
                        return false;
                    }
                }

                return true;
            }
            finally
            {
                mData.disconnect();
            }
        }

        /// <summary>
        /// Reads the queries from an embedded sql resource file.
        /// </summary>
        /// <returns>The queries accepted by the condition, or null on failure.</returns>
        protected List<String> ReadResourceFile(string path, Func<string, bool> addQueryCondition)
        {
            // Lines build up into a statement until one whose trimmed end finishes with
            // QueryBuilder.CommandSplitter, and each kept statement keeps its line breaks. Empty
            // lines are dropped, but whitespace-only lines are kept, and text after the last
            // splitter is discarded. If the splitter were ";", the lines "CREATE TABLE A" and "(X
            // INT);" would form one statement. A missing resource makes GetManifestResourceStream
            // return null and the StreamReader constructor throw, which is logged and yields null.
            List<String> queries = new List<String>();
            try
            {
                using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(path))
                using (StreamReader reader = new StreamReader(stream))
                {
                    StringBuilder queryBuilder = new StringBuilder();
                    while (reader.Peek() != -1)
                    {
                        String line = reader.ReadLine();
                        if (String.IsNullOrEmpty(line))
                        {
                            continue;
                        }

                        queryBuilder.AppendLine(line);
                        if (line.TrimEnd().EndsWith(QueryBuilder.CommandSplitter, StringComparison.Ordinal))
                        {
                            String query = queryBuilder.ToString();
                            if(addQueryCondition(query))
                            {
                                queries.Add(query);
                            }
                            
                            // Clearing after every complete statement, even a rejected one, keeps
                            // rejected text out of the next statement.
                            queryBuilder.Clear();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                handleException(ex, ErrorType.StorageCreation);
                return null;
            }

            return queries;
        }

        /// <summary>
        /// Get data schema resource path to read schema query.
        /// </summary>
        /// <returns>Resource path.</returns>
        protected abstract string GetDataSchemaResourcePath();

        /// <summary>
        /// Get update data schema resource path to read schema query.
        /// </summary>
        /// <returns>Resource path.</returns>
        protected abstract string GetUpdateDataSchemaResourcePath();

        /// <summary>
        /// The creation time is DateTime.Now formatted by the current culture's default pattern, so
        /// stored text varies with machine locale.
        /// </summary>
        protected String BuildDateTimeInsertQuery()
        {
            OrderedDictionary insertValues = new OrderedDictionary
            {
                { DBProjectDataConstants.DataModelColumnVersion, DBProjectDataConstants.DataSchemaVersion },
                { DBProjectDataConstants.DataModelColumnDescription, DBProjectDataConstants.DataSchemaVersionName },
                { DBProjectDataConstants.DataModelColumnCreationTime, DateTime.Now.ToString() }
            };
            QueryBuilder.BuildQueryValuesExpression(insertValues, out string columns, out string values);
            return QueryBuilder.BuildInsertQuery(DBProjectDataConstants.TableDataModel, columns, values);
        }

		/// <summary>
		/// Errors are recorded, not rethrown, so callers see only the false or null return.
		/// </summary>
		protected void handleException(Exception ex, ErrorType type)
        {
            ErrorDataLog?.Add(ex, type);
        }


        #endregion

        #region Properties and Data members

        /// <summary>
        /// Null when the instance was built with enableCache false.
        /// </summary>
        protected readonly ProjectDataCache mCache;
        /// <summary>
        /// Null when DataStoreCreator returned nothing. execQuery guards against that, but the
        /// schema methods use it directly, so check HasValidData first.
        /// </summary>
        protected DataStore mData;
        /// <summary>
        /// Filled by ReadSchemaToCreate from the schema script.
        /// </summary>
        protected abstract HashSet<string> SchemaTables { get; set; }
        protected abstract HashSet<string> SchemaIndexes { get; set; }
        #endregion
    }
}
