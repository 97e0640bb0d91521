/*
 * Declares the COM types of the iTunes type library, with only the members this program calls.
 * Each member carries the DispId of the matching type-library member, and InternalCall/Runtime
 * marks it as implemented by the runtime's COM interop, with no managed body. TypeIdentifier ties
 * each type to the library GUID, so the runtime can treat it as equivalent to the same-named type
 * embedded in another assembly. The code walks them as source → playlist collection → playlist →
 * track collection → track.
 */
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace iTunesLib
{
    /// <summary>
    /// The values cross COM as integers and must match the library's numbering; addFileToiTunes
    /// picks playlists whose SpecialKind is Movies (7).
    /// </summary>
    [Guid("62BC24E6-5C77-4FB7-AA6C-B7FA40C6095D"), TypeIdentifier("9e93c96f-cf0d-43f6-8ba8-b807a3370712", "iTunesLib.ITUserPlaylistSpecialKind")]
    public enum ITUserPlaylistSpecialKind
    {
        ITUserPlaylistSpecialKindNone              = 0x00,
        ITUserPlaylistSpecialKindPurchases         = 0x01,
        ITUserPlaylistSpecialKindITunesDJ          = 0x02,
        ITUserPlaylistSpecialKindPodcasts          = 0x03,
        ITUserPlaylistSpecialKindFolder            = 0x04,
        ITUserPlaylistSpecialKindVideos            = 0x05,
        ITUserPlaylistSpecialKindMusic             = 0x06,
        ITUserPlaylistSpecialKindMovies            = 0x07,
        ITUserPlaylistSpecialKindTVShows           = 0x08,
        ITUserPlaylistSpecialKindBooks             = 0x09,
        ITUserPlaylistSpecialKindITunesU           = 0x0A,
        ITUserPlaylistSpecialKindGenius            = 0x0B
    }

    /// <summary>
    /// addFileToiTunes searches only sources whose kind is Library (1).
    /// </summary>
    [Guid("5F35912B-E633-4930-9E25-09489BAED75A"), TypeIdentifier("9e93c96f-cf0d-43f6-8ba8-b807a3370712", "iTunesLib.ITSourceKind")]
    public enum ITSourceKind
    {
        ITSourceKindUnknown          = 0x00,
        ITSourceKindLibrary          = 0x01,
        ITSourceKindIPod             = 0x02,
        ITSourceKindAudioCD          = 0x03,
        ITSourceKindMP3CD            = 0x04,
        ITSourceKindDevice           = 0x05,
        ITSourceKindRadioTuner       = 0x06,
        ITSourceKindSharedLibrary    = 0x07
    }

    /// <summary>
    /// Reveal exists only on file or CD tracks, which is why revealTrack casts the looked-up
    /// IITTrack with as.
    /// </summary>
    [ComImport, Guid("00D7FE99-7868-4CC7-AD9E-ACFD70D09566"), TypeIdentifier]
    public interface IITFileOrCDTrack : IITTrack
    {
        [DispId(0x60040034), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void Reveal();
    }

    [ComImport, Guid("3D5E072F-2A77-4B17-9E73-E03B77CCCCA9"), TypeIdentifier]
    public interface IITPlaylist : IITObject
    {
        /// <summary>
        /// BStr marshaling converts between .NET strings and COM BSTRs in both directions;
        /// iTunes.cs compares this value with "Home Videos".
        /// </summary>
        [DispId(0x60020001)]
        string Name
        {
            [DispId(0x60020001), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(0x60020001), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [param: In, MarshalAs(UnmanagedType.BStr)]
            set;
        }

        [DispId(0x6003000E)]
        IITTrackCollection Tracks
        {
            [DispId(0x6003000E), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }

    [ComImport, Guid("FF194254-909D-4437-9C50-3AAC2AE6305C"), TypeIdentifier]
    public interface IITPlaylistCollection : IEnumerable
    {
        [DispId(0x60020000)]
        int Count
        {
            [DispId(0x60020000), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            get;
        }

        /// <summary>
        /// A 1-based integer index, as used by the loops in addFileToiTunes.
        /// </summary>
        [DispId(0)]
        IITPlaylist this[[In] int Index]
        {
            [DispId(0), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        /// <summary>
        /// DispId -4 is the standard COM new-enum member, and the custom marshaler wraps the
        /// returned IEnumVARIANT as an IEnumerator, which lets foreach walk
        /// LibrarySource.Playlists.
        /// </summary>
        [DispId(-4), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        new IEnumerator GetEnumerator();
    }

    [ComImport, Guid("AEC1C4D3-AEF1-4255-B892-3E3D13ADFDF9"), TypeIdentifier]
    public interface IITSource : IITObject
    {
        [DispId(0x60030000)]
        ITSourceKind Kind
        {
            [DispId(0x60030000), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            get;
        }

        [DispId(0x60030003)]
        IITPlaylistCollection Playlists
        {
            [DispId(0x60030003), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }

    [ComImport, Guid("2FF6CE20-FF87-4183-B0B3-F323D047AF41"), TypeIdentifier]
    public interface IITSourceCollection : IEnumerable
    {
        [DispId(0x60020000)]
        int Count
        {
            [DispId(0x60020000), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            get;
        }

        [DispId(0)]
        IITSource this[[In] int Index]
        {
            [DispId(0), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }

    [ComImport, Guid("4CB0915D-1E54-4727-BAF3-CE6CC9A225A1"), TypeIdentifier]
    public interface IITTrack : IITObject
    {
        [DispId(0x60030001), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void Play();
    }

    [ComImport, Guid("755D76F1-6B85-4CE4-8F5F-F88D9743DCD8"), TypeIdentifier]
    public interface IITTrackCollection : IEnumerable
    {
        /// <summary>
        /// A string indexer that looks up a track by name, exposed under the name ItemByName;
        /// callers check the result for null.
        /// </summary>
        [DispId(0x60020003), IndexerName("ItemByName")]
        IITTrack this[[In, MarshalAs(UnmanagedType.BStr)] string Name]
        {
            [DispId(0x60020003), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }

    [ComImport, TypeIdentifier, Guid("0A504DED-A0B5-465A-8A94-50E20D7DF692")]
    public interface IITUserPlaylist : IITPlaylist
    {
        /// <summary>
        /// Adds a file by path; addFileToiTunes discards the returned IITOperationStatus.
        /// </summary>
        [DispId(0x60040000), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Interface)]
        IITOperationStatus AddFile([In, MarshalAs(UnmanagedType.BStr)] string filePath);

        /// <summary>
        /// Tells what special role a user playlist has, for example Movies.
        /// </summary>
        [DispId(0x60040007)]
        ITUserPlaylistSpecialKind SpecialKind
        {
            [DispId(0x60040007), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            get;
        }
    }
}
