/*
 * Models terminals as components with numbered levels, along with their schematic and panel
 * occurrences and the tags that identify terminal strips. A schematic occurrence stores only a
 * level index and resolves the level through its component's indexer each time it is read.
 * TerminalTag and TerminalLevelTag give tags value equality. Two tags are equal when they are on
 * the same strip, meaning tag, installation and location match ignoring case with blank matching
 * blank. Their link terminals must also match, and for level tags their numbers as well.
 */
using System;
using System.Collections.Generic;

namespace Autodesk.Electrical.Data
{
    /// <summary>
    /// Adds no members to DataObject. It is the value type of a terminal's level map.
    /// </summary>
    public class TermLevel : DataObject
    {
        public TermLevel()
        {

        }
    }

    public class Terminal : Component
    {
        /// <summary>
        /// Levels keyed by level index. The map is created here and has no setter, so callers fill
        /// it through Levels.
        /// </summary>
        private Dictionary<int, TermLevel> m_LevelData = new Dictionary<int, TermLevel>();

        public Terminal()
        {
        }

        public int LevelCount
        {
            get
            {
                if (null != m_LevelData)
                {
                    return m_LevelData.Count;
                }
                else
                {
                    return 0;
                }
            }
        }

        public Dictionary<int, TermLevel> Levels
        {
            get { return m_LevelData; }
        }
        public TermLevel this[int index]
        {
            get
            {
                // Returns null instead of throwing for a negative or absent index, so callers can
                // probe levels freely.
                if (index >= 0 && m_LevelData.ContainsKey(index))
                    return m_LevelData[index];
                return null;
            }
        }

        public override bool IsAccessory
        {
            get
            {
                // True only when CATEGORY is a string exactly equal to "3" under ordinal
                // comparison. A missing or non-string value yields false.
                string type = this.Attributes["CATEGORY"] as string;

                if (!string.IsNullOrEmpty(type))
                {
                    if (string.Compare(type, "3", StringComparison.Ordinal) == 0)
                        return true;
                }

                return false;
            }
        }
    }

    public class TerminalOcc : ComponentOcc
    {
        private string m_Number;

        public TerminalOcc() { }
        public TerminalOcc(OccType type, OccID id, Component comp, string number = null)
            : base(type, id, comp)
        {
            // number is optional and stays null when omitted.
            m_Number = number;
        }

        #region Properties
        public virtual string Number
        {
            get { return m_Number; }
        }
        #endregion
    }

    public class TerminalSchOcc : TerminalOcc
    {
        /// <summary>
        /// -1 marks an occurrence with no level, and Level then returns null.
        /// </summary>
        private int m_LevelIndex = -1;


        public TerminalSchOcc() { }
        public TerminalSchOcc(OccID id, Component comp, string number, int levelIndex)
            : base(OccType.SchematicTerminal, id, comp, number)
        {
            m_LevelIndex = levelIndex;
        }


        #region Properties
        public TermLevel Level
        {
            get
            {
                // Resolved from the current component on every read. It returns null when the
                // component is not a Terminal or the index is not in its level map.
                Terminal term = this.Component as Terminal;
                if (term != null && m_LevelIndex >= 0)
                    return term[m_LevelIndex];
                return null;
            }
        }
        public int LevelIndex
        {
            get { return m_LevelIndex; }
        }
        #endregion
    }
    public class TerminalPanelOcc : TerminalOcc
    {
        public TerminalPanelOcc() { }
        public TerminalPanelOcc(OccID id, Component comp, string number)
            : base(OccType.PanelTerminal, id, comp, number) { }
    }

    public class TerminalTag : ComponentTag
    {
        string mLinkTerm;

        public TerminalTag(bool bIECMode, string inst, string loc, string termTag, string linkTerm)
            : base(bIECMode, inst, loc, termTag)
        {
            mLinkTerm = linkTerm;
        }

        public TerminalTag(TerminalTag otherTag)
            : base(otherTag)
        {
            mLinkTerm = otherTag.mLinkTerm;
        }

