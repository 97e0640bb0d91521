/*
 * Holds shared constants: service links and a buy-link lookup in Links, and command-line switches,
 * launch markers and other fixed strings in Defines. Only getBuyLink and getUrlRef run code; they
 * read an optional override from the current user's registry.
 */
namespace ToolboxCommon
{
    public static class Links
    {
        public static readonly string UpdateXmlUrl =
            "https://download.vendor.example/toolbox-win/v1/vendor/vendor_updates.xml";

        public static readonly string ReferralJsonString =
            "https://download.vendor.example/toolbox-win/referrals_info.json";

        /// <summary>
        /// Format template with six placeholders: {0} completes the host name, and {1} to {5} fill
        /// the pack identifier, product version, locale, license type and OS version query values
        /// in that order.
        /// </summary>
        public static readonly string UpdatePermissionRequest =
            "https://toolbox.{0}/api/v1/product_permissions?product=1&os_type=2&pack_identifier={1}&product_version={2}&product_locale={3}&license_type={4}&os_version={5}";

        public static readonly string UpdateInfoUrl =
            "https://www.vendor.example/toolbox_win_redirect_updateinfo";

        public static readonly string CEPUrl = 
            "https://reportus.vendor.example:443/toolboxw/1/cep";
        public static readonly string ToolboxCEPLink =
            "https://www.vendor.example/support/pcep/";

        public static readonly string ProblemReportUrl =
            "https://reportus.vendor.example:443/toolboxw/1/report";

        public static readonly string SuggestFeatureUrl =
            "https://www.vendor.example/toolbox_win_redirect_suggest_feature";

        public static readonly string HelpCenterAddress = 
            "https://www.vendor.example/toolbox_win_redirect_support";

        public static readonly string ToolboxProductInfoPage = 
            "https://www.vendor.example/toolbox_win_redirect_productinfo";

        public static readonly string FeedbackPOSTUrl =
            "https://support.vendor.example/NoAuth/Feedback/ptb.html";

        public static readonly string GeoIpUrl =
            "http://registration.vendor.example/geoip/generic";

        public static readonly string PricesUrl =
            "http://download.vendor.example/toolbox-win/v1/vendor/vendor_prices_new.xml";

        public static readonly string ToolboxBuyAddress = 
            "https://www.vendor.example/toolbox_win_redirect_purchase";

        public static readonly string RestoreAccountAddress =
            "https://account.vendor.example/#/restore";

        public static readonly string ElratixLogoUrl =
            "https://www.vendor.example/toolbox_redirect_vendor_logo";

        public static readonly string ElratixLastInstallerUrl = 
            "https://www.vendor.example/directdownload/toolbox-windows/";

        public static readonly string ElratixReinstallInfoUrl =
            "http://kb.vendor.example/en/124341";

        public static readonly string PacksLearnMoreUrl =
            "https://www.vendor.example/toolbox/packs_redirect_winlearnmore";

        public static readonly string PrivacyPolicyUrl =
            "https://vendor.example/privacy";

        public static readonly string LegalUrl =
            "https://vendor.example/legal";

        public static readonly string ParallelsReferralUrl =
            "https://www.vendor.example/toolbox_redirect_referralterms";

        public static readonly string EnergySaverLearnMoreLink = 
            "https://www.vendor.example/toolbox_win_redirect_energysaverkb/";

        /// <summary>
        /// {0} completes the host name and must be supplied through string.Format before use.
        /// </summary>
        public static readonly string UnitConverterCurrencyLink = "https://toolbox.{0}/eurofxref/eurofxref-daily.xml";

        /// <summary>
        /// {0} fills one path segment of the link.
        /// </summary>
        public static readonly string EulaUrl = "https://eula.example/toolbox-win/{0}/eula.rtf";

        public static readonly string IpnListUrl = "https://download.vendor.example/toolbox-win/ipn_list.json";

        /// <summary>
        /// Prefers a non-empty registry override and otherwise falls back to the fixed purchase
        /// link; an empty string counts as no override.
        /// </summary>
        public static string getBuyLink()
        {
            string buyLink = getUrlRef();
            if (!string.IsNullOrEmpty(buyLink))
            {
                return buyLink;
            }

            return ToolboxBuyAddress;
        }

