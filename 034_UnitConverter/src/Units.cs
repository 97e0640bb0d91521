/*
 * Wraps the native UnitConverterCore.dll. Each query passes a delegate that the native side calls
 * once per result, and the wrapper gathers those results into a local that it returns after the
 * call. The callbacks are therefore expected to run during the call. Unit objects are cached per
 * ID in _allUnits, so callers share one instance per ID, and Favorites and the conversion lists
 * compare units by reference. init must run first: it sets the native locale, builds the popular
 * pairs (which already resolve units) and lets Currency apply its stored rates. Conversion lists
 * are assembled from native matches, favourites, the last used pair and popular pairs, then
 * ordered and grouped by sortUnits.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;


using ToolboxCommon;

namespace UnitConverter {
    static class Units {

        #region NATIVE INTERFACE

        [DllImport(@"UnitConverterCore.dll")]
        private static extern int getKinds([MarshalAs(UnmanagedType.LPWStr)]string kind,
                                           CategoriessCallback cb);

        [DllImport(@"UnitConverterCore.dll")]
        private static extern int getKind([MarshalAs(UnmanagedType.LPWStr)]string id,
                                          CategoriessCallback cb);

        [DllImport(@"UnitConverterCore.dll")]
        private static extern int getUnits([MarshalAs(UnmanagedType.LPWStr)]string kind,
                                           IdsCallback cb);

        [DllImport(@"UnitConverterCore.dll")]
        private static extern int getAllUnits(UnitsCallback cb);

        [DllImport(@"UnitConverterCore.dll")]
        private static extern int getUnitInfo([MarshalAs(UnmanagedType.LPWStr)]string id,
                                              UnitsCallback cb);

        [DllImport(@"UnitConverterCore.dll")]
        private static extern double convertValue(double value,
                                                  [MarshalAs(UnmanagedType.LPWStr)]string srcId,
                                                  [MarshalAs(UnmanagedType.LPWStr)]string dstId);

        [DllImport(@"UnitConverterCore.dll")]
        private static extern int filterUnits(GetIdCallback idsListCb,
                                              [MarshalAs(UnmanagedType.LPWStr)]string pattern,
                                              IdsCallback cb);

        [DllImport(@"UnitConverterCore.dll")]
        private static extern int getConversionsForUnit(double value,
                                                 [MarshalAs(UnmanagedType.LPWStr)] string unitFrom,
                                                 [MarshalAs(UnmanagedType.LPWStr)] string pattern,
                                                 int count,
                                                 ConversionCallback cb);

        [DllImport(@"UnitConverterCore.dll")]
        private static extern int getConversionsByPattern(double value,
                                                 [MarshalAs(UnmanagedType.LPWStr)] string pattern,
                                                 ConversionCallback cb);

        [DllImport(@"UnitConverterCore.dll")]
        private static extern void valueToString(double value, int digits, int isCurrency, int isExp,
                                                 [MarshalAs(UnmanagedType.LPWStr)]StringBuilder buff, int buffSize);

        [DllImport(@"UnitConverterCore.dll")]
        private static extern void setOptionsWithLocale([MarshalAs(UnmanagedType.LPWStr)]string locale);

        [DllImport(@"UnitConverterCore.dll")]
        private static extern void setUnitCoef([MarshalAs(UnmanagedType.LPWStr)]string id,
                                               [MarshalAs(UnmanagedType.LPWStr)]string k);


        private delegate void UnitsCallback(
            [MarshalAs(UnmanagedType.LPWStr)]string id,
            [MarshalAs(UnmanagedType.LPWStr)]string name,
            [MarshalAs(UnmanagedType.LPWStr)]string symbol,
            [MarshalAs(UnmanagedType.LPWStr)]string kindId,
            bool fav);

        private delegate void CategoriessCallback(
            [MarshalAs(UnmanagedType.LPWStr)]string id,
            [MarshalAs(UnmanagedType.LPWStr)]string name);

        private delegate void IdsCallback([MarshalAs(UnmanagedType.LPWStr)]string id);

        private delegate void ConversionCallback(
            [MarshalAs(UnmanagedType.LPWStr)]string idFrom,
            [MarshalAs(UnmanagedType.LPWStr)]string idTo,
            [MarshalAs(UnmanagedType.LPWStr)]string valueStr,
            double value,
            bool strict);

        /// <summary>
        /// Asked for the candidate ID at idx, written into the native buffer; the return value is
        /// the number of bytes written.
        /// </summary>
        private delegate int GetIdCallback(int idx, IntPtr buff, int buffSize);
        #endregion

        /// <summary>
        /// The locale is set before the popular pairs are built, because their IdFrom/IdTo setters
        /// already fetch and cache units through getUnit.
        /// </summary>
        internal static void init() {
            CultureInfo ci = CultureInfo.CurrentUICulture;
            string l = ci.Name.ToLower();
            string l2 = ci.TwoLetterISOLanguageName.ToLower();
            string res = "en";

            // Listed languages pass through as two letters, so de-AT gives de. Portuguese of any
            // region gives pt-BR. For Chinese, only zh-CN and zh-TW are mapped, so zh-HK falls
            // back to en, like every unlisted language.
            switch (l2) {
                case "cs":
                case "de":
                case "es":
                case "fr":
                case "it":
                case "ja":
                case "ko":
                case "pl":
                case "ru":
                    res = l2;
                    break;
                case "pt":
                    res = "pt-BR";
                    break;
                case "zh":
                    if (l == "zh-cn") {
                        res = "zh-Hans";
                    } else if (l == "zh-tw") {
                        res = "zh-Hant-TW";
                    }
                    break;
                default:
                    // keep res = "en"
                    break;
            }

            Logging.PTLogExt("Used locale {0} for UCon", res);
            setOptionsWithLocale(res);

            _popularConv = new UnitPair[] {
                new UnitPair{IdFrom = "/length/metric/metre", IdTo = "/length/imperial/foot"},
                new UnitPair{IdFrom = "/length/imperial/inch", IdTo = "/length/metric/centimetre"},
                new UnitPair{IdFrom = "/length/metric/kilometre", IdTo = "/length/imperial/mile_international"},
                new UnitPair{IdFrom = "/currency/usd", IdTo = "/currency/eur"},
                new UnitPair{IdFrom = "/mass/metric/carat_metric", IdTo ="/mass/metric/gram"}
            };

            Currency.init();
        }



        #region Unit

        /// <summary>
        /// Returns the cached Unit for id, or asks the native core and caches whatever it reports
        /// under the requested id. If the native side reports nothing, null is cached and returned
        /// for that id from then on.
        /// </summary>
        internal static Unit getUnit(string id) {
            Unit ret;
            if (_allUnits.TryGetValue(id, out ret)) {
                return ret;
            }
            getUnitInfo(id, (idV, nameV, symV, kindV, fav) => {
                ret = new Unit(idV, nameV, symV, kindV, fav);
            });
            _allUnits[id] = ret;
            return ret;
        }

        #endregion

        #region UnitCategory

        internal static List<UnitCategory> getCategories(string category) {
            var res = new List<UnitCategory>();
            UnitCategory cat;
            getKinds(category, (id, name) => {
                cat = new UnitCategory { ID = id, Name = name };
                res.Add(cat);
            });
            return res;
        }

        internal static UnitCategory getCategory(string id) {
            var cat = new UnitCategory { ID = id };
            // cat is a struct local captured by the lambda, so setting Name inside the callback
            // changes the value returned. If the callback never runs, Name stays null.
            getKind(id, (retId, name) => {
                cat.Name = name;
            });
            return cat;
        }
        #endregion

        #region Units

		private static Dictionary<string, Unit> _allUnits = new Dictionary<string, Unit> ();

        internal static List<Unit> getUnits(string categoryId) {
            var res = new List<Unit>();
            getUnits(categoryId, (id) => {
                Unit u = getUnit(id);
                // Units with an empty name are left out.
                if (u.Name != "") {
                    res.Add(u);
                }
            });
            return res;
        }


        internal static List<Unit> filterUnits(string pattern, List<Unit> units = null) {
            var ret = new List<Unit>();
            // Feeds the native filter its candidates. For index i the callback copies units[i].ID
            // as UTF-16 bytes into the native buffer, cut to buffSize bytes, and returns the count
            // written; "/mass" gives 10 bytes. Past the end of the list, or when units is null, it
            // returns 0.
            filterUnits((i, buff, buffSize) => {
                if (units != null && i < units.Count){
                    byte[] barr = Encoding.Unicode.GetBytes(units[i].ID);
                    int bytesToCopy = Math.Min(barr.Length, buffSize);
                    Marshal.Copy(barr, 0, buff, bytesToCopy);
                    return bytesToCopy;
                }
                return 0;
            }, pattern, (id) => {
                Unit u = getUnit(id);
                if (u.Name != "") {
                    ret.Add(u);
                }
            });
            return ret;
        }
        #endregion

        internal static double convert(double value, Unit from, Unit to) {
            return convertValue(value, from.ID, to.ID);
        }


        #region conversions sorting

        /// <summary>
        /// Builds res with the last used pair first, then favourites in their input order, then the
        /// rest. Moved entries are set to null in conv itself, so the caller's list is changed.
        /// With generateGroups, headers are inserted only where an item follows them: [LU, F1, F2,
        /// P1] becomes [Recent, LU, Favorites, F1, F2, Popular, P1].
        /// </summary>
        internal static List<Conversion> sortUnits(List<Conversion> conv, bool generateGroups = false) {
            // generate groups after popular. Show only if they are not empty
            var res = new List<Conversion>(conv.Count);
            bool isFav = false;

            for (int i = 0; i < conv.Count; ++i) {
                var cur = conv[i];
                bool isLastUsed = Favorites.isLastUsed(cur.UnitFrom, cur.UnitTo);

                if (isLastUsed || Favorites.contains(cur.UnitFrom, cur.UnitTo)) {
                    if (isLastUsed) {
                        res.Insert(0, cur);
                    }
                    else {
                        res.Add(cur);
                    }
                    conv[i] = null;
                }

                isFav |= cur.UnitFrom.IsFavorite;
            }

            // If any source unit carries the IsFavorite flag, a currency refresh is requested;
            // Currency itself limits how often that leads to a download.
            if (isFav) {
                Currency.requestCloudData();
            }

            for (int i = 0; i < conv.Count; ++i) {
                if (conv[i] != null) {
                    res.Add(conv[i]);
                }
            }

            if (generateGroups && res.Count > 0) {
                int i = 0;

                var cur = res[i];
                if (Favorites.isLastUsed(cur.UnitFrom, cur.UnitTo)) {
                    res.Insert(i, new ConversionGroup(UnitConverter.Properties.Strings.txtRecent));
                    i += 2;
                }

                if (i < res.Count) {
                    cur = res[i];
                    if (Favorites.contains(cur.UnitFrom, cur.UnitTo)) {
                        res.Insert(i, new ConversionGroup(UnitConverter.Properties.Strings.txtFavorites));
                        i += 2;

                        // Steps past the run of favourites so the Popular header lands after it.
                        for (; i < res.Count; ++i) {
                            cur = res[i];
                            if (!Favorites.contains(cur.UnitFrom, cur.UnitTo)) {
                                break;
                            }
                        }
                    }
                }

                
                if (i < res.Count) {
                    res.Insert(i, new ConversionGroup(UnitConverter.Properties.Strings.txtPopular));
                }
            }

            return res;
        }
        #endregion

        #region conversions getters

        /// <summary>
        /// Each pair appears at most once. With no pattern, the last used pair is removed from
        /// favourites and popular before being added first, and each favourite is removed from
        /// popular. The empty-pattern path needs init to have filled _popularConv. Pair-based
        /// Conversion objects compute their values at construction.
        /// </summary>
        internal static List<Conversion> getConversionsByPattern(double value, string unitPart) {
            var res = new List<Conversion>();

            if (string.IsNullOrEmpty(unitPart)) {
                // no pattern: show last used, favs, popular
                List<UnitPair> popular = new List<UnitPair>(_popularConv);
                List<UnitPair> favs = new List<UnitPair>(Favorites.Favs);

                if (Favorites.LastUsed.isValid) {
                    UnitPair lu = Favorites.LastUsed;
                    popular.RemoveAll(x => x.UnitFrom == lu.UnitFrom && x.UnitTo == lu.UnitTo);
                    favs.RemoveAll(x => x.UnitFrom == lu.UnitFrom && x.UnitTo == lu.UnitTo);
                    res.Add(new Conversion(value, lu));
                }

                foreach (UnitPair fv in favs) {
                    popular.RemoveAll(x => x.UnitFrom == fv.UnitFrom && x.UnitTo == fv.UnitTo);
                    res.Add(new Conversion(value, fv));
                }

                foreach (UnitPair p in popular) {
                    res.Add(new Conversion(value, p));
                }
            }
            else {
                // filter with pattern
                ConversionCallback del = (fromId, toId, valStr, val, str) => {
                    res.Add(new Conversion(fromId, toId, valStr, value, val, str));
                };

                // Native matches come first. Favourites not among them are appended only when
                // their source unit already appears: a pattern matching metre->foot brings in a
                // favourite metre->inch but not gram->ounce.
                getConversionsByPattern(value, unitPart, del);

                var favs = new List<UnitPair>(Favorites.Favs);

                // remove unit if there is conversion for it
                foreach (var conv in res) {
                    int index = favs.FindIndex(x => x.UnitFrom == conv.UnitFrom && x.UnitTo == conv.UnitTo);
                    if (index >= 0) {
                        favs.RemoveAt(index);
                    }
                }

                foreach (UnitPair fv in favs) {
                    if(res.FindIndex(x => x.UnitFrom == fv.UnitFrom) >= 0) {
                        res.Add(new Conversion(value, fv));
                    }
                }

                // fromExist starts false here because unitPart is non-empty in this branch. So the
                // last used pair goes in front only when some result shares its source unit and
                // the exact pair is not already listed.
                if (Favorites.LastUsed.isValid) {
                    bool fromExist = string.IsNullOrEmpty(unitPart);
                    bool pairExist = false;
                    foreach (var conv in res) {
                        if (conv.UnitFrom == Favorites.LastUsed.UnitFrom) {
                            fromExist = true;
                            if (conv.UnitTo == Favorites.LastUsed.UnitTo) {
                                pairExist = true;
                                break;
                            }
                        }
                    }
                    if (fromExist && !pairExist) {
                        res.Insert(0, new Conversion(value, Favorites.LastUsed));
                    }
                }
            }

            return res;
        }

        internal static List<Conversion> getConversionsForUnit(double value, Unit unitFrom, string filter) {
            var res = new List<Conversion>();

            ConversionCallback del = (fromId, toId, valStr, val, str) => {
                res.Add(new Conversion(fromId, toId, valStr, value, val, str));
            };
            
            // A null unit is passed as an empty ID.
            getConversionsForUnit(value, unitFrom?.ID ?? "", filter, -1, del);

            return res;
        }
        #endregion

        #region convert numbers to strings nad back

        /// <summary>
        /// Currency negatives are formatted as their absolute value and get a leading minus
        /// afterwards, so -12.5 is formatted as 12.5 and then prefixed. Other values reach the
        /// native formatter unchanged. A negative maxDigits becomes 6, which is what the -1 from
        /// valueUnitToString yields. The native side writes into a 128-character buffer whose
        /// capacity is passed as its size.
        /// </summary>
        internal static string valueToString(double val, int maxDigits, bool isCurrency, bool isExp) {
            const int VAL_CAPACITY = 128;
            StringBuilder bld = new StringBuilder(VAL_CAPACITY);

            bool minus = isCurrency && val < 0;
            if (minus) {
                val = -val;
            }

            if (maxDigits < 0) {
                maxDigits = 6;
            }

            valueToString(val, maxDigits, isCurrency ? 1 : 0, isExp ? 1 : 0, bld,
                          bld.Capacity);

            string ret = bld.ToString();

            return minus ? "-" + ret : ret;
        }

        /// <summary>
        /// Turns each code/rate pair into a native coefficient: "USD" with rate "1.1" sets
        /// "/currency/usd" to the string "1 1.1 /". Codes are lower-cased to match unit IDs, and
        /// rates pass through as strings. CurrencyChanged is raised once after the whole table, if
        /// a handler is attached.
        /// </summary>
        internal static void processCurrency(IDictionary<string, string> data) {
            foreach (var item in data) {
                string id = string.Format("{0}/{1}", UnitCategory.CURRENCY_ID, item.Key.ToLowerInvariant());
                string k = string.Format("1 {0} /", item.Value);
                setUnitCoef(id, k);
            }

            if (CurrencyChanged != null) {
                CurrencyChanged.Invoke();
            }
        }
        #endregion

        internal static string valueUnitToString(double value, Unit unit, bool isExp) {
            return valueToString(value, -1, unit.IsCurrency, isExp);
        }


        /// <summary>
        /// Raised by processCurrency after each rate table is applied, both at startup from stored
        /// rates and after downloads.
        /// </summary>
        internal static Action CurrencyChanged;

        /// <summary>
        /// Filled by init; getConversionsByPattern copies it, so it must be set before the
        /// empty-pattern path runs.
        /// </summary>
        private static UnitPair[] _popularConv;
    }
}
