/*
 * Hosts a native preview window in WPF and drives previewers in the core DLL by integer id.
 * BuildWindowCore sets up the native manager with a callback; setting Filename destroys the
 * current previewer and asks the DLL to create one. The callback is moved onto the dispatcher and
 * either adopts and shows the new id or destroys it when creation failed or the file has changed
 * meanwhile. Id -1 means no active previewer, and size changes resize the active one.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

using ToolboxCommon;

namespace FindDuplicates
{
  public class NativePreviewWrapper : HwndHost
  {
    [DllImport("FindDuplicatesCore.dll", EntryPoint = "setupPreviewManager", CallingConvention = CallingConvention.StdCall)]
    private static extern IntPtr setupPreviewManager(IntPtr hwndParent, HandlerCreatedDelegate onCreated);

    [DllImport("FindDuplicatesCore.dll", EntryPoint = "createPreviewer", CallingConvention = CallingConvention.StdCall)]
    private static extern void createPreviewer([MarshalAs(UnmanagedType.LPWStr)] string fileName);

    [DllImport("FindDuplicatesCore.dll", EntryPoint = "showPreviewer", CallingConvention = CallingConvention.StdCall)]
    private static extern IntPtr showPreviewer(int id);

    [DllImport("FindDuplicatesCore.dll", EntryPoint = "destroyPreviewer", CallingConvention = CallingConvention.StdCall)]
    internal static extern void destroyPreviewer(int id);

    [DllImport("FindDuplicatesCore.dll", EntryPoint = "releasePreviewManager", CallingConvention = CallingConvention.StdCall)]
    internal static extern void releasePreviewManager(bool waitForFinalize);

    [DllImport("FindDuplicatesCore.dll", EntryPoint = "resizePreviewer", CallingConvention = CallingConvention.StdCall)]
    internal static extern void resizePreviewer(int id, int width, int height);

    delegate void HandlerCreatedDelegate([MarshalAs(UnmanagedType.LPWStr)] string fileName, int id, bool result);

    /// <summary>
    /// Held in a field so the delegate handed to native code stays reachable for as long as the DLL
    /// may call it.
    /// </summary>
    private HandlerCreatedDelegate _previewCreatedCB;
    private string  _filename;

    /// <summary>
    /// Assigning the current value does nothing. Otherwise releasePreviewer hides the control and
    /// destroys the old previewer, and creation runs asynchronously, so Id stays -1 until the
    /// callback accepts a result; null or empty only releases.
    /// </summary>
    internal string Filename { get { return _filename; } set { if (_filename != value) { releasePreviewer(); _filename = value; Id = -1; if (!string.IsNullOrEmpty(_filename)) createPreviewer(_filename);} } }
    internal int Id { get; private set; } = -1;

    public NativePreviewWrapper()
    {
      _previewCreatedCB = new HandlerCreatedDelegate(onPreviewHandlerCreated);

      SizeChanged += new SizeChangedEventHandler(onSizeChanged);
    }

    ~NativePreviewWrapper()
    {
      if (Id >= 0)
        destroyPreviewer(Id);
    }

    protected override HandleRef BuildWindowCore(HandleRef hwndParent)
    {
      // The handle returned by the native setup becomes the hosted window.
      var   ptrRes    = setupPreviewManager(hwndParent.Handle, _previewCreatedCB);
      return new HandleRef(this, ptrRes);
    }

    protected override void DestroyWindowCore(HandleRef hwnd)
    {
    }

    protected override void Dispose(bool disposing)
    {
      base.Dispose(disposing);
      // Called from HwndHost's finalizer (disposing false) after ~NativePreviewWrapper has destroyed
      // the previewer; releasePreviewer sets a dependency property, which that thread may not do.
      if (disposing)
        releasePreviewer();
    }

    internal void releasePreviewer()
    {
      Visibility    = Visibility.Hidden;
      _filename     = null;
      if (Id >= 0)
      {
        destroyPreviewer(Id);
        Id = -1;
      }
    }

    private void onSizeChanged(object sender, SizeChangedEventArgs e)
    {
      if(Id >= 0)
        resizePreviewer(Id, (int)ActualWidth, (int)ActualHeight);
    }

    private void onPreviewHandlerCreated(string filename, int id, bool result)
    {
      Utils.execInDispatcher(() => processHandler(filename, id, result));
    }

    private void processHandler(string previewFilename, int id, bool result)
    {
      // A callback for a file other than the current Filename is stale, so its id is destroyed
      // instead of shown; the parent PreviewControl is told the outcome in both cases.
      if (previewFilename == Filename && result)
      {
        Id = id;
        showPreviewer(id);
      }
      else
      {
        destroyPreviewer(id);
      }
      this.findParent<PreviewControl>()?.processNativePreviewer(previewFilename, result);
    }
  }
}
