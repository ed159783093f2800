/*
 * Models a terminal as a catalog Component with numbered levels; each level is a TermLevel
 * attribute holder, stored in a dictionary keyed by level index.
 */
using System;

namespace Autodesk.Electrical.Database
{
    public class TermLevel : DataObject
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public TermLevel()
        { }
    }

    public class Terminal : Component
    {
        private System.Collections.Generic.Dictionary<int, TermLevel> m_LevelData = new System.Collections.Generic.Dictionary<int, TermLevel>();

        public Terminal()
        {
        }

        public int LevelCount
        {
            get { return (m_LevelData != null) ? m_LevelData.Count : 0; }
        }

        public System.Collections.Generic.Dictionary<int, TermLevel> Levels
        {
            get { return m_LevelData; }
        }

        /// <summary>
        /// Returns null for a negative or absent index instead of throwing; for example, this[2] on
        /// a terminal with levels 0 and 1 gives null.
        /// </summary>
        public TermLevel this[int index]
        {
            get
            {
                if ((index >= 0) && m_LevelData.ContainsKey(index))
                {
                    return m_LevelData[index];
                }
                return null;
            }
        }

        /// <summary>
        /// True only when the CATEGORY attribute is exactly the string "3"; a non-string value, or
        /// text such as " 3", gives false.
        /// </summary>
        public override bool IsAccessory
        {
            get
            {
                string category = Attributes["CATEGORY"] as string;
                if (!string.IsNullOrEmpty(category) && String.Compare(category, "3", StringComparison.Ordinal) == 0)
                    return true;
                else
                    return false;
            }
        }
    }

}
