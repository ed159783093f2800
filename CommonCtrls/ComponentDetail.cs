/*
 * Describes one component row in a comparison grid: fifteen column cells, which of them may be
 * exchanged with the counterpart, and a status text and icon. The constructor creates one cell per
 * column name, and the typed properties below read those cells by the same names. The exchange
 * members check each cell's IsDifferent flag. HasDiffPropsToExchange, CanExchangeProp and
 * GetExchangablePropType share one rule: seven columns are always exchangeable, and Installation
 * and Location are exchangeable only while Util.IsAceRunning is false. StateDescription and
 * StateImage open the element behind ElementId on each read to tell a cable from a component.
 */
using System;
using System.Collections.Generic;
using Autodesk.Mechatronics.Core;
using Autodesk.Mechatronics.Managed.Serialization;
using Autodesk.Mechatronics.CommonCtrls.Resources;
using System.Windows.Media;

namespace Autodesk.Mechatronics.CommonCtrls
{
    class ComponentDetail : ComparableObject<ComponentDetail>
    {
        /// <summary>
        /// Passing the counterpart here sets ObjectComparedTo, which switches StateDescription and
        /// StateImage to their modified variants; the default null builds an unpaired row.
        /// </summary>
        public ComponentDetail(ComponentDetail otherCompDetail = null)
            : base(otherCompDetail)
        {
            // The collection initializer calls Add, so two column resource strings with the same
            // text would throw ArgumentException here. Each typed property below indexes by these
            // exact keys and would throw KeyNotFoundException for any key left out.
            _propValueDic = new Dictionary<string, ComparableObjectPropertyValue>() 
            {
                { StringResource.TagColumn, new ComparableObjectPropertyValue() },
                { StringResource.ManufacturerColumn, new ComparableObjectPropertyValue() },
                { StringResource.CatalogNoColumn, new ComparableObjectPropertyValue() },
                { StringResource.Description1Column, new ComparableObjectPropertyValue() },
                { StringResource.TerminalStripColumn, new ComparableObjectPropertyValue() },
                { StringResource.ItemNoColumn, new ComparableObjectPropertyValue() },
                { StringResource.AssemblyCodeColumn, new ComparableObjectPropertyValue() },
                { StringResource.CategoryColumn, new ComparableObjectPropertyValue() },
                { StringResource.Rating1Column, new ComparableObjectPropertyValue() },
                { StringResource.Rating2Column, new ComparableObjectPropertyValue() },
                { StringResource.TerminalNoColumn, new ComparableObjectPropertyValue() },
                { StringResource.Description2Column, new ComparableObjectPropertyValue() },
                { StringResource.Description3Column, new ComparableObjectPropertyValue() },
                { StringResource.InstallationColumn, new ComparableObjectPropertyValue() },
                { StringResource.LocationColumn, new ComparableObjectPropertyValue() }
            };
        }

        /// <summary>
        /// Must stay in step with CanExchangeProp and GetExchangablePropType. Tag, TerminalStrip,
        /// ItemNo, Rating1, Rating2 and TerminalNo can differ without counting here. Example: if
        /// only Location differs, this is true while Util.IsAceRunning is false and false while it
        /// is true.
        /// </summary>
        public override bool HasDiffPropsToExchange
        {
            get { return Manufacturer.IsDifferent || CatalogNo.IsDifferent ||
                Category.IsDifferent || AssemblyCode.IsDifferent || Description1.IsDifferent ||
                Description2.IsDifferent || Description3.IsDifferent ||
                 (!Util.IsAceRunning && (Installation.IsDifferent || Location.IsDifferent)); }
        }

