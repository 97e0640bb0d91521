/*
 * Plain serializable record of one download: the video's name, source URL, target path, domain, a
 * validity flag and a status string.
 */
using System;

namespace DownloadVideo
{
    [Serializable]
    public class DownloadFile
    {
        public string VideoName { get; set; }            
        public string DownloadURL { get; set; }            
        public bool IsInvalid { get; set; }               
        public string TargetPath { get; set; }           
        public string VideoDomain { get; set; }          
        public string DownloadStatus { get; set; }
    }
}
