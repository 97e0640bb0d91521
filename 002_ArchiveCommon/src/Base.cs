/*
 * Keeps a WPF panel of archive jobs in two lists, a running list (items) and a completed list
 * (itemsCompleted), and shows the completed section only while it may hold entries. Callers add
 * running jobs, then move them to the completed list by matching their SevenZWrapper. A saved list
 * of CompletedItem records can be reloaded, dropping records whose result no longer exists.
 * Progress and running checks read only the running list.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using ToolboxCommon;

namespace ArchiveCommon
{
    [Serializable]
    public class CompletedItem
    {
        public string name;
        public string statusString;
        public string errorDetails;

        /// <summary>
        /// AddCompletedList keeps a record only if SevenZWrapper.Exists returns true for this path.
        /// </summary>
        public string fullResultPath;
    }

    public class CompletedItemsSerializer : BinarySerializer<CompletedItem>
    {
    }

    /// <summary>
    /// Логика взаимодействия для ProgressPanel.xaml
    /// </summary>
    public partial class ProgressPanel : UserControl
    {
        public static readonly DependencyProperty DropPanelTextProperty = DependencyProperty.Register("DropPanelText", typeof(string), typeof(ProgressPanel));
        public string DropPanelText { get => (string)GetValue(DropPanelTextProperty); set => SetValue(DropPanelTextProperty, value); }

        public ProgressPanel()
        {
            InitializeComponent();
        }


        public void AddItem(SingleArchiveProcess process)
        {
            items.Children.Add(process);
        }

        public void AddToCompleted(SingleArchiveProcess process)
        {
            comletedPanel.Visibility = Visibility.Visible;
            itemsCompleted.Children.Add(process);
        }

        public event RoutedEventHandler OnClearAllButtonPressed;

        /// <summary>
        /// Changes the caller's list in place, so afterwards it holds only the records that were
        /// shown. The section is made visible even when no record survives.
        /// </summary>
        public void AddCompletedList(List<CompletedItem> completed,RoutedEventHandler onCancel)
        {
            List<CompletedItem> nonempty = new List<CompletedItem>();
            comletedPanel.Visibility = Visibility.Visible;
            foreach (var complteted in completed)
            {
                if (SevenZWrapper.Exists(complteted.fullResultPath))
                {
                    nonempty.Add(complteted);
                    SingleArchiveProcess process = new SingleArchiveProcess(complteted);
                    process.AddOnCancelAction(onCancel);
                    itemsCompleted.Children.Add(process);
                }
            }
            // Clear plus AddRange updates the caller's own list object, so any reference it keeps
            // sees the filtered list.
            completed.Clear();
            completed.AddRange(nonempty);

        }

        /// <summary>
        /// Looks in both lists because the process could be in either; the completed section
        /// collapses once its list is empty.
        /// </summary>
        public void RemoveItem(SingleArchiveProcess process)
        {
            items.Children.Remove(process);
            itemsCompleted.Children.Remove(process);
            if (itemsCompleted.Children.Count == 0)
            {
                comletedPanel.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Every child is cast to SingleArchiveProcess, and the first one whose archiver matches is
        /// returned; null means no match.
        /// </summary>
        private SingleArchiveProcess FindItemByArchiver(SevenZWrapper archiver, UIElementCollection collection)
        {
            foreach (SingleArchiveProcess arch in collection)
            {
                if (arch.IsSameArchiver(archiver))
                {
                    return arch;
                }
            }
            return null;
        }

        /// <summary>
        /// Only the running list is searched, so a completed entry with the same archiver stays.
        /// </summary>
        public void RemoveItem(SevenZWrapper archiver)
        {
            SingleArchiveProcess arch = FindItemByArchiver(archiver,items.Children);
            if(arch!=null)
            {
                RemoveItem(arch);
            }
        }

        public void MoveToCompleted(SevenZWrapper archiver)
        {
            SingleArchiveProcess arch = FindItemByArchiver(archiver, items.Children);
            if (arch != null)
            {
                // Removal comes first because a WPF element can have only one parent. It may
                // collapse the completed section, but AddToCompleted shows it again.
                RemoveItem(arch);
                AddToCompleted(arch);
            }
        }

        public bool IsAnyRunning()
        {
            foreach (SingleArchiveProcess proc in items.Children)
            {
                if (proc.IsRunning())
                {
                    return true;
                }
            }
            return false;
        }

        public void CancelAllRunningProcesses()
        {
            foreach (SingleArchiveProcess proc in items.Children)
            {
                proc.Cancel();
            }
        }

        public int ItemsCount()
        {
            return items.Children.Count+itemsCompleted.Children.Count;
        }
        /// <summary>
        /// Averages Percent over running processes only. For example, 30 and 45 give 75 / 2 = 37 by
        /// integer division, which returns 0.37, so the fraction is lost before scaling.
        /// </summary>
        public double TotalProgress()
        {
            int total = 0;
            int running = 0;
            foreach (SingleArchiveProcess proc in items.Children)
            {
                if (proc.IsRunning())
                {
                    total += proc.Percent;
                    ++running;
                }
            }
            if (running == 0)
                return 0;
            else
                return (total / running) / 100.0;
        }

        /// <summary>
        /// Clears only the completed list, then passes the same sender and args on to
        /// OnClearAllButtonPressed subscribers, if there are any.
        /// </summary>
        private void clearAll_Click(object sender, RoutedEventArgs e)
        {
            itemsCompleted.Children.Clear();
            comletedPanel.Visibility = Visibility.Collapsed;
            if (OnClearAllButtonPressed != null)
            {
                OnClearAllButtonPressed(sender, e);
            }
        }
    }
}
