using System;
using System.Text;

namespace Autodesk.Mechatronics.CommonCtrls
{
    /// <summary>
    /// AutoCAD text as it is shown in the Browser.
    /// </summary>
    internal static class AcTextBlock
    {
        /// <summary>
        /// Turns AutoCAD control codes into plain text: the %%U/%%O toggles are dropped,
        /// %%D, %%P, %%C and %%% become their characters and %%nnn the character with that code.
        /// </summary>
        public static string ConvertToWellFormedAcText(string acText)
        {
            // Nothing to convert without "%%". Null and empty input is returned as given.
            if (string.IsNullOrEmpty(acText) || acText.IndexOf("%%", StringComparison.Ordinal) < 0)
            {
                return acText;
            }

            StringBuilder text = new StringBuilder(acText.Length);
            int i = 0;
            while (i < acText.Length)
            {
                // A "%%" at the very end has no code character after it, so it is copied as it
                // stands: "50%%" stays "50%%".
                if (acText[i] != '%' || i + 2 >= acText.Length || acText[i + 1] != '%')
                {
                    text.Append(acText[i]);
                    i++;
                    continue;
                }

                // Code letters ignore case, so "%%d" and "%%D" both give the degree sign. At this
                // point i moves past all three characters.
                char code = char.ToUpperInvariant(acText[i + 2]);
                i += 3;
                if (code == 'U' || code == 'O')
                {
                    continue;
                }
                if (code == 'D')
                {
                    text.Append('\u00B0');
                }
                else if (code == 'P')
                {
                    text.Append('\u00B1');
                }
                else if (code == 'C')
                {
                    text.Append('\u2300');
                }
                else if (code == '%')
                {
                    text.Append('%');
                }
                else if (char.IsDigit(code) && i + 1 < acText.Length && char.IsDigit(acText[i]) && char.IsDigit(acText[i + 1]))
                {
                    // %%nnn needs three digits: the first digit is the code and i points at the
                    // second. For example, "%%177" appends (char)177. With fewer than three
                    // digits, the sequence falls through to the copy branch.
                    text.Append((char)int.Parse(acText.Substring(i - 1, 3)));
                    i += 2;
                }
                else
                {
                    // Unknown codes keep all three characters, so "%%X" stays "%%X".
                    text.Append(acText, i - 3, 3);
                }
            }
            return text.ToString();
        }
    }
}
