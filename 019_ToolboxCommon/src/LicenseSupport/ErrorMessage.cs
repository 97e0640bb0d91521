/*
 * Holds one error entry: its code, symbolic name, short and long text, and button labels. The
 * texts pass through StringSubsitution.ReplaceParams with the buttons each time they are read.
 */
namespace ToolboxCommon.LicenseSupport
{
    public class ErrorMessage
    {
        public readonly int Code;
        public string SymbolicName { get; private set; }
        private string pShortMessage;
        private string pLongMessage;
        public string ShortMessage { get { return PreprocessMessage(pShortMessage); } }
        public string LongMessage { get { return PreprocessMessage(pLongMessage); } }

        public string[] Buttons { get; private set; }

        /// <summary>
        /// Uses an empty button array when no buttons are given.
        /// </summary>
        public ErrorMessage(int code, string symbolicName, string shortMsg, string longMsg)
            : this(code, symbolicName, shortMsg, longMsg, new string[] { })
        {}

        private string PreprocessMessage(string msg)
        {
            // A null or empty text falls back to the symbolic name.
            if (string.IsNullOrEmpty(msg))
                return SymbolicName;
            return StringSubsitution.ReplaceParams(msg, null, Buttons);
        }

        public ErrorMessage(int code, string symbolicName, string shortMsg, string longMsg, string[] buttons)
        {
            Code = code;

            pShortMessage = shortMsg;
            pLongMessage = longMsg;

            Buttons = buttons;

            SymbolicName = symbolicName;
        }
    }
}
