/*
 * Unit is a read-only record filled by its constructor. A blank symbol is replaced by the first
 * four characters of the name, so "Kelvin" gives "Kelv", while ClearSymbol keeps the blank.
 * IsCurrency is set when the ID starts with "/currency".
 */
namespace UnitConverter {
    /// <summary>
    /// this class is informative only
    /// </summary>
    public class Unit {
        internal string ID { get; private set; }
        internal string Name { get; private set; }
        internal string Symbol { get; private set; }
        internal string ClearSymbol { get; private set; }
        internal string CategoryID { get; private set; }
        internal bool IsFavorite { get; private set; }
        internal bool IsCurrency { get; private set; }


        public Unit(string id, string name, string sym, string kind, bool fav) {
            ID = id;
            Name = name;
            ClearSymbol = Symbol = sym;
            if (string.IsNullOrWhiteSpace(Symbol)) {
                Symbol = name.Length > 4 ? name.Substring(0, 4) : name;
            }
            // Trimmed after the fallback, so a four-character name prefix ending in a space loses
            // that space.
            Symbol = Symbol.Trim();
            CategoryID = kind;
            IsFavorite = fav;
            IsCurrency = ID.StartsWith(UnitCategory.CURRENCY_ID);
        }

        public override string ToString() {
            return string.Format("{0}: {1},{2} ({3})", ID, Symbol, Name, CategoryID);
        }
    }
}
