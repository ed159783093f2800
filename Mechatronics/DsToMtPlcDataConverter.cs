/*
 * Builds the pin list for PLC components by turning each pin's terminal code into a pin number,
 * then handing it to the inherited AddPinInfoToDataCollection. CreateInstance is the entry point
 * the factory uses. Everything except the pin-data step comes from DsToMtCompDataConverter. The
 * numbering takes two passes over the same pins: the first classifies the whole set, and the
 * second converts each pin according to that classification.
 */
using System;
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;
using Autodesk.Electrical.Database;
using Autodesk.Mechatronics.UiCommon;
using Autodesk.Mechatronics.Core;

namespace Autodesk.Electrical.Mechatronics
{
    class DsToMtPlcDataConverter : DsToMtCompDataConverter
    {
        protected DsToMtPlcDataConverter()
            : base(null)
        {
            // no op
        }

        protected DsToMtPlcDataConverter(MtDataCacheHelper cache)
            : base(cache)
        {
            // no op
        }

        /// <summary>
        /// Creates PLC.DsToMtPlcDataConverter component of Mechatronics.DesignElementData
        /// </summary>
        /// <param name="cache"></param>
        /// <returns></returns>
        public static DsToMtDataConverter CreateInstance(MtDataCacheHelper cache)
        {
            return new DsToMtPlcDataConverter(cache);
        }

        /// <summary>
        /// Returns null when pinOccs is null or when no pin has both a terminal code and a drawing
        /// index above zero, because the collection is only ever built through
        /// AddPinInfoToDataCollection.
        /// </summary>
        protected override Collection<ComponentPinData> CreateMtComponentPinData(
            Collection<ComponentPinOcc> pinOccs)
        {
            // The case when number is numeric, is common to all vendors
            Collection<ComponentPinData> componentPinData = null;
            if (null != pinOccs)
            {
                // isLeftRight becomes true when any pin's TermCode contains l, L, r or R.
                // isModules becomes true when any non-null pin's Term is empty or not an integer.
                // Both flags describe the whole set and steer the conversion of every pin in the
                // second loop.
                bool isLeftRight = false;
                bool isModules = false;
                foreach (ComponentPinOcc pinOcc in pinOccs)
                {
                    if (null != pinOcc)
                    {
                        if (!isLeftRight && !String.IsNullOrEmpty(pinOcc.TermCode))
                        {
                            MatchCollection match = Regex.Matches(pinOcc.TermCode, "[lLrR]");
                            if (match.Count > 0)
                                isLeftRight = true;
                        }

                        if (!isModules)
                        {
                            if (!String.IsNullOrEmpty(pinOcc.Term))
                            {
                                Int32 val;
                                isModules = !Int32.TryParse(pinOcc.Term, out val);
                            }
                            else
                            {
                                isModules = true;
                            }
                        }
                    }

                    // Once both flags are set, neither can change again, so the scan stops early.
                    if (isLeftRight)
                    {
                        if (isModules)
                            break;
                    }
                }

                foreach (ComponentPinOcc pin in pinOccs)
                {
                    if (null != pin && !String.IsNullOrEmpty(pin.TermCode))
                    {
                        // Pins with no ID, or with a drawing index of zero or less, are skipped
                        // and produce no entry.
                        if (null != pin.ID && pin.ID.DrawingIndex > 0)
                        {
                            Int32 termCode = -1;
                            // When codes carry left/right letters and every Term is an integer,
                            // the number comes from Term. For example, Term "7" gives 7, and a
                            // Term that fails to parse gives -1.
                            if (isLeftRight && !isModules)
                            {
                                string pinText = pin.Term;
                                if (!Int32.TryParse(pinText, out termCode))
                                    termCode = -1;
                            }
                            else
                            {
                                string pinText = pin.TermCode;
                                // Otherwise the TermCode is decoded. A plain numeric code is used
                                // as is, but doubled when the set is left/right, so "4" gives 8.
                                // "L3" loses its L and gives 3 * 2 = 6. "R3" stays unparsed after
                                // the L removal, then loses its R and gives 3 * 2 - 1 = 5.
                                // Anything still not numeric gives -1.
                                if (!Int32.TryParse(pinText, out termCode))
                                {
                                    // remove left (odd number)
                                    pinText = pinText.Replace("l", String.Empty);
                                    pinText = pinText.Replace("L", String.Empty);
                                    if (!Int32.TryParse(pinText, out termCode))
                                    {
                                        //right side (even number)
                                        pinText = pinText.Replace("r", String.Empty);
                                        pinText = pinText.Replace("R", String.Empty);
                                        if (!Int32.TryParse(pinText, out termCode))
                                        {
                                            termCode = -1;
                                        }
                                        else
                                        {
                                            //for controller right side odd should be correct number
                                            termCode = ((termCode * 2) - 1);
                                        }
                                    }
                                    else
                                    {
                                        //mksm009-mksm012
                                        termCode *= 2;
                                    }
                                }
                                else if (isLeftRight)
                                {
                                    // insert_termname_ref callout is the last pin in the pinstrip
                                    termCode *= 2;
                                }
                            }

                            // termCode can be -1 here, and the pin is still added with that value.
                            // componentPinData is passed by ref because it starts out null and is
                            // what this method returns.
                            AddPinInfoToDataCollection(ref componentPinData, termCode, pin);
                        }
                    }
                }
            }

            return componentPinData;
        }
    }
}
