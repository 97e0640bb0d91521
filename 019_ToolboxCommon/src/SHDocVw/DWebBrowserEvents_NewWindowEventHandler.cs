#pragma warning disable 1587
#region Imported Types

using System;
using System.Runtime.InteropServices;

#endregion

namespace SHDocVw {
	#region DWebBrowserEvents_NewWindowEventHandler

	///<summary>
	///The delegate for IWebBrowser2.NewWindow Event.
	///</summary>
	///<param name="URL"></param>
	///<param name="Flags"></param>
	///<param name="TargetFrameName"></param>
	///<param name="PostData"></param>
	///<param name="Headers">Headers adding to the HTTP request for this navigation. (read-only)</param>
	///<param name="Processed"></param>
	///<remarks>If the delegate sets Processed to false, The new document will be opened in a new
	///explorer window by the shell. If Processed is set to true, no new explorer window
	///will be opened, and the application is responsible for the navigation. (i.e. Creating
	///a new CWebBrowser2, creating a new IOleInplaceFrame and IOleInplaceSite, passing along
	///the IDispatch pointer, etc.)</remarks>
    [TypeIdentifier( "eab22ac0-30c1-11cf-a7eb-0000c05bae0b", "SHDocVw.DWebBrowserEvents_NewWindowEventHandler" )]
	public delegate void DWebBrowserEvents_NewWindowEventHandler([In, MarshalAs( UnmanagedType.BStr )] string URL, [In] int Flags, [In, MarshalAs( UnmanagedType.BStr )] string TargetFrameName, [In, MarshalAs( UnmanagedType.Struct )] ref object PostData, [In, MarshalAs( UnmanagedType.BStr )] string Headers, [In, Out] ref bool Processed);

	#endregion
}