        public static string getUrlRef()
        {
            // Stays null when the key or value is missing, when the value is not a string, or when
            // reading the registry throws, because the catch swallows every exception.
            string urlRefLink = null;
            try
            {
                using (var updaterPref = Microsoft.Win32.Registry.CurrentUser.
                    OpenSubKey(CommonDefines.UpdaterPrefsKey))
                {
                    // The null-conditional operator covers a missing key, and a using block over a
                    // null reference is allowed.
                    urlRefLink = updaterPref?.GetValue(CommonDefines.UrlRefLinkReg) as string;
                }
            }
            catch
            {
            }

            return urlRefLink;
        }
    }

    public static class Defines
    {
        public static readonly string FacebookAppId = "YOUR_FACEBOOK_APP_ID";
        public static readonly string ElratixToolboxUpdateXmlProductName = "Parallels Toolbox";

        /// <summary>
        /// These switch strings are matched as exact text, so any change here needs a matching
        /// change wherever the arguments are built or compared.
        /// </summary>
        public static readonly string AgentExeName = "ObvitorToolbox.exe";
        public static readonly string AgentSearchForToolsPrm = "--search-for-tools";
        public static readonly string AgentShowPrefenecesParam = "--prefs";
        public static readonly string AgentShowAccountLicenses = "--subscriptions";
        public static readonly string AgentShowAboutParam = "--about";
        public static readonly string AgentCheckReinstallParam = "--check-reinstall";
        public static readonly string AgentCheckLicenseParam = "--check-license-expired";
        public static readonly string AgentShowRenewErrorParam = "--show-renew-error";
        /// <summary>
        /// Same text as UpdaterForceQuit, so one argument string serves both processes.
        /// </summary>
        public static readonly string AgentForceQuitParam = "--force-quit";
        public static readonly string AgentSilentStartParam = "--silent";
        public static readonly string AgentToolForbiddenParam = "--tool-forbidden";
        public static readonly string AgentToolNotInPackParam = "--tool-not-in-pack";

        public static readonly string DisableCameraForceEnableParam =
            "--force-enable";

        public static readonly string DisableCameraDeactivationFlagParam =
            "--deactivate-invalid-license";

        public static readonly string LaunchFromRecentPrm = "--from-recent";
        public static readonly string LaunchFromAgentPrm = "--from-agent";
        public static readonly string LaunchFromHotkeyPrm = "--from-hotkey";
        public static readonly string LaunchFromShellExtPrm = "--from-shell-ext";
        public static readonly string LaunchFromContextMenu = "--from-context-menu";
        public static readonly string LaunchToRestorePrm = "--to-restore";
        /// <summary>
        /// Unlike the double-dash switches, this is a URI-style marker.
        /// </summary>
        public static readonly string LaunchReferralDetailsPrm = 
            "prltoolboxagent://referral";

        public static readonly string UpdaterSilentPrm = "--no-gui";
        public static readonly string UpdaterSilentIfNoUpdatesGUIPrm = "--silent-if-no-updates";
        public static readonly string UpdaterForceQuit = "--force-quit";
        
        /// <summary>
        /// The embedded GUID is part of the name, so any code that looks the window up must use
        /// this exact string.
        /// </summary>
        public static readonly string CaptureAreaWindowName =
            "CaptureArea-{129582CF-B8EC-455B-B7B2-19912A2EC43E}";

        /// <summary>
        /// EnergySaverUninstall has the same "--force-uninstall" form as the other switches.
        /// </summary>
        public static readonly string PowerCheckArgument = "--power-check";
        public static readonly string EnergySaverUninstall = "--force-uninstall"; 
        public static readonly string RunAsTestArgument = "--run-as-test";

        /// <summary>
        /// This is not the crash report format yyyy-MM-dd-HHmmss-fff, so values written in one
        /// format cannot be parsed with the other.
        /// </summary>
        public static readonly string DATE_FORMAT = "yyyy-MM-dd HH:mm:ss";
    }
}
