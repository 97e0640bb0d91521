/*
 * Fills the labels of the duration panel: the count of breaks taken, a countdown to the next
 * break, and one description block that shows either the work and break lengths or when tracking
 * resumes. The countdown label's visibility, set by showNextBreak, is also what IsCountingDown
 * reports. Both description methods rebuild the same text block from localized text marked with
 * bold tags. The Stop button hands control to the main panel to stop tracking.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Documents;
using BreakTime.Properties;
using Strings = BreakTime.Properties.Strings;

namespace BreakTime
{
  public partial class DurationView
  {
    public DurationView()
    {
      InitializeComponent();
    }

    internal Boolean IsCountingDown
    {
      get { return nextBreakTime.Visibility == Visibility.Visible; }
    }

    internal void updateYouTookText()
    {
      // The prepared text must contain the placeholder "{0}": the text before it goes to the first
      // label, and the rest, with the placeholder removed, goes to the second.
      var txt = ToolboxCommon.Pluralize.Prepare("youTook", App.Prefs.BreakCount);
      var pos = txt.IndexOf("{0}");

      youTookText.Text = txt.Substring(0, pos);
      breaksTodayOnText.Text = txt.Substring(pos).Replace("{0}", string.Empty);
    }

    private void btnStopClick(Object sender, RoutedEventArgs e)
    {
      App.MainWnd.MainPanel.stopTracking();
    }

    internal void updateTimeCountdown(Int32 elapsedSeconds)
    {
      // Math.Abs makes a negative count show like a positive one, and casting TotalMinutes keeps
      // minutes past an hour from rolling over: 4505 seconds shows as 75:05.
      var timespan = TimeSpan.FromSeconds(Math.Abs(elapsedSeconds));
      var nextBreakDur = String.Format("{0:D2}:{1:D2}", (Int32)timespan.TotalMinutes, timespan.Seconds);
      nextBreakTime.Text = String.Format(Strings.nextBreakTime, nextBreakDur);
    }

    internal void showNextBreak(Boolean show)
    {
      // Hidden keeps the label's layout space, unlike Collapsed.
      nextBreakTime.Visibility = show ? Visibility.Visible : Visibility.Hidden;
    }

    internal void updateOutsideScheduleText()
    {
      _breakDurText.Inlines.Clear();
      var date = TimeDayHelper.ParseTimeInString(Scheduler.NextTrackingDate.TimeOfDay.ToString(@"h\:mm"));

      var txt = String.Format(
        Strings.nextTrackingDateDesc,
        Scheduler.NextTrackingDate.ToString("dddd", CultureInfo.CurrentUICulture.DateTimeFormat),
        date);

      // For "a<bold>X</bold> b" the pieces are "a" and "X</bold> b", which give a plain "a", a
      // bold "X", a plain " b" and then a line break. Empty pieces are dropped, so text that
      // begins with the tag adds no empty run.
      var arr = txt.Split(new[] { "<bold>" }, StringSplitOptions.RemoveEmptyEntries);
      foreach (var str in arr)
      {
        var boldPos = str.IndexOf("</bold>");
        if (boldPos != -1)
        {
          _breakDurText.Inlines.Add(new Bold(new Run(str.Substring(0, boldPos))));
          _breakDurText.Inlines.Add(new Run(str.Substring(boldPos).Replace("</bold>", string.Empty)));
          _breakDurText.Inlines.Add(new Run(Environment.NewLine));
        }
        else
          _breakDurText.Inlines.Add(new Run(str));
      }
    }

    internal void updateBreakDurationText(Int32 workDuration, Int32 breakDuration)
    {
      _breakDurText.Inlines.Clear();
      var txt = ToolboxCommon.Pluralize.Format("breakDurationDesc", workDuration, breakDuration);

      var arr = txt.Split(new[] { "<bold>" }, StringSplitOptions.RemoveEmptyEntries);
      foreach (var str in arr)
      {
        var boldPos = str.IndexOf("</bold>");
        if (boldPos != -1)
        {
          _breakDurText.Inlines.Add(new Bold(new Run(str.Substring(0, boldPos))));
          _breakDurText.Inlines.Add(new Run(str.Substring(boldPos).Replace("</bold>", string.Empty)));
          _breakDurText.Inlines.Add(new Run(Environment.NewLine));
        }
        else
          _breakDurText.Inlines.Add(new Run(str));
      }
    }
  }
}