        public override string StateDescription
        {
            get
            {
                // A null ElementId skips the lookup and yields an empty string.
                if (!ElementId.IsNull)
                {
                    try
                    {
                        // The accessor is opened on every read, and a non-null NeutralComponent
                        // marks the element as a cable. Any exception from this lookup is
                        // swallowed, and the result falls through to an empty string.
                        var compAccessor = new ComponentAccessor<Cable>();
                        compAccessor.Open(ElementId);
                        bool isCable = null != compAccessor.NeutralComponent;

                        // Checks run linked, then local, then peer, and the first that holds wins.
                        // The local and peer cases pick the modified text when ObjectComparedTo is
                        // set. Example: a local element with a counterpart, whose accessor finds a
                        // cable, returns Util.LocalModifiedCable.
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
                    catch (Exception)
                    {
                    }
                }
                // Reached for a null id, an id that is none of linked, local or peer, or a lookup
                // that threw.
                return string.Empty;
            }
        }

        public override System.Windows.Media.ImageSource StateImage
        {
            get
            {
                // Same decision as StateDescription, but it returns the matching image, and null
                // in place of the empty string.
                if (!ElementId.IsNull)
                {
                    try
                    {
                        var compAccessor = new ComponentAccessor<Cable>();
                        compAccessor.Open(ElementId);
                        bool isCable = null != compAccessor.NeutralComponent;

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
                    catch (Exception)
                    {
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Column names are matched by exact string equality with the resource values, and a null
        /// or empty name is refused before any comparison.
        /// </summary>
        public override bool CanExchangeProp(string columnName)
        {
            if (string.IsNullOrEmpty(columnName))
                return false;
            return (StringResource.ManufacturerColumn == columnName ||
                StringResource.CatalogNoColumn == columnName ||
                StringResource.CategoryColumn == columnName ||
                StringResource.AssemblyCodeColumn == columnName ||
                StringResource.Description1Column == columnName ||
                StringResource.Description2Column == columnName ||
                StringResource.Description3Column == columnName ||
                (!Util.IsAceRunning && (StringResource.InstallationColumn == columnName || StringResource.LocationColumn == columnName)));
        }


        /// <summary>
        /// Each typed property returns the stored cell object itself, so setting Value or
        /// IsDifferent through it changes what GetPropertyValue returns for that column.
        /// </summary>
        public ComparableObjectPropertyValue Tag
        {
            get { return _propValueDic[StringResource.TagColumn]; }
        }
        public ComparableObjectPropertyValue Manufacturer
        {
            get { return _propValueDic[StringResource.ManufacturerColumn]; }
        }
        public ComparableObjectPropertyValue CatalogNo
        {
            get { return _propValueDic[StringResource.CatalogNoColumn]; }
        }
        public ComparableObjectPropertyValue Description1
        {
            get { return _propValueDic[StringResource.Description1Column]; }
        }
        public ComparableObjectPropertyValue TerminalStrip
        {
            get { return _propValueDic[StringResource.TerminalStripColumn]; }
        }
        public ComparableObjectPropertyValue ItemNo
        {
            get { return _propValueDic[StringResource.ItemNoColumn]; }
        }
        public ComparableObjectPropertyValue AssemblyCode
        {
            get { return _propValueDic[StringResource.AssemblyCodeColumn]; }
        }
        public ComparableObjectPropertyValue Category
        {
            get { return _propValueDic[StringResource.CategoryColumn]; }
        }
        public ComparableObjectPropertyValue Rating1
        {
            get { return _propValueDic[StringResource.Rating1Column]; }
        }
        public ComparableObjectPropertyValue Rating2
        {
            get { return _propValueDic[StringResource.Rating2Column]; }
        }
        public ComparableObjectPropertyValue TerminalNo
        {
            get { return _propValueDic[StringResource.TerminalNoColumn]; }
        }
        public ComparableObjectPropertyValue Description2
        {
            get { return _propValueDic[StringResource.Description2Column]; }
        }
        public ComparableObjectPropertyValue Description3
        {
            get { return _propValueDic[StringResource.Description3Column]; }
        }
        public ComparableObjectPropertyValue Installation
        {
            get { return _propValueDic[StringResource.InstallationColumn]; }
        }
        public ComparableObjectPropertyValue Location
        {
            get { return _propValueDic[StringResource.LocationColumn]; }
        }

        /// <summary>
        /// With no column name, returns every differing exchangeable column combined into one
        /// value. With a name, returns that column's flag only if it differs. Example: if
        /// Manufacturer and Description2 differ, a null name gives Manufacturer | Description2, and
        /// CatalogNoColumn gives None.
        /// </summary>
        public CompPropToExchange GetExchangablePropType(string colName)
        {
            if (string.IsNullOrEmpty(colName))
            {
                CompPropToExchange exProp = CompPropToExchange.None;
                if (Manufacturer.IsDifferent)
                    exProp |= CompPropToExchange.Manufacturer;
                if (CatalogNo.IsDifferent)
                    exProp |= CompPropToExchange.CatalogNo;
                if (Category.IsDifferent)
                    exProp |= CompPropToExchange.Category;
                if (AssemblyCode.IsDifferent)
                    exProp |= CompPropToExchange.AssemblyCode;
                if (Description1.IsDifferent)
                    exProp |= CompPropToExchange.Description1;
                if (Description2.IsDifferent)
                    exProp |= CompPropToExchange.Description2;
                if (Description3.IsDifferent)
                    exProp |= CompPropToExchange.Description3;
                // Installation and Location join the combined value only while Util.IsAceRunning
                // is false, matching CanExchangeProp.
                if (!Util.IsAceRunning)
                {
                    if (Installation.IsDifferent)
                        exProp |= CompPropToExchange.Installation;
                    if (Location.IsDifferent)
                        exProp |= CompPropToExchange.Location;
                }

                return exProp;
            }

            if (StringResource.ManufacturerColumn == colName)
            {
                return Manufacturer.IsDifferent ? CompPropToExchange.Manufacturer : CompPropToExchange.None;
            }
            if (StringResource.CatalogNoColumn == colName)
            {
                return CatalogNo.IsDifferent ? CompPropToExchange.CatalogNo : CompPropToExchange.None;
            }
            if (StringResource.CategoryColumn == colName)
            {
                return Category.IsDifferent ? CompPropToExchange.Category : CompPropToExchange.None;
            }
            if (StringResource.AssemblyCodeColumn == colName)
            {
                return AssemblyCode.IsDifferent ? CompPropToExchange.AssemblyCode : CompPropToExchange.None;
            }
            if (StringResource.Description1Column == colName)
            {
                return Description1.IsDifferent ? CompPropToExchange.Description1 : CompPropToExchange.None;
            }
            if (StringResource.Description2Column == colName)
            {
                return Description2.IsDifferent ? CompPropToExchange.Description2 : CompPropToExchange.None;
            }
            if (StringResource.Description3Column == colName)
            {
                return Description3.IsDifferent ? CompPropToExchange.Description3 : CompPropToExchange.None;
            }
            // While Util.IsAceRunning is true, a named Installation or Location column falls
            // through to None, as does any non-exchangeable column such as Tag.
            if (!Util.IsAceRunning)
            {
                if (StringResource.InstallationColumn == colName)
                {
                    return Installation.IsDifferent ? CompPropToExchange.Installation : CompPropToExchange.None;
                }
                if (StringResource.LocationColumn == colName)
                {
                    return Location.IsDifferent ? CompPropToExchange.Location : CompPropToExchange.None;
                }
            }
            return CompPropToExchange.None;
        }
    }
}
