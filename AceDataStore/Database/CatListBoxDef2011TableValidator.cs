using System.Data;

namespace Autodesk.Electrical.Database
{
  ///<summary>
  /// A class that validates a data table based on the definition of _LISTBOX_DEF
  /// that the recent incarnations of the catalog manager use.
  ///</summary>
  public class CatListBoxDef2011TableValidator : AceTableValidator
  {
    /// <summary>
    /// Name comparison ignores case, so a table named "_listbox_def" also qualifies.
    /// </summary>
    public CatListBoxDef2011TableValidator( DataTable standard ) : base(standard) {}

    public override AceTableType TableType
    {
      get { return AceTableType.CAT_LIST_BOX_DEF_2011; }
    }

    private static string TABLE_NAME= "_LISTBOX_DEF";
    private static int    COL_NUM   =  18;

    //---------------------------- MEATY STUFF HERE ONLY ---------------------------
    ///<summary>
    /// Answer whether the passed data table is like _LISTBOX_DEF
    /// that the catalog manager uses.
    ///</summary>
    public static bool isThisType( DataTable table )
    {
      bool result= false;

      if (string.Compare(table.TableName, TABLE_NAME, true) == 0)
      {
        DataColumnCollection cols= table.Columns;
        // The count check runs first so the index checks below never address a missing column; a
        // table with more than 18 columns still qualifies.
        if (cols.Count >= COL_NUM)
        {
          result=     isFieldTextType(cols,  0, 16)   // CAT_NAME
                  &&  isFieldLongType(cols, 17);
        }
      }

      return result;
    } // public static bool isThisType( DataTable table )

  } // public class CatListBoxDef2011TableValidator : AceTableValidator
} // namespace Autodesk.Electrical.Database
