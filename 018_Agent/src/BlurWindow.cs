/*
 * Turns on blur behind a window through one of two native routes: the window composition attribute
 * in user32 with a blur-behind accent, or the DWM blur-behind call. Callers choose the route and
 * pass the window handle.
 */
using System;
using System.Runtime.InteropServices;

namespace Agent
{
	internal static class BlurWindow
	{
		[DllImport("user32.dll")]
		internal static extern int SetWindowCompositionAttribute(IntPtr hwnd, ref WindowCompositionAttributeData data);

		[DllImport("dwmapi.dll")]
		private static extern int DwmEnableBlurBehindWindow(IntPtr hwnd, ref DWM_BLURBEHIND blurBehind);

		internal static void EnableWindowBlurWin10(IntPtr handle)
		{
			AccentPolicy accent = new AccentPolicy
			{
				AccentState = AccentState.ACCENT_ENABLE_BLURBEHIND
			};
			int accentStructSize = Marshal.SizeOf(accent);
			// The accent struct is copied to unmanaged memory because the attribute data carries
			// only a pointer and a size; the buffer is freed once the call returns.
			IntPtr accentPtr = Marshal.AllocHGlobal(accentStructSize);

			Marshal.StructureToPtr(accent, accentPtr, false);

			WindowCompositionAttributeData data = new WindowCompositionAttributeData
			{
				Attribute = WindowCompositionAttribute.WCA_ACCENT_POLICY,
				SizeOfData = accentStructSize,
				Data = accentPtr
			};

			BlurWindow.SetWindowCompositionAttribute(handle, ref data);

			Marshal.FreeHGlobal(accentPtr);
		}

		internal static void EnableWindowBlurDwm(IntPtr handle)
		{
			DWM_BLURBEHIND dwmData = new BlurWindow.DWM_BLURBEHIND();
			// Only the Enable flag is set, so the blur region and maximize transition fields are
			// not used and the whole window is blurred.
			dwmData.dwFlags = DWM_BB.Enable;
			dwmData.fEnable = 1;
			BlurWindow.DwmEnableBlurBehindWindow(handle, ref dwmData);
		}

		[Flags]
		private enum DWM_BB
		{
			Enable = 1,
			BlurRegion = 2,
			TransitionMaximized = 4
		}

		private struct DWM_BLURBEHIND
		{
			internal DWM_BB dwFlags;
			internal int fEnable;
			internal IntPtr hRgnBlur;
			internal int fTransitiononMaximized;
		}
	}
}
