/*
 * Wraps Desktop Window Manager and user32 calls that cloak windows, animate their showing and
 * hiding, and enable blur behind a WPF window. Showing cloaks the window, opens a transition,
 * animates it toward a target clipped to the scaled working area, uncloaks it, then ends the
 * transition. Hiding cloaks at the end instead, so the window stays invisible afterward. Blur is
 * applied once per window and recorded in an attached flag.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using ToolboxCommon;

using static ToolboxCommon.Win32Api;

namespace Agent
{
	internal static class WindowTweaks
	{
		#region Win32 glue

		internal enum TransitionAimations : uint
		{
			LauncherLaunch  = 56,
		    LauncherDismiss = 57,
		}

		internal enum AnimationTargets : uint
		{
			ToLeft     = 77,
			ToRight    = 78,
			ToTop      = 79,
			ToBottom   = 80,
			FlyOut     = 81,
			FullScreen = 82
		}

		[Flags]
		enum DWM_BB
		{
			Enable                = 0x00001,
			BlurRegion            = 0x00002,
		    TransitionMaximized   = 0x00004
		}

		/// <summary>
		/// Members after the first take consecutive values, so Cloak is 13 and Cloaked is 14.
		/// Inserting a member shifts every attribute after it.
		/// </summary>
		enum DWMWINDOWATTRIBUTE
		{
			NCRenderingEnabled = 1,
			NCRenderingPolicy,
			TransitionsForceDisabled,
			AllowNCPaint,
			CAPTION_BUTTON_BOUNDS,
			NonClientRtlLayout,
			ForceIconicRepresentation,
			Flip3DPolicy,
			ExtendedFrameBounds,
			HasIconicBitmap,
			DisallowPeek,
			ExcludedFromPeek,
			Cloak,
			Cloaked,
			FreezeRepresentation,
		}

		struct DWM_BLURBEHIND
		{
			public DWM_BB dwFlags;
			public int    fEnable;
			public IntPtr hRgnBlur;
			public int    fTransitiononMaximized;
		}

		[DllImport("dwmapi.dll")]
		static extern int DwmGetWindowAttribute(IntPtr hwnd, int attr, out int attrValue, int attrSize);

		[DllImport("dwmapi.dll")]
		static extern int DwmSetWindowAttribute(IntPtr hwnd, int attr, ref int attrValue, int attrSize);

		/// <summary>
		/// The "#" in EntryPoint binds these functions by export ordinal rather than by name.
		/// </summary>
		[DllImport("dwmapi.dll", EntryPoint = "#138")]
		static extern UInt32 DwmBeginTransitionRequest(TransitionAimations val);

		[DllImport("dwmapi.dll", EntryPoint = "#140")]
		static extern UInt32 DwmEndTransitionRequest(TransitionAimations val);

		[DllImport("dwmapi.dll", EntryPoint = "#141")]
		static extern UInt32 DwmTransitionWindowWithRects(IntPtr hwnd, AnimationTargets flags, IntPtr pBeginSource, IntPtr pBeginDestination, IntPtr pEndSource, IntPtr pEndDestination, ref ToolboxCommon.Win32Api.RECT clip);

		enum WindowCompositionAttribute
		{
			WCA_ACCENT_POLICY = 19
		}

		enum AccentState
		{
			ACCENT_DISABLED = 0,
			ACCENT_ENABLE_GRADIENT = 1,
			ACCENT_ENABLE_TRANSPARENTGRADIENT = 2,
			ACCENT_ENABLE_BLURBEHIND = 3,
			ACCENT_INVALID_STATE = 4
		}

		/// <summary>
		/// Field order and sizes must match the native layout, because Marshal.StructureToPtr
		/// copies the struct into unmanaged memory field by field.
		/// </summary>
		struct AccentPolicy
		{
			public AccentState AccentState;
			public int AccentFlags;
			public int GradientColor;
			public int AnimationId;
		}

		struct WindowCompositionAttributeData
		{
			public WindowCompositionAttribute Attribute;
			public IntPtr Data;
			public int SizeOfData;
		}

		[DllImport("user32.dll", SetLastError = true)]
		private static extern bool SetWindowCompositionAttribute( IntPtr hwnd, ref WindowCompositionAttributeData data );

		#endregion

		#region Public API

		internal static bool isCloakedWindow( IntPtr handle )
		{
			DwmGetWindowAttribute( handle, (int)DWMWINDOWATTRIBUTE.Cloaked, out int isCloaked, sizeof( int ) );
			// Any nonzero attribute value counts as cloaked.
			return !(isCloaked == 0);
		}

		internal static void cloakWindow( IntPtr handle )
		{
			int set = 1;
			DwmSetWindowAttribute( handle, (int)DWMWINDOWATTRIBUTE.Cloak, ref set, sizeof( int ) );
		}

		internal static void uncloakWindow( IntPtr handle )
		{
			int set = 0;
			DwmSetWindowAttribute( handle, (int)DWMWINDOWATTRIBUTE.Cloak, ref set, sizeof( int ) );
		}

		internal static void showWindowAnimated( IntPtr handle, AnimationTargets target )
		{
			// Cloaking first keeps the window hidden until uncloakWindow runs inside the open
			// launch transition.
			cloakWindow( handle );

			var workingRect		   = Win32Api.toWin32Rect( MainWindow.getScaledWorkingRect() );
			uint launcherTransition = DwmBeginTransitionRequest( TransitionAimations.LauncherLaunch );
			DwmTransitionWindowWithRects( handle, target, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, ref workingRect );
			uncloakWindow( handle );
			uint endTransition = DwmEndTransitionRequest( TransitionAimations.LauncherLaunch );
		}

		internal static void hideWindowAnimated( IntPtr handle, AnimationTargets target )
		{
			var workingRect		   = Win32Api.toWin32Rect( MainWindow.getScaledWorkingRect() );
			DwmBeginTransitionRequest( TransitionAimations.LauncherDismiss );
			DwmTransitionWindowWithRects( handle, target, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, ref workingRect );
			// Here the window animates while still visible and is cloaked before the dismiss
			// request ends, so it stays hidden until showWindowAnimated uncloaks it.
			cloakWindow( handle );
			DwmEndTransitionRequest( TransitionAimations.LauncherDismiss );
		}

		/// <summary>
		/// The owner type is DependencyObject, so any window can carry this flag. Its default is
		/// false, so the first call for each window does the work.
		/// </summary>
		internal static DependencyProperty IsBlurEnabledProp = DependencyProperty.Register( "IsBlurEnabled", typeof( bool ), typeof( DependencyObject ) );

		internal static void enableWindowBlur( Window wnd )
		{
			if ( (bool)wnd.GetValue( IsBlurEnabledProp ) ) return;
			var hwnd = new WindowInteropHelper( wnd );
			// A window without a handle yet is skipped and its flag stays false, so a later call
			// can try again.
			if ( hwnd.Handle == IntPtr.Zero ) return;

			var accent				= new AccentPolicy{ AccentState = AccentState.ACCENT_ENABLE_BLURBEHIND };
			int accentStructSize            = Marshal.SizeOf( accent );
			// The native call reads the policy through a pointer, so it is copied into unmanaged
			// memory sized by Marshal.SizeOf.
			IntPtr accentStructPtr          = Marshal.AllocHGlobal( accentStructSize );
			Marshal.StructureToPtr( accent, accentStructPtr, false );

			var data = new WindowCompositionAttributeData{
				Attribute = WindowCompositionAttribute.WCA_ACCENT_POLICY,
				SizeOfData = accentStructSize,
				Data = accentStructPtr
			};

			// The flag is set only on success, so a failed attempt is retried on the next call.
			if ( SetWindowCompositionAttribute( hwnd.Handle, ref data ) )
				wnd.SetValue( IsBlurEnabledProp, true );

			// The buffer is released whether or not the call succeeded.
			Marshal.FreeHGlobal( accentStructPtr );
		}

		#endregion
    }
}
