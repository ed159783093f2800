/*
 * Pairs an installation group with a location group in one object, with both properties freely
 * settable and no logic of its own.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Xml.Serialization;
using Autodesk.Mechatronics.Connectivity.ApplicationInterface;
using Autodesk.Mechatronics.Controls;
using Autodesk.Mechatronics.Core;
using Autodesk.Mechatronics.CoreUtilities;
using Autodesk.Mechatronics.ExceptionTypes;
using Autodesk.Mechatronics.Resources;

namespace Autodesk.Mechatronics.CommonCtrls {
	/// <summary>
	/// Extended Installation to represent TreeViewEx class.
	/// </summary>
	internal class InsLocTreeItems
	{
		public InstallationGroup InstallationItem { get ; set ;}
		public LocationGroup LocationItem { get; set; }
	}
}
