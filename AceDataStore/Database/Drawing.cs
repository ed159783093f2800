using System;

namespace Autodesk.Electrical.Database
{
    /// <summary>
    /// Drawing ID class, represents the "path" to a drawing, likely a file name.
    /// </summary>
    public class DrawingID
    {
        /// <summary>
        /// 
        /// </summary>
        /// <param name="dwgPath"></param>
        public DrawingID(string dwgPath)
        {
            DrawingPath = dwgPath;
        }
        public override bool Equals(object obj)
        {
            DrawingID dwgID = obj as DrawingID;
            if (dwgID != null)
            {
                bool bMatch = false;
                // Null, empty and whitespace-only paths all match one another.
                if (string.IsNullOrWhiteSpace(this.DrawingPath))
                {
                    bMatch = string.IsNullOrWhiteSpace(dwgID.DrawingPath);
                }
                else
                {
                    // Ordinal comparison is enough because the setter has already upper-cased both
                    // paths.
                    bMatch = (string.Compare(this.DrawingPath, dwgID.DrawingPath, StringComparison.Ordinal) == 0);
                }
                return bMatch;
            }
            return false;
        }

        public override int GetHashCode()
        {
            // A null path hashes to 0.
            return (this.DrawingPath != null) ? this.DrawingPath.GetHashCode() : 0;
        }

        /// <summary>
        /// 
        /// </summary>
        public string DrawingPath
        {
            get { return mDrawingPath; }
            // Paths are stored upper-cased, so "c:\a.dwg" and "C:\A.DWG" become equal IDs with the
            // same hash. Null is kept as null.
            set {
                string tmpStr = value;
                if (tmpStr != null)
                    tmpStr = tmpStr.ToUpper();
                mDrawingPath = tmpStr;
            }
        }
        private string mDrawingPath;
    }

    /// <summary>
    /// Drawing class, represents basic information about a drawing.
    /// </summary>
    public class Drawing
    {
        /// <summary>
        /// 
        /// </summary>
        /// <param name="dwgId"></param>
        /// <param name="dwgIndex"></param>
        public Drawing(DrawingID dwgId, int dwgIndex)
        {
            ID = dwgId;
            Index = dwgIndex;
            // LastModifiedTime starts empty rather than null.
            LastModifiedTime = string.Empty;
        }

        /// <summary>
        /// 
        /// </summary>
        public DrawingID ID { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public string LastModifiedTime { get; set; }
    }
}
