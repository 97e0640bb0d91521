namespace ToolboxCommon.License
{
    /// <summary>
    /// Provides logic to handle pre-beta testing license. If license is accepted then its uuid will be added under
    /// corresponding license group, it also can be given to signed in user automatically (pre-beta license auto activation).
    /// Auto activation will be blocked if actual license is activated, on the other hand if pre-beta license is activated then
    /// actual license won't be activated and shown in license info in the GUI. Actual license is still checked and if available
    /// it will be stored in retail database. 
    /// </summary>
    public class PreBetaLicense
    {
        string _uuid;
        public string Uuid { get { return _uuid; } }

        /// <summary>
        /// Always false, so refreshUuid never reads from the dll and auto-activation depends only
        /// on the stored uuid.
        /// </summary>
        static bool isBetaBuild()
        {
            return false;
        }

        public PreBetaLicense()
        {
            _uuid = LicenseManager.Prefs.PreBetaLicenseUuid;
        }

        /// <summary>
        /// this refreshes the cached value of PreBetaLicense.Uuid from the license dll. Should be called right after it is loaded.
        /// </summary>
        public void refreshUuid()
        {
            if (!isBetaBuild())
            {
                return;
            }
            var uuid = LicenseManager.License.GetLoadedPreBetaLicenseUuid();
            if (string.IsNullOrEmpty(uuid))
            {
                return;
            }
            // Logs only when the uuid changes. The stored value is still rewritten every time.
            if (string.IsNullOrEmpty(_uuid) || _uuid != uuid)
            {
                Logging.PTLog("pre-beta uuid is set.");
            }

            _uuid = uuid;
            LicenseManager.Prefs.PreBetaLicenseUuid = uuid;
        }

        public bool isAutoactivationAvailable()
        {
            if (isBetaBuild())
            {
                return false;
            }

            // Auto-activation needs a stored uuid, a signed-in account and no licence present.
            if (!string.IsNullOrEmpty(_uuid) && LicenseManager.Account.IsSignedIn() && !LicenseManager.License.isAnyLicensePresent())
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Clears the uuid both in memory and in prefs, so the next constructor also sees it as
        /// empty.
        /// </summary>
        public void cleanup()
        {
            if (!string.IsNullOrEmpty(_uuid))
            {
                Logging.PTLog("pre-beta uuid is cleaned up.");
            }

            _uuid = "";
            LicenseManager.Prefs.PreBetaLicenseUuid = "";
        }
    }

}
