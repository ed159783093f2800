/*
 * Describes a pin of a component occurrence. Its four string properties have no fields of their
 * own; they read and write the inherited Attributes dictionary under the keys TERM, TERMDESC,
 * TERMCODE and ADDR, so they sit among any other attributes in insertion order.
 */
namespace Autodesk.Electrical.Database
{
    /// <summary>
    /// 
    /// </summary>
    [System.Serializable()]
    public class ComponentPinOcc : Occurrence
    {
        /// <summary>
        /// 
        /// </summary>
        public ComponentPinOcc()
        {
            // Assigning null still adds each key to Attributes, so a default pin already holds
            // four entries, each with a null value.
            Term = null;
            TermDesc = null;
            TermCode = null;
            Address = null;
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="id"></param>
        /// <param name="type"></param>
        /// <param name="term"></param>
        /// <param name="termDesc"></param>
        /// <param name="termCode"></param>
        /// <param name="address"></param>
        public ComponentPinOcc(OccID id, OccType type, string term, string termDesc, string termCode, string address)
            : base(id, type, OccGenericType.Unknown)
        {
            Term = term;
            TermDesc = termDesc;
            TermCode = termCode;
            Address = address;
        }

        /// <summary>
        /// 
        /// </summary>
        public string Term
        {
            get
            {
                // The dictionary indexer gives null both for a missing key and for a stored null,
                // and any non-string value is turned into text with ToString.
                object val = Attributes["TERM"];
                if (val == null)
                    return null;
                else
                    return val.ToString();
            }

            set
            {
                // Assigning through the indexer adds the key if it is absent or replaces its value
                // in place, keeping its original position.
                Attributes["TERM"] = value;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        public string TermDesc
        {
            get
            {
                object val = Attributes["TERMDESC"];
                if (val == null)
                    return null;
                else
                    return val.ToString();
            }

            set
            {
                Attributes["TERMDESC"] = value;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        public string TermCode
        {
            get
            {
                object val = Attributes["TERMCODE"];
                if (val == null)
                    return null;
                else
                    return val.ToString();
            }

            set
            {
                Attributes["TERMCODE"] = value;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        public string Address
        {
            get
            {
                // The address is stored under the key ADDR, not ADDRESS, so code that reads
                // Attributes directly must use that key.
                object val = Attributes["ADDR"];
                if (val == null)
                    return null;
                else
                    return val.ToString();
            }

            set
            {
                Attributes["ADDR"] = value;
            }
        }
    }
}
