namespace AceCommonWrapper
{
    /// <summary>
    /// Names common to the ACE add-ins.
    /// </summary>
    public class Common
    {
        /// <summary>
        /// The ACE help file, for Application.InvokeHelp.
        /// </summary>
        public const string ACE_HELPFILENAME = "acade.chm";
    }
}
