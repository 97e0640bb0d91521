/*
 * Maps lowercase, dot-prefixed file extensions to output container values, with video and audio
 * formats sharing one lookup table of ints.
 */
using System.Collections.Generic;
using System.Windows.Controls;

namespace ConvertCommon
{
    static class OutputContainerExtension
    {
        /// <summary>
        /// Lookup uses the default case-sensitive string comparer, so ".MP4" finds no entry. Each
        /// value is cast to int from either the video or the audio enum, and the int alone does not
        /// say which enum it came from.
        /// </summary>
        public static IReadOnlyDictionary<string, int> ext = new Dictionary<string, int>() { { ".mp4", (int)VideoOutputContainer.MP4 }, { ".avi", (int)VideoOutputContainer.AVI }, { ".mov", (int)VideoOutputContainer.MOV }, { ".flv", (int)VideoOutputContainer.FLV }, { ".wmv", (int)VideoOutputContainer.WMV }, { ".mkv", (int)VideoOutputContainer.MKV }, { ".aac", (int)AudioOutputContainer.AAC }, { ".ac3", (int)AudioOutputContainer.AC3 }, { ".aiff", (int)AudioOutputContainer.AIFF }, { ".flac", (int)AudioOutputContainer.FLAC }, { ".m4a", (int)AudioOutputContainer.M4A}, { ".mp3", (int)AudioOutputContainer.MP3 }, { ".ogg", (int)AudioOutputContainer.OGG }, { ".wma", (int)AudioOutputContainer.WMA }, { ".wav", (int)AudioOutputContainer.WAV }, {".m4r", (int)AudioOutputContainer.M4R} };
    }
}
