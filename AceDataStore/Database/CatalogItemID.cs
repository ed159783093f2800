/*
 * Identifies a catalog item by manufacturer, catalog number and assembly code. Equality ignores
 * case under the current culture, and IsValid requires the first two values.
 */
using Autodesk.Electrical.Settings;
using System;
using System.Data.OleDb;

namespace Autodesk.Electrical.Database
{
    public class CatalogItemID : IEquatable<CatalogItemID>
    {
        public CatalogItemID()
        {
            CatalogNumber = string.Empty;
            Manufacturer = string.Empty;
            AssemblyCode = string.Empty;
            Type = string.Empty;
            Style = string.Empty;
        }

        public CatalogItemID(string manufacturer, string catalogNumber, string assemblyCode)
        {
            // A null manufacturer or catalog number becomes an empty string, but assemblyCode is
            // stored as given and may stay null.
            this.Manufacturer = manufacturer??string.Empty;
            this.CatalogNumber = catalogNumber??string.Empty;
            this.AssemblyCode = assemblyCode;
            Type = string.Empty;
            Style = string.Empty;
        }

        #region Properties
        public string CatalogNumber { get; set; }
        public string Manufacturer { get; set; }
        public string AssemblyCode { get; set; }
        public string Type { get; set; }
        public string Style { get; set; }

        #endregion

        #region IEquatable
        public bool Equals(CatalogItemID other)
        {
            // A null catalog number or manufacturer on this instance makes it equal to nothing.
            // Assembly codes match when both are null or empty, so null equals "", or when they
            // are equal ignoring case.
            if (this.CatalogNumber == null || this.Manufacturer == null)
                return false;

            return (this.CatalogNumber.Equals(other.CatalogNumber, StringComparison.CurrentCultureIgnoreCase)) &&
                (this.Manufacturer.Equals(other.Manufacturer, StringComparison.CurrentCultureIgnoreCase)) &&
                ((string.IsNullOrEmpty(this.AssemblyCode) && string.IsNullOrEmpty(other.AssemblyCode)) ||
                (this.AssemblyCode != null && this.AssemblyCode.Equals(other.AssemblyCode, StringComparison.CurrentCultureIgnoreCase)));
        }
        #endregion
        /// <summary>
        /// Needs a non-empty catalog number and manufacturer. The assembly code is not checked.
        /// </summary>
        public bool IsValid { get { return this.CatalogNumber?.Length > 0 && this.Manufacturer?.Length > 0; } }
    }
}
