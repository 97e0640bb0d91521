// Stand-in for the iTunes COM types that 010_ConvertCommon/src/iTunesLib/iTunesLib.cs does not
// declare (IITObject, IITOperationStatus, iTunesApp), with only the members that
// 010's iTunes.cs calls. iTunes is a host program that is not here: creating the application
// fails as it does on a machine where iTunes is not installed, and iTunes.cs reports that.
using System.Runtime.InteropServices;

namespace iTunesLib
{
    public interface IITObject
    {
    }

    public interface IITOperationStatus
    {
    }

    public class iTunesApp
    {
        /// <summary>REGDB_E_CLASSNOTREG: no iTunes application is registered.</summary>
        public iTunesApp()
        {
            throw new COMException("iTunes is not installed.", unchecked((int)0x80040154));
        }

        public IITSourceCollection Sources { get; }

        public IITSource LibrarySource { get; }
    }
}
