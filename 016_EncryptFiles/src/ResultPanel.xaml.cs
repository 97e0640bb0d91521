/*
 * Reports the outcome of one encrypt or decrypt run held by a SevenZWrapper. The internal
 * constructor copies the wrapper's target path and the error text into dependency properties, then
 * calls showResults. showResults turns those values into what the panel displays: an error title
 * and message, or the file name, icon, size and success message. The button either raises
 * OnErrorOccurred with the wrapper or asks the wrapper to open the result path. Holding the left
 * button while moving over the icon starts a file drag of the target path.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ArchiveCommon;
using EncryptFiles.Properties;
using ToolboxCommon;

namespace EncryptFiles
{
	public partial class ResultPanel : UserControl
	{
		/// <summary>
		/// Set only by the internal constructor, and read by showResults and the handlers below.
		/// </summary>
		private SevenZWrapper Encryptor;

		public static readonly DependencyProperty FileOrFolderPathProp = DependencyProperty.Register("FileOrFolderPath", typeof(string), typeof(ResultPanel), new PropertyMetadata((object)string.Empty));

		public static readonly DependencyProperty ErrorMsgProp = DependencyProperty.Register("ErrorMsg", typeof(string), typeof(ResultPanel), new PropertyMetadata((object)string.Empty));

		public static readonly DependencyProperty TitleProp = DependencyProperty.Register("Title", typeof(string), typeof(ResultPanel), new PropertyMetadata((object)EncryptFiles.Properties.Strings.encrypted));

		public static readonly DependencyProperty ResultMsgProp = DependencyProperty.Register("ResultMsg", typeof(string), typeof(ResultPanel), new PropertyMetadata((object)EncryptFiles.Properties.Strings.resultEncryptMsg));

		public static readonly DependencyProperty FileSizeStringProp = DependencyProperty.Register("FileSizeString", typeof(string), typeof(ResultPanel), new PropertyMetadata((object)string.Empty));

		public string FileOrFolderPath
		{
			get
			{
				return (string)GetValue(FileOrFolderPathProp);
			}
			set
			{
				SetValue(FileOrFolderPathProp, value);
			}
		}

		public string ErrorMsg
		{
			get
			{
				return (string)GetValue(ErrorMsgProp);
			}
			set
			{
				SetValue(ErrorMsgProp, value);
			}
		}

		public string Title
		{
			get
			{
				return (string)GetValue(TitleProp);
			}
			set
			{
				SetValue(TitleProp, value);
			}
		}

		public string ResultMsg
		{
			get
			{
				return (string)GetValue(ResultMsgProp);
			}
			set
			{
				SetValue(ResultMsgProp, value);
			}
		}

		public string FileSizeString
		{
			get
			{
				return (string)GetValue(FileSizeStringProp);
			}
			set
			{
				SetValue(FileSizeStringProp, value);
			}
		}

		public event Action<SevenZWrapper> OnErrorOccurred;

		/// <summary>
		/// Whitespace-only error text counts as no error, so the panel keeps the success layout.
		/// </summary>
		public bool HasError => !string.IsNullOrWhiteSpace(ErrorMsg);

		public ResultPanel()
		{
			InitializeComponent();
		}

		internal ResultPanel(SevenZWrapper encryptor, string errorMsg)
			: this()
		{
			// FileOrFolderPath must be set before showResults runs, because showResults checks it
			// on disk and then replaces it with just the name.
			FileOrFolderPath = encryptor.TargetPath;
			ErrorMsg = errorMsg;
			Encryptor = encryptor;
			showResults();
		}

		internal void showResults()
		{
			btnFileLoc.Content = (HasError ? EncryptFiles.Properties.Strings.back : EncryptFiles.Properties.Strings.FileLocation);
			if (HasError)
			{
				txtResultMsg.Text = ErrorMsg;
				resultTitle.Text = EncryptFiles.Properties.Strings.error;
			}
			// When the target does not exist, the icon is hidden and only the last path segment is
			// shown; the title, size and result message keep their current values.
			if (!global::ToolboxCommon.FileUtils.FileOrDirectoryExists(FileOrFolderPath))
			{
				fileIcon.Visibility = Visibility.Hidden;
				FileOrFolderPath = Path.GetFileName(FileOrFolderPath);
				UpdateLayout();
				return;
			}
			// Only decrypted output gets an icon extracted here; for encryption the icon source is
			// left as it is.
			if (Encryptor.Type == SevenZWrapper.OperationType.Decrypt)
			{
				fileIcon.Source = global::ToolboxCommon.Utils.extractIcon(FileOrFolderPath, true);
			}
			fileIcon.Visibility = Visibility.Visible;
			FileAttributes attributes = File.GetAttributes(FileOrFolderPath);
			Title = ((Encryptor.Type == SevenZWrapper.OperationType.Decrypt) ? EncryptFiles.Properties.Strings.decrypted : EncryptFiles.Properties.Strings.encrypted);
			if (attributes.HasFlag(FileAttributes.Directory))
			{
				DirectoryInfo directoryInfo = new DirectoryInfo(FileOrFolderPath);
				// Sums only the files directly inside the folder, since EnumerateFiles with no
				// options skips subfolders; for example, files of 1024 and 2048 bytes give 3072 to
				// makeString.
				FileSizeString = SizeNomination.makeString(directoryInfo.EnumerateFiles().Sum((FileInfo file) => file.Length));
				FileOrFolderPath = directoryInfo.Name;
			}
			else
			{
				FileInfo fileInfo = new FileInfo(FileOrFolderPath);
				FileSizeString = SizeNomination.makeString(fileInfo.Length);
				FileOrFolderPath = fileInfo.Name;
			}
			ResultMsg = ((Encryptor.Type == SevenZWrapper.OperationType.Decrypt) ? EncryptFiles.Properties.Strings.resultDecryptMsg : EncryptFiles.Properties.Strings.resultEncryptMsg);
			UpdateLayout();
		}

		private void onFileLocClick(object sender, RoutedEventArgs e)
		{
			// With an error the button reads back, and the wrapper is handed to the subscriber
			// instead of a location being opened.
			if (HasError)
			{
				this.OnErrorOccurred?.Invoke(Encryptor);
			}
			else
			{
				Encryptor.OpenResultPath();
			}
		}

		private void onImageMouseMove(object sender, MouseEventArgs e)
		{
			if (e.LeftButton == MouseButtonState.Pressed)
			{
				dragDropFile();
			}
		}

		private void dragDropFile()
		{
			// Folders are never dragged, because File.Exists returns false for a directory.
			if (File.Exists(Encryptor.TargetPath))
			{
				CEPDictionary parameters = new CEPDictionary();
				parameters.Add("Action", "DragImage");
				parameters.Add("Type", Encryptor.Type);
				// The drag is logged before DoDragDrop, which does not return until the drag
				// operation ends.
				CEP.log(CEP.ACTION_START, parameters, null);
				DragDrop.DoDragDrop(fileIcon, new DataObject(DataFormats.FileDrop, new string[1]
				{
					Encryptor.TargetPath
				}), DragDropEffects.Copy);
			}
		}

		private void onImageMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// Marking the press as handled stops it from bubbling up to parent elements.
			e.Handled = true;
		}
	}
}
