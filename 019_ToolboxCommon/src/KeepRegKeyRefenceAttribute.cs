using System;

namespace ToolboxCommon
{
    /// <summary>
    /// Tells ToolPreferences to keep its registry key open and write every change at once. The
    /// default is true: LicenseManagerPrefs watches the kept key and setValueRaw needs it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class KeepRegKeyRefenceAttribute : Attribute
    {
        public KeepRegKeyRefenceAttribute(bool keepRegRefence = true)
        {
            KeepRegRefence = keepRegRefence;
        }

        public bool KeepRegRefence { get; private set; }
    }
}
