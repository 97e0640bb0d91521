using System.Collections.Generic;
using System.Linq;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Agent.Views;

namespace Agent.Overlays
{
	public enum OverlayPanels { AddShortcutView, TutorialView, PresentationView, WhatsNewView, UpdaterView, HightlightButtonView }
}

namespace Agent
{
	using Agent.Overlays;

	/// <summary>
	/// Shows one overlay panel at a time over the main window's content (MainWindow.overlayGrid).
	/// The add-shortcut panel lives in the main view itself and is only made visible; over Preferences,
	/// where the main view isn't shown, a new one goes on the overlay grid.
	/// </summary>
	internal static class Overlay
	{
		internal static OverlayPanel CurrentBanner { get; private set; }

		static Grid Host => App.MainWnd?.overlayGrid;

		/// <summary>
		/// Hides the current panel and lets the new one show itself (at once or after its delay).
		/// </summary>
		internal static OverlayPanel showBanner(OverlayPanels type, object argument = null)
		{
			if (CurrentBanner != null)
			{
				hide(false);
				// Hiding a panel may hand over to the one asked for (the presentation to the tutorial).
				if (CurrentBanner?.OverlayType == type)
					return CurrentBanner;
			}

			OverlayPanel panel = createPanel(type, argument);
			panel.Argument = argument;
			CurrentBanner = panel;
			panel.proceed();
			return panel;
		}

		private static OverlayPanel createPanel(OverlayPanels type, object argument)
		{
			switch (type)
			{
				case OverlayPanels.AddShortcutView:
					return ViewsManager.CurrentPanel is PreferencesPanel ? new AddShortcutPanel() : MainView.Instance.addshortcut;
				case OverlayPanels.TutorialView:
					return new TutorialOverlayPanel();
				case OverlayPanels.PresentationView:
					return new PresentationOverlayPanel();
				case OverlayPanels.WhatsNewView:
					return new WhatsNewOverlayPanel();
				case OverlayPanels.UpdaterView:
					return new UpdaterOverlayPanel();
				default:
					return new HighlighItemPanel { ItemToShow = argument as ToolInfo };
			}
		}

		/// <summary>
		/// Called by a panel's proceed() when it is ready to be seen.
		/// </summary>
		internal static void show(OverlayPanel panel)
		{
			CurrentBanner = panel;
			panel.OnCloseClicked -= onCloseClicked;
			panel.OnCloseClicked += onCloseClicked;
			if (panel.Parent == null && Host != null)
			{
				Host.Children.Add(panel);
				Host.Visibility = Visibility.Visible;
			}
			panel.Visibility = Visibility.Visible;
			panel.show();
		}

		internal static void hide(bool animated)
		{
			var panel = CurrentBanner;
			if (panel == null)
				return;
			CurrentBanner = null;
			panel.OnCloseClicked -= onCloseClicked;
			if (panel.Parent == Host && Host != null)
			{
				Host.Children.Remove(panel);
				if (Host.Children.Count == 0)
					Host.Visibility = Visibility.Collapsed;
			}
			else
				panel.Visibility = Visibility.Collapsed;
			panel.hide();
		}

		static void onCloseClicked()
		{
			hide(true);
		}

		/// <summary>
		/// A click on the overlay's background closes the panel when the panel allows it.
		/// </summary>
		internal static void onOverlayClick(MouseButtonEventArgs e)
		{
			if (CurrentBanner != null && CurrentBanner.closeOverlayOnClick(e.OriginalSource))
				hide(true);
		}

		internal static void highlightItem(IInfoItem tool)
		{
			showBanner(OverlayPanels.HightlightButtonView, tool);
		}

		/// <summary>
		/// The updater's packet names the new version and its installer ({"version": "path"}); a
		/// version postponed with Later waits seven days, then one skipped is not offered again.
		/// </summary>
		internal static void showUpdaterBanner(string text)
		{
			var info = new JavaScriptSerializer().DeserializeObject(text ?? "") as IDictionary<string, object>;
			string version = info?.Keys.FirstOrDefault();
			if (version == null || version == App.Prefs.LastVersionUpdaterOverlay || App.Prefs.NextDateToShowUpdate > System.DateTime.Now)
				return;
			showBanner(OverlayPanels.UpdaterView, text);
		}
	}
}
