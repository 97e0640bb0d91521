/*
 * Shows a preview of the file named by the Filename dependency property. Each change first clears
 * the native previewer, then tries to decode the file as a bitmap. If decoding fails, the file's
 * large icon is shown instead and the file is handed to the native previewer, with the throbber
 * visible while it works. processNativePreviewer receives that outcome and shows either the native
 * view or the image. An empty name shows a faded placeholder resource instead.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace FindDuplicates
  {
  /// <summary>
  /// Interaction logic for PreviewControl.xaml
  /// </summary>
  public partial class PreviewControl : UserControl
    {

    public PreviewControl()
      {
      InitializeComponent();
      }

    public string Filename
      {
      get { return GetValue(FilenameProp) as string; }
      set { SetValue(FilenameProp, value); }
      }

    public static readonly DependencyProperty FilenameProp = DependencyProperty.Register("Filename", typeof(string), typeof(PreviewControl),
      new PropertyMetadata(new PropertyChangedCallback(filenameChanged)) );

    private static void filenameChanged(DependencyObject obj, DependencyPropertyChangedEventArgs evn)
      {
      var sender = obj as PreviewControl;
      // The callback is registered with PreviewControl as owner type, so obj is this control.
      sender.prepareImageForFile(evn.NewValue as string);
      }
    
    private void prepareImageForFile(string filename)
      {
      _nativePreview.releasePreviewer(); // Must allways clear native viewer
      _nativePreview.Visibility = Visibility.Hidden; // Disable it
      if (!string.IsNullOrEmpty(filename))
        {
        _imgPreview.Opacity = 1;
        _imgPreview.Visibility = Visibility.Hidden;
        _throbber.Visibility = Visibility.Visible;
        if (tryLoadImage(filename)) // may have thumbnail, try to show
          {
          _imgPreview.Visibility = Visibility.Visible;
          _throbber.Visibility = Visibility.Hidden;
          }
        else
          { // no Icon/Thumbnail found, try to use native operation system previewer
          _nativePreview.Filename = filename; // Give it to native previewer
          }
        }
      else
        {
        _imgPreview.Opacity = 0.1;
        _imgPreview.Visibility = Visibility.Visible;
        _imgPreview.Source = FindResource("EmptyPreviewImage") as BitmapImage;
        _nativePreview.Visibility = Visibility.Hidden;
        _throbber.Visibility = Visibility.Hidden;
        }
      }

    private bool tryLoadImage( string filename )
      {
      try
        {
        var imageSource = new BitmapImage();
        imageSource.BeginInit();
        // OnLoad decodes the whole file during EndInit, so decode errors are thrown inside the try
        // and the file is not kept open afterwards.
        imageSource.CacheOption = BitmapCacheOption.OnLoad;
        imageSource.UriSource = new Uri(filename);
        imageSource.EndInit();
        _imgPreview.Source = imageSource;
        return true;
        }
      catch
        { // Not an image
        }
      // Reached on any exception; this icon stays as the visible fallback if the native previewer
      // later reports failure.
      _imgPreview.Source = ToolboxCommon.Utils.extractJumboIcon( filename );
      return false;  //Use Native Preview
      }


    private void onLoaded(object sender, RoutedEventArgs e)
      {
      UpdateLayout();
      }

    internal void processNativePreviewer(string previewFilename, bool result)
      {
      // A result for a file that is no longer the current Filename is ignored, so a late reply for
      // an earlier selection cannot replace the current preview.
      if (previewFilename == Filename)
        {
        _throbber.Visibility = Visibility.Hidden;
        _nativePreview.Visibility = result ? Visibility.Visible : Visibility.Hidden;
        _imgPreview.Visibility = result ? Visibility.Hidden : Visibility.Visible;
        }
      }


    }
  }