        public override bool Equals(object obj)
        {
            // Requires the exact same runtime type, so a TerminalTag never equals a
            // TerminalLevelTag. After the strip check, link terminals match when both are blank or
            // when they are equal ignoring case. For example, "T1" matches "t1" and null matches "
            // ", but "T1" does not match a blank value.
            if (obj != null && GetType() == obj.GetType())
            {
                TerminalTag termTag = obj as TerminalTag;
                if (termTag != null)
                {
                    if (sameTerminalStrip(termTag))
                    {
                        string linkTerm = this.LinkTerm;
                        if (!string.IsNullOrWhiteSpace(linkTerm) && !string.IsNullOrWhiteSpace(termTag.LinkTerm))
                        {
                            return string.Compare(linkTerm, termTag.LinkTerm, StringComparison.OrdinalIgnoreCase) == 0;
                        }
                        else if (string.IsNullOrWhiteSpace(linkTerm) && string.IsNullOrWhiteSpace(termTag.LinkTerm))
                        {
                            return true;
                        }
                    }

                }
            }

            return false;
        }
        public override int GetHashCode()
        {
            int hashData = base.GetHashCode();
            // A blank link terminal adds 0, which mirrors Equals, where all blank link terminals
            // are equal. The case-insensitive comparer matches the OrdinalIgnoreCase comparison
            // used there.
            hashData ^= string.IsNullOrWhiteSpace(this.LinkTerm) ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(this.LinkTerm);

            return hashData;
        }

        #region Properties
        public string LinkTerm { get { return mLinkTerm; } }
        #endregion

        #region Methods
        public bool sameTerminalStrip(TerminalTag tTag)
        {
            // Compares tag, installation and location in turn. A null, empty or whitespace value
            // on this side matches only a blank value on the other side; otherwise the two values
            // must be equal ignoring case. A null argument gives false.
            if (tTag != null)
            {
                bool tagEquals = true;
                bool instEquals = true;
                bool locEquals = true;
                string tag = this.Tag;
                string inst = this.Installation;
                string loc = this.Location;


                if (string.IsNullOrWhiteSpace(tag))
                {
                    tagEquals = string.IsNullOrWhiteSpace(tTag.Tag);
                }
                else
                {
                    tagEquals = string.Compare(tag, tTag.Tag, StringComparison.OrdinalIgnoreCase) == 0;
                }
                if (string.IsNullOrWhiteSpace(inst))
                {
                    instEquals = string.IsNullOrWhiteSpace(tTag.Installation);
                }
                else
                {
                    instEquals = string.Compare(inst, tTag.Installation, StringComparison.OrdinalIgnoreCase) == 0;
                }
                if (string.IsNullOrWhiteSpace(loc))
                {
                    locEquals = string.IsNullOrWhiteSpace(tTag.Location);
                }
                else
                {
                    locEquals = string.Compare(loc, tTag.Location, StringComparison.OrdinalIgnoreCase) == 0;
                }

                return (tagEquals && instEquals && locEquals);

            }

            return false;
        }
        #endregion

    }

    ///<summary>
    /// A special tag used by the Relay-Symbols to uniquely identify the instance of a set of Terminals
    ///</summary>
    public class TerminalLevelTag : TerminalTag
    {
        string mNumber;

        public TerminalLevelTag(bool bIECMode, string inst, string loc, string termTag, string number, string linkTerm)
            : base(bIECMode, inst, loc, termTag, linkTerm)
        {
            mNumber = number;
        }

        public TerminalLevelTag(TerminalLevelTag otherTag)
            : base(otherTag)
        {
            mNumber = otherTag.mNumber;
        }

        public override bool Equals(object obj)
        {
            // Builds on the base equality (same type, same strip, same link terminal) and then
            // compares the level number the same way: blank matches blank, otherwise the numbers
            // must be equal ignoring case.
            if (base.Equals(obj))
            {
                TerminalLevelTag tTag = obj as TerminalLevelTag;
                if (tTag != null)
                {
                    string number = this.Number;
                    if (string.IsNullOrWhiteSpace(number))
                    {
                        return string.IsNullOrWhiteSpace(tTag.Number);
                    }
                    return string.Compare(number, tTag.Number, StringComparison.OrdinalIgnoreCase) == 0;
                }
            }
            return false;

        }
        public override int GetHashCode()
        {
            int hashData = base.GetHashCode();
            // A blank number adds nothing, consistent with Equals treating all blank numbers as
            // equal.
            hashData ^= string.IsNullOrWhiteSpace(this.Number) ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(this.Number);

            return hashData;
        }

        #region Properties
        public string Number { get { return mNumber; } }
        #endregion
    }



}
