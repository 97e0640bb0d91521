/*
 * Collects image files from a drop, a paste or a browse dialog, lists them, and runs a resize or
 * format-conversion batch over them. LoadAllFiles expands the given paths on a background task
 * into _allFiles and raises FilesLoaded, which starts a LoadImage worker. Each valid loaded bitmap
 * becomes a SingleImageItem in filesList, and once all are loaded a LoadSize worker estimates
 * output sizes so UpdateTotalSizes can show new against old totals. Any change to width, height,
 * target size, format or the aspect lock cancels a running Recalculation and starts a new one. The
 * Resize button cancels those workers and starts a Resize worker, and its completion, failure or
 * cancellation puts the panel back in the empty drop view. The static imageCount and _wasResized
 * are shared with the static notification helpers, and the _changingWidth/_changingHeight flags
 * stop the two dimension boxes from rewriting each other in a loop.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using ResizeImages.Properties;
using ResizeImages.UserControls;
using ToolboxCommon;
using ToolboxCommon.Notifications;
using ResizeImages;
using System.Threading.Tasks;

namespace ResizeImages
{
    /// <summary>
    /// Interaction logic for DropPanel.xaml
    /// </summary>
    public partial class DropPanel : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// The setter raises PropertyChanged under the name "PercentValue", not "Percent".
        /// </summary>
        private int percent;
        public int Percent
        {
            get { return percent; }
            set
            {
                percent = value;
                NotifyPropertyChange("PercentValue");
            }
        }

        /// <summary>
        /// Only an explicitly checked file-size radio gives FileSize; false or null IsChecked gives
        /// ImageSize.
        /// </summary>
        public ResizingMode resizingMode
        {
            get { return radioFileSize.IsChecked == true ? ResizingMode.FileSize : ResizingMode.ImageSize; }
        }

        /// <summary>
        /// Keyed by the exact string from Path.GetExtension with the default case-sensitive
        /// comparer, so ".JPG" and ".jpg" get separate entries.
        /// </summary>
        private Dictionary<string, ImageSource> _cachedFileExtIcons = new Dictionary<string, ImageSource>();
        private LoadImage _loadImageWorker;
        private LoadSize _loadSizeWorker;
        private Recalculation _recalculationWorker;

        /// <summary>
        /// Animation timer whose ticks go to timerTick; it runs while images load or sizes are
        /// recalculated and is stopped when the totals are shown.
        /// </summary>
        private LoadingDots _loadingDots;

        /// <summary>
        /// True from the moment a drop, paste or browse is accepted until all images have finished
        /// loading, so HasChildren reports content while items are still arriving.
        /// </summary>
        private bool _filesDropped;
        /// <summary>
        /// Set by ForceClose so that completion or cancellation callbacks from the resize worker no
        /// longer touch the UI.
        /// </summary>
        private bool _forceClose;

        /// <summary>
        /// Registered with default -1; the constructor sets it to 30000.
        /// </summary>
        public static readonly DependencyProperty MaxValueProperty =
           DependencyProperty.Register("MaxValue", typeof(long), typeof(DropPanel),
               new UIPropertyMetadata(-1L));

        public static readonly DependencyProperty TotalSizeProperty =
            DependencyProperty.Register("TotalSize", typeof(long), typeof(SingleImageItem),
                new UIPropertyMetadata(0L));

        /// <summary>
        /// Registered under the name "PercentValue" and backing the PercentValue property; during a
        /// resize it holds the formatted progress message.
        /// </summary>
        public static readonly DependencyProperty ProgressProperty =
            DependencyProperty.Register("PercentValue", typeof(string), typeof(DropPanel),
                new UIPropertyMetadata(string.Empty));

        /// <summary>
        /// Static count of listed images: incremented per added item, decremented in
        /// CloseFile_Click, and set to 0 by ClearResizeParameters and at the end of every batch.
        /// </summary>
        private static int imageCount = 0;
        /// <summary>
        /// Set by SetNewSizesOfBitmaps when width or height is nonzero; determineNotificationMsg
        /// reads it to choose the success message.
        /// </summary>
        private static bool _wasResized = false;
        public Resize _resizeWorker;
        /// <summary>
        /// Last path returned by the browse dialog, used as the dialog's start location next time;
        /// static, so all instances share it.
        /// </summary>
        private static string _prevPath = null;

        /// <summary>
        /// Re-entrancy guards: while one dimension handler writes the other box, its flag makes the
        /// other handler return at once, and ReCalculateResizeParameters sets both so its own
        /// writes skip the proportion logic.
        /// </summary>
        private bool _changingHeight = false;
        private bool _changingWidth = false;

        /// <summary>
        /// Choose which label timerTick animates: the image-count label while items are being
        /// added, the size label while sizes are recomputed.
        /// </summary>
        private bool _changeCounter = true;
        private bool _changeSizeDiff = true;

        public event Action NewFilesAdded;
        public event Action ReturnedToDropPanel, ShowProgress;
        public event Action FilesLoaded;
        /// <summary>
        /// Raised at the end of each dimension TextChanged handler, with true for width and false
        /// for height.
        /// </summary>
        private event Action<bool> WidthOrHeightChanged;

        /// <summary>
        /// Image paths expanded from the latest drop, paste or browse; LoadAllFiles replaces it,
        /// LoadImages hands it to the loader, and it is cleared once sizes are loaded.
        /// </summary>
        private List<string> _allFiles = new List<string>();
        public long MaxValue
        {
            get { return (long)GetValue(MaxValueProperty); }
            set
            {
                SetValue(MaxValueProperty, value);
            }
        }
        /// <summary>
        /// The timer is created before anything can start or stop it; the labels begin at zero
        /// values, and Resize stays disabled until a load completes with at least one valid image.
        /// </summary>
        public DropPanel()
        {
            InitializeComponent();
            StartNewTimerInstance();
            lblImgCount.Text = Pluralize.Format("imgCountDesc", imageCount);
            lblSizeDiff.Text = String.Format(Strings.sizeDesc, String.Format(Strings.sizeDiffDesc, 0, ToolboxCommon.Properties.Strings.kilobytes, 0, ToolboxCommon.Properties.Strings.kilobytes));
            LoadAspectRatioButton(_btnAspectRatio);
            MaxValue = 30000;
            _txtSize.Height = 32;
            FilesLoaded += DropPanel_OnFilesLoaded;
            WidthOrHeightChanged += DropPanel_OnWidthOrHeightChanged;
            PercentValue = String.Format(Strings.processingMsg, 0);
            _resize.IsEnabled = false;
            chkKeepImageMetadata.IsChecked = App.Prefs.KeepImageMetadata;
        }

        /// <summary>
        /// Extracts an icon only the first time an extension is seen; for example, dropping a.png
        /// and then b.png calls Utils.extractIcon once, and b.png reuses the cached entry.
        /// </summary>
        private ImageSource RetrieveCachedFileIcon(string filename)
        {
            string ext = Path.GetExtension(filename);
            if (!_cachedFileExtIcons.ContainsKey(ext))
                _cachedFileExtIcons.Add(ext, Utils.extractIcon(filename, true));

            return _cachedFileExtIcons[ext];
        }

        /// <summary>
        /// Each tick appends the current dots to the "calculating" text on whichever labels the two
        /// flags select.
        /// </summary>
        private void timerTick(string dots)
        {
            if (_changeSizeDiff)
                lblSizeDiff.Text = String.Format(Strings.sizeDesc, Strings.txtCalculatingSize + dots);
            if (_changeCounter)
                lblImgCount.Text = String.Format(Pluralize.Format("imgCountDesc", imageCount), Strings.txtCalculatingSize + dots);
        }
        /// <summary>
        /// Clears the guard of the opposite box, then recalculates; SetNewSizesOfBitmaps cancels
        /// any running worker again before creating its own.
        /// </summary>
        private void DropPanel_OnWidthOrHeightChanged(bool isWidth)
        {
            if (!isWidth)
                _changingWidth = false;
            else
                _changingHeight = false;

            if (_recalculationWorker != null)
                _recalculationWorker.Cancel();
            SetNewSizesOfBitmaps();
        }
        /// <summary>
        /// Marshals onto the application dispatcher so workers can call it. Totals above 1000 are
        /// divided by 1000 and labelled megabytes, others are labelled kilobytes; for example, old
        /// 2500 and new 800 show as 2.5 megabytes and 800 kilobytes.
        /// </summary>
        public void UpdateTotalSizes()
        {
            Application.Current.Dispatcher.BeginInvoke((Action)(() =>
            {
                _loadingDots.stop();
                double oldTotal = ResizeEngine.GetTotalBitmapsSize();
                double newTotal = ResizeEngine.GetTotalNewBitmapSize();
                lblSizeDiff.Text = String.Format(Strings.sizeDiffDesc, newTotal > 1000 ? newTotal / 1000 : newTotal,
                    newTotal > 1000 ? ToolboxCommon.Properties.Strings.megabytes : ToolboxCommon.Properties.Strings.kilobytes,
                    oldTotal > 1000 ? oldTotal / 1000 : oldTotal,
                    oldTotal > 1000 ? ToolboxCommon.Properties.Strings.megabytes : ToolboxCommon.Properties.Strings.kilobytes);
            }));
        }
        /// <summary>
        /// Raised from LoadAllFiles' background task, so the UI changes are queued to the
        /// dispatcher; LoadImages itself runs on the calling thread.
        /// </summary>
        private void DropPanel_OnFilesLoaded()
        {
            Dispatcher.BeginInvoke((Action)(() =>
            {
                _filesDropped = true;
                _resize.IsEnabled = false;
                EnableDisableControls(false);
            }), DispatcherPriority.Normal);

            _loadingDots.start();
            LoadImages();
        }
        private void StartNewTimerInstance()
        {
            _loadingDots = new LoadingDots();
            _loadingDots.OnTimerTicked += timerTick;
        }
        /// <summary>
        /// If every loaded bitmap is invalid (and there is at least one), only the short error
        /// notification is shown and Resize stays disabled. Otherwise Resize is enabled, the dots
        /// move to the size label, and a LoadSize worker starts with the target size from _txtSize
        /// (0 when it is not a number).
        /// </summary>
        private void Liw_OnAllImagesLoadCompleted()
        {
            Dispatcher.BeginInvoke((Action)(() =>
            {
                if (InputBitmaps.InvalidCount > 0 && InputBitmaps.Count == InputBitmaps.InvalidCount)
                {
                    showNotification(false);
                    return;
                }
                _filesDropped = false;
                _resize.IsEnabled = true;
                _changeCounter = false;
                _changeSizeDiff = true;
                lblImgCount.Text = Pluralize.Format("imgCountDesc", imageCount);
                int val;
                Int32.TryParse(_txtSize.Text, out val);
                _loadSizeWorker = new LoadSize(App.Prefs.ImgFormat, determineLoadTypeOnLoad(), resizingMode, App.Prefs.KeepImageMetadata, val);
                _loadSizeWorker.LoadSizeCompletedCallback += _loadSizeWorker_AllSizesLoadedCompleted;
                _loadSizeWorker.Start();

                if (filesList.Items.Count > 0)
                {
                    // Selecting the last item and then clearing the selection scrolls the list to
                    // the newest entry without leaving it selected.
                    filesList.SelectedIndex = filesList.Items.Count - 1;
                    filesList.ScrollIntoView(filesList.SelectedItem);
                    filesList.SelectedIndex = -1;
                    CheckIfMetaDataOptionShouldShow(App.Prefs.ImgFormat);
                }
            }), DispatcherPriority.Normal);
        }
        /// <summary>
        /// Runs after sizes are estimated: it restarts the dots, and the UpdateTotalSizes call
        /// queued just after stops them and writes the totals; clearing _allFiles makes the next
        /// drop start from an empty list.
        /// </summary>
        private void _loadSizeWorker_AllSizesLoadedCompleted()
        {
            Dispatcher.BeginInvoke((Action)(() =>
            {
                _loadingDots.start();
                filesList.Visibility = Visibility.Visible;
                EnableDisableControls(true);
                UpdateTotalSizes();
                _allFiles.Clear();
            }), DispatcherPriority.Normal);
        }
        /// <summary>
        /// The loader walks _allFiles; its per-image callback fills the list and its completion
        /// callback starts size estimation.
        /// </summary>
        public void LoadImages()
        {
            _loadImageWorker = new LoadImage(_allFiles);
            _loadImageWorker.Start();
            _loadImageWorker.OnImagedLoaded += Liw_OnImagedLoaded;
            _loadImageWorker.OnAllImagesLoadCompleted += Liw_OnAllImagesLoadCompleted;
        }

        /// <summary>
        /// Output in the original format uses LoadWithOriginal; any other chosen format uses
        /// LoadWithNewFormat.
        /// </summary>
        private LoadType determineLoadTypeOnLoad()
        {
            return App.Prefs.ImgFormat == ResizeImageFormat.Original
                ? LoadType.LoadWithOriginal
                : LoadType.LoadWithNewFormat;
        }

        /// <summary>
        ///  This is called once for each file dropped on the panel
        /// </summary>
        /// <param name="itemPath"></param>
        /// <param name="inputBitmap"></param>
        private void Liw_OnImagedLoaded(string itemPath, InputBitmap inputBitmap)
        {
            // Null or invalid bitmaps are skipped here, and GetSingleItemPanel returns null for a
            // path already shown, so duplicates add nothing. NewFilesAdded fires only when the
            // first item appears, and the running imageCount lets ReCalculateResizeParameters fill
            // the boxes when exactly one image is loaded.
            if (inputBitmap != null && inputBitmap.IsValid)
            {
                this.Dispatcher.BeginInvoke((Action)(() =>
                {
                    filesList.Visibility = Visibility.Visible;
                    SingleImageItem si = GetSingleItemPanel(itemPath);
                    if (si == null)
                        return;
                    filesList.Items.Add(si);
                    imageCount++;
                    _changeSizeDiff = _changeCounter = true;
                    
                    if(NewFilesAdded != null && filesList.Items.Count == 1)
                        NewFilesAdded();
                    
                    ReCalculateResizeParameters(inputBitmap, imageCount);
                }), DispatcherPriority.Normal);
            }
        }

        /// <summary>
        /// The flag is set before cancelling, so resize callbacks that arrive afterwards return
        /// early; the null-conditional calls skip workers that were never created.
        /// </summary>
        internal void ForceClose()
        {
            _forceClose = true;
            _loadImageWorker?.Cancel();
            _loadSizeWorker?.Cancel();
            _recalculationWorker?.Cancel();
            _resizeWorker?.Cancel();
        }

        /// <summary>
        /// Swaps the progress grid back for the Resize button and notifies listeners through
        /// ShowProgress.
        /// </summary>
        private void FinalizeProgress()
        {
            _progressResizeGrid.Visibility = System.Windows.Visibility.Hidden;
            _resize.Visibility = System.Windows.Visibility.Visible;
            
            if(ShowProgress != null)
                ShowProgress();
        }

        public long TotalSize
        {
            get { return (long)GetValue(TotalSizeProperty); }
            set { SetValue(TotalSizeProperty, value); }
        }
        public string PercentValue
        {
            get { return (string)GetValue(ProgressProperty); }
            set { SetValue(ProgressProperty, value); }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChange(string propertyName)
        {
            if(PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));

        }
        
        /// <summary>
        /// Returns null when ResizeEngine already shows this path, and marks the path before
        /// building the item so a second load of the same file is rejected. The remove button
        /// carries the item in CommandParameter so CloseFile_Click and Si_OnImageClosed can find
        /// it.
        /// </summary>
        public SingleImageItem GetSingleItemPanel(string file)
        {
            if (ResizeEngine.ImageAlreadyInUI(file))
                return null;

            ResizeEngine.MarkImageInUI(file);

            ImageSource cachedFileIcon = RetrieveCachedFileIcon(file);
            SingleImageItem iip = new SingleImageItem(file, cachedFileIcon);
            iip.removeFileBtn.CommandParameter = iip;
            iip.removeFileBtn.Click += new RoutedEventHandler(CloseFile_Click);
            iip.OnImageClosed += Si_OnImageClosed;
            iip.ItemPath = file;

            return iip;
        }

        /// <summary>
        /// The sender is cast to the remove Button whose CommandParameter is the item; the bitmap
        /// is dropped from the engine and the totals are refreshed, returning to the drop view once
        /// the list is empty.
        /// </summary>
        private void Si_OnImageClosed(object sender)
        {
            _changeSizeDiff = true;
            _changeCounter = false;
            ResizeEngine.RemoveInputBitmap((((SingleImageItem)((Button)sender).CommandParameter)).ItemPath);
            UpdateTotalSizes();

            if (filesList.Items.Count == 0)
            {
                showDropPanel();
                ReturnedToDropPanel();
            }
        }

        /// <summary>
        /// Removes the item and its bitmap. An empty list resets the fields and returns to the drop
        /// view; when exactly one item remains, recalculating with fileCount 1 fills the boxes with
        /// its dimensions. For example, with 2 items, removing one sets imageCount from 2 to 1 and
        /// shows the remaining image's size.
        /// </summary>
        private void CloseFile_Click(object sender, RoutedEventArgs e)
        {
            Button btn = (Button)sender;
            SingleImageItem si = (SingleImageItem) btn.CommandParameter;
            filesList.Items.Remove((SingleImageItem)btn.CommandParameter);
            ResizeEngine.RemoveInputBitmap(si.ItemPath);

            if (filesList.Items.Count == 0)
            {
                filesList.Visibility = System.Windows.Visibility.Hidden;
                dropFileCanvasGrid.Visibility = System.Windows.Visibility.Visible;
                ClearResizeParameters();

                showDropPanel();
                if (ReturnedToDropPanel != null)
                    ReturnedToDropPanel();
                return;
            }

            if (filesList.Items.Count == 1)
            {
                SingleImageItem item = filesList.Items[0] as SingleImageItem;
                if (item != null)
                {
                    var ib = ResizeEngine.GetInputBitmap(item.ItemPath);
                    ReCalculateResizeParameters(ib, 1);
                }
            }
            lblImgCount.Text = lblImgCount.Text = Pluralize.Format("imgCountDesc", imageCount = imageCount - 1);
            CheckIfMetaDataOptionShouldShow(App.Prefs.ImgFormat);
        }
        /// <summary>
        /// Returns to the drop view before clearing the list, bitmaps and fields; MinWidth and
        /// MinHeight are reset to 0.
        /// </summary>
        private void clearAll_Click(object sender, RoutedEventArgs e)
        {
            showDropPanel();
            MinWidth = 0;
            MinHeight = 0;
            if (ReturnedToDropPanel != null)
                ReturnedToDropPanel();
            
            filesList.Items.Clear();
            _loadingDots.stop();
            ResizeEngine.RemoveAllInputBitmaps();
            filesList.Visibility = Visibility.Hidden;
            dropFileCanvasGrid.Visibility = System.Windows.Visibility.Visible;
            ClearResizeParameters();
        }

        /// <summary>
        /// Sets both guards so the writes below don't trigger the proportion logic in the
        /// TextChanged handlers, and finally clears them even if an exception is only logged. With
        /// one image its dimensions are written, and -1 leaves a box unchanged; with only height or
        /// only width filled, the empty box gets a watermark that depends on PreserveProportions;
        /// otherwise both boxes are cleared, which includes several images with both boxes filled.
        /// </summary>
        public void ReCalculateResizeParameters(InputBitmap inputBitmap, int fileCount)
        {
            try
            {
                _changingHeight = _changingWidth = true;
                if (fileCount == 1 && ResizeEngine.BitmapCount() == 1)
                {
                    int width, height;
                    ResizeEngine.LoadWidthAndHeightFromImage(inputBitmap, out width, out height);
                    if (width != -1)
                        _txtWidth.Text = width.ToString();
                    if (height != -1)
                        _txtHeight.Text = height.ToString();
                }
                else if (!String.IsNullOrEmpty(_txtHeight.Text) && String.IsNullOrEmpty(_txtWidth.Text))
                {
                    CustomProperties.SetWatermarkText(_txtWidth, App.Prefs.PreserveProportions ? Strings.scaleProp : Strings.originalValues);
                }
                else if (!String.IsNullOrEmpty(_txtWidth.Text) && String.IsNullOrEmpty(_txtHeight.Text))
                {
                    CustomProperties.SetWatermarkText(_txtHeight, App.Prefs.PreserveProportions ? Strings.scaleProp : Strings.originalValues);
                }
                else
                {
                    CustomProperties.SetWatermarkText(_txtHeight, Strings.originalValues);
                    _txtHeight.Text = _txtWidth.Text = String.Empty;
                }
            }
            catch (Exception x)
            {
                Logging.PTLog("An error occurred when recalculating proportions - " + x.Message);
            }
            finally
            {
                _changingHeight = _changingWidth = false;
            }
        }

        /// <summary>
        /// Resets both dimension boxes, imageCount and the size label to their zero state.
        /// </summary>
        private void ClearResizeParameters()
        {
            _txtHeight.Text = _txtWidth.Text = String.Empty;
            lblImgCount.Text = Pluralize.Format("imgCountDesc", imageCount = 0);
            lblSizeDiff.Text = String.Format(Strings.sizeDesc, String.Format(Strings.sizeDiffDesc, 0, ToolboxCommon.Properties.Strings.kilobytes, 0, ToolboxCommon.Properties.Strings.kilobytes));
        }

        /// <summary>
        /// BIF_BROWSEINCLUDEFILES is the shell browse flag that lets the dialog return files as
        /// well as folders. A null result, such as a cancelled dialog, keeps the previous start
        /// path.
        /// </summary>
        internal static string chooseItem()
        {
            const uint BIF_BROWSEINCLUDEFILES = 0x4000;

            string folderPath = Win32Api.browseForFolder(_prevPath, ToolboxCommon.Properties.Strings.selectionTitle, App.wnd, BIF_BROWSEINCLUDEFILES);
            if (folderPath != null)
                _prevPath = folderPath;
            return folderPath;
        }

        /// <summary>
        /// LoadAllFiles returns at its first await, so the selection and scroll here use the items
        /// that were already listed.
        /// </summary>
        private void onAddImageClick(object sender, RoutedEventArgs e)
        {
            selectFileFromDlg();
            filesList.SelectedIndex = filesList.Items.Count - 1;
            var selectedItem = filesList.SelectedItem;
            filesList.ScrollIntoView(selectedItem);
        }

        private void AddSingleItemsFromFolder(string folder)
        {
            LoadAllFiles(null, new[] { folder });
        }
        /// <summary>
        /// Returns true once a non-empty path is handed to LoadAllFiles; loading then goes on
        /// asynchronously.
        /// </summary>
        private bool selectFileFromDlg()
        {
            string folderPath = chooseItem();
            if (!string.IsNullOrEmpty(folderPath))
            {
                _filesDropped = true;
                AddSingleItemsFromFolder(folderPath);
                return true;
            }
            return false;
        }

        private void dropFileCanvasButtonClick()
        {
            selectFileFromDlg();
        }
        /// <summary>
        ///  Use this for the initial drop panel where the image is shown. Will hide all options
        /// </summary>
        public void showDropPanel()
        {
            // AllowDrop stays true in both views, so files can be dropped on the empty canvas or
            // onto an existing list.
            AllowDrop = true;
            dropFileCanvasGrid.Visibility = System.Windows.Visibility.Visible;
            dropFileCanvas.Visibility = System.Windows.Visibility.Visible;
            dropFileCanvasGrid.Visibility = System.Windows.Visibility.Visible;
            _progressResizeGrid.Visibility = System.Windows.Visibility.Hidden;

            filesList.Visibility = Visibility.Hidden;
            _resizeOptionsGrid.Visibility = Visibility.Hidden;
            FilesPanel.Visibility = Visibility.Hidden;
            separatorResize.Visibility = Visibility.Hidden;
            lblImgCount.Visibility = Visibility.Hidden;
            lblSizeDiff.Visibility = Visibility.Hidden;
            _resize.Visibility = Visibility.Hidden;
            footerSeparator.Visibility = Visibility.Hidden;
            footer.Visibility = Visibility.Hidden;
        }
        /// <summary>
        /// Use this when we need to show options on top of the file list
        /// </summary>
        public void showDropListAndSettings()
        {
            // Shows the list, options, labels, Resize button and footer, and hides the progress
            // grid and drop canvas.
            AllowDrop = true;
            filesList.Visibility = Visibility.Visible;
            _resizeOptionsGrid.Visibility = Visibility.Visible;
            FilesPanel.Visibility = Visibility.Visible;
            separatorResize.Visibility = Visibility.Visible;
            lblImgCount.Visibility = Visibility.Visible;
            lblSizeDiff.Visibility = Visibility.Visible;
            _resize.Visibility = Visibility.Visible;
            footerSeparator.Visibility = Visibility.Visible;
            footer.Visibility = Visibility.Visible;
            _progressResizeGrid.Visibility = System.Windows.Visibility.Hidden;
            dropFileCanvasGrid.Visibility = System.Windows.Visibility.Hidden;
        }

        /// <summary>
        /// Only the progress grid and Resize button change; the list and options stay as they were.
        /// </summary>
        public void showProgressPanel()
        {
            _progressResizeGrid.Visibility = System.Windows.Visibility.Visible;
            _resize.Visibility = System.Windows.Visibility.Hidden;
        }
        /// <summary>
        /// When the drop carried no file paths or failed, the controls are re-enabled; the drag
        /// animation stops in either case.
        /// </summary>
        internal void dropAction(object sender, DragEventArgs e)
        {
            if (!UserControl_PreviewDrop(sender, e))
                EnableDisableControls(true);

            dropFileCanvas.stopDragAnimation();
        }

        /// <summary>
        /// True while a load is pending (_filesDropped) or any item is listed.
        /// </summary>
        public bool HasChildren()
        {
            return _filesDropped || filesList.Items.Count > 0;
        }

        #region event handlers

        /// <summary>
        /// Enter opens the combo box drop-down.
        /// </summary>
        private void combobox_KeyDown(object sender, KeyEventArgs e)
        {
            ComboBox cb = sender as ComboBox;
            if (e.Key == Key.Enter)
            {
                cb.IsDropDownOpen = true;
            }
        }
        /// <summary>
        /// this is the main method for calculating the counter bar
        /// </summary>
        public void SetNewSizesOfBitmaps()
        {
            // Does nothing when the timer does not exist yet; with no bitmaps it starts the dots
            // and returns. Boxes that are not numbers parse to 0 and go to the worker as 0.
            // _wasResized becomes true when either dimension is nonzero; for example, width "800"
            // with an empty height sets it to true.
            if (_loadingDots == null)
                return;
            if (!_loadingDots.IsEnabled)
                _loadingDots.start();
            if (InputBitmaps.Count == 0)
                return;
            if (_recalculationWorker != null)
                _recalculationWorker.Cancel();

			// The size label animates while the recalculation runs.
			_changeSizeDiff = true;
			_changeCounter = false;
            int width, height;
            Int32.TryParse(_txtWidth.Text, out width);
            Int32.TryParse(_txtHeight.Text, out height);
            int val;
            Int32.TryParse(_txtSize.Text, out val);
            ResizeImageFormat format = App.Prefs.ImgFormat;
            bool preserveProportions = App.Prefs.PreserveProportions;
            _recalculationWorker = new Recalculation(format, preserveProportions, height, width, GetSizeInKB(), App.Prefs.KeepImageMetadata, resizingMode);
            _recalculationWorker.OnRecalculatedImage += RecalcInputBitmap_OnRecalculatedImage;
            _recalculationWorker.OnRecalculationComplete += RecalcInputBitmap_OnRecalculationComplete;
            _recalculationWorker.Start();
            _wasResized = (width != 0 || height != 0);
        }

        /// <summary>
        /// Keeps the size label animating while images are recalculated.
        /// </summary>
        private void RecalcInputBitmap_OnRecalculatedImage()
        {
            _changeSizeDiff = true;
            _changeCounter = false;
        }

        /// <summary>
        /// Clearing the field means later cancels do not touch a finished worker; then the dots
        /// stop and the totals are refreshed.
        /// </summary>
        private void RecalcInputBitmap_OnRecalculationComplete()
        {
            _recalculationWorker = null;
            _loadingDots.stop();
            UpdateTotalSizes();
        }
        /// <summary>
        /// Flips the stored preference, repaints the button, recalculates, and then resets the
        /// watermark of whichever dimension box is empty to match the new lock state.
        /// </summary>
        private void AspectRatio_Click(object sender, RoutedEventArgs e)
        {
            bool r = App.Prefs.PreserveProportions;
            App.Prefs.PreserveProportions = !r;
            LoadAspectRatioButton(sender as Button);

            SetNewSizesOfBitmaps();

            if (String.IsNullOrEmpty(_txtWidth.Text))
            {
                if (String.IsNullOrEmpty(_txtHeight.Text))
                {
                    CustomProperties.SetWatermarkText(_txtWidth, Strings.originalValues);
                }
                else
                {
                    CustomProperties.SetWatermarkText(_txtWidth, App.Prefs.PreserveProportions ? Strings.scaleProp : Strings.originalValues);
                }
            }
            else if (String.IsNullOrEmpty(_txtHeight.Text))
            {
                if (String.IsNullOrEmpty(_txtWidth.Text))
                {
                    CustomProperties.SetWatermarkText(_txtHeight, Strings.originalValues);
                }
                else
                {
                    CustomProperties.SetWatermarkText(_txtHeight, App.Prefs.PreserveProportions ? Strings.scaleProp : Strings.originalValues);
                }
            }
        }

        /// <summary>
        /// Locked shows the lock image on a blue background; unlocked clears the image and uses a
        /// transparent background with a monochrome border.
        /// </summary>
        private void LoadAspectRatioButton(Button b)
        {
            if (App.Prefs.PreserveProportions)
            {
                BitmapImage locked = new BitmapImage();
                locked.BeginInit();
                locked.UriSource = new Uri("pack://application:,,,/ResizeImages;component/Images/lock_icon.ico");
                b.Background = Theme.Current.ButtonBlueNormalBackground;
                locked.EndInit();
                _lockImage.Source = locked;
            }
            else
            {
                b.Background = Brushes.Transparent;
                b.BorderBrush = Theme.Current.ButtonMonochromeBottomBorder;
                _lockImage.Source = null;
            }
        }
        #endregion eventhandlers
        #region PasteFile

        /// <summary>
        /// Use a new thread to load the files and folders
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// <returns></returns>
        private bool UserControl_PreviewDrop(object sender, DragEventArgs e)
        {
            // Returns true as soon as file paths are handed off, before they load; non-file data
            // or any exception returns false, which makes dropAction re-enable the controls.
            try
            {
                if (e.Data.GetDataPresent(DataFormats.FileDrop))
                {
                    string[] fileDropArray = (string[])e.Data.GetData(DataFormats.FileDrop);
                    
                    LoadAllFiles(sender, fileDropArray);
                    return true;
                }
                else
                {
                    return false;
                }

            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Controls are disabled first; the folder expansion runs on the thread pool and replaces
        /// _allFiles. A non-empty result raises FilesLoaded on that background thread, whose
        /// handler queues its UI work; an empty result only re-enables the controls.
        /// </summary>
        private async void LoadAllFiles(object sender, string[] intialFiles)
        {
            EnableDisableControls(false);
            var format = App.Prefs.ImgFormat;
            await Task.Run(()=>
            {
                _allFiles = ResizeHelper.ExtractImagesFromFolderRecursively(intialFiles.ToList<string>());

                if(_allFiles.Count > 0)
                {
                    if(FilesLoaded != null)
                        FilesLoaded();
                    return;
                }
                else
                {
                    EnableDisableControls(true);
                }
            });
        }

        /// <summary>
        /// Goes through Dispatcher.BeginInvoke so background threads can call it.
        /// </summary>
        private void EnableDisableControls(bool isEnabled)
        {
            Dispatcher.BeginInvoke((Action)(() =>
            {
                clearAllBtn.IsEnabled = isEnabled;
                _btnAspectRatio.IsEnabled = isEnabled;
            }));
        }

        /// <summary>
        /// Only file-drop clipboard data is used; a null path array re-enables the controls and
        /// stops.
        /// </summary>
        public void DoPaste()
        {
            if (Clipboard.ContainsData(DataFormats.FileDrop))
            {
                string[] fileDropArray = (string[])Clipboard.GetData(DataFormats.FileDrop);

                if (fileDropArray == null)
                {
                    EnableDisableControls(true);
                    return;
                }
                _filesDropped = true;
                LoadAllFiles(null, fileDropArray);
            }
        }
        #endregion pastefile

        /// <summary>
        /// Rejects any input containing a non-digit; for example "12" passes, while "1a" or "-" is
        /// blocked.
        /// </summary>
        private void _txtHeight_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            var regex = new System.Text.RegularExpressions.Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        /// <summary>
        /// True from the Resize click until the batch completes, fails or is cancelled.
        /// </summary>
        public bool IsResizeInProgress { get; private set; }
        /// <summary>
        /// Shows progress and cancels the load, size and recalculation workers first, then builds
        /// the batch on the dispatcher from the current box values (0 when not numeric). It logs
        /// the start event and wires the worker; progress values below 0 are shown as 0.
        /// </summary>
        private void _resize_Click(object sender, RoutedEventArgs e)
        {
            IsResizeInProgress = true;
            showProgressPanel();
            _loadImageWorker?.Cancel();
            _loadSizeWorker?.Cancel();
            _recalculationWorker?.Cancel();

            Utils.execInDispatcher(() =>
            {
                int width, height;
                Int32.TryParse(_txtWidth.Text, out width);
                Int32.TryParse(_txtHeight.Text, out height);

                string actionOp = CEP.ACTION_START;
                var actionData = new CEPDictionary() { { "ImageFormat", GetCEPFormatDescription() },
                                                       { "ImageCount", ResizeEngine.BitmapCount() },
                                                       { "TotalPreviousSize", ResizeEngine.GetTotalBitmapsSize() },
                                                       { "ResizeMode", resizingMode} };

                CEP.log(actionOp, actionData, null);

                _resizeWorker = new Resize(App.Prefs.PreserveProportions, App.Prefs.ImgFormat, width, height, App.Prefs.KeepImageMetadata, resizingMode, GetSizeInKB());
                _resizeWorker.OnConversionCancelled += Rw_OnConversionCancelled;
                _resizeWorker.OnConversionFailed += _resizeWorker_OnConversionFailed;
                _resizeWorker.ResizeCompleted += Rw_OnConversionCompleted;
                _resizeWorker.OnConversionProgress += p => Utils.execInDispatcher(() => PercentValue = String.Format(Strings.processingMsg, Math.Max(0, p)));
                // A new batch goes into a new folder; reset before the worker asks for it.
                ResizeEngine.ResetCurrentConvertFolder();
                _resizeWorker.Start();
            });
        }

        /// <summary>
        /// KB input is used as typed; any other measure is multiplied by 1000, so "2" becomes 2000,
        /// and text that is not a number gives 0.
        /// </summary>
        private int GetSizeInKB()
        {
            int snapSize;
            Int32.TryParse(_txtSize.Text, out snapSize);
			snapSize = App.Prefs.ResizeMeasurement == ResizeMeasure.KB? snapSize: snapSize * 1000;

			return snapSize;
        }

        /// <summary>
        /// Returns to the drop view, shows the failure notification (fullNotif with the default
        /// fileCount -1), and clears the list and count.
        /// </summary>
        private void _resizeWorker_OnConversionFailed()
        {
            Utils.execInDispatcher(() =>
            {
                IsResizeInProgress = false;
                showDropPanel();
                if (ReturnedToDropPanel != null)
                    ReturnedToDropPanel();

                showNotification(true);

                FinalizeProgress();
                filesList.Items.Clear();
                imageCount = 0;
            });
        }

        /// <summary>
        /// Ignored after ForceClose. When the output folder holds exactly one file, it is copied
        /// under a non-clashing name into the user's output folder, the temporary folder is
        /// deleted, and the notification and Explorer point at the copy. With several outputs they
        /// point at the first file in the converted folder.
        /// </summary>
        private void Rw_OnConversionCompleted()
        {
            if (_forceClose)
                return;

            Utils.execInDispatcher(() =>
            {
                IsResizeInProgress = false;
                showDropPanel();
                if (ReturnedToDropPanel != null)
                    ReturnedToDropPanel();

                var directory = new DirectoryInfo(ResizeEngine.GetConvertedImagesFolder());                
                var fileInfo = directory.EnumerateFiles().FirstOrDefault();
                var filepath = fileInfo.FullName;

                if (directory.EnumerateFiles().Count() == 1)
                {
                    string folderPath = App.FolderPrefs.getFolderPath(FolderCheckAction.CheckSilent);
                    string filename = fileInfo.Name;
                    filepath = FileUtils.createNonDuplicatedFilename(folderPath, filename);
                    File.Copy(fileInfo.FullName, filepath, true);

                    FileUtils.safeDelete(directory.FullName, true, true);
                }

                showNotification(true, imageCount, filepath);
                Utils.showFileInExplorer(filepath);

	            FinalizeProgress();
                filesList.Items.Clear();
                imageCount = 0;
            });
        }

        /// <summary>
        /// Ignored after ForceClose; otherwise it does the same view and list reset as completion,
        /// without a notification.
        /// </summary>
        private void Rw_OnConversionCancelled()
        {
            if (_forceClose)
                return;
            Utils.execInDispatcher(() =>
            {
                IsResizeInProgress = false;
                showDropPanel();
                if (ReturnedToDropPanel != null)
                    ReturnedToDropPanel();
                FinalizeProgress();
                filesList.Items.Clear();
                imageCount = 0;
            });
        }

		/// <summary>
		/// Any value not listed, as well as Original, is reported as "Original".
		/// </summary>
		public string GetCEPFormatDescription()
		{
			switch (App.Prefs.ImgFormat)
			{
				case ResizeImageFormat.PNG:
					return "PNG";
				case ResizeImageFormat.JPEG:
					return "JPG";
				case ResizeImageFormat.TIFF:
					return "TIFF";
				default:
				case ResizeImageFormat.Original:
					return "Original";
			}
		}

		/// <summary>
		/// With fullNotif false only the generic processing error text is set, as used when every
		/// dropped image is invalid. With fullNotif true, a fileCount of 0 or more builds the
		/// success message with an open-in-folder action when a file is known, while the default -1
		/// builds the failure message.
		/// </summary>
		public static void showNotification(bool fullNotif, int fileCount = -1, string file = null)
        {
            var notif = new Notification(Strings.toolName, "pack://application:,,,/Images/appIcon.ico");

            if (fullNotif)
            {
                notif.OtherButtonTitle = ToolboxCommon.Properties.Strings.close;
                if (fileCount >= 0)
                {
                    notif.Title = determineNotificationMsg(fileCount);
                    notif.Subtitle = ToolboxCommon.Properties.Strings.showItemExplorer;
                    // The file shown is the one left once the single result has been moved out.
                    file = file ?? getConvertedFile();
                    if(file != null)
                    {
                        notif.ButtonAction = new OpenInFolderAction(file);
                        notif.ActionButtonTitle = Strings.show;
                    }
                }
                else
                {
                    notif.Title = Strings.titleResizeFailed;
                    notif.Subtitle = Strings.imagesFailedDesc;
                }
            }
            else
                notif.InformativeText = Strings.errImageProcess;

            notif.show();
        }

        /// <summary>
        /// A resize to a new format gives the combined message, a resize keeping the original
        /// format gives the resized message, and no resize gives the converted message; fileCount
        /// fills the placeholder.
        /// </summary>
        private static string determineNotificationMsg(int fileCount)
        {
            if (_wasResized && App.Prefs.ImgFormat != ResizeImageFormat.Original)
            {
                return string.Format(Strings.convertedResizedNotif, fileCount);
            }
            else if (_wasResized)
            {
                return string.Format(Strings.resizedNotif, fileCount);
            }
            else
            {
                return string.Format(Strings.convertedNotif, fileCount);
            }
        }

        /// <summary>
        /// Returns null when the converted folder is empty or reading it throws, which is logged.
        /// </summary>
        private static string getConvertedFile()
        {
            try
            {
                var directory = new DirectoryInfo(ResizeEngine.GetConvertedImagesFolder());
                return directory.EnumerateFiles().FirstOrDefault()?.FullName;
            }
            catch(Exception x)
            {
                Logging.PTLog("Failed to get converted File: ", x);
                return null;
            }
        }

        /// <summary>
        /// Unlike the completion handlers, this also removes all input bitmaps from the engine.
        /// </summary>
        private void closeConversionBtn_Click(object sender, RoutedEventArgs e)
        {
            IsResizeInProgress = false;
            _resizeWorker.Cancel();
            showDropPanel();
            if (ReturnedToDropPanel != null)
                ReturnedToDropPanel();

            FinalizeProgress();
            ResizeEngine.RemoveAllInputBitmaps();
            filesList.Items.Clear();
            imageCount = 0;
        }

        /// <summary>
        /// Re-checks whether metadata can be kept for the chosen format, then recalculates sizes.
        /// </summary>
        private void cmbImageFormat_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            CheckIfMetaDataOptionShouldShow(App.Prefs.ImgFormat);
            SetNewSizesOfBitmaps();
        }

        /// <summary>
        /// Original always allows metadata; any other format allows it only when no listed file's
        /// format differs from the target, which includes an empty list. For example, target PNG
        /// with a.png and b.jpg listed gives false.
        /// </summary>
        internal bool canUseMetadata(ResizeImageFormat fileFormat)
        {
            if (fileFormat == ResizeImageFormat.Original)
                return true;

            // make sure that all files are of the same type as the format
            return filesList.Items.OfType<SingleImageItem>().FirstOrDefault(si => ResizeEngine.getImageFormatFromFilename(si.ItemPath) != fileFormat) == null;
        }

        /// <summary>
        /// IsEnabled is set before IsChecked, so when the box is disabled and unchecked the change
        /// handler sees it disabled and leaves the stored preference unchanged.
        /// </summary>
        public void CheckIfMetaDataOptionShouldShow(ResizeImageFormat fileFormat)
        {
            if(chkKeepImageMetadata != null)
            {
                chkKeepImageMetadata.IsEnabled = canUseMetadata(fileFormat);
                if (chkKeepImageMetadata.IsEnabled == false)
                {
                    chkKeepImageMetadata.IsChecked = false;
                }
                else
                {
                    chkKeepImageMetadata.IsChecked = App.Prefs.KeepImageMetadata;
                }
            }
        }

        /// <summary>
        /// Enter or Space toggles the check box.
        /// </summary>
        private void checkbox_KeyDown(object sender, KeyEventArgs e)
        {
            var checkbox = sender as CheckBox;
            if (e.Key == Key.Enter || e.Key == Key.Space)
            {
                checkbox.IsChecked = !checkbox.IsChecked;
            }
        }
        /// <summary>
        /// Each element is null-checked so the handler can run before those fields are assigned;
        /// SetNewSizesOfBitmaps likewise returns early while the timer does not exist yet.
        /// </summary>
        private void radioImageSize_Checked(object sender, RoutedEventArgs e)
        {
            if (WidthHeightPanel != null)
                WidthHeightPanel.Visibility = Visibility.Visible;

            if (lblHeight != null && lblWidth != null)
            {
                lblHeight.Visibility = lblWidth.Visibility = Visibility.Visible;
            }

            if (_txtHeight != null && _txtWidth != null)
            {
                _txtHeight.Visibility = _txtWidth.Visibility = Visibility.Visible;
            }

            if (lblFileSize != null && _txtSize != null)
            {
                lblFileSize.Visibility = _txtSize.Visibility = Visibility.Hidden;
            }
            if (cmbResizeMeasure != null)
                cmbResizeMeasure.Visibility = Visibility.Hidden;

            SetNewSizesOfBitmaps();
        }
        /// <summary>
        /// Swaps the dimension inputs for the file-size input and measure selector, then
        /// recalculates only if a size is already entered.
        /// </summary>
        private void radioFileSize_Checked(object sender, RoutedEventArgs e)
        {
            WidthHeightPanel.Visibility = Visibility.Hidden;

            lblWidth.Visibility = lblHeight.Visibility = Visibility.Hidden;

            _txtHeight.Visibility = _txtWidth.Visibility = Visibility.Hidden;
                
            lblFileSize.Visibility = _txtSize.Visibility = Visibility.Visible;
            cmbResizeMeasure.Visibility = Visibility.Visible;

            recalculateSizes();
        }

        /// <summary>
        /// A new measure changes the KB value from GetSizeInKB, so sizes are recalculated.
        /// </summary>
        private void cmbResizeMeasure_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            recalculateSizes();
        }

        /// <summary>
        /// Recalculates only for a positive size; empty, "0" or text that is not a number does
        /// nothing.
        /// </summary>
        private void recalculateSizes()
        {
            int fileSize;
            Int32.TryParse(_txtSize.Text, out fileSize);
            if (fileSize > 0)
                SetNewSizesOfBitmaps();
        }

        /// <summary>
        /// The preference is written only while the box is enabled, so an unchecked state forced by
        /// format rules is never stored.
        /// </summary>
        private void chkKeepImageMetadataCheckedChanged(object sender, RoutedEventArgs e)
        {
            if (chkKeepImageMetadata.IsEnabled)
            {
                App.Prefs.KeepImageMetadata = chkKeepImageMetadata.IsChecked == true;
            }
        }

        #region height / width changed
        /// <summary>
        /// Returns while the height handler is writing this box. With the lock on and one image,
        /// the height is computed from the new width, and emptying the width clears both; with
        /// several images, the height is cleared and its watermark shows whether it will scale.
        /// Writing _txtHeight while _changingWidth is set makes the height handler return at once.
        /// </summary>
        private void _txtWidth_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (_changingHeight) return;
            if (App.Prefs.PreserveProportions)
            {
                _changingWidth = true;
                if (filesList.Items.Count == 1)
                {
                    SingleImageItem si = filesList.Items[0] as SingleImageItem;
                    si.Style = (Style)FindResource("ListItemStyle");
                    int width = 0;
                    if (!String.IsNullOrEmpty(_txtWidth.Text))
                    {
                        if (Int32.TryParse(_txtWidth.Text, out width))
                        {
                            int height = ResizeEngine.CalculateAspectRatioWidthHeight(si.ItemPath, width, 0);
                            _txtHeight.Text = height.ToString();
                        }
                    }
                    else
                    {
                        _txtHeight.Text = _txtWidth.Text = String.Empty;
                    }
                }
                else
                {
                    _txtHeight.Text = String.Empty;
                    if (String.IsNullOrEmpty(_txtWidth.Text))
                    {
                        CustomProperties.SetWatermarkText(_txtHeight, Strings.originalValues);
                    }
                    else
                    {
                        CustomProperties.SetWatermarkText(_txtHeight, Strings.scaleProp);
                    }
                }
            }
            if (WidthOrHeightChanged != null)
                WidthOrHeightChanged(true);

            _changingWidth = false;
        }
        /// <summary>
        /// Mirror of the width handler: with the lock on and one image, the width is computed from
        /// the new height; with several images, the width is cleared and gets a watermark. It then
        /// raises WidthOrHeightChanged(false).
        /// </summary>
        private void _txtHeight_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (_changingWidth) return;
            if (App.Prefs.PreserveProportions)
            {
                _changingHeight = true;
                if (filesList.Items.Count == 1)
                {
                    SingleImageItem si = filesList.Items[0] as SingleImageItem;
                    int height = 0;
                    if (!String.IsNullOrEmpty(_txtHeight.Text))
                    {
                        if (Int32.TryParse(_txtHeight.Text, out height))
                        {
                            int width = ResizeEngine.CalculateAspectRatioWidthHeight(si.ItemPath, 0, height);
                            _txtWidth.Text = width.ToString();
                        }
                    }
                    else
                    {
                        _txtHeight.Text = _txtWidth.Text = String.Empty;
                    }
                }
                else
                {
                    _txtWidth.Text = String.Empty;
                    if (String.IsNullOrEmpty(_txtHeight.Text))
                    {
                        CustomProperties.SetWatermarkText(_txtWidth, Strings.originalValues);
                    }
                    else
                    {
                        CustomProperties.SetWatermarkText(_txtWidth, Strings.scaleProp);
                    }
                }
            }

            if (WidthOrHeightChanged != null)
                WidthOrHeightChanged(false);
            _changingHeight = false;
        }
        #endregion andedit

        /// <summary>
        /// Each edit of the target size recalculates, but only when the value is positive.
        /// </summary>
        private void _txtSize_TextChanged(object sender, TextChangedEventArgs e)
        {
            recalculateSizes();
        }
    }

}
