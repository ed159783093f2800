using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;

namespace Autodesk.Electrical.Database
{
  /// <summary>
  /// Methods taking a ref collection report success through their bool result and work on the
  /// caller's collection. The caller must assign the variable before passing it, even to null.
  /// getAttribNames uses out, so an implementation must assign attribNames on every normal return,
  /// including failure.
  /// </summary>
  internal interface ICatalogStoreOps
  {
    ///<summary>
    /// Answer an array of main category names in this CatalogDBConnection.
    /// The caller needs to call ResetCategoryNames() sometime if the data can change
    /// while the connection is open.
    ///</summary>
    string[] getCategoryNames();

    /// <summary>
    /// Answer description of the specified category.
    /// Returns null if not found.
    /// </summary>
    string getCategoryDescription( string catName );

    /// <summary>
    /// Answer sub-category names and descriptions
    /// </summary>
    bool getComponentCategoryNames( ref Dictionary<string,string> catNameDescs );

    ///<summary>
    /// Convenience function that answers whether the named main category exists in this
    /// CatalogDBConnection.
    ///</summary>
    bool hasCategory(string catName);

    /// <summary>
    /// get vendors of specified main catName
    /// </summary>
    bool getManufacturers( string catName, ref Dictionary<string,string> manufacturers );

    ///<summary>
    /// Convenience function that answers a list of all values of a particular attribute in a specific main category. 
    ///</summary>
    ///<param name="catName"></param>The main category name to query
    ///<param name="attribIndex"></param>The 0-based index of the attribute to interrogate
    ///<param name="distinct"></param>Whether to return only distinct values
    ///<param name="vals"></param>An output parameter to hold the results
    bool getAttribValues(string catName, int attribIndex, bool distinct, ref List<string> vals);

    ///<summary>
    /// Convenience function that answers an array of strings containing the
    /// names of the attributes of a main category. Note that the length of the
    /// array is the physical column length of the category's table, which will
    /// be the length of DB_PRIMARY_ATTRIB_NUM plus DB_FREE_ATTRIB_NUM.
    ///</summary>
    ///<param name="catName"></param>
    ///<param name="attribNames"></param>If not overridden at the DBConnection level, the results are written here
    ///<param name="quoteNames"></param>If true, the attribute names are wrapped in square brackets
    bool getAttribNames(string catName, out string[] attribNames, bool quoteNames=true);


    ///<summary>
    /// Query a CatalogDBConnection by catalog item id for sub-assemblies.
    ///</summary>
    ///<returns>
    /// A collection of catalog item IDs for the sub-assemblies of the specified
    /// catalog entry.
    /// </returns>
    Collection<CatalogItemID>
    getSubAssemblies(CatalogItemID mainCatalog, string catName="");

    /// <summary>
    /// Query a CatalogDBConnection with a select statement.
    /// </summary>
    /// <param name="query">a valid SQL select statement</param>
    /// <returns>returns a DataTable containing the query results</returns>
    DataTable queryCatalogEntries(string query);

    // given catName, record # :: get its entry data in a datatable
    DataTable getCatalogEntry(string catName, CatalogItemID record);

    // given catName, array of records :: get their entry data in a datatable
    DataTable getCatalogEntries(string catName, CatalogItemID[] records);

  } // internal interface ICatalogStoreOps
} // namespace Autodesk.Electrical.Database
