using System.Windows;


namespace ToolboxCommon {
    /// <summary>
    /// Informs us about the tool for which there is an Agent
    /// </summary>
    public enum ToolStates {
        /// <summary>
        /// Tool is off.
        /// </summary>
        Off = 0,

        /// <summary>
        /// Tool is on. Icon is enabled.
        /// </summary>
        On = 1,

        /// <summary>
        /// Tool is turn on. Icon is permanent, as in always on.
        /// </summary>
        Permanent = 2,

        /// <summary>
        /// Unknown state, e.g. communication error.
        /// </summary>
        Unknown = 3,

        /// <summary>
        /// Tool is being downloaded or updated by the agent.
        /// </summary>
        Downloading = 4,
        Updating = 5,

        /// <summary>
        /// The agent found the tool not running: NotReady when its window was left open (a
        /// permanent tool), Ready otherwise.
        /// </summary>
        NotReady = 6,
        Ready = 7
    }
}
