using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security;
using System.Windows;
using Windows.Data.Xml.Dom;
using Windows.UI.Notifications;
using WinRTWrappers;

namespace WinRTWrappers {
	/// <summary>Provides a toast notification that uses the Windows 10 Windows Notification API.</summary>
	public class Notification {
		/// <summary>The sound played with the notification.</summary>
		public Audio Sound = Audio.Default;

		/// <summary>The name of the application.</summary>
		public string AppName;
		/// <summary>The title of the notification.</summary>
		public string Title;
		/// <summary>Optional. The subtitle of the notification.</summary>
		public string Subtitle;
		/// <summary>Optional. The informative text of the notification.</summary>
		public string InformativeText;
		/// <summary>The text of the optional action button.</summary>
		public string ActionButtonTitle;
		/// <summary>The text of the optional other button.</summary>
		public string OtherButtonTitle;
		/// <summary>Optional. The path to the content image.</summary>
		public string ContentImagePath;
		/// <summary>The path to the notification icon. The image must come from a PRI file in an MSIX package.</summary>
		public string LogoImagePath;

		/// <summary>Triggered when the notification is clicked.</summary>
		public event ClickedEventHandler Clicked;
		/// <summary>Triggered when the notification is dismissed.</summary>
		public event DismissedEventHandler Dismissed;

		/// <summary>Shows the notification.</summary>
		public void Show() {
			//Done so that toast notifications don't get app group as 'Windows PowerShell' when no Start-menu shortcut exists
			VirtualAllocFromApp(IntPtr.Zero, IntPtr.Zero, 0, 0);

			//Act like a WPF notification and convert all the filepaths to URIs
			Uri ContentImage;
			// TryCreate leaves the Uri null on failure or null input, and a null Uri drops the
			// matching image element from the toast.
			Uri.TryCreate(ContentImagePath, UriKind.RelativeOrAbsolute, out ContentImage);
			Uri LogoImage;
			Uri.TryCreate(LogoImagePath, UriKind.RelativeOrAbsolute, out LogoImage);

			//Logo images may be given in pack://application:,,,/[Image Name] format to support single-executable
			//However, the toast notification doesn't accept pack:// based images, so the resource's bytes are written to a file in 'TEMP' to pass it a filepath.
			if (LogoImage != null && LogoImage.Scheme == "pack") {
				// A random name with CreateNew means an existing file is never overwritten; the
				// temp file is not deleted here.
				String TempPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
				using (FileStream stream = new FileStream(TempPath, FileMode.CreateNew)) {
					Application.GetResourceStream(LogoImage).Stream.CopyTo(stream);
					// The Uri is reassigned inside the using block, so it points at the file that
					// is closed and flushed before the toast reads it.
					Uri.TryCreate(TempPath, UriKind.RelativeOrAbsolute, out LogoImage);
				}
			}

			// Slots {0}-{4} fill the binding, {5}-{6} the buttons and {7} the audio, matching the
			// argument order below.
			const String toastTemplate = @"<toast launch='toastClick' activationType='foreground'>
				<visual>
					<binding template='ToastGeneric'>{0}{1}{2}{3}{4}</binding>
				</visual>
				<actions>
					{5}{6}
				</actions>
				{7}
				</toast>";
			//Choose which elements in the toast are populated.
			String toastXMLString = String.Format(toastTemplate,
				!String.IsNullOrEmpty(Title) ? String.Format("<text>{0}</text>", SecurityElement.Escape(Title)) : String.Empty,
				!String.IsNullOrEmpty(Subtitle) ? String.Format("<text>{0}</text>", SecurityElement.Escape(Subtitle)) : String.Empty,
				!String.IsNullOrEmpty(InformativeText) ? String.Format("<text>{0}</text>", SecurityElement.Escape(InformativeText)) : String.Empty,
				LogoImage != null ? String.Format("<image placement='appLogoOverride' src='{0}'/>", LogoImage.AbsolutePath) : String.Empty,
				ContentImage != null ? String.Format("<image src='{0}'/>", ContentImage.AbsolutePath) : String.Empty,
				!String.IsNullOrEmpty(ActionButtonTitle) ? String.Format("<action activationType='foreground' content='{0}' arguments='actionClick' />", SecurityElement.Escape(ActionButtonTitle)) : String.Empty,
				!String.IsNullOrEmpty(OtherButtonTitle) ? String.Format("<action activationType='foreground' content='{0}' arguments='otherClick' />", SecurityElement.Escape(OtherButtonTitle)) : String.Empty,
				Sound == Audio.Default ? String.Empty : (Sound == Audio.NoSound ? "<audio silent='true' />" : "<audio src='ms-winsoundevent:Notification.Reminder'/>")
			);
			// object argument here is corresponding to the String.format parameters respectively. String.Empty simply indicates that if none of the given values are met then it will not display the specific Xml entry.

			var toastDOM = new XmlDocument();
			// Text fields are escaped with SecurityElement.Escape before this so that quotes,
			// ampersands and angle brackets in user text keep the XML loadable.
			toastDOM.LoadXml(toastXMLString);

			// The handlers hold this instance, so it stays reachable for as long as the toast
			// keeps them.
			var toast = new ToastNotification(toastDOM);
			toast.Activated += toast_Activated;
			toast.Dismissed += toast_Dismissed;

			// Show the toast. Be sure to specify the AppUserModelId on your application's shortcut!
			ToastNotificationManager.CreateToastNotifier(ToolboxCommon.ShellApi.GetCurrentAppID(AppName)).Show(toast);
		}
		/// <summary>
		/// Raised for any dismissal reason; the reason in args is not passed on.
		/// </summary>
		private void toast_Dismissed(ToastNotification sender, ToastDismissedEventArgs args) {
			if (Dismissed != null)
				Dismissed(this);
		}
		/// <summary>
		/// Clicks are ignored when nobody subscribes or when the args are not
		/// ToastActivatedEventArgs.
		/// </summary>
		private void toast_Activated(ToastNotification sender, object args) {
			if (Clicked == null)
				return;
			var ToastArgs = args as ToastActivatedEventArgs;
			if (ToastArgs == null)
				return;
			// A click on the body carries 'toastClick', so anything other than the two button
			// arguments counts as a toast click.
			ClickType clickType = ClickType.Toast;
			if (ToastArgs.Arguments == "actionClick")
				clickType = ClickType.ActionButton;
			else if (ToastArgs.Arguments == "otherClick")
				clickType = ClickType.OtherButton;
			// The handler may run on a thread other than the UI thread, so WPF subscribers should
			// marshal back before touching controls.
			Clicked(this, clickType);
		}
		/// <summary>Represents the different sound options available.</summary>
		public enum Audio : int { NoSound, Default, Reminder }
		/// <summary>Indicates how the notification was clicked.</summary>
		public enum ClickType : int { Toast, ActionButton, OtherButton }
		/// <summary>Occurs when the notification is clicked.</summary>
		public delegate void ClickedEventHandler(object sender, ClickType clickType);
		/// <summary>Occurs when the notification is dismissed.</summary>
		public delegate void DismissedEventHandler(object sender);
		/// <summary>
		/// Called only for its side effect of loading kernelbase; the zero-size allocation result
		/// is discarded.
		/// </summary>
		[DllImport("kernelbase.dll", SetLastError = true)]
		static extern IntPtr VirtualAllocFromApp(IntPtr lpAddress, IntPtr dwSize, UInt32 lAllocationType, UInt32 flProtect);
	}
}
