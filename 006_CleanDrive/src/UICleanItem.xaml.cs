using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using CleanDriveCommon;
using ToolboxCommon;

namespace CleanDrive
{
    /// <summary>
    /// One category row: its checkbox, colour, name, size and the button that lists its files.
    /// </summary>
    public partial class UICleanItem : UserControl
    {
        readonly CleanerBase _cleaner;
        readonly Brush _brush, _hoverBrush;
        long _size;
        bool _blackDisabled;

        public event Action<CleanItemsType> CheckedChanged;

        public UICleanItem(string name, string tooltip, CleanerBase cleaner, Brush brush, Brush hover, bool needElevation, int index, bool checkVisibility)
        {
            InitializeComponent();
            _cleaner = cleaner;
            _brush = brush;
            _hoverBrush = hover;
            NeedElevation = needElevation;
            Index = index;
            txtName.Text = name;
            ToolTip = tooltip;
            colorMark.Background = brush;
            btnFiles.ToolTip = Properties.Strings.showFiles;
            // A category marked so shows its checkbox only once its folders are found.
            CheckboxVisibility = checkVisibility ? Visibility.Hidden : Visibility.Visible;
            CheckEnabled = false;
            _cleaner.CalculationStarted += () => btnFiles.IsEnabled = true;
            _cleaner.CalculationProgress += () => Utils.execInDispatcher(() => Size = _cleaner.RemainedSize);
        }

        public bool NeedElevation { get; }
        public int Index { get; }

        /// <summary>
        /// A category that needs elevation stays disabled.
        /// </summary>
        public bool CheckEnabled
        {
            get { return chkItem.IsEnabled; }
            set { chkItem.IsEnabled = value && !NeedElevation; updateForeground(); }
        }

        public bool? IsChecked
        {
            get { return chkItem.IsChecked; }
            set { chkItem.IsChecked = value; }
        }

        public Visibility CheckboxVisibility
        {
            get { return chkItem.Visibility; }
            set { chkItem.Visibility = value; }
        }

        /// <summary>
        /// -1 while the category is being cleaned.
        /// </summary>
        public long Size
        {
            get { return _size; }
            set
            {
                _size = value;
                txtSize.Text = value < 0 ? "…" : UICleanLogic.getTextForSize(value);
            }
        }

        /// <summary>
        /// While sizes are calculated the disabled row keeps its normal text colour.
        /// </summary>
        public void setBlackDisabledForeground(bool black)
        {
            _blackDisabled = black;
            updateForeground();
        }

        void updateForeground()
        {
            txtName.Opacity = txtSize.Opacity = chkItem.IsEnabled || _blackDisabled ? 1.0 : 0.5;
        }

        /// <summary>
        /// Shows the measured size; an empty category cannot be chosen.
        /// </summary>
        public void updateControlsOnZeroSize()
        {
            Size = _cleaner.RemainedSize;
            if (Size == 0)
            {
                IsChecked = false;
                CheckEnabled = false;
            }
        }

        public void DisableHighlightButton()
        {
            btnFiles.IsEnabled = false;
        }

        private void chkItem_Changed(object sender, RoutedEventArgs e)
        {
            CheckedChanged?.Invoke(_cleaner.ItemType);
        }

        private void btnFiles_Click(object sender, RoutedEventArgs e)
        {
            App.MainWnd?.showFiles(_cleaner);
        }

        private void onMouseEnter(object sender, MouseEventArgs e)
        {
            colorMark.Background = _hoverBrush;
        }

        private void onMouseLeave(object sender, MouseEventArgs e)
        {
            colorMark.Background = _brush;
        }
    }
}
