/*
 * Lock screen preference type adding no members beyond ToolPreferences.
 */
using ToolboxCommon;

namespace LockScreen
{
    public class LockScreenPreferences : ToolPreferences
    {
        /// <summary>
        /// Empty, but the base parameterless constructor still runs.
        /// </summary>
        public LockScreenPreferences()
        {

        }
    }
}
