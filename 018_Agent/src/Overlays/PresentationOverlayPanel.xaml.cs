/*
 * Intro panel whose subtitle is filled from a string resource after parameter substitution. Both
 * the next button and hide() request the TutorialView banner, so dismissing this panel leads into
 * the tutorial.
 */
using ToolboxCommon;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Agent.Views;

namespace Agent.Overlays
{
    /// <summary>
    /// Interaction logic for PresentationOverlayPanel.xaml
    /// </summary>
    public partial class PresentationOverlayPanel : OverlayPanel
    {
        public PresentationOverlayPanel()
        {
            InitializeComponent();
            ptrSubTitle.Text = StringSubsitution.ReplaceParams(Properties.Strings.presLayerSubtitle);
        }
        private void btnNextClick(object sender, RoutedEventArgs e)
        {
            Overlay.showBanner(OverlayPanels.TutorialView, null);
        }
        /// <summary>
        /// Does not call base.hide(); it only opens the tutorial banner.
        /// </summary>
        internal override void hide()
        {
            Overlay.showBanner(OverlayPanels.TutorialView, null);//show next
        }
        internal override OverlayPanels OverlayType
        {
            get { return OverlayPanels.PresentationView; }
        }

        private void btnLearnMore_Click(object sender, RoutedEventArgs e)
        {
            Utils.openLink(Links.UpdateInfoUrl);
        }

        /// <summary>
        /// Clicks never close this overlay. While tools are still loading, a click turns the
        /// throbber back on.
        /// </summary>
        internal override bool closeOverlayOnClick(object element)
        {
            if (ToolsCenter.InLoading)
                GeneralPanel.updateThrobber(true);
            return false;
        }

        /// <summary>
        /// Once loaded, turns the throbber off and disables the main view behind the overlay.
        /// </summary>
        private void onLoaded(object sender, RoutedEventArgs e)
        {
            GeneralPanel.updateThrobber(false);
            GeneralPanel.enableMainView(false);
        }
    }
}
