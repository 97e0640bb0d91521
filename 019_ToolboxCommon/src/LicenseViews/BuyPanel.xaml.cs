/*
 * Drives the try-or-buy license screen, whose buttons switch the license view to another panel,
 * start a purchase, or request a trial. The trial request runs LicenseManager.License.GetTrial on
 * a worker thread and hands the Result back through the dispatcher to finishUseTrial.
 * finishUseTrial either shows the error text, or prepares the trial panel and raises TrialUsed
 * when LicenseViewManager.useTrial agrees. LicenseViewManager.UseForTools decides the light or
 * dark theme, the error colour, and whether the benefits and title are shown.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ToolboxCommon.License;
using System.Threading;

namespace ToolboxCommon.LicenseViews
{
    /// <summary>
    /// Interaction logic for BuyPanel.xaml
    /// </summary>
    public partial class BuyPanel : LicensePanel
    {
        /// <summary>
        /// Raised on the UI thread only after a trial was granted and useTrial returned true; a
        /// failed trial request never raises it.
        /// </summary>
        public event Action TrialUsed;

        public BuyPanel()
        {
            InitializeComponent();
            // XAML bindings resolve against this panel itself.
            DataContext = this;

            if (LicenseViewManager.UseForTools)
                this._benefits.Visibility = Visibility.Collapsed;

            // Tools mode uses the light theme, so a plain red brush is used there; otherwise the
            // dark theme's error brush resource is looked up.
            _errorText.Foreground = LicenseViewManager.UseForTools ? Brushes.Red : (SolidColorBrush)FindResource("DarkThemeErrorBrush");
			SetUIKitProperties();

			titleText.Content = Utils.getApplicationTitle();

        }

		private void SetUIKitProperties()
		{
            ThemeUIKitHelper helper = new ThemeUIKitHelper(LicenseViewManager.UseForTools ? Theme.Kinds.Light : Theme.Kinds.Dark);
			helper.SetButtonProperties(_buyButton, Colour.Blue);
		}

        private void backButton_Click(object sender, RoutedEventArgs e)
        {
            LicenseViewManager.licenseSwitchPanel(LicensePanels.TryOrBuyPanel, true);
        }

        private void buyButtonClick(object sender, RoutedEventArgs e)
        {
            _errorText.Visibility = Visibility.Hidden;
            LicenseViewManager.licenseBuyAction(LicensePanels.TryOrBuyPanel);
        }

        private void tryButtonClick(object sender, RoutedEventArgs e)
        {
            _errorText.Visibility = Visibility.Hidden;

            // we can\'t make synchronous request in UIThread, because firstly we need to get current machine id though wmi, and WMI must be calling only from STAThread
            var thread = new Thread(state =>
            {
                tryUseTrial();
            });

            // The thread is started and never joined, so the click returns at once and the result
            // arrives later through tryUseTrial's dispatcher call.
            thread.Start();
        }

        private void tryUseTrial()
        {

            Result result = LicenseManager.License.GetTrial();
            

            // GetTrial ran on the worker thread; the Result is marshalled back because
            // finishUseTrial touches elements owned by the dispatcher thread.
            this.Dispatcher.BeginInvoke((Action) (() =>
            {
                finishUseTrial(result);
            }));
        }

        private void finishUseTrial(Result result)
        {

            if (result.IsFailed())
            {
                Logging.PTLog("Can't get trial license {0}, {1}", result.Code, result.Message);
                _errorText.Text = result.Message;
                _errorText.Visibility = Visibility.Visible;
                return;
            }

            // The trial panel is prepared before useTrial is consulted, and TrialUsed fires only
            // if useTrial returns true.
            LicenseViewManager.checkAndCreateTrialPanel();

            if (LicenseViewManager.useTrial())
            {
                if (TrialUsed != null)
                    TrialUsed();
            }
        }

        private void haveKeyButtonClick(object sender, RoutedEventArgs e)
        {
            _errorText.Visibility = Visibility.Hidden;
            // Does the same preparation as after a granted trial, then moves the view to the
            // activation panel so a key can be entered.
            LicenseViewManager.checkAndCreateTrialPanel();
            LicenseViewManager.licenseSwitchPanel(LicensePanels.ActivatePanel);
        }

        private void optionButton_Click(object sender, RoutedEventArgs e)
        {
            LicenseViewManager.showPopupMenu();
        }

        private void controlLoaded(object sender, RoutedEventArgs e)
        {
            if (LicenseViewManager.UseForTools)
            {
                titleGrid.Visibility = Visibility.Hidden;
                mainWindowImage.Source = LicenseViewManager.mainWindowImage;
            }
        }

        /// <summary>
        /// Identifies this panel as TryOrBuyPanel, the same value passed to licenseBuyAction and to
        /// licenseSwitchPanel by the back button.
        /// </summary>
        public override LicensePanels PanelType { 
            get 
            { 
                return LicensePanels.TryOrBuyPanel; 
            } 
        }
    }
}
