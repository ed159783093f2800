/*
 * Holds a component tag with its installation and location, where IEC mode keeps the drawing-level
 * installation and location as defaults that a component override can replace and
 * clearComponentOverride restores. Equals and GetHashCode compare parts ignoring case, treat null,
 * empty and whitespace-only values as equal, and take installation and location into account only
 * when this tag is in IEC mode.
 */
using System;
using Autodesk.Electrical.LegacyBehavior;

namespace Autodesk.Electrical.Data
{
    /// <summary>
    /// Data class to store the Component Tag,
    /// Installation and Location. 
    /// </summary>
    [Serializable]
    public class ComponentTag : ITag
    {      
        /// <summary>
        /// Decides whether installation and location take part in Equals and GetHashCode and
        /// whether applyComponentOverride has any effect.
        /// </summary>
        protected bool mIsIECMode;
        /// <summary>
        /// Drawing defaults, filled only by the IEC branch of the constructor;
        /// clearComponentOverride copies them back into the current installation and location.
        /// </summary>
        private String mDwgInst;
        private String mDwgLoc;
        private String mCompTag;
        private String mCompInstallation;
        private String mCompLocation;

        /// <summary>
        /// Construct default
        /// </summary>
        public ComponentTag()
        { }

        /// <summary>
        /// construct tags from tag parts
        /// </summary>
        public ComponentTag(
            Boolean bIECMode,
            String inst,
            String loc,
            String compTag)
        {
            mIsIECMode = bIECMode;
            // In IEC mode the given values become both the drawing defaults and the current
            // values, so a later clear can restore them.
            if (bIECMode)
            {
                mDwgInst = inst;
                mDwgLoc = loc;
                mCompInstallation = mDwgInst;
                mCompLocation = mDwgLoc;
            }
            else
            {
                // Outside IEC mode the defaults stay null, so calling clearComponentOverride
                // directly sets the current installation and location to null.
                mDwgInst = null;
                mDwgLoc = null;
                mCompInstallation = inst;
                mCompLocation = loc;
            }
            mCompTag = compTag;
        }

        /// <summary>
        /// Copy constructor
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

        #region overrides

        /// <summary>
        /// Equals
        /// </summary>
        public override bool Equals(Object obj)
        {
            // Requires the exact same runtime type, so an instance of a derived class never equals
            // a plain ComponentTag.
            if (obj != null && this.GetType() == obj.GetType())
            {
                ComponentTag otherTag = obj as ComponentTag;
                if (otherTag != null)
                {
                    bool ret1 = true;
                    bool ret2 = true;
                    bool ret3 = true;
                    
                    // check tags are the same
                    String thisTag = this.Tag;
                    // A blank tag matches any other blank tag, for example "" and "  "; otherwise
                    // the comparison ignores case, so "k1" equals "K1".
                    if (String.IsNullOrWhiteSpace(thisTag))
                    {
                        ret1 = String.IsNullOrWhiteSpace(otherTag.Tag);
                    }
                    else
                    {
                        ret1 = String.Compare(thisTag, otherTag.Tag, StringComparison.OrdinalIgnoreCase) == 0;
                    }

                    // check may be both generic or both IEC
                    if (this.mIsIECMode)
                    {
                        // check other parts are the same
                        String thisInst = this.Installation;
                        String thisLoc = this.Location;

                        // Only this tag's mode is checked; the same blank-or-ignore-case rule as
                        // for the tag applies to installation and location.
                        if (String.IsNullOrWhiteSpace(thisInst))
                        {
                            ret2 = String.IsNullOrWhiteSpace(otherTag.Installation);
                        }
                        else
                        {   
                            ret2 = (String.Compare(thisInst, otherTag.Installation, StringComparison.OrdinalIgnoreCase) == 0);
                        }

                        if (String.IsNullOrWhiteSpace(thisLoc))
                        {
                            ret3 = String.IsNullOrWhiteSpace(otherTag.Location);
                        }
                        else
                        {
                            ret3 = (String.Compare(thisLoc, otherTag.Location, StringComparison.OrdinalIgnoreCase) == 0);
                        }
                    }

                    return ret1 && ret2 && ret3;
                }
            }

            return false;
        }

        /// <summary>
        /// GetHashCode
        /// </summary>
        public override int GetHashCode()
        {
            String tag = Tag;
            String install = Installation;
            String loc = Location;
            if (mIsIECMode)
            {
                // Blank parts contribute 0 and the others use ignore-case hashes, so any two tags
                // that Equals treats as equal also produce the same hash.
                return (String.IsNullOrWhiteSpace(tag) ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(tag))
                     ^ (String.IsNullOrWhiteSpace(install) ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(install))
                     ^ (String.IsNullOrWhiteSpace(loc) ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(loc));
            }
            else
            {
                return (String.IsNullOrWhiteSpace(tag) ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(tag));
            }
        }
        #endregion

        /// <summary>
        /// property Tag
        /// </summary>
        public String Tag
        {
            get { return mCompTag; }
            set { mCompTag = value; }
        }

        /// <summary>
        /// property Installation
        /// </summary>
        public String Installation
        {
            get { return mCompInstallation; }
            set { mCompInstallation = value; }
        }

        /// <summary>
        /// property Location
        /// </summary>
        public String Location
        {
            get { return mCompLocation; }
            set { mCompLocation = value; }
        }

        /// <summary>
        /// Apply override installation and location
        /// </summary>
        public void applyComponentOverride(String compInst, String compLoc)
        {
            // Outside IEC mode the call is ignored.
            if (mIsIECMode)
            {
                // Resetting first means a blank argument falls back to the drawing default instead
                // of keeping an earlier override; with a previous location override "L2", calling
                // with ("I1", "") gives installation "I1" and the drawing location.
                clearComponentOverride();

                if (!String.IsNullOrWhiteSpace(compInst)) mCompInstallation = compInst;
                if (!String.IsNullOrWhiteSpace(compLoc)) mCompLocation = compLoc;
            }            
        }

        /// <summary>
        /// Clear override installation and location back to drawing defaults
        /// </summary>
        public void clearComponentOverride()
        {
            mCompInstallation = mDwgInst;
            mCompLocation = mDwgLoc;
        }
    }
}
