/*
 * Identifies an occurrence by drawing path and entity handle; the drawing index is carried along
 * but left out of equality. The parameterized constructor makes sure the handle carries the h=
 * prefix, and ToHexEntityHandle strips that prefix and parses the rest as hexadecimal. Equals and
 * GetHashCode compare path and handle ignoring case and treat blank values alike, so instances can
 * serve as keys in hash collections.
 */
using System;
using System.Globalization;

namespace Autodesk.Electrical.Database
{
    /// <summary>
    /// Occurrence ID class, represents the drawing and drawing instance of the object.
    /// </summary>
    [System.Serializable()]
    public class OccID
    {
        /// <summary>
        /// 
        /// </summary>
        public OccID()
        {
            DrawingPath = null;
            EntityHandle = null;
            // -1 marks an unknown drawing index, the same default the other constructor uses.
            DrawingIndex = -1;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="dwgPath"></param>
        /// <param name="entHandle"></param>
        /// <param name="dwgIndex"></param>
        public OccID(string dwgPath, string entHandle, int dwgIndex = -1)
        {
            // The path is stored as given. The handle below must not be null because StartsWith is
            // called on it; "1A2F" is stored as "h=1A2F", and "h=1A2F" is kept unchanged.
            DrawingPath = dwgPath;
            // adjust the handle - add prefix 'h=' if not present
            EntityHandle = (entHandle.StartsWith(kHandlePrefix, StringComparison.Ordinal)) ? entHandle : kHandlePrefix + entHandle;

            DrawingIndex = dwgIndex;
        }

        /// <summary>
        /// Returns 0 for null, empty, prefix-only or non-hex input, and for more than 16 hex
        /// digits; for example "h=1A" strips to "1A" and parses to 26.
        /// </summary>
        public static long ToHexEntityHandle(string sHandle)
        {
            if (!string.IsNullOrEmpty(sHandle))
            {
                // The prefix is removed only at position 0 and matched case-sensitively, so "H=1A"
                // is left whole and fails to parse, giving 0.
                string modifiedHandle = (sHandle.IndexOf(kHandlePrefix, StringComparison.Ordinal) == 0) ? sHandle.Substring(kHandlePrefix.Length) : sHandle;
                if (!string.IsNullOrEmpty(modifiedHandle))
                {
                    long iHandle = 0;
                    if (!Int64.TryParse(modifiedHandle, NumberStyles.HexNumber, null, out iHandle))
                    {
                        iHandle = 0;
                    }
                    return iHandle;
                }
            }
            return 0;
        }

        public Int64 HexEntityHandle
        {
            get { return ToHexEntityHandle(EntityHandle); }            
        }

        /// <summary>
        /// DrawingIndex is not compared, so two ids with the same path and handle are equal even
        /// when their indexes differ.
        /// </summary>
        public override bool Equals(object obj)
        {
            OccID occID = obj as OccID;
            if (occID != null)
            {
                bool bPathMatch = true;
                bool bHandleMatch = true;
                if (string.IsNullOrWhiteSpace(this.DrawingPath))
                {
                    bPathMatch = string.IsNullOrWhiteSpace(occID.DrawingPath);
                }
                else
                {
                    bPathMatch = (string.Compare(this.DrawingPath, occID.DrawingPath, StringComparison.OrdinalIgnoreCase) == 0);
                }
                if (string.IsNullOrWhiteSpace(this.EntityHandle))
                {
                    bHandleMatch = string.IsNullOrWhiteSpace(occID.EntityHandle);
                }
                else
                {
                    bHandleMatch = (string.Compare(this.EntityHandle, occID.EntityHandle, StringComparison.OrdinalIgnoreCase) == 0);
                }
                return (bPathMatch && bHandleMatch);
            }
            return false;
        }

        public override int GetHashCode()
        {
            // Blank fields hash to 0 and the comparer ignores case, matching Equals; DrawingIndex
            // is left out for the same reason.
            return ((!string.IsNullOrWhiteSpace(DrawingPath)) ? StringComparer.OrdinalIgnoreCase.GetHashCode(DrawingPath) : 0) ^
                    ((!string.IsNullOrWhiteSpace(EntityHandle)) ? StringComparer.OrdinalIgnoreCase.GetHashCode(EntityHandle) : 0);
        }

        /// <summary>
        /// 
        /// </summary>
        public string DrawingPath { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public string EntityHandle { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public int DrawingIndex { get; set; }

        private const string kHandlePrefix = "h=";
    }
}
