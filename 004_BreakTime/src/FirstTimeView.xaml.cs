/*
 * First-run panel whose only action, the Next button, asks the main window to close it.
 */
using System.Windows;
using BreakTime.Properties;
using Strings = BreakTime.Properties.Strings;

namespace BreakTime
{
  public partial class FirstTimeView
  {
    public FirstTimeView()
    {
      InitializeComponent();
    }

    private void btnNextClick(object sender, RoutedEventArgs e)
    {
      App.MainWnd.closeFirstTimePanel();
    }
  }
}
