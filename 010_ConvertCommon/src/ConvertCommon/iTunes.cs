/*
 * Drives iTunes through its COM automation object. It can reveal or play a track in the "Home
 * Videos" playlist, found by the file's name, and it adds a converted file to the library's Movies
 * playlists on a thread-pool thread. Each call creates a new iTunesApp, and errors are logged
 * instead of thrown. Adding a file also reports a failure to the user. A single shared instance is
 * created by the static constructor.
 */
using System;
using iTunesLib;
using System.IO;
using ConvertCommon.Properties;
using ToolboxCommon;
using ToolboxCommon.Controls;

namespace ConvertCommon
{
    public class iTunes
    {
        private const string HOME_VIDEOS = "Home Videos";
        public static iTunes Instance { get; private set; }

        static iTunes() { Instance = new iTunes(); }

        public void revealTrack(string filePath)
        {
            try
            {
                var iTunesApp = new iTunesApp();

                foreach(IITPlaylist plist in iTunesApp.LibrarySource.Playlists)
                {
                    if(plist.Name == HOME_VIDEOS)
                    {
                        // Tracks are looked up by file name without extension, so "C:\v\clip.mp4"
                        // looks for "clip". Only the first playlist named Home Videos is searched,
                        // and a track that is not a file or CD track becomes null and is skipped.
                        var track = plist.Tracks[Path.GetFileNameWithoutExtension(filePath)] as IITFileOrCDTrack;
                        if(track != null) { track.Reveal(); }
                        break;
                    }
                }
            }
            catch(Exception ex)
            {
                Logging.PTLog("An error occurred while trying to reveal track in iTunes", ex);
            }
        }

        public void playFileiniTunes( string filePath )
        {
            try
            {
                var itunesApp = new iTunesApp();
                foreach( IITPlaylist plist in itunesApp.LibrarySource.Playlists )
                {
                    if( plist.Name == HOME_VIDEOS )
                    {
                        // Play works on any track type, so no cast is needed here, unlike
                        // revealTrack.
                        IITTrack track = plist.Tracks[Path.GetFileNameWithoutExtension( filePath )];
                        if(track != null) { track.Play(); }
                        break;
                    }
                }
            }
            catch(Exception ex)
            {
                Logging.PTLog("An error occurred while trying to play video in itunes", ex);
            }
        }

        public void addFileToiTunes( ConvertEngine cve )
        {
            // Runs off the caller's thread, because iTunes automation calls can block for a long
            // time.
            System.Threading.ThreadPool.QueueUserWorkItem( (state) =>
            {
                try
                {
                    iTunesApp itunesApp = new iTunesApp();
                    IITSourceCollection itsc = itunesApp.Sources;

                    // COM collections here are 1-based, so the loop runs from 1 through Count
                    // inclusive.
                    for(int i = 1; i < itsc.Count + 1; i++)
                    {
                        if(itsc[i].Kind == ITSourceKind.ITSourceKindLibrary)
                        {
                            var itpc = itsc[i].Playlists;
                            for(int j = 1; j < itpc.Count + 1; j++)
                            {
                                IITUserPlaylist iitup = itpc[j] as IITUserPlaylist;
                                // The file is added to every Movies special playlist in every
                                // library source, and setiTunesAdded is called once for each add.
                                if(iitup != null && iitup.SpecialKind == ITUserPlaylistSpecialKind.ITUserPlaylistSpecialKindMovies)
                                {
                                    iitup.AddFile(cve.DestVideoPath);
                                    cve.setiTunesAdded();
                                }
                            }
                        }
                    }
                }
                catch(Exception ex)
                {
                    Logging.PTLog( "iTunes could not be loaded", ex.Message );
                    // The failure happens on a pool thread, so the message box is sent to the UI
                    // dispatcher.
                    Utils.execInDispatcher( () => MsgBox.showModal(Strings.iTunes_unableToPerform, Strings.itunes, MsgBoxButton.OK, MsgBoxImage.Warning) );
                }
            } );
        }
    }
}
