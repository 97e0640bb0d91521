/*
 * Holds tag values for an audio download (title, album, artist and year), all stored as plain
 * strings with no checks.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using System.Web;
using ToolboxCommon;

using Ext = ToolboxCommon.Utils;




namespace DownloaderCommon 
{
	public class AudioMetadata
	{
		public string title { get; set; }
		public string albumName { get; set; }
		public string artistName { get; set; }
		public string year { get; set; }
	}
}
