using System;

namespace Autodesk.Mechatronics.CommonCtrls
{

    /// <summary>
    /// A custom event data class for installation/location related events.
    /// </summary>
    public class InstallationLocationEventArgs : EventArgs
    {
        /// <summary>
        /// installation
        /// </summary>
        private string _installation;

        /// <summary>
        /// location under the installation
        /// </summary>
        private string _location;

        /// <summary>
        /// the constructor
        /// </summary>
        /// <param name="installation">installation</param>
        /// <param name="location">location</param>
        public InstallationLocationEventArgs(string installation, string location)
        {
            // Both strings are stored as given, including null or empty values.
            // IsInstallationSelected is not set here, so it starts false until a handler changes
            // it.
            _installation = installation;
            _location = location;
        }

        /// <summary>
        /// installation
        /// </summary>
        public string Installation
        {
            get
            {
                return _installation;
            }
        }

        /// <summary>
        /// location under the installation
        /// </summary>
        public string Location
        {
            get
            {
                return _location;
            }
        }

        /// <summary>
        /// exceptional flag
        /// if set to true, then the selected installation will not changed.
        /// </summary>
        public bool IsInstallationSelected { get; set; }
    }
}
