/*
 * Supplies fixed English text for the mechatronics link-file dialogs; each property returns a
 * literal string, so nothing is looked up here.
 */
namespace Autodesk.Electrical.Mechatronics.Resources
{
    /// <summary>
    /// Strings of the mechatronics dialogs.
    /// </summary>
    static class StringResource
    {
        public static string SelectMtFileCaption
        {
            get { return "Select Mechatronics Link File"; }
        }

        public static string PromptFolderSelect
        {
            get { return "Select the folder for the mechatronics link file"; }
        }
    }
}
