/*
 * Describes one wire row in a comparison grid as seventeen column cells keyed by column name,
 * built in the constructor and read back through the typed properties below. Only the Type column
 * can be exchanged with the counterpart, and HasDiffPropsToExchange, CanExchangeProp and
 * GetExchangablePropType all follow that one rule. IsDirected decides whether the status text and
 * icon describe a cable or a component, without opening the element. SwapFromTo reverses the
 * wire's direction by exchanging the from and to cells in the dictionary.
 */
using System;
using System.Collections.Generic;
using Autodesk.Mechatronics.Core;
using Autodesk.Mechatronics.Managed.Serialization;
using Autodesk.Mechatronics.CommonCtrls.Resources;

namespace Autodesk.Mechatronics.CommonCtrls
{
    class WireConnection : ComparableObject<WireConnection>
    {
        /// <summary>
        /// Defaults to true, so a new connection is shown as a component rather than a cable until
        /// this is set to false.
        /// </summary>
        private bool _isDirected = true;

        public WireConnection(WireConnection otherWireConn = null)
            : base(otherWireConn)
        {
            // As in ComponentDetail, duplicate key text throws ArgumentException here, and every
            // typed property depends on its key being present.
            _propValueDic = new Dictionary<string, ComparableObjectPropertyValue>() 
            {
                { StringResource.WireNoColumn, new ComparableObjectPropertyValue() },
                { StringResource.WireIdColumn, new ComparableObjectPropertyValue() },
                { StringResource.FromComponentColumn, new ComparableObjectPropertyValue() },
                { StringResource.FromInstallationColumn, new ComparableObjectPropertyValue() },
                { StringResource.FromLocationColumn, new ComparableObjectPropertyValue() },
                { StringResource.FromPinColumn, new ComparableObjectPropertyValue() },
                { StringResource.ToComponentColumn, new ComparableObjectPropertyValue() },
                { StringResource.ToLocationColumn, new ComparableObjectPropertyValue() },
                { StringResource.ToPinColumn, new ComparableObjectPropertyValue() },
                { StringResource.ToInstallationColumn, new ComparableObjectPropertyValue() },
                { StringResource.CableColumn, new ComparableObjectPropertyValue() },
                { StringResource.CableInstallationColumn, new ComparableObjectPropertyValue() },
                { StringResource.CableLocationColumn, new ComparableObjectPropertyValue() },
                { StringResource.TypeColumn, new ComparableObjectPropertyValue() },
                { StringResource.ColorColumn, new ComparableObjectPropertyValue() },
                { StringResource.GaugeColumn, new ComparableObjectPropertyValue() },
                { StringResource.LengthColumn, new ComparableObjectPropertyValue() }
            };
        }

        public override bool HasDiffPropsToExchange
        {
            // Other columns may show a difference, but they never make this true.
            get { return Type.IsDifferent; }
        }

        public override bool CanExchangeProp(string columnName)
        {
            if (string.IsNullOrEmpty(columnName))
                return false;
            return (StringResource.TypeColumn == columnName);
        }

        public override System.Windows.Media.ImageSource StateImage
        {
            get
            {
                // Checks run linked, then local, then peer, and the first match wins; with no
                // counterpart the plain variant is used. Example: IsDirected false, a local id and
                // ObjectComparedTo set give Util.LocalModifiedCableImageSource.
                if (!ElementId.IsNull)
                {
                    // An undirected connection is shown with the cable text and images.
                    var isCable = !IsDirected;
                    if (ElementId.IsLinked)
                    {
                        return isCable ? Util.LinkedCableImageSource : Util.LinkedCompImageSource;
                    }
                    if (ElementId.IsLocal)
                    {
                        return (ObjectComparedTo == null) ? (isCable ? Util.LocalCableImageSource : Util.LocalCompImageSource) : (isCable ? Util.LocalModifiedCableImageSource : Util.LocalModifiedCompImageSource);
                    }
                    if (ElementId.IsPeer)
                    {
                        return (ObjectComparedTo == null) ? (isCable ? Util.PeerCableImageSource : Util.PeerCompImageSource) : (isCable ? Util.PeerModifiedCableImageSource : Util.PeerModifiedCompImageSource);
                    }
                }
                return null;
            }
        }

        public override string StateDescription
        {
            get
            {
                if (!ElementId.IsNull)
                {
                    var isCable = !IsDirected;
                    if (ElementId.IsLinked)
                    {
                        return isCable ? Util.LinkedCable : Util.LinkedComp;
                    }
                    if (ElementId.IsLocal)
                    {
                        return (ObjectComparedTo == null) ? (isCable ? Util.LocalCable : Util.LocalComp) : (isCable ? Util.LocalModifiedCable : Util.LocalModifiedComp);
                    }
                    if (ElementId.IsPeer)
                    {
                        return (ObjectComparedTo == null) ? (isCable ? Util.PeerCable : Util.PeerComp) : (isCable ? Util.PeerModifiedCable : Util.PeerModifiedComp);
                    }
                }
                // Returns null, not an empty string, for a null id or an id that is none of
                // linked, local or peer.
                return null;
            }
        }

