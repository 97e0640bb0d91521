/*
 * Holds fixed event payloads and event-name constants for CEP logging. There are four shared
 * one-entry dictionaries keyed "Source", seven keyed "Details", a nested class of action-name
 * strings, and a nested Referral class that adds banner and bonus event names to those it inherits
 * from CEP.Referral. Nothing here sends events; it only supplies values to code that does.
 */
using System.Windows;
using ToolboxCommon;
using ToolboxCommon.License;
using Agent.Overlays;
using ToolboxCommon.Notifications;

namespace Agent
{
  internal static class CEPEvents
  {
    /// <summary>
    /// Each dictionary is a single shared static instance. readonly fixes only the reference, so
    /// any code that adds to or changes one of these alters that payload for every later use.
    /// </summary>
    internal static readonly CEPDictionary ShowToolboxFromTray = new CEPDictionary() { { "Source", "TrayIcon"} };
    internal static readonly CEPDictionary ShowToolboxFromTaskbar = new CEPDictionary() { { "Source", "TaskBarIcon" } };
    internal static readonly CEPDictionary ShowToolboxFromReferral = new CEPDictionary() { { "Source", "Referral" } };
    internal static readonly CEPDictionary ShowToolboxSecondLaunch = new CEPDictionary() { { "Source", "SecondLaunch" } };

    /// <summary>
    /// These seven use the key "Details" instead of "Source", and only the string value tells them
    /// apart. A new case therefore needs a new value, not a new key.
    /// </summary>
    internal static readonly CEPDictionary SecondLaunchPreferences = new CEPDictionary() { { "Details", "Preferences" } };
    internal static readonly CEPDictionary SecondLaunchCheckLicenseExpired = new CEPDictionary() { { "Details", "CheckLicenseExpired" } };
    internal static readonly CEPDictionary SecondLaunchCheckReinstall = new CEPDictionary() { { "Details", "CheckReinstall" } };
    internal static readonly CEPDictionary SecondLaunchSearchForTools = new CEPDictionary() { { "Details", "SearchForTools" } };
    internal static readonly CEPDictionary SecondLaunchShowSubscriptions = new CEPDictionary() { { "Details", "ShowSubscriptions" } };
    internal static readonly CEPDictionary SecondLaunchAbout = new CEPDictionary() { { "Details", "About" } };
    internal static readonly CEPDictionary SecondLaunchRenewError = new CEPDictionary() { { "Details", "RenewError" } };

    /// <summary>
    /// Action names are plain string constants, so they can be used in switch cases and attribute
    /// arguments. Changing a value changes the name recorded for that action.
    /// </summary>
    internal class Actions
    {
      internal const string ChangeScreen = "ChangeScreen";
      internal const string QuitClicked = "QuitClicked";
      internal const string CheckForUpdatesClicked = "CheckForUpdatesClicked";
      internal const string KbArticleClicked = "KbArticleClicked";
      internal const string SignInWithFacebookClicked = "SignInWithFacebookClicked";
      internal const string SignInWithGoogleClicked = "SignInWithGoogleClicked";
      internal const string SignInWithAppleClicked = "SignInWithAppleClicked";
      internal const string BusinessEditionClicked = "BusinessEditionClicked";
      internal const string SignOutClicked = "SignOutClicked";
      internal const string RenewClicked = "RenewClicked";
      internal const string ActivateClicked = "ActivateClicked";
      internal const string AddToDashboard = "AddToDashboard";
      internal const string RemoveFromDashboard = "RemoveFromDashboard";
      internal const string LaunchTool = "LaunchTool";
      internal const string ShowPreferences = "ShowPreferences";
      internal const string ShowAbout = "ShowAbout";
      internal const string ChangeFilter = "ChangeFilter";
      internal const string ShowToolboxClicked = "ShowToolboxClicked";
      internal const string HideToolboxClicked = "HideToolboxClicked";
      internal const string CloseWindow = "CloseWindow";
      internal const string SearchForTool = "SearchForTool";
      internal const string IconModeChanged = "IconModeChanged";
    }


    /// <summary>
    /// Inheriting CEP.Referral makes the names defined there and the five added here reachable
    /// through one class name.
    /// </summary>
    internal class Referral : CEP.Referral
    {
      internal const string ReferralBannerShown = "ReferralBannerShown";
      internal const string ReferralBannerClosed = "ReferralBannerClosed";
      internal const string BonusBannerClosed = "BonusBannerClosed";
      internal const string RegisterFromReferralShown = "RegisterFromReferralShown";
      internal const string ReferralBonusActivated = "ReferralBonusActivated";

    }
  }
}
