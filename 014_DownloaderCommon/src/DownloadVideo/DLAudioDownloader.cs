/*
 * Builds the command line for an audio-only run of the external downloader. The base class starts,
 * retries and cancels that run.
 */
using DownloaderCommon;

namespace DownloadVideo
{
    //used for downloading audio tracks
    internal class DLAudioDownloader : DLDownloader
    {
        public DLAudioDownloader(MediaInfo info) : base(info) { }

        protected override string getArgumentsString(string url, string fmt, string filePath, bool isVerbose, bool downloadSubtitles)
        {
            string s = string.Empty;
            if (isVerbose)
            {
                s = "--verbose ";
            }
            // The subtitle flag is ignored here. The format code and both quoted values go
            // straight into the arguments, and --verbose is prepended only when asked.
            s += "--abort-on-error -f " + fmt + " " + DownloaderCommon.Helpers.quote(url) + " -o " + DownloaderCommon.Helpers.quote(filePath);

            return s;
        }
    }
}
