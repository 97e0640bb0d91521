/*
 * Holds one entry per cleaning category, pairing a cleaner with its UI item and colour, and runs
 * calculate and clean across all of them. The static constructor builds every entry by reflection
 * from the attributes on each CleanItemsType field, creating each cleaner and subscribing the
 * shared finish handlers. calculateSize and startClean set the shared state, disable the items and
 * count the cleaners they start in _waitForItems. Each finish decrements that count, and at zero
 * the run ends: state returns to Wait, items are enabled again and the static CalculationFinished
 * or CleanFinished event fires. Size helpers format byte counts and sum remaining sizes for the
 * indicator and labels.
 */
using CleanDriveCommon;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;
using ToolboxCommon;
using to = ToolboxCommon.Utils;

namespace CleanDrive
{
	public class UICleanLogic
    {
		/// <summary>
		/// Entries follow the order of Enum.GetNames, and getInfo indexes them by the enum's
		/// integer value, so the values must run 0, 1, 2 in that order.
		/// </summary>
		static List<UICleanLogic> _infos = new List<UICleanLogic>();

		enum State
		{
			Wait,
			Calculating,
			Cleaning
		}
		/// <summary>
		/// Shared by all entries; InWork and PreferredSize read it.
		/// </summary>
		static State _state = State.Wait;
		Brush _brush;
		UICleanItem _uiItem;
		CleanerBase _cleaner;
		public static List<CleanerBase> Cleaners;

		/// <summary>
		/// A zero size gives one of two empty texts. Below 0.01 GB the text switches to MB, with a
		/// floor of 0.01 MB so a tiny non-zero size never reads as zero.
		/// </summary>
		internal static string getTextForFileSize(long sizeInBytes, bool showZeroBytes = false)
		{
			double gbSize = (double)sizeInBytes / SizeNomination.GB_DENOMINATOR;
			if (sizeInBytes == 0)
            {
				if (showZeroBytes)
					return CleanDrive.Properties.Strings.emptyByteFormat;
				else
					return CleanDrive.Properties.Strings.gbEmpty;
			}

			if (gbSize < 0.01)
			{
				double mbSize = (double)sizeInBytes / SizeNomination.MB_DENOMINATOR;
				if (mbSize < 0.01)
					mbSize = 0.01;
				return string.Format(CleanDrive.Properties.Strings.mbFormat, mbSize);
			}
			else
			{
				return string.Format(CleanDrive.Properties.Strings.gbFormat, gbSize);
			}
		}

		/// <summary>
		/// Always in GB: any non-zero size under 0.01 GB is shown as 0.01.
		/// </summary>
		internal static string getTextForSize(long sizeInBytes)
        {
			double gbSize = (double)sizeInBytes / SizeNomination.GB_DENOMINATOR;
			if (gbSize < 0.01)
			{
				if (sizeInBytes == 0)
                {
					return CleanDrive.Properties.Strings.gbEmpty;
				}
				gbSize = 0.01;
			}

			return string.Format(CleanDrive.Properties.Strings.gbFormat, gbSize);
		}
		/// <summary>
		/// Rounds to two decimals of GB; for example two items of 1.004 GB each add up in
		/// SizeSelected as 2.00 GB, not 2.008.
		/// </summary>
		internal static double getCutSize(long sizeInBytes)
		{
			double gbSize = Math.Round((double)sizeInBytes / SizeNomination.GB_DENOMINATOR, 2);
			return gbSize;
		}

		internal static bool InWork => _state != State.Wait;

		private static void cleaner_CleanFinished()
		{
			Utils.execInDispatcher(() =>
			{
				// Every cleaner raises its own finish; the run is over when the last one has.
				if (--_waitForItems > 0)
					return;
				// Saved only when a run actually ends through the cleaners; the next notification
				// date is set delayAfterCleanMnths months ahead.
				App.CommonPrefs.LastCleanDate = DateTime.Now;
				App.CommonPrefs.CleanDriveShowNotifDate = DateTime.Now.AddMonths(CleanConstants.delayAfterCleanMnths);

				onCleanFinished();
			});
        }

		/// <summary>
		/// A one-shot timer delays the end by 500 ms, so InWork stays true until it ticks. It then
		/// logs the stop, returns state to Wait, enables the items again and raises CleanFinished.
		/// startClean also calls this directly when it started no cleaner.
		/// </summary>
		private static void onCleanFinished()
        {
			var timer = new DispatcherTimer();
			timer.Interval = TimeSpan.FromMilliseconds(500);	//run in 500 ms - for debug output to be valid (when log output has been flushed already)
			timer.Tick += (timerObj, e) =>
			{
				(timerObj as DispatcherTimer).Stop();

				CEP.log(CEP.ACTION_STOP, new CEPDictionary() { ["reason"] = "finished" }, null);

				_state = State.Wait;
				enableItems(true);
				CleanFinished?.Invoke();
				timer.Stop();
			};
			timer.Start();
		}

