/*
 * Tags for terminals: TerminalTag adds a link term to ComponentTag, and TerminalLevelTag adds a
 * number on top of that. Equality narrows step by step: sameTerminalStrip compares tag,
 * installation and location, Equals then also compares link terms, and TerminalLevelTag also
 * compares numbers. Each comparison ignores case and treats blank values alike. Hash codes XOR the
 * base hash with a case-insensitive hash of each added field, or 0 when that field is blank.
 */
using System;

namespace Autodesk.Electrical.Database
{
    /// <summary>
    /// Terminal tag
    /// </summary>
    public class TerminalTag : ComponentTag
    {
        /// <summary>
        /// Set only by the constructors, since LinkTerm has no setter.
        /// </summary>
        private string mLinkTerm;
        public TerminalTag(bool bIECMode, string inst, string loc, string termTag, string linkTerm)
            : base(bIECMode, inst, loc, termTag)
        {
            mLinkTerm = linkTerm;
        }

        /// <summary>
        /// Copies the base fields through the ComponentTag copy constructor, then copies the link
        /// term.
        /// </summary>
        public TerminalTag(TerminalTag otherTag)
            : base(otherTag)
        {
            mLinkTerm = otherTag.mLinkTerm;
        }

        public override bool Equals(object obj)
        {
            // The exact type check means a TerminalTag never equals a TerminalLevelTag or a plain
            // ComponentTag.
            if (obj != null && this.GetType() == obj.GetType())
            {
                TerminalTag tTag = obj as TerminalTag;
                if (tTag != null)
                {
                    // Unlike ComponentTag.Equals, this compares installation and location whatever
                    // the IEC mode is.
                    if (this.sameTerminalStrip(tTag))
                    {
                        // Link terms match when both are blank or when they are equal ignoring
                        // case; if one is blank and the other set, for example null and "2", the
                        // result is false.
                        string linkTerm = this.LinkTerm;

                        // if link terms are both non-null, do comparison
                        if (!string.IsNullOrWhiteSpace(linkTerm) && !string.IsNullOrWhiteSpace(tTag.LinkTerm))
                        {
                            return (string.Compare(linkTerm, tTag.LinkTerm, StringComparison.OrdinalIgnoreCase) == 0);
                        }
                        else if (string.IsNullOrWhiteSpace(linkTerm) && string.IsNullOrWhiteSpace(tTag.LinkTerm))
                        {
                            // treat as equals if both are null or empty
                            return true;
                        }
                    }
                }
            }

            return false;
        }
        public override int GetHashCode()
        {
            string linkTermStr = this.LinkTerm;
            // Adds the link term to the base hash, which includes installation and location only
            // in IEC mode; equal tags still hash alike, because Equals compares at least every
            // field that goes into the hash.
            return base.GetHashCode() ^ ((!string.IsNullOrWhiteSpace(linkTermStr)) ? StringComparer.OrdinalIgnoreCase.GetHashCode(linkTermStr) : 0);
        }
        
        public string LinkTerm
        {
            get
            {
                return mLinkTerm;
            }

        }

        /// <summary>
        /// Compares tag, installation and location ignoring case and whatever the mode, with a
        /// blank value matching only a blank one; a null argument gives false. Equals checks this
        /// before the link terms, so two tags can be on the same strip and still be unequal.
        /// </summary>
        public bool sameTerminalStrip(TerminalTag tTag)
        {
            if (tTag != null)
            {
                bool bTagMatch = true;
                bool bInstMatch = true;
                bool bLocMatch = true;

                string tagStr = this.Tag;
                string instStr = this.Installation;
                string locStr = this.Location;

                if (string.IsNullOrWhiteSpace(tagStr))
                {
                    bTagMatch = string.IsNullOrWhiteSpace(tTag.Tag);
                }
                else
                {
                    bTagMatch = (string.Compare(tagStr, tTag.Tag, StringComparison.OrdinalIgnoreCase) == 0);
                }

                if (string.IsNullOrWhiteSpace(instStr))
                {
                    bInstMatch = string.IsNullOrWhiteSpace(tTag.Installation);
                }
                else
                {
                    bInstMatch = (string.Compare(instStr, tTag.Installation, StringComparison.OrdinalIgnoreCase) == 0);
                }

                if (string.IsNullOrWhiteSpace(locStr))
                {
                    bLocMatch = string.IsNullOrWhiteSpace(tTag.Location);
                }
                else
                {
                    bLocMatch = (string.Compare(locStr, tTag.Location, StringComparison.OrdinalIgnoreCase) == 0);
                }

                return (bTagMatch && bInstMatch && bLocMatch);
            }
            return false;
        }
    }

    /// <summary>
    /// Terminal tag with number
    /// </summary>
    public class TerminalLevelTag : TerminalTag
    {
        /// <summary>
        /// Set only by the constructors, since Number has no setter.
        /// </summary>
        private string mNumber;
        public TerminalLevelTag(bool bIECMode, string inst, string loc, string termTag,
                                string number, string linkTerm)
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
            // The base check already requires obj to have exactly this type, so the cast below
            // succeeds whenever that check passes.
            if (base.Equals(obj))
            {
                TerminalLevelTag tlTag = obj as TerminalLevelTag;
                if (tlTag != null)
                {
                    string number = this.Number;

                    // A blank number matches only a blank one; the comparison is textual, so "1"
                    // and "01" are different.
                    if (string.IsNullOrWhiteSpace(number))
                    {
                        return (string.IsNullOrWhiteSpace(tlTag.Number));
                    }
                    else
                    {
                        return string.Compare(number, tlTag.Number, StringComparison.OrdinalIgnoreCase) == 0;
                    }
                }
            }
            return false;
        }

        public override int GetHashCode()
        {
            string numStr = this.Number;
            // XORs the TerminalTag hash with the number's case-insensitive hash, or with 0 when
            // the number is blank.
            return base.GetHashCode() ^ ((!string.IsNullOrWhiteSpace(numStr)) ? StringComparer.OrdinalIgnoreCase.GetHashCode(numStr) : 0);
        }

        public string Number
        {
            get
            {
                return mNumber;
            }
        }
    }
}
