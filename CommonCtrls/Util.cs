using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Serialization;
using Autodesk.Mechatronics.Core;

namespace Autodesk.Mechatronics.CommonCtrls
{
    /// <summary>
    /// Helpers shared by the Browser, its tree items and its grid rows.
    /// </summary>
    internal static class Util
    {
        #region Host

        /// <summary>
        /// True when the Browser runs in AutoCAD Electrical (the master side of a link), false in Inventor.
        /// </summary>
        public static bool IsAceRunning
        {
            // Gives false for any other host and for no active application.
            get { return ApplicationMgr.Instance.ActiveApplication is ACEApplication; }
        }

        #endregion

        #region Markers and state texts

        public const string UndefinedMarker = "??";
        public const string UnlinkedCompsMarker = "Unlinked";
        public const string LocalCompsMarker = "Local";

        public const string LinkedComp = "Linked component";
        public const string LocalComp = "Local component";
        public const string PeerComp = "Peer component";
        public const string LocalModifiedComp = "Local component, modified";
        public const string PeerModifiedComp = "Peer component, modified";
        public const string LinkedCable = "Linked cable";
        public const string LocalCable = "Local cable";
        public const string PeerCable = "Peer cable";
        public const string LocalModifiedCable = "Local cable, modified";
        public const string PeerModifiedCable = "Peer cable, modified";

        #endregion

        #region State images (blank placeholders: the art is not in the repository)

        public static ImageSource LinkedCompImageSource { get { return BlankImage; } }
        public static ImageSource LocalCompImageSource { get { return BlankImage; } }
        public static ImageSource PeerCompImageSource { get { return BlankImage; } }
        public static ImageSource LocalModifiedCompImageSource { get { return BlankImage; } }
        public static ImageSource PeerModifiedCompImageSource { get { return BlankImage; } }
        public static ImageSource ModifiedCompImageSource { get { return BlankImage; } }
        public static ImageSource LinkedCableImageSource { get { return BlankImage; } }
        public static ImageSource LocalCableImageSource { get { return BlankImage; } }
        public static ImageSource PeerCableImageSource { get { return BlankImage; } }
        public static ImageSource LocalModifiedCableImageSource { get { return BlankImage; } }
        public static ImageSource PeerModifiedCableImageSource { get { return BlankImage; } }
        public static ImageSource ModifiedCableImageSource { get { return BlankImage; } }
        public static ImageSource LocalPinImageSource { get { return BlankImage; } }
        public static ImageSource PeerPinImageSource { get { return BlankImage; } }

        private static ImageSource BlankImage
        {
            get
            {
                if (_blankImage == null)
                {
                    // 16x16 at 96 DPI, with 4 bytes per Bgra32 pixel, so the stride is 64 bytes
                    // per row. All-zero bytes give transparent pixels.
                    BitmapSource image = BitmapSource.Create(16, 16, 96, 96, PixelFormats.Bgra32, null, new byte[16 * 16 * 4], 16 * 4);
                    // Frozen so that the one shared instance can be used from any thread without
                    // change tracking.
                    image.Freeze();
                    _blankImage = image;
                }
                return _blankImage;
            }
        }

        private static ImageSource _blankImage;

        #endregion

        #region Model

        /// <summary>
        /// True if the local and the peer component of a linked id differ.
        /// </summary>
        public static bool IsLinkModified(CompositeElementId elementId)
        {
            // Unlinked ids return early without opening the accessor.
            if (!elementId.IsLinked)
            {
                return false;
            }

            ComponentAccessor<Component> accessor = new ComponentAccessor<Component>();
            accessor.Open(elementId);
            // A missing side counts as not modified.
            return accessor.LocalComponent != null && accessor.PeerComponent != null
                && !accessor.LocalComponent.IsMatchingWithPeer();
        }

