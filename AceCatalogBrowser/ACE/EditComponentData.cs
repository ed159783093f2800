using System.Collections.ObjectModel;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.ACE.LispUtil
{
    /// <summary>
    /// The values the symbol insertion (wd_inscat_main_wrapper) fills into the component's edit dialog.
    /// </summary>
    public class EditComponentData
    {
        public string CatalogNumber { get; set; }
        public string Manufacturer { get; set; }
        public string AssemblyCode { get; set; }
        public string TextValue { get; set; }
        public string Category { get; set; }
        public string WebLink { get; set; }
        public string Installation { get; set; }
        public string Location { get; set; }
        public string Description1 { get; set; }
        public string Description2 { get; set; }
        public string Description3 { get; set; }
        public Collection<string> PinList { get; set; } = new Collection<string>();

        /// <summary>
        /// Appends the list (catalog mfg assycode textvalue category weblink installation location desc1 desc2 desc3 (pins...)),
        /// nil for a value not set.
        /// </summary>
        public void AddToResultBuffer(ResultBuffer rb)
        {
            // The order here is the list shape in the summary: eleven values, then the pin list.
            // LISP reads the list by position, so reordering shifts every field.
            rb.Add(new TypedValue((int)LispDataType.ListBegin));
            foreach (string value in new[] { CatalogNumber, Manufacturer, AssemblyCode, TextValue, Category, WebLink,
                                             Installation, Location, Description1, Description2, Description3 })
            {
                // A null value becomes nil, never an empty string, so the outer list always has
                // exactly eleven values before the pin list.
                rb.Add(value == null ? new TypedValue((int)LispDataType.Nil) : new TypedValue((int)LispDataType.Text, value));
            }
            // The pin sublist is always written, even as an empty list when PinList has no
            // entries. PinList must not be null here, because foreach over null throws.
            rb.Add(new TypedValue((int)LispDataType.ListBegin));
            foreach (string pin in PinList)
            {
                rb.Add(new TypedValue((int)LispDataType.Text, pin));
            }
            rb.Add(new TypedValue((int)LispDataType.ListEnd));
            rb.Add(new TypedValue((int)LispDataType.ListEnd));
        }
    }
}