        public bool IsDirected
        {
            get { return _isDirected; }
            // Assigned directly without SetProperty.
            set { _isDirected = value; }
        }

        public ComparableObjectPropertyValue WireNo
        {
            get { return _propValueDic[StringResource.WireNoColumn]; }
        }
        public ComparableObjectPropertyValue WireId
        {
            get { return _propValueDic[StringResource.WireIdColumn]; }
        }
        public ComparableObjectPropertyValue FromComponent
        {
            get { return _propValueDic[StringResource.FromComponentColumn]; }
        }
        public ComparableObjectPropertyValue FromInstallation
        {
            get { return _propValueDic[StringResource.FromInstallationColumn]; }
        }
        public ComparableObjectPropertyValue FromLocation
        {
            get { return _propValueDic[StringResource.FromLocationColumn]; }
        }
        public ComparableObjectPropertyValue FromPin
        {
            get { return _propValueDic[StringResource.FromPinColumn]; }
        }
        public ComparableObjectPropertyValue ToComponent
        {
            get { return _propValueDic[StringResource.ToComponentColumn]; }
        }
        public ComparableObjectPropertyValue ToLocation
        {
            get { return _propValueDic[StringResource.ToLocationColumn]; }
        }
        public ComparableObjectPropertyValue ToPin
        {
            get { return _propValueDic[StringResource.ToPinColumn]; }
        }
        public ComparableObjectPropertyValue ToInstallation
        {
            get { return _propValueDic[StringResource.ToInstallationColumn]; }
        }
        public ComparableObjectPropertyValue Cable
        {
            get { return _propValueDic[StringResource.CableColumn]; }
        }
        public ComparableObjectPropertyValue CableInstallation
        {
            get { return _propValueDic[StringResource.CableInstallationColumn]; }
        }
        public ComparableObjectPropertyValue CableLocation
        {
            get { return _propValueDic[StringResource.CableLocationColumn]; }
        }
        /// <summary>
        /// The only exchangeable column; its IsDifferent flag drives all three exchange members.
        /// </summary>
        public ComparableObjectPropertyValue Type
        {
            get { return _propValueDic[StringResource.TypeColumn]; }
        }
        public ComparableObjectPropertyValue Color
        {
            get { return _propValueDic[StringResource.ColorColumn]; }
        }
        public ComparableObjectPropertyValue Gauge
        {
            get { return _propValueDic[StringResource.GaugeColumn]; }
        }
        public ComparableObjectPropertyValue Length
        {
            get { return _propValueDic[StringResource.LengthColumn]; }
        }

        /// <summary>
        /// Only the four from/to pairs change sides; Cable, CableInstallation and CableLocation
        /// stay as they are. Example: FromPin "1" and ToPin "2" become FromPin "2" and ToPin "1".
        /// </summary>
        public void SwapFromTo()
        {
            SwapPropertyValue(StringResource.FromComponentColumn, StringResource.ToComponentColumn);
            SwapPropertyValue(StringResource.FromPinColumn, StringResource.ToPinColumn);
            SwapPropertyValue(StringResource.FromInstallationColumn, StringResource.ToInstallationColumn);
            SwapPropertyValue(StringResource.FromLocationColumn, StringResource.ToLocationColumn);
        }

        public WirePropToExchange GetExchangablePropType(string colName)
        {
            // A null or empty name returns WireType if Type differs, the Type column returns the
            // same, and every other column returns None.
            if (string.IsNullOrEmpty(colName))
            {
                WirePropToExchange exProp = WirePropToExchange.None;
                if (Type.IsDifferent)
                    exProp |= WirePropToExchange.WireType;
                return exProp;
            }

            if (StringResource.TypeColumn == colName)
            {
                return Type.IsDifferent ? WirePropToExchange.WireType : WirePropToExchange.None;
            }
            return WirePropToExchange.None;
        }

        /// <summary>
        /// Swaps the cell objects rather than their Value, so each IsDifferent flag moves with its
        /// value, and a cell reference taken earlier now belongs to the other column. Both names
        /// must already be keys, or the indexer read throws KeyNotFoundException.
        /// </summary>
        private void SwapPropertyValue(string leftName, string rightName)
        {
            var tmpObj = _propValueDic[leftName];
            _propValueDic[leftName] = _propValueDic[rightName];
            _propValueDic[rightName] = tmpObj;
        }
    }
}
