/*
 * Identifies a component by its tag and, in IEC mode, by installation and location. The
 * drawing-level values are kept separately so a component-level override can be applied and later
 * removed. Equality and hashing compare text ignoring case, treat null, empty and whitespace as
 * the same blank value, and use installation and location only in IEC mode. Because Equals
 * requires identical runtime types, a ComponentTag never equals a TerminalTag.
 */
using System;

namespace Autodesk.Electrical.Database
{
    /// <summary>
    /// 
    /// </summary>
    [System.Serializable()]
    public class ComponentTag : ITag
    {
        /// <summary>
        /// Decides whether installation and location take part in Equals and GetHashCode and
        /// whether overrides are applied; it is protected, so derived tags can read it.
        /// </summary>
        protected bool mIsIECMode;
        /// <summary>
        /// Drawing-level installation, set only in IEC mode; clearComponentOverride copies this and
        /// the drawing location back into the component values.
        /// </summary>
        private string mDwgInst;
        private string mDwgLoc;
        private string mCompTag;
        private string mCompInstallation;
        private string mCompLocation;

        public ComponentTag()
        {
        }

        /// <summary>
        /// In IEC mode, inst and loc become both the drawing defaults and the starting component
        /// values; otherwise the drawing values stay null and inst and loc are stored only as
        /// component values.
        /// </summary>
        public ComponentTag(bool bIECMode, string inst, string loc, string compTag)
        {
            mIsIECMode = bIECMode;
            if (bIECMode)
            {
                mDwgInst = inst;
                mDwgLoc = loc;

                // by default set component Inst/Loc to Drawing Inst/Loc 
                mCompInstallation = mDwgInst;
                mCompLocation = mDwgLoc;
            }
            else
            {
                mDwgInst = null;
                mDwgLoc = null;

                // by default set component Inst/Loc to Drawing Inst/Loc 
                mCompInstallation = inst;
                mCompLocation = loc;
            }

            mCompTag = compTag;
        }

        /// <summary>
        /// Copies every field, including the drawing values, so the copy can still clear overrides
        /// back to the same defaults; a null otherTag throws NullReferenceException.
        /// </summary>
        public ComponentTag(ComponentTag otherTag)
        {
            mIsIECMode = otherTag.mIsIECMode;
            mDwgInst = otherTag.mDwgInst;
            mDwgLoc = otherTag.mDwgLoc;
            mCompTag = otherTag.mCompTag;
            mCompInstallation = otherTag.mCompInstallation;
            mCompLocation = otherTag.mCompLocation;
        }

        public override bool Equals(object obj)
        {
            // The exact type check keeps a base tag from equaling a derived tag that happens to
            // share its tag, installation and location.
            if (obj != null && this.GetType() == obj.GetType())
            {
                ComponentTag tag = obj as ComponentTag;
                if (tag != null)
                {
                    bool bTagMatch = true;
                    bool bInstMatch = true;
                    bool bLocMatch = true;

                    string tagStr = this.Tag;
                    // A blank tag here matches only a blank tag on the other side: null and "  "
                    // are equal, but null and "X1" are not.
                    if (string.IsNullOrWhiteSpace(tagStr))
                    {
                        bTagMatch = string.IsNullOrWhiteSpace(tag.Tag);
                    }
                    else
                    {
                        bTagMatch = (string.Compare(tagStr, tag.Tag, StringComparison.OrdinalIgnoreCase) == 0);
                    }

                    // Only this object's mode is checked; outside IEC mode installation and
                    // location are ignored, so tags "K1" with locations "A" and "B" compare equal.
                    if (mIsIECMode)
                    {
                        string instStr = this.Installation;
                        string locStr = this.Location;

                        if (string.IsNullOrWhiteSpace(instStr))
                        {
                            bInstMatch = string.IsNullOrWhiteSpace(tag.Installation);
                        }
                        else
                        {
                            bInstMatch = (string.Compare(instStr, tag.Installation, StringComparison.OrdinalIgnoreCase) == 0);
                        }

                        if (string.IsNullOrWhiteSpace(locStr))
                        {
                            bLocMatch = string.IsNullOrWhiteSpace(tag.Location);
                        }
                        else
                        {
                            bLocMatch = (string.Compare(locStr, tag.Location, StringComparison.OrdinalIgnoreCase) == 0);
                        }
                    }

                    return (bTagMatch && bInstMatch && bLocMatch);
                }
            }

            return false;
        }

        public override int GetHashCode()
        {
            string tagStr = this.Tag;
            string instStr = this.Installation;
            string locStr = this.Location;
            if (mIsIECMode)
            {
                // XOR of the per-field hashes; blank fields hash to 0, so null and whitespace
                // agree with Equals, and outside IEC mode only the tag counts, the same field
                // Equals compares.
                return HashOf(tagStr) ^
                       HashOf(instStr) ^
                       HashOf(locStr);
            }
            else
            {
                return HashOf(tagStr);
            }
        }

        private static int HashOf(string s)
        {
            // Uses the same case-insensitive comparer as Equals, so "k1" and "K1" give the same
            // hash.
            return string.IsNullOrWhiteSpace(s) ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(s);
        }

        public string Tag
        {
            get
            {
                return mCompTag;
            }
            set
            {
                mCompTag = value;
            }
        }

        public string Installation
        {
            get
            {
                return mCompInstallation;
            }
            set
            {
                mCompInstallation = value;
            }
        }

        public string Location
        {
            get
            {
                return mCompLocation;
            }
            set
            {
                mCompLocation = value;
            }
        }

        /// <summary>
        /// Does nothing outside IEC mode. In IEC mode it first restores the drawing values, then
        /// replaces each one with its argument if that is not blank; for example ("+A1", null)
        /// gives installation +A1 and the drawing location.
        /// </summary>
        public void applyComponentOverride(string compInst, string compLoc)
        {
            if (mIsIECMode)
            {
                clearComponentOverride();

                // apply component override
                if (!string.IsNullOrWhiteSpace(compInst))
                {
                    mCompInstallation = compInst;
                }
                if (!string.IsNullOrWhiteSpace(compLoc))
                {
                    mCompLocation = compLoc;
                }
            }
        }

        /// <summary>
        /// Outside IEC mode the drawing values are null, so calling this directly sets installation
        /// and location to null.
        /// </summary>
        public void clearComponentOverride()
        {
            mCompInstallation = mDwgInst;
            mCompLocation = mDwgLoc;
        }
    }
}
