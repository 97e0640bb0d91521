/*
 * Holds the event-name constants and prebuilt string dictionaries that accompany events: shared
 * entries each naming one action, and a preferences entry that copies the current settings when it
 * is built.
 */
using ToolboxCommon;

namespace NetworkUsage
{
    // CEP Event types and additional event specific data
    internal static class CEPDefines
    {
        // Reset event type
        internal const string ResetEvent = "Reset";

        // Export event
        internal const string ExportEvent = "Export";

        internal static class Actions
        {
            /// <summary>
            /// Each shared instance is created once, holding its action name under the key Action.
            /// </summary>
            internal static readonly ActionDetails ChangeType = new ActionDetails("ChangeDisplayType");
            internal static readonly ActionDetails ChangeUnits = new ActionDetails("ChangeDisplayUnit");
            internal static readonly ActionDetails ChangeStartOnLogin = new ActionDetails("ChangeStartOnLogin");

        }

        internal class ActionDetails : CEPDictionary
        {
            internal ActionDetails(string action)
            {
                this["Action"] = action;
            }
        }


        internal class ActionPrefs : CEPDictionary
        {
            internal ActionPrefs()
            {
                // Values are read only at construction, so a later preference change needs a new
                // instance; the boolean becomes "1" or "0".
                this["StartOnLogin"] = NUApp.Prefs.OpenOnStart ? "1" : "0";
                this["DisplayType"] = $"{NUApp.Prefs.DisplayValue}";
                this["DisplayUnit"] = $"{NUApp.Prefs.SpeedUnit}";
            }
        }




    }
}
