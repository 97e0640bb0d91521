/*
 * Finds the user's country code by asking a geo-IP service, and falls back to the language of the
 * installed Windows UI culture. PrepareGeoUrl adds the product name, version, locale and
 * distributor to the query of Links.GeoIpUrl, keeping any parameters already there. GetCountryCode
 * downloads that URL and parses the XML answer.
 */
using System;
using System.Linq;
using System.Text;
using System.Web;
using System.Xml;
using ToolboxCommon;
using System.Windows;

namespace ToolboxCommon {
    public class ProductInfo : DependencyObject {
        
        private string PrepareGeoUrl() {
            UriBuilder uriBuilder = new UriBuilder(Links.GeoIpUrl);
            var queryDictionary = HttpUtility.ParseQueryString(uriBuilder.Query);

            queryDictionary["ProductIdentifier"] = "Elratix Toolbox";
            queryDictionary["ProductVersion"] = Utils.toProperString(Utils.getAssemblyVersion(false));
            queryDictionary["ProductLocale"] = GetSystemLocale();
            queryDictionary["ProductDistributor"] = "0";
            // The collection returned by ParseQueryString URL-encodes its pairs when turned into a
            // string.
            uriBuilder.Query = queryDictionary.ToString();

            return uriBuilder.ToString();
        }

        public string GetSystemLocale()
        {
            string localeString = System.Globalization.CultureInfo.InstalledUICulture.Name;
            // Keeps the part before the first hyphen: "en-US" gives "en", and "fr" stays "fr".
            int index = localeString.IndexOf('-');
            if (index < 0)
            {
                return localeString;
            }
            return localeString.Substring(0, index);
        }

        public string GetCountryCode() {
            try {
                XmlDocument doc = new XmlDocument();
                using (System.Net.WebClient client = new System.Net.WebClient()) {
                    byte[] bytes = client.DownloadData(PrepareGeoUrl());
                    var s = Encoding.UTF8.GetString(bytes);
                    doc.LoadXml(s);
                }
                var r = doc["GeoIpResponse"];
                // Country is used only when Result reads "0". Any download, parse or lookup error
                // is logged, and the system locale is returned instead.
                if (r != null && r["Result"].InnerText.Equals("0") && r["Country"] != null) {
                    return r["Country"].InnerText;
                }
            } catch (Exception e) {
                Logging.PTLog("Failed to get locale from Web:\r\n{0} +++ Inner: {1}", e, e.InnerException);
            }
            return GetSystemLocale();
        }
    }
}
