/*
 * UnitPair links a source and a target Unit. Only IdFrom and IdTo are public, so
 * JavaScriptSerializer stores a pair as two ID strings and resolves them back to units through
 * Units.getUnit when reading. Favorites keeps the favourite pairs and the last used pair, each
 * loaded lazily from its JSON string in UCApp.Prefs on first read and cached in a static field.
 * Changes go through the property setters, which replace the cache and write the JSON back. Pairs
 * are matched by Unit reference, which works because Units.getUnit hands out one cached Unit per
 * ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Script.Serialization;

using ToolboxCommon;

namespace UnitConverter {
    public class UnitPair {
        internal Unit UnitFrom { get; private set; }
        internal Unit UnitTo { get; private set; }

        public UnitPair() { }

        public UnitPair(Conversion conv) {
            UnitFrom = conv.UnitFrom;
            UnitTo = conv.UnitTo;
        }

        public UnitPair(Unit from, Unit to) {
            UnitFrom = from;
            UnitTo = to;
        }


        public string IdFrom {
            get {return UnitFrom.ID;}
            set {UnitFrom = Units.getUnit(value);}
        }

        public string IdTo {
            get {return UnitTo.ID;}
            set {UnitTo = Units.getUnit(value);}
        }

        /// <summary>
        /// False for a default-constructed pair, such as the fallback LastUsed, and for pairs
        /// holding a unit with an empty name.
        /// </summary>
        internal bool isValid {
            get { return UnitFrom != null && UnitTo != null &&
                        UnitFrom.Name != "" && UnitTo.Name != ""; }
        }

        public override string ToString() {
            return string.Format("{0} {1}", IdFrom, IdTo);
        }
    }

    static class Favorites {

        static List<UnitPair> _favs;
        internal static List<UnitPair> Favs {
            get {
                // Any read or parse failure, or a null result, leaves an empty list, so Favs never
                // returns null.
                if (_favs == null) {
                    try {
                        string favs = UCApp.Prefs.Favorites ?? "";
                        var serializer = new JavaScriptSerializer();
                        _favs = serializer.Deserialize<List<UnitPair>>(favs);
                    }
                    catch (Exception ex) {
                        Logging.PTLog("Failed to deserialize favs: {0}", ex);
                    }
                    if (_favs == null) {
                        _favs = new List<UnitPair>();
                    }
                }
                return _favs;
            }
            private set {
                _favs = value;
                try {
                    UCApp.Prefs.Favorites = new JavaScriptSerializer().Serialize(value);
                }
                catch (Exception ex) {
                    Logging.PTLog("Failed to serialize favs: {0}", ex);
                }
            }
        }

        /// <returns>false if fav already contains pair</returns>
        internal static bool add(Unit from, Unit to) { return add(new UnitPair(from, to)); }

        /// <returns>false if fav already contains pair</returns>
        internal static bool add(UnitPair pair) {
            // The cached list is changed in place and then assigned back, because only the setter
            // writes the JSON to Prefs.
            List<UnitPair> favs = Favs;
            bool exists = favs.Exists(x => x.UnitFrom == pair.UnitFrom && x.UnitTo == pair.UnitTo);
            if (!exists) {
                favs.Add(pair);
                Favs = favs; // to trigger changes
            }
            return !exists;
        }

        /// <returns>false if fav doesnt contain pair</returns>
        internal static bool remove(Unit from, Unit to) {
            List<UnitPair> favs = Favs;
            // Only the first matching pair is removed.
            int index = favs.FindIndex(x => x.UnitFrom == from && x.UnitTo == to);
            if (index < 0) {
                return false;
            }
            favs.RemoveAt(index);
            Favs = favs; // to trigger changes
            return true;
        }

        /// <returns>false if fav doesnt contain pair</returns>
        internal static bool remove(UnitPair pair) { return remove(pair.UnitFrom, pair.UnitTo); }

        internal static bool contains(Unit from, Unit to) {
            return Favs.Exists(x => x.UnitFrom == from && x.UnitTo == to);
        }


        internal static UnitPair LastUsed {
            get {
                // Falls back to an empty, invalid UnitPair when nothing usable is stored.
                if (_lastUsed == null) {
                    try {
                        string lastUsed = UCApp.Prefs.LastUsed ?? "";
                        var serializer = new JavaScriptSerializer();
                        _lastUsed = serializer.Deserialize<UnitPair>(lastUsed);
                    }
                    catch (Exception ex) {
                        Logging.PTLog("Failed to deserialize last used pair: {0}", ex);
                    }
                    if (_lastUsed == null) {
                        _lastUsed = new UnitPair();
                    }
                }
                return _lastUsed;
            }
            set {
                _lastUsed = value;
                try {
                    // Assigning null only clears the cache; Prefs keeps the old pair, so the next
                    // read loads it again.
                    if (_lastUsed != null) {
                        UCApp.Prefs.LastUsed = new JavaScriptSerializer().Serialize(_lastUsed);
                    }
                }
                catch (Exception ex) {
                    Logging.PTLog("Failed to serialize last used pair: {0}", ex);
                }
            }
        }
        static UnitPair _lastUsed;

        internal static bool isLastUsed(Unit from, Unit to) {
            UnitPair pair = LastUsed;
            // With the empty fallback pair both units are null, so any real pair compares false.
            return pair.UnitFrom == from && pair.UnitTo == to;
        }
    }
}
