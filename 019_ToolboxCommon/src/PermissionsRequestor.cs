using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using ToolboxCommon.License;

namespace ToolboxCommon
{
    /// <summary>
    /// Asks the product-permissions API whether this version may update. The JSON answer holds
    /// the address of the update description under UpdateUrlKey ("update_url_win" by default);
    /// DownloadUrl stays null when it has none or the request fails.
    /// </summary>
    public class PermissionsRequestor
    {
        private const int RequestTimeoutMs = 30000;
        private readonly Version _version;
        private readonly string _urlKey;
        private Task _request;

        public PermissionsRequestor(Version usingVersion)
        {
            _version = usingVersion;
            // Read here, on the creating (UI) thread, as the preferences are dispatcher bound.
            _urlKey = UpdaterLogic.Prefs.UpdateUrlKey;
            if (string.IsNullOrEmpty(_urlKey))
                _urlKey = CommonDefines.UpdateKeyDefault;
        }

        public Uri DownloadUrl { get; private set; }

        public void performRequest()
        {
            _request = Task.Run(() => request());
        }

        /// <summary>
        /// Returns at once when no request was started.
        /// </summary>
        public void waitForResult()
        {
            _request?.Wait();
        }

        private void request()
        {
            try
            {
                var license = LicenseManager.License;
                string url = string.Format(Links.UpdatePermissionRequest, license.GetWebDomain(),
                    Uri.EscapeDataString("Toolbox"), Uri.EscapeDataString(_version?.ToString() ?? ""),
                    Uri.EscapeDataString(CultureInfo.CurrentUICulture.Name), Uri.EscapeDataString(license.LicenseTypeString ?? ""),
                    Uri.EscapeDataString(Utils.OSVersion.ToString()));
                Logging.LOGEXT("Requesting update permissions: " + url);
                using (var client = new ToolboxWebClient(RequestTimeoutMs))
                {
                    var answer = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(client.DownloadString(url));
                    string address = answer?.get<string>(_urlKey, null);
                    if (!string.IsNullOrEmpty(address))
                        DownloadUrl = new Uri(address);
                }
            }
            catch (Exception e)
            {
                Logging.PTLog("Update permissions request failed: {0}", e);
            }
        }
    }
}
