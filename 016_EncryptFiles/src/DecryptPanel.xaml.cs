/*
 * Asks for the password of one archive and checks it with a SevenZWrapper before handing off.
 * Typing enables the Decrypt button. The button or Return shows a spinner and starts validation,
 * and the button stays disabled until an answer arrives. A correct password raises
 * DecryptButtonClicked with the path and password. Each failure shows its own message under the
 * box and re-enables the button.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using ArchiveCommon;
using ToolboxCommon.Controls;
using EncryptFiles.Properties;

namespace EncryptFiles {

	public partial class DecryptPanel : UserControl {

		/// <summary>
		/// Raised only after the password check succeeds; MainPanel starts the real decryption from
		/// it.
		/// </summary>
		public event Action<string, string> DecryptButtonClicked;

		private SevenZWrapper Encryptor;

		private string PboxzPath { get; set; }

		/// <summary>
		/// Shows only the file name, shortened to fit the text block's MaxWidth, next to a 64-pixel
		/// icon.
		/// </summary>
		public DecryptPanel(string pboxzPath) {
			InitializeComponent();
			PboxzPath = pboxzPath;
			dropEncFile.FileName = ToolboxCommon.Utils.trimPath(dropEncFile.FileTextBlock, Path.GetFileName(pboxzPath), maxWidth: dropEncFile.FileTextBlock.MaxWidth);
			dropEncFile.FileIconImg.Height = dropEncFile.FileIconImg.Width = 64;
			dropEncFile.switchDropGridUI();
		}

		/// <summary>
		/// Sets both keyboard focus and logical focus on the inner password box;
		/// MainPanel.switchCompleted calls this.
		/// </summary>
		internal void focusPasswordBox() {
			Keyboard.Focus(pwdToDecrypt.txtPasswordbox);
			pwdToDecrypt.txtPasswordbox.Focus();
		}

		private void switchButtonstates(bool isEnabled) {
			if (isEnabled) {
				btnDecrypt.Style = (Style)FindResource("UIKit.BlueButton");
			}
			else {
				btnDecrypt.Style = (Style)FindResource("UIKit.MonochromeButton");
			}
		}

		private void passwordEditLostFocus(object sender, RoutedEventArgs e) {
			editsTextChanged();
		}

		private void passwordEditPasswordChanged() {
			editsTextChanged();
		}

		private void editsTextChanged() {
			_passwordError.Visibility = Visibility.Hidden;

			// Decrypt stays disabled until at least one character is typed; any edit also clears a
			// previous error message.
			btnDecrypt.IsEnabled = pwdToDecrypt.Password.Length > 0;
			switchButtonstates(btnDecrypt.IsEnabled);
		}

		/// <summary>
		/// A missing archive is reported in a modal box and no check starts. Otherwise the spinner
		/// stays visible until one of the wrapper callbacks hides it.
		/// </summary>
		private void Decrypt_Clicked(object sender, RoutedEventArgs e) {
			if (!File.Exists(PboxzPath)) {
				MsgBox.showModal(Strings.errFileNotFound, Strings.failedtoDecrypt);
				return;
			}
			spinnerLoad.Visibility = Visibility.Visible;
			checkForPasswordCorrectness();
		}

		private void checkForPasswordCorrectness() {
			Encryptor = new SevenZWrapper(Path.Combine(ToolboxCommon.Utils.getInstallLocation(), "7z.exe"));

			var resultPath = SevenZWrapper.GenerateOutputPathForDecrypt(PboxzPath, null);
			Encryptor.SetResultPath(resultPath);

			// Each kind of failure maps to its own message, and all of them are shown through
			// Encryptor_OnFailed.
			Encryptor.OnWrongPassword += w => Encryptor_OnFailed(ArchiveCommon.Properties.Strings.incorrectPassword);
			Encryptor.OnNotAnArchive += w => Encryptor_OnFailed(ArchiveCommon.Properties.Strings.notAnArchiveMsg);
			Encryptor.OnCannotAccess += w => Encryptor_OnFailed(Strings.errFileCannotAccess);
			Encryptor.OnValidationCompleted += Encryptor_OnValidationCompleted;
			// One check at a time: the button (and Return) wait for its answer.
			btnDecrypt.IsEnabled = false;

			Encryptor.ValidatePassword(PboxzPath, pwdToDecrypt.Password);
		}

		/// <summary>
		/// The button is re-enabled and the error cleared before the event fires, so the panel
		/// stays usable if the caller keeps it on screen.
		/// </summary>
		private void Encryptor_OnValidationCompleted() {
			ToolboxCommon.Utils.execInDispatcher(() => {
				spinnerLoad.Visibility = Visibility.Hidden;
				btnDecrypt.IsEnabled = true;
				_passwordError.Visibility = Visibility.Hidden;
				DecryptButtonClicked?.Invoke(PboxzPath, pwdToDecrypt.Password);
			});
		}

		private void Encryptor_OnFailed(string text) {
			ToolboxCommon.Utils.execInDispatcher(() => {
				_passwordError.Text = text;
				_passwordError.Visibility = Visibility.Visible;
				spinnerLoad.Visibility = Visibility.Hidden;
				btnDecrypt.IsEnabled = true;
			});
		}

		/// <summary>
		/// Return is ignored while the button is disabled, which covers both an empty password and
		/// a check that is already running.
		/// </summary>
		private void pwdToDecrypt_PreviewKeyDown(object sender, KeyEventArgs e) {
			if (e.Key == Key.Return && btnDecrypt.IsEnabled) {
				spinnerLoad.Visibility = Visibility.Visible;
				checkForPasswordCorrectness();
			}
		}
	}
}
