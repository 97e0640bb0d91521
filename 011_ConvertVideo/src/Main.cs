/*
 * Keeps the video-conversion tool's settings (quality, output container, tray pin) as WPF
 * dependency properties, alongside a history of past conversions. The history lives in
 * convertFileData as XML bytes. PastConversions turns those bytes into a list only once and caches
 * that list in a static field, and SaveAll writes the cached list back as XML on the dispatcher.
 * Output-folder settings sit in one static FolderPreferences object that every instance uses.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Xml;
using System.Xml.Serialization;

using ToolboxCommon;
using ConvertCommon;

namespace ConvertVideo
{
	/// <summary>
	/// One history entry; XmlSerializer writes and reads its public read-write properties.
	/// </summary>
	[Serializable]
	public class ConversionFile
	{
		public string VideoName { get; set; }
		public string VideoPath { get; set; }
		public bool IsInvalid { get; set; }
		public string ConvertStatus { get; set; }
	}

	[ToolName("ConvertVideo")]
	public class ConvertVideoPrefs : ToolPreferences
	{
		/// <summary>
		/// Built once when the type is first used and shared by all instances; ITunesAllowed and
		/// Location read or write it.
		/// </summary>
		private static FolderPreferences _folderPrefs = new FolderPreferences(PreferencesOutputFolders.ConvertedVideos, Utils.getCurrentToolName());
		public static FolderPreferences FolderPrefs
		{
			get { return _folderPrefs; }
		}

		public static readonly DependencyProperty QualityProp = DependencyProperty.Register("Quality", typeof(VideoQuality), typeof(ConvertVideoPrefs), new UIPropertyMetadata(VideoQuality.OriginalQuality));
		public VideoQuality Quality
		{
			set { SetValue(QualityProp, value); }
			get { return (VideoQuality)GetValue(QualityProp); }
		}

		public static readonly DependencyProperty ContainerProp = DependencyProperty.Register("Container", typeof(VideoOutputContainer), typeof(ConvertVideoPrefs), new UIPropertyMetadata(VideoOutputContainer.MP4));
		public VideoOutputContainer Container
		{
			set { SetValue(ContainerProp, value); }
			get { return (VideoOutputContainer)GetValue(ContainerProp); }
		}

		/// <summary>
		/// Write-only; it only sets the flag on the shared folder preferences.
		/// </summary>
		public bool ITunesAllowed
		{
			set { _folderPrefs.ITunesAllowed = value; }
		}

		public KnownFolders Location
		{
			get { return FolderPrefs.getKnownFolderId(FolderCheckAction.CheckSilent); }
		}

		public static readonly DependencyProperty TrayIconPinnedProp = DependencyProperty.Register("TrayIconPinned", typeof(bool), typeof(ConvertVideoPrefs));
		public bool TrayIconPinned
		{
			set { SetValue(TrayIconPinnedProp, value); }
			get { return (bool)GetValue(TrayIconPinnedProp); }
		}

		/// <summary>
		/// Holds the serialized history bytes; it stays null until SaveAll has run at least once.
		/// </summary>
		public static readonly DependencyProperty convertFilesProp = DependencyProperty.Register("convertFileData", typeof(byte[]), typeof(ConvertVideoPrefs));
		public byte[] convertFileData
		{
			set { SetValue(convertFilesProp, value); }
			get { return (byte[])GetValue(convertFilesProp); }
		}
		/// <summary>
		/// Static, so one list is shared by every instance; once it is set, later changes to
		/// convertFileData are not read again.
		/// </summary>
		static List<ConversionFile> _pastConversions;

		public List<ConversionFile> PastConversions
		{
			get
			{
				// With no saved data, one empty list is kept until SaveAll stores it.
				if (convertFileData == null)
				{
					return _pastConversions ??= new List<ConversionFile>();
				}

				if(_pastConversions == null)
				{
					using (var ms = new MemoryStream(convertFileData))
					{
						var serializer = new XmlSerializer(typeof(List<ConversionFile>));
						// The reader rejects DTDs and resolves no external resources.
						var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
						try
						{
							using (var reader = XmlReader.Create(ms, settings))
							{
								return _pastConversions = (List<ConversionFile>)serializer.Deserialize(reader);
							}
						}
						catch (InvalidOperationException)
						{
							// Data that cannot be read turns into an empty list, and the next
							// SaveAll writes that empty list over the stored bytes.
							return _pastConversions = new List<ConversionFile>();
						}
						catch (XmlException)
						{
							return _pastConversions = new List<ConversionFile>();
						}
					}
				}

				return _pastConversions;
			}
			set
			{
				_pastConversions = value;
			}
		}

		public void SaveAll()
		{
			// Setting a dependency property has to happen on the object's owning thread, so this
			// work is queued to the dispatcher.
			Utils.execInDispatcher(delegate ()
			{
				using (var ms = new MemoryStream())
				{
					var serializer = new XmlSerializer(typeof(List<ConversionFile>));
					// Reading through the property first loads any stored bytes before writing
					// them back out.
					serializer.Serialize(ms, PastConversions);

					convertFileData = ms.ToArray();
				}
			});
		}
	}
}
