using Autodesk.Electrical.LegacyBehavior;
using System;

namespace Autodesk.Electrical.Data
{
    /// <summary>
    /// Occurrence for Component Pin/Terminal data 
    /// </summary>
    [Serializable]
    public class ComponentPinOcc : Occurrence
    {
        /// <summary>
        /// Default Construtor
        /// </summary>
        public ComponentPinOcc() : base()
        {
            // The default state leaves all four attributes null, so each getter returns null until
            // a value is set.
            Term = null;
            TermDesc = null;
            TermCode = null;
            Address = null;
        }

        /// <summary>
        /// Constructor using all parameters
        /// </summary>
        public ComponentPinOcc(OccID id, OccType type, String term, String termDesc, String termCode, String address) 
            : base(id, type, OccGenericType.Unknown)
        {
            // The caller's values go straight into Attributes, and null or empty strings are
            // stored unchanged.
            Term = term;
            TermDesc = termDesc;
            TermCode = termCode;
            Address = address;
        }

        /// <summary>
        /// Copy Constructor
        /// </summary>
        public ComponentPinOcc(ComponentPinOcc other)
            : base(other)
        {
        }

        /// <summary>
        /// TERM Attribute, additional internal naming of the term
        /// </summary>
        public String Term
        {
            get 
            {
                Object obj = Attributes["TERM"];

                // A null entry reads back as null. Any other stored object is returned through
                // ToString, so non-string values come back as their text form.
                if (obj == null)
                {
                    return null;
                }
                else
                {
                    return obj.ToString();
                }
            }
            // Null is stored as given, and the getter then reports null for this attribute.
            set { Attributes["TERM"] = value; }
        }

        /// <summary>
        /// TERMDESC Attribute, term description
        /// </summary>
        public String TermDesc
        {
            get
            {
                Object obj = Attributes["TERMDESC"];

                if (obj == null)
                {
                    return null;
                }
                else
                {
                    return obj.ToString();
                }
            }
            set { Attributes["TERMDESC"] = value; }
        }

        /// <summary>
        /// TERMCODE Attribute, alpha descriptor for the symbol/indicator, for example, 'A'
        /// </summary>
        public String TermCode
        {
            get
            {
                Object obj = Attributes["TERMCODE"];

                if (obj == null)
                {
                    return null;
                }
                else
                {
                    return obj.ToString();
                }
            }
            set { Attributes["TERMCODE"] = value; }
        }
    
        /// <summary>
        /// ADDR Attribute, memory location for the terminal, for a PLC
        /// </summary>
        public String Address
        {
            get 
            {
                Object obj = Attributes["ADDR"];

                if (obj == null)
                {
                    return null;
                }
                else
                {
                    return obj.ToString();
                }
            }
            set { Attributes["ADDR"] = value; }
        }
    }
}