		/// <summary>
		/// Goes by each cleaner's system-disk check: true only when every one reports its folders
		/// on the system disk, and true when there are no entries.
		/// </summary>
		public static bool AllFoldersOnSameDisk()
		{
			foreach (var i in _infos)
			{
				if (!i.Cleaner.IsFolderListOnSystemDisk())
					return false;
			}

			return true;
		}

		public static List<UICleanLogic> GetAllInfos() => _infos;

        public static event Action CalculationFinished;
		public static event Action CleanFinished;

		/// <summary>
		/// Items listed in preferences that need no elevation are only ever set to checked here,
		/// never unchecked. When enabling, every checked item gets its cleaner's remaining size.
		/// </summary>
		private static void enableItems(bool enable)
		{
			var items = App.Prefs.Items;
			foreach (var info in _infos)
			{
				var ui = info.UIItem;
				ui.CheckEnabled = enable;
				
				if (!ui.NeedElevation && items.Contains(info.Cleaner.ItemType))
                {
					ui.IsChecked = true;
                }

				ui.setBlackDisabledForeground(_state == State.Calculating);

				if (enable)
                {
					if (ui.IsChecked == true)
                    {
						ui.Size = info.Cleaner.RemainedSize;
                    }
                }
			}
		}

		private static void onCalculationFinished()
		{
			Utils.execInDispatcher(() =>
			{
				if (--_waitForItems > 0)
					return;
				// Unlike enableItems, the loop below can also uncheck: an item stays checked only
				// if it is enabled, needs no elevation and is listed in preferences.
				enableItems(true);
				var items = App.Prefs.Items;
				foreach (var info in _infos)
				{
					var ui = info.UIItem;
					ui.IsChecked = ui.CheckEnabled && !ui.NeedElevation && items.Contains(info.Cleaner.ItemType);
					ui.updateControlsOnZeroSize();
				}

				_state = State.Wait;
				// Remembers the full total so PreferredSize can keep the bar's scale steady during
				// the next calculation.
				_lastSize = getSize(true);
				AmountIndicator.updateValue();
				CalculationFinished?.Invoke();
			}
			);
		}

		internal static IReadOnlyList<UICleanLogic> Infos => _infos;
		public static UICleanLogic getInfo(CleanItemsType item) => _infos[(int)item];

		/// <summary>
		/// Items that need elevation are shown as size 0 and are not counted. If every item needs
		/// elevation, no cleaner is started and the count stays at zero.
		/// </summary>
		internal static void calculateSize()
		{
			_state = State.Calculating;
			_waitForItems = 0;
			enableItems(false);
			foreach (var info in _infos)
			{
				var ui = info.UIItem;
				if (ui.NeedElevation)
				{
					ui.Size = 0;
				}
				else
				{
					// Counted before calculate is called, so a finish raised during the call is
					// already included in the count.
					_waitForItems++;
					info.Cleaner.calculate();
				}
			}

		}

		/// <summary>
		/// With full false, only items whose IsChecked is exactly true are added; indeterminate
		/// ones are left out.
		/// </summary>
		internal static long getSize(bool full)
        {
			long size = 0;
			foreach (var info in _infos)
			{
				var ui = info.UIItem;
				if (!full)
				{
					if (ui.IsChecked != true)
						continue;
				}
				size += info.Cleaner.RemainedSize;
			}
			return size;
		}

		internal static long PreferredSize
        {
			get
            {
				// While a calculation runs, sizes climb from zero, so the larger of the partial
				// sum and the last total is used. For example, a last total of 20 GB with 3 GB
				// counted so far gives 20 GB.
				if (_state == State.Calculating)
                {
					return Math.Max(getSize(true), _lastSize);
                }
				else
                {
					return getSize(true);
                }
            }
        }
		static long _lastSize = 0;
		/// <summary>
		/// Cleaners started by the running calculation or clean that have not finished yet.
		/// </summary>
		static int _waitForItems = 0;
		/// <summary>
		/// Adds up the rounded GB values of the checked items and converts the sum back to bytes.
		/// </summary>
		internal static long SizeSelected
        {
			get
            {
				var size = 0.0;
				foreach(var info in _infos)
                {
					var ui = info.UIItem;
					if (ui.IsChecked == true)
                    {
						size += getCutSize(info.Cleaner.RemainedSize);
                    }
                }
				return (long)(size * SizeNomination.GB_DENOMINATOR);
            }
        }
		internal static void startClean()
		{
			CEP.log(CEP.ACTION_START, null, null);

			_state = State.Cleaning;
			_waitForItems = 0;
			enableItems(false);
			foreach (var info in _infos)
			{
				var ui = info.UIItem;
				// Any state other than false counts, so indeterminate items are cleaned too. Every
				// checkbox is locked for the run.
				if (ui.IsChecked != false)
				{
					_waitForItems++;
					info.Cleaner.clean();
				}
				ui.CheckEnabled = false;
			}
			// With nothing to clean, the run ends at once without saving the clean dates.
			if (_waitForItems == 0)
				onCleanFinished();
		}

