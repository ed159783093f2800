using Autodesk.AutoCAD.Runtime;
using Autodesk.Mechatronics.Core;

namespace Autodesk.Electrical.Mechatronics
{
    /// <summary>
    /// Start of the mechatronics plug-in: creates the mechatronics application and enters the
    /// environment of the active project.
    /// </summary>
    public class ClientExtApp : IExtensionApplication
    {
        public void Initialize()
        {
            ApplicationMgr mgr = ClientGlobalData.GetInstance().MtApplicationMgr;
            if (null == mgr.ActiveApplication)
                mgr.SwitchBufferApplication(new ACEApplication());
            ClientApp.EnterAceProjectEnvironment(EMXDataUpdateCommandType.LOCALREFRESH);
        }

        public void Terminate()
        {
        }
    }
}
