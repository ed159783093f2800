/*
 * Reports the sync-on-save option, reading it from the live browser view model's cross-project
 * settings when an instance exists.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Autodesk.Mechatronics.Connectivity.ApplicationInterface;
using Autodesk.Mechatronics.Core;
using Autodesk.Mechatronics.CoreUtilities;
using Autodesk.Mechatronics.Resources;
using Autodesk.Mechatronics.Controls;

namespace Autodesk.Mechatronics.CommonCtrls
{
    public class UserSettings
    {
        public static bool IsSyncOnSaveChecked()
        {
            bool isSyncOnSave = false;
            if (BrowserViewModel.GetInstance() != null) // If active, get from the instance.
            {
                isSyncOnSave = BrowserViewModel.GetInstance().BrowserSettings.CrossProjectSettings.IsSyncOnSaveChecked;
            }
            else
            {
                // Without an active instance, the value is that of a freshly constructed
                // CrossProjectSettings, not one loaded from storage.
                CrossProjectSettings settings = new CrossProjectSettings();
                isSyncOnSave = settings.IsSyncOnSaveChecked;
            }
            return isSyncOnSave;
        }
    }
}