		internal static bool terminate()
		{
			var result = false;
			foreach (var info in _infos)
			{
				// The |= operator does not short-circuit, so every cleaner is asked to stop even
				// after one has reported true.
				result |= info.Cleaner.terminate();
			}
			if (result)
				CEP.log(CEP.ACTION_STOP, new CEPDictionary() { ["reason"] = "terminate" }, null);
			return result;
		}

		/// <summary>
		/// For each enum field, the colour and hover colour default to black when their attributes
		/// are missing, and the tooltip defaults to empty. The CleanerType attribute and a public
		/// parameterless constructor on its type are required, and the CheckVisibility attribute is
		/// read. The counter i gives each UI item its position.
		/// </summary>
		static UICleanLogic()
        {
			Cleaners = new List<CleanerBase>();
			var cleanType = typeof(CleanItemsType);
			var map = to.getEnumStringsFromAssembly<CleanItemsType>(cleanType.Assembly);

			var i = 0;
			foreach (var name in Enum.GetNames(cleanType))
			{
				var field = cleanType.GetField(name);
				var item = (CleanItemsType)cleanType.GetField(name).GetValue(null);
				var hc = (ItemColorAttribute)cleanType.GetField(name).GetCustomAttributes(typeof(ItemColorAttribute), inherit: true).FirstOrDefault();
				var hhc = (ItemHoverColorAttribute)cleanType.GetField(name).GetCustomAttributes(typeof(ItemHoverColorAttribute), inherit: true).FirstOrDefault();
				var color = hc == null ? Colors.Black : hc.Color;
				var hcolor = hhc == null ? Colors.Black : hhc.Color;
				Brush brush = new SolidColorBrush(color);
				Brush hoverBrush = new SolidColorBrush(hcolor);
				var ct = ((CleanerTypeAttribute)cleanType.GetField(name).GetCustomAttributes(typeof(CleanerTypeAttribute), inherit: true).FirstOrDefault()).Value;
				var ctConstructor = ct.GetConstructor(new Type[] { });

				var description = (ItemTooltipAttribute)field.GetCustomAttributes(typeof(ItemTooltipAttribute), inherit: true).FirstOrDefault();
				string txt = "";
				if (description != null)
				{
					txt = ToolboxApplication.getResouceString(description.Tooltip);
				}

				var cleaner = ctConstructor.Invoke(new object[] { }) as CleanerBase;
				cleaner.CalculationFinished += onCalculationFinished;
				cleaner.CleanFinished += cleaner_CleanFinished;
				Cleaners.Add(cleaner);
				var na = (NeedElevationAttribute)cleanType.GetField(name).GetCustomAttributes(typeof(NeedElevationAttribute), inherit: true).FirstOrDefault(x => ((NeedElevationAttribute)x).IsElevationNeeded);
				// Elevation is marked as needed only when the user is not an administrator and the
				// field carries an attribute that asks for it.
				var needElevation = !to.isCurrentUserAdmin();
				if (needElevation)
					needElevation = na != null && na.IsElevationNeeded;
				var check = (CheckVisibilityAttribute)cleanType.GetField(name).GetCustomAttribute(typeof(CheckVisibilityAttribute));
				var ui = new UICleanItem(map[item], txt, cleaner, brush, hoverBrush, needElevation, i++, check.Value);
				_infos.Add(new UICleanLogic(brush, cleaner, ui));
			}
		}

		public UICleanLogic(Brush brush, CleanerBase cleaner, UICleanItem ui)
        {
			_cleaner = cleaner;
			_uiItem = ui;
			_brush = brush;
		}

		

		public Brush Brush => _brush;
		public UICleanItem UIItem => _uiItem;
		public CleanerBase Cleaner => _cleaner;
	}
}
