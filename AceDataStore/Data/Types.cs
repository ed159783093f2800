/*
 * Defines identifiers and small records shared across the data layer. These are drawing identities
 * with a normalised path, occurrence identities made of a drawing path and an entity handle, and
 * an abstract occurrence base. There is also a fixed-width string table, plus wire type keys and
 * values. The identifier types override Equals and GetHashCode so they can key dictionaries and
 * sets, and blank strings count as equal to one another.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Autodesk.Electrical.Data
{
    public class DrawingID
    {
        /// <summary>
        /// Path normalisation happens in the setter, so DrawingIDs built from different spellings
        /// of the same path compare equal.
        /// </summary>
        private string mDrawingPath;

        public DrawingID(string dwgPath)
        {
            DrawingPath = dwgPath;
        }

        public override bool Equals(object obj)
        {
            // Compares the normalised paths ordinally. Both were upper-cased on assignment, so the
            // comparison behaves case-insensitively, and any two blank paths are equal.
            DrawingID dwgID = obj as DrawingID;
            if (dwgID != null)
            {
                bool bPathEquals = false;

                if (string.IsNullOrWhiteSpace(DrawingPath))
                {
                    bPathEquals = string.IsNullOrWhiteSpace(dwgID.DrawingPath);
                }
                else
                {
                    bPathEquals = string.Compare(DrawingPath, dwgID.DrawingPath, StringComparison.Ordinal) == 0;

                }
                return (bPathEquals);
            }

            return false;
        }

        public override int GetHashCode()
        {
            if (DrawingPath == null)
                return 0;
            else
                return DrawingPath.GetHashCode();
        }

        public string GetLispDrawingPath()
        {
            // Turns the stored backslash form back into forward slashes: "C:\PROJ\A.DWG" becomes
            // "C:/PROJ/A.DWG". The upper-casing from the setter is kept.
            return DrawingPath.Replace('\\', '/');
        }

        #region Properties
        public string DrawingPath
        {
            get { return mDrawingPath; }
            set 
            {
                // Upper-cases with the current culture and converts forward slashes to
                // backslashes, so "c:/proj/a.dwg" is stored as "C:\PROJ\A.DWG". Null is stored
                // unchanged.
                string strTmp = value;
                if (strTmp != null)
                {
                    strTmp = strTmp.ToUpper();
                    strTmp = LispToWin(strTmp);
                }
                mDrawingPath = strTmp; 
            }
        }
        #endregion
        #region Private Methods
        private string LispToWin(string path)
        {
            return path.Replace('/', '\\');
        }

        #endregion
    } // DrawingID

    public class Drawing
    {
        /// <summary>
        /// Pairs a drawing identity with its index. LastModifiedTime starts empty rather than null.
        /// </summary>
        public Drawing(DrawingID dwgId, int dwgIndex)
        {
            ID = dwgId;
            Index = dwgIndex;
            LastModifiedTime = string.Empty;
        }

        #region Properties
        public DrawingID ID { get; set; }
        public int Index { get; set; }
        public string LastModifiedTime { get; set; }
        #endregion
    } // Drawing

    [Serializable]
    public abstract class Occurrence : DataObject
    {
        /// <summary>
        /// Created empty for each instance. The copy constructor replaces it with a copy of the
        /// source's map.
        /// </summary>
        private System.Collections.Specialized.OrderedDictionary m_DwgAttributes = new System.Collections.Specialized.OrderedDictionary();

        public Occurrence()
        {
            ID = null;
            OccurrenceType = OccType.Unknown;
            OccurrenceGenericType = OccGenericType.Unknown;
            Tag = null;
        }

        public Occurrence(OccID id, OccType type, OccGenericType genericType)
        {
            ID = id;
            OccurrenceType = type;
            OccurrenceGenericType = genericType;
            Tag = null;
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="other"></param>
        protected Occurrence(Occurrence other)
            : base(other)
        {
            // ID and Tag are rebuilt through their copy constructors, so the copy shares neither
            // object with the source. The drawing attributes go through DataObject.CopyAttributes.
            // A null source leaves the properties unset and the attribute map empty.
            if (other != null)
            {
                ID = other.ID != null ? new OccID(other.ID) : null;
                OccurrenceType = other.OccurrenceType;
                OccurrenceGenericType = other.OccurrenceGenericType;
                Tag = other.Tag != null ? new ComponentTag(other.Tag) : null;
                m_DwgAttributes = DataObject.CopyAttributes(other.m_DwgAttributes);
            }
        }


        #region Properties
        public OccID ID { get; set; }
        public OccType OccurrenceType { get; set; }
        public OccGenericType OccurrenceGenericType { get; set; }
        public ComponentTag Tag { get; set; }
        public System.Collections.Specialized.OrderedDictionary DwgAttributes { get { return m_DwgAttributes; } set { m_DwgAttributes = value; } }
        #endregion
    } // Occurrence

    [Serializable]
    public class OccID
    {
        /// <summary>
        /// Prefix carried by every handle stored through the three-argument constructor.
        /// ToHexEntityHandle strips it before parsing.
        /// </summary>
        private const string kHandlePrefix = "h=";

        public OccID()
        {
            DrawingPath = null;
            EntityHandle = null;
            DrawingIndex = -1;
        }

        public OccID(OccID other)
            : this()
        {
            if (other != null)
            {
                DrawingPath = other.DrawingPath;
                EntityHandle = other.EntityHandle;
                DrawingIndex = other.DrawingIndex;
            }
        }

        public OccID(string dwgPath, string entHandle, int dwgIndex = -1)
        {
            DrawingPath = dwgPath;
            // Adds the prefix only when it is missing: "1A2F" becomes "h=1A2F", while "h=1A2F" is
            // kept as is. The check is case-sensitive.
            EntityHandle = entHandle.StartsWith(kHandlePrefix, StringComparison.Ordinal) ? entHandle : kHandlePrefix + entHandle;
            DrawingIndex = dwgIndex;
        }

        /// <summary>
        /// convert entity handle from 'h=hexhandle' to a number
        /// we do not canse about the actual case of the characters, we just call 
        /// long.TryParse on the portion of the entity handle that supposed to be the hex portion of the entity handle
        /// also if the attempt to convert to numeric value fails then we will return 0 which usually is an invalid handle
        /// which maked it 'safe' not to find entity 
        /// </summary>
        /// <param name="sHandle"></param>
        /// <returns>the numeric value of the entity handle</returns>
        public static long ToHexEntityHandle(string sHandle)
        {
            long hexHandle = 0;
            if (!string.IsNullOrEmpty(sHandle))
            {
                // Strips the prefix only when it sits at the very start in exactly this case.
                // "H=1A" keeps its prefix and then fails to parse.
                string numericHandleString = (sHandle.IndexOf(kHandlePrefix, StringComparison.Ordinal) == 0) ? sHandle.Substring(kHandlePrefix.Length) : sHandle;
                if (!string.IsNullOrEmpty(numericHandleString))
                {
                    // Accepts hex digits in either case, so "h=1A" gives 26. Null, empty, "h="
                    // alone, and any text that is not a valid hex number all give 0.
                    if (!long.TryParse(numericHandleString, System.Globalization.NumberStyles.HexNumber, null, out hexHandle))
                    {
                        hexHandle = 0;
                    }
                }
            }

            return hexHandle;
        }
        #region Properties

        /// <summary>
        /// provide the (hex) entity handle as calculated number
        /// </summary>
        public long HexEntityHandle { get { return ToHexEntityHandle(this.EntityHandle); } }
        #endregion

        public override bool Equals(object obj)
        {
            // Path and handle must both match ignoring case, with blank matching blank.
            // DrawingIndex is not compared, so the same entity reached through different drawing
            // indexes counts as one identity.
            OccID occId = obj as OccID;
            if (occId != null)
            {
                bool bPathEquals = true;
                bool bHandlesEqual = true;


                if (string.IsNullOrWhiteSpace(DrawingPath))
                {
                    bPathEquals = string.IsNullOrWhiteSpace(occId.DrawingPath);
                }
                else
                {
                    bPathEquals = string.Compare(DrawingPath, occId.DrawingPath, StringComparison.OrdinalIgnoreCase) == 0;
                }

                if (string.IsNullOrWhiteSpace(EntityHandle))
                {
                    bHandlesEqual = string.IsNullOrWhiteSpace(occId.EntityHandle);
                }
                else
                {
                    bHandlesEqual = string.Compare(EntityHandle, occId.EntityHandle, StringComparison.OrdinalIgnoreCase) == 0;
                }
                return (bPathEquals && bHandlesEqual);
            }

            return false;
        }

        public override int GetHashCode()
        {
            // Uses the same case-insensitive comparer and hashes blanks as 0, which keeps hashes
            // consistent with Equals.
            int hashData = string.IsNullOrWhiteSpace(DrawingPath) ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(DrawingPath);
            hashData ^= string.IsNullOrWhiteSpace(EntityHandle) ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(this.EntityHandle);

            return hashData;
        }

        public string DrawingPath { get; set; }
        public string EntityHandle { get; set; }
        public int DrawingIndex { get; set; }

    } // OccID

    public class PropertiesTable : IEnumerable<string[]>
    {
        /// <summary>
        /// Every stored row is a string array exactly ColumnCount long, because AddRow enforces
        /// this.
        /// </summary>
        private List<string[]> mTable = new List<string[]>();

        public PropertiesTable(int columnCount)
        {
            ColumnCount = columnCount;
        }

        public int ColumnCount { get; }

        /// <summary>
        /// Creates a dictionary of attribute key name and index in the table for key based search
        /// </summary>
        public IDictionary<string, int> GetKeyIndexPairs()
        {
            Dictionary<string, int> keyToIndexMap = new Dictionary<string, int>();

            // 1 means the key/value pairs table
            if (ColumnCount < 1)
                return keyToIndexMap;

            // Maps each row's first cell to its row index. Dictionary.Add throws if two rows share
            // a first cell or a first cell is null, so those cells must be unique and non-null.
            // The guard above is needed because rows have no first cell when ColumnCount is below
            // 1.
            for (int i = 0; i < mTable.Count; i++)
            {
                keyToIndexMap.Add(mTable[i][0], i);
            }

            return keyToIndexMap;
        }

        public bool AddRow(ICollection<string> row)
        {
            // A row whose count differs from ColumnCount returns false and adds nothing. An
            // accepted row is copied into a new array, so later changes to the caller's collection
            // do not reach the table.
            if (row.Count != ColumnCount)
                return false;

            string[] rowToAdd = new string[ColumnCount];
            row.CopyTo(rowToAdd, 0);
            mTable.Add(rowToAdd);

            return true;
        }
        #region IEnumerable Members

        public IEnumerator<string[]> GetEnumerator()
        {
            foreach (var row in mTable)
                yield return row;
        }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        #endregion
        public string[] this[int index]
        {
            get
            {
                // Returns the stored array itself, so writing to its cells changes the table. An
                // index out of range throws from the list.
                return mTable[index];
            }
        }
    }

    /// <summary>
    /// Key for wire type data: a drawing index plus a layer name, with the layer compared ignoring
    /// case.
    /// </summary>
    internal class WireTypeId
    {
        public WireTypeId(int dwgIndex, string layerName)
        {
            DrawingIndex = dwgIndex;
            LayerName = layerName;
        }

        public override bool Equals(object obj)
        {
            // Requires the exact same runtime type. Two null layer names compare equal, because
            // string.Compare treats null as equal to null.
            if (obj != null && GetType() == obj.GetType())
            {
                WireTypeId wireTypeId = obj as WireTypeId;
                if (wireTypeId != null && wireTypeId.DrawingIndex == DrawingIndex &&
                    string.Compare(wireTypeId.LayerName, LayerName, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return true;
                }
            }

            return false;
        }

        public override int GetHashCode()
        {
            int hashData = DrawingIndex.GetHashCode();
            // A null layer adds 0 and other layers hash ignoring case, matching Equals.
            hashData ^= LayerName == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(LayerName);

            return hashData;
        }

        #region Properties
        public int DrawingIndex { get; set; }
        public string LayerName { get; set; }
        #endregion
    } // WireTypeId

    internal class WireTypeData
    {
        public WireTypeData()
        {
            // Color and Gauge start empty rather than null.
            Color = string.Empty;
            Gauge = string.Empty;
        }

        #region Properties
        public string Color { get; set; }
        public string Gauge { get; set; }
        #endregion
    } // WireTypeData
}
