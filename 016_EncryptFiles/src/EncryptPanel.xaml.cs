using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using EncryptFiles.Properties;

namespace EncryptFiles {
	/// <summary>
	/// The files to encrypt and the password. The list is kept until the files are handed to
	/// EncryptButtonClicked; files dropped meanwhile are added to it.
	/// </summary>
	public partial class EncryptPanel : UserControl {
		public event Action<IEnumerable<FileItemInfo>, string> EncryptButtonClicked;

		private readonly ObservableCollection<FileItemInfo> _files = new ObservableCollection<FileItemInfo>();

		public EncryptPanel() {
			InitializeComponent();
			filesPanel.Files = _files;
		}

		/// <summary>
		/// New files go to the top of the list, files already listed are skipped; with showNew the
		/// list scrolls to the new ones.
		/// </summary>
		internal void addItems(string[] files, bool showNew) {
			foreach (var path in files.Where(x => File.Exists(x) || Directory.Exists(x))) {
				var item = new FileItemInfo(path);
				if (!_files.Any(x => x.isSame(item)))
					_files.Insert(0, item);
			}
			if (showNew && _files.Count > 0)
				filesPanel.updateView();
			updateEncryptButton();
		}

		internal void focusPasswordBox() {
			Keyboard.Focus(pwdToEncrypt.txtPasswordbox);
			pwdToEncrypt.txtPasswordbox.Focus();
		}

		internal void showFilesPanel(bool show) {
			filesPanel.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
			mainView.Visibility = show ? Visibility.Collapsed : Visibility.Visible;
		}

		internal void removeNonExistentFiles() {
			foreach (var item in _files.Where(x => !File.Exists(x.FullPath) && !Directory.Exists(x.FullPath)).ToList())
				_files.Remove(item);
			updateEncryptButton();
		}

		private void updateEncryptButton() {
			btnFiles.Content = filesPanel.Title = string.Format(Strings.filesCount, _files.Count);
			btnEncrypt.IsEnabled = _files.Count > 0 && pwdToEncrypt.Password.Length > 0;
		}

		private void onFilesClick(object sender, RoutedEventArgs e) {
			showFilesPanel(true);
		}

		private void onEncryptClick(object sender, RoutedEventArgs e) {
			var files = _files.ToList();
			string password = pwdToEncrypt.Password;
			_files.Clear();
			pwdToEncrypt.Password = "";
			EncryptButtonClicked?.Invoke(files, password);
		}
	}
}