        /// <summary>
        /// True if a linked pin or terminal level (local index, peer index) differs between the two sides.
        /// </summary>
        public static bool IsSubElementLinkModified(CompositeElementId elementId, Type subElementType, uint index, uint peerIndex)
        {
            ComponentAccessor<Component> accessor = new ComponentAccessor<Component>();
            accessor.Open(elementId);
            Component local = accessor.LocalComponent;
            Component peer = accessor.PeerComponent;
            if (local == null || peer == null)
            {
                return false;
            }

            // Both components must be Terminals, otherwise the casts throw InvalidCastException.
            if (subElementType == typeof(TerminalLevel))
            {
                TerminalLevel localLevel = ((Terminal)local).get_LevelAt(index);
                TerminalLevel peerLevel = ((Terminal)peer).get_LevelAt(peerIndex);
                // Case is ignored, so "A1" and "a1" match. Two nulls are equal.
                return !string.Equals(localLevel.Number, peerLevel.Number, StringComparison.OrdinalIgnoreCase)
                    || !string.Equals(localLevel.Label, peerLevel.Label, StringComparison.OrdinalIgnoreCase);
            }

            // Any type other than TerminalLevel is treated as a pin. index addresses the local
            // side and peerIndex the peer side.
            ComponentPin localPin = local.get_PinAt(index);
            ComponentPin peerPin = peer.get_PinAt(peerIndex);
            return !string.Equals(localPin.Name, peerPin.Name, StringComparison.OrdinalIgnoreCase)
                || !string.Equals(localPin.Address, peerPin.Address, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The numbers of the terminal's levels, e.g. "1,2" (each number once, in level order).
        /// </summary>
        public static string FormatTerminalNumbers(Terminal term)
        {
            List<string> numbers = new List<string>();
            for (uint i = 0; i < term.NumOfLevels; i++)
            {
                // Duplicates are checked after conversion, and empty numbers are skipped. Levels
                // "1", "1", "2" give "1,2", and no numbers give "".
                string number = AcTextBlock.ConvertToWellFormedAcText(term.get_LevelAt(i).Number);
                if (!string.IsNullOrEmpty(number) && !numbers.Contains(number))
                {
                    numbers.Add(number);
                }
            }
            return string.Join(",", numbers);
        }

        #endregion

        #region Settings

        public static int GetVisibleColumnCount(ICollection<DataGridColumnSetting> columnSettings)
        {
            if (columnSettings == null)
            {
                return 0;
            }
            // Hidden and Collapsed columns are not counted. A null list counts 0.
            return columnSettings.Count(setting => setting.Visibility == Visibility.Visible);
        }

        /// <summary>
        /// Copies an object (of the same runtime type, with copied elements) through the XML form
        /// the settings are stored in.
        /// </summary>
        public static object DeepCopy(object source)
        {
            if (source == null)
            {
                return null;
            }

            // Only public read/write members pass through XML, so state held elsewhere is not
            // copied.
            XmlSerializer serializer = new XmlSerializer(source.GetType());
            using (MemoryStream stream = new MemoryStream())
            {
                serializer.Serialize(stream, source);
                // Rewind, otherwise Deserialize would start reading at the end.
                stream.Position = 0;
                return serializer.Deserialize(stream);
            }
        }

        #endregion

        #region Visual tree

        /// <summary>
        /// The element itself or its nearest ancestor of type T, or null.
        /// (T is constrained to a class, not to DependencyObject, so that Util loads without WPF for the plain row classes.)
        /// </summary>
        public static T FindVisualParent<T>(DependencyObject element) where T : class
        {
            DependencyObject current = element;
            while (current != null)
            {
                T found = current as T;
                if (found != null)
                {
                    return found;
                }
                // VisualTreeHelper.GetParent accepts only visuals. Other elements, such as text
                // content, are walked up their logical parent.
                current = current is Visual ? VisualTreeHelper.GetParent(current) : LogicalTreeHelper.GetParent(current);
            }
            return null;
        }

        /// <summary>
        /// A point of the visual on the desktop, in device-independent units; null if the visual is not shown.
        /// </summary>
        public static Point? PointToDesktop(Visual visual, Point point)
        {
            PresentationSource source = PresentationSource.FromVisual(visual);
            // PointToScreen would throw for a visual that is not connected to a presentation
            // source.
            if (source == null || source.CompositionTarget == null)
            {
                return null;
            }
            // PointToScreen gives device pixels, and TransformFromDevice removes the DPI scale. At
            // 144 DPI, (300,150) becomes (200,100).
            return source.CompositionTarget.TransformFromDevice.Transform(visual.PointToScreen(point));
        }

        #endregion
    }
}
