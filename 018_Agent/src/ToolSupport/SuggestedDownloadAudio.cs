/*
 * Suggests the DownloadAudio tool through SuggestedDownloadTool. It supplies the dialog texts and
 * image, a three-minute delay before the dialog, and the youtube.com, youtu.be and vimeo.com
 * domains.
 */
using System;
using Agent.Properties;

namespace Agent.ToolSupport
{
	internal class DownloadAudioSuggestionData : SuggestedToolData
	{
		internal override string ItemId => "DownloadAudio";
		internal override string DlgTitle => Strings.adDownloadAudioTitle;
		internal override string DlgText => Strings.adDownloadAudioText;
		internal override string DlgImgResource => "pack://application:,,,/ObvitorToolbox;component/Images/adDownloadAudio.png";
		internal override TimeSpan DelayToShowDialog => TimeSpan.FromMinutes(3);
	}

	internal class SuggestedDownloadAudio : SuggestedDownloadTool
	{
		internal SuggestedDownloadAudio() : base(new DownloadAudioSuggestionData(), new string[] { "youtube.com", "youtu.be", "vimeo.com" })
		{
		}
	}
}
