/*
 * Uses the iTunes COM library to reveal, play or add converted videos, and checks the registry for
 * an iTunes install. One instance is built in the static constructor and exposed through Instance.
 * Reveal and play search the library's "Home Videos" playlist, while adding uses the library
 * source's Movies playlist. Each COM method creates a fresh application object and logs any
 * exception.
 */
using System;
using ToolboxCommon;
using Microsoft.Win32;
using System.IO;
using System.Windows;
using ConvertVideo.Properties;

namespace ConvertVideo
{
    public class iTunes
    {
        private const string HOME_VIDEOS = "Home Videos";

        public static iTunes Instance { get; private set; }

        static iTunes()
        {
            Instance = new iTunes();
        }

        public void RevealTrack(string filePath)
        {
            try
            {
                iTunesLib.iTunesApp itunes = new iTunesLib.iTunesApp();
                foreach (iTunesLib.IITPlaylist playlist in itunes.LibrarySource.Playlists)
                {
                    if (playlist.Name == HOME_VIDEOS)
                    {
                        // Looks the track up by file name without extension. The cast gives null
                        // for anything that is not a file track, and then nothing is revealed.
                        // Only the first playlist with this name is searched.
                        var track = playlist.Tracks[Path.GetFileNameWithoutExtension(filePath)] as iTunesLib.IITFileOrCDTrack;
                        if (track != null)
                            track.Reveal();

                        break;
                    }
                }
            }
            catch (Exception e)
            {
                Logging.PTLog("An error occurred while trying to reveal track in iTunes", e);
            }
        }

        public void PlayFileiniTunes(string filePath)
        {
            try
            {
                iTunesLib.iTunesApp itunes = new iTunesLib.iTunesApp();
                foreach (iTunesLib.IITPlaylist playlist in itunes.LibrarySource.Playlists)
                {
                    if (playlist.Name == HOME_VIDEOS)
                    {
                        // No cast is made here, so any track found under that name is played.
                        var track = playlist.Tracks[Path.GetFileNameWithoutExtension(filePath)];
                        if (track != null)
                            track.Play();

                        break;
                    }
                }
            }
            catch (Exception e)
            {
                Logging.PTLog("An error occurred while trying to play video in itunes", e);
            }
        }

        public bool AddFileToiTunes(ConvertVideoEngine cve)
        {
            try
            {
                iTunesLib.iTunesApp itunes = new iTunesLib.iTunesApp();
                var sources = itunes.Sources;
                // These COM collections are indexed from 1, so the loop runs from 1 through Count
                // inclusive.
                for (int i = 1; i < sources.Count + 1; i++)
                {
                    if (sources[i].Kind == iTunesLib.ITSourceKind.ITSourceKindLibrary)
                    {
                        iTunesLib.IITPlaylistCollection playlists = sources[i].Playlists;
                        for (int j = 1; j < playlists.Count + 1; j++)
                        {
                            // Non-user playlists cast to null and are skipped. The first user
                            // playlist of the Movies kind receives the file.
                            iTunesLib.IITUserPlaylist playlist = playlists[j] as iTunesLib.IITUserPlaylist;
                            if (playlist != null
                                && playlist.SpecialKind == iTunesLib.ITUserPlaylistSpecialKind.ITUserPlaylistSpecialKindMovies)
                            {
                                playlist.AddFile(cve.DestVideoPath);

                                // Reached only if AddFile did not throw.
                                cve.setiTunesAdded();

                                return true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the message is logged, then a stop dialog is shown. The method returns
                // false, as it also does when no Movies playlist is found.
                Logging.PTLog("iTunes could not be loaded", ex.Message);

                MessageBox.Show(Strings.iTunes_unableToPerform, Strings.itunes, MessageBoxButton.OK, MessageBoxImage.Stop);
            }

            return false;
        }

        public static bool isItunesInstalled()
        {
            return IsApplictionInstalled(Strings.itunesExe);
        }

        /// <summary>
        /// Checks App Paths in the native view, then under Wow6432Node. A key in either place
        /// counts as installed, whatever it holds.
        /// </summary>
        private static bool IsApplictionInstalled(string p_name)
        {
            RegistryKey rk = Registry.LocalMachine.OpenSubKey(String.Format("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\App Paths\\{0}", p_name));
            if (rk != null)
                return true;

            rk = Registry.LocalMachine.OpenSubKey(String.Format("SOFTWARE\\Wow6432Node\\Microsoft\\Windows\\CurrentVersion\\App Paths\\{0}", p_name));
            if (rk != null)
                return true;

            return false;
        }
    }
}
