/*
 * Keeps the currency rate table that Units applies to its currency units, mirrored in UCApp.Prefs
 * with the last check time and the cloud date. init loads the stored rates and applies them
 * through Units.processCurrency. requestCloudData throttles and queues requestDataAsync on the
 * thread pool. requestDataAsync downloads and parses an XML rate document, then passes the result
 * through Utils.execInDispatcher to processNewData. processNewData updates the static fields,
 * writes them back to Prefs and re-applies the rates.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;
using System.Xml;


using ToolboxCommon;
using ToolboxCommon.License;

namespace UnitConverter
{
    static class Currency
    {
        // We check for currency information once an hour
        internal static readonly TimeSpan CHECK_INTERVAL = TimeSpan.FromMinutes(60);
        // We can wait up to 1 minute for a new currency rates response
        internal static readonly TimeSpan WAITING_RESPONSE_INTERVAL = TimeSpan.FromMinutes(1);


        internal static bool IsCheckNeeded
        {
            // _lastCheck starts as DateTime.MinValue, so a check stays due until stored prefs or a
            // successful download set it.
            get { return DateTime.Now - _lastCheck > CHECK_INTERVAL; }
        }

        static object _guard = new object();

        static DateTime _lastRequest;
        static DateTime _lastCheck;
        static DateTime _сloudDate;
        static IDictionary<string, string> _data;

        internal static void init() {
            bool succeed = readFromRegistry();
            if (succeed){
                Units.processCurrency(_data);
            }
        }

        /// <summary>
        /// Returns true when a download was queued, whether or not it later succeeds. Without force
        /// it declines if the last check is under an hour old, or if a request went out under a
        /// minute ago. For example, a failed download 30 seconds ago blocks a retry for another 30
        /// seconds.
        /// </summary>
        internal static bool requestCloudData(bool force = false) {
            if (!force) {
                if (!IsCheckNeeded || DateTime.Now - _lastRequest < WAITING_RESPONSE_INTERVAL){
                    return false;
                }
            }

            _lastRequest = DateTime.Now;
            System.Threading.ThreadPool.QueueUserWorkItem(o => {
                requestDataAsync();
            });
            return true;
        }

        private static void requestDataAsync() {
            try {
                XmlDocument doc;
                string url = string.Format(ToolboxCommon.Links.UnitConverterCurrencyLink,
                    LicenseManager.License.GetWebDomain());

                WebRequest wr = WebRequest.Create(url);
                using (WebResponse response = wr.GetResponse()) {
                    using(Stream s = response.GetResponseStream()) {
                        doc = new XmlDocument();
                        doc.Load(s);
                    }
                }

                // Rates come from the first Cube child of the root's first Cube child. A missing
                // element yields null, and the next access throws into the catch below.
                var body = doc.DocumentElement["Cube"]["Cube"];

                DateTime date;
                // AssumeUniversal reads the date as midnight UTC but returns it as local time, so
                // the next conversion turns it back into UTC midnight. An unparsable date drops
                // the whole response and changes no state.
                bool b = DateTime.TryParseExact(body.GetAttribute("time"),
                                                "yyyy-MM-dd",
                                                null,
                                                DateTimeStyles.AssumeUniversal,
                                                out date);
                if (!b){
                    return;
                }
                date = date.ToUniversalTime();

                var values = new Dictionary<string, string>();

                // Every descendant Cube element is stored as its currency attribute mapped to its
                // rate attribute, both as strings. A repeated code keeps the last rate.
                foreach (var cubeElement in body.GetElementsByTagName("Cube")) {
                    var el = cubeElement as XmlElement;
                    if (el != null) {
                        values[el.GetAttribute("currency")] = el.GetAttribute("rate");
                    }
                }

                Utils.execInDispatcher(()=>{
                    processNewData(date, values);
                });                
            }
            catch (Exception ex) {
                Logging.PTLog("Failed to receive currency data from cloud: {0}", ex);
            }
        }

        /// <summary>
        /// Any read or JSON error is logged and handled like a null or empty result: it returns
        /// false and leaves the timestamps untouched. Only when usable rates are found are the
        /// stored check time and cloud date loaded as well.
        /// </summary>
        private static bool readFromRegistry() {
            IDictionary<string, string> data = null;
            try {
                byte[] p = UCApp.Prefs.LastCrData;
                string str = Encoding.UTF8.GetString(p);
                var serializer = new JavaScriptSerializer();
                data = serializer.Deserialize<IDictionary<string, string>>(str);
            }
            catch (Exception ex) {
                Logging.PTLog("Failed to read currency data from registry: {0}", ex);
            }
            if (data == null || data.Count == 0){
                return false;
            }

            _lastCheck = UCApp.Prefs.LastCrCheck;
            _сloudDate = UCApp.Prefs.CrCloudDate;
            _data = data;

            return true;
        }

        private static void processNewData(DateTime cloudDate, Dictionary<string, string> newData) {
            UCApp.Prefs.LastCrCheck = _lastCheck = DateTime.Now;
            UCApp.Prefs.CrCloudDate = _сloudDate = cloudDate;
            _data = newData;
            var serializer = new JavaScriptSerializer();
            // Saved in the same UTF-8 JSON form that readFromRegistry parses back.
            string str = serializer.Serialize(_data);
            UCApp.Prefs.LastCrData = Encoding.UTF8.GetBytes(str);

            Units.processCurrency(_data);
        }
    }
}
