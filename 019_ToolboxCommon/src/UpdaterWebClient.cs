/*
 * WebClient that also stores the outcome of its last asynchronous download.
 */
using System.Net;
namespace ToolboxCommon
{
    public class UpdaterWebClient : WebClient
    {
        public enum DownloadResult
        {
            Succeeded,
            Cancelled,
            Failed
        }

        public DownloadResult Result { get; set; }
    }
}
