namespace UnitConverter {
    /// <summary>
    /// this struct contains information about unit categories. Its not supposed to be very informative.
    /// </summary>
    public struct UnitCategory {
        /// <summary>
        /// Categories are identified by path-like IDs; the currency path is the prefix of every
        /// currency unit ID.
        /// </summary>
        internal string ID { get; set; }
        internal string Name { get; set; }
        /// <summary>
        /// A default struct, or one whose ID the native side left empty, counts as empty.
        /// </summary>
        internal bool IsEmpty() { return string.IsNullOrEmpty(ID); }

        internal static readonly string CURRENCY_ID = "/currency";
    }
}
