/*
 * Builds the command line for either a video run or a subtitle-only run of the external
 * downloader. It also records tempFolder and outputPath so the base class can move the .vtt files
 * after a successful subtitle run.
 */
using System.IO;
using DownloaderCommon;
using ToolboxCommon;

namespace DownloadVideo
{
    //used for downloading videos
    internal class DLVideoDownloader : DLDownloader
    {
        public DLVideoDownloader(MediaInfo info) : base(info) { }

        protected override string getArgumentsString(string url, string fmt, string filePath, bool isVerbose, bool downloadSubtitles)
        {
            // Path.GetTempFileName creates a unique empty .tmp file. Its name without .tmp serves
            // as a separate folder path, and subtitles are written under that folder before being
            // moved.
            tempFolder = Path.GetTempFileName().Replace(".tmp", string.Empty);
            outputPath = filePath;

            string s = "--no-playlist";
            if (isVerbose)
            {
                s += " --verbose";
            }

            if (downloadSubtitles)
            {
                var subtitlePath = Path.Combine(tempFolder, "subtitle");
                s += " --restrict-filenames --all-subs --write-sub --skip-download --sub-format vtt " + DownloaderCommon.Helpers.quote(url) + " -o " + DownloaderCommon.Helpers.quote(subtitlePath);
            }
            else
            {
                s += " --abort-on-error --no-call-home --no-cache-dir --ignore-config --hls-prefer-native -o " + DownloaderCommon.Helpers.quote(filePath) + " -f " + fmt + " " + DownloaderCommon.Helpers.quote(url);
            }

            return s;
        }

    }
}
