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
        /// The tool is at work (e.g. recording). Icon shows the circle.
        /// </summary>
        InProgress = 4,

        // Names the agent uses.
        None = Off,
        Active = On,
        Opened = Permanent,
        Ready = Off,
        TS_DOWNLOAD = 5,
        TS_UPDATE = 6,
        NotReady = 7,

        // Names the tools send.
        Started = On,
        Closed = Off,
        Inactive = Off,
        Idle = Off,
        Running = InProgress
    }
}
