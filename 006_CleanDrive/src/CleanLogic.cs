/*
 * Static controller for all cleanup categories. The static constructor reads the attributes on
 * each CleanItemsType field and builds one cleaner, brush and UI item per value, subscribing to
 * that cleaner's finish events. calculateSize and startClean start the cleaners and count the
 * started ones in _waitForItems. Each finish event lowers the count, and at zero the matching
 * handler re-enables the items and raises CalculationFinished or CleanFinished. _state records
 * which pass is running and drives InWork, PreferredSize and the disabled foreground.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Media;
using ToolboxCommon;
using System.Windows.Threading;

namespace CleanDrive
{
    class CleanLogic
    {
        /// <summary>
        /// Binary units: GB_DENOMINATOR is 1024 * 1024 * 1024 = 1,073,741,824 bytes.
        /// </summary>
        public readonly static double KB_DENOMINATOR = 1024;
        public readonly static double MB_DENOMINATOR = KB_DENOMINATOR * 1024;
        public readonly static double GB_DENOMINATOR = MB_DENOMINATOR * 1024;

        /// <summary>
        /// Filled in Enum.GetNames order, and getInfo indexes it by the enum's numeric value, so
        /// the two orders must line up.
        /// </summary>
        static List<CleanInfo> _infos = new List<CleanInfo>();

        internal static event Action CalculationFinished;
        internal static event Action CleanFinished;

        /// <summary>
        /// Number of cleaners whose finish event is still awaited in the current calculation or
        /// cleaning pass.
        /// </summary>
        static int _waitForItems = 0;

        static State _state = State.Wait;

        /// <summary>
        /// Full total saved when the last calculation ended; PreferredSize falls back to it while a
        /// new calculation runs.
        /// </summary>
        static long _lastSize = 0;

        static CleanLogic()
        {
            Type enumType = typeof(CleanItemsType);

            // Maps each enum value to its display name, used when the UI item is built below.
            var enums = Utils.getEnumStringsFromAssembly<CleanItemsType>(enumType.Assembly);

            Type cleanItemType = typeof(CleanDrive.Properties.Strings);

            int indexForDisplay = 0;

            foreach (var v in Enum.GetNames(enumType))
            {
                var f = enumType.GetField(v);
                var cleanItem = (CleanItemsType)enumType.GetField(v).GetValue(null);
                var attrColor = (ItemColorAttribute)f.GetCustomAttributes(typeof(ItemColorAttribute), true).FirstOrDefault();
                // Fields without ItemColorAttribute are drawn black.
                var brushColor = (attrColor == null) ? Colors.Black : attrColor.Color;
                var brush = new SolidColorBrush(brushColor);

                var attrClass = (CleanerTypeAttribute)f.GetCustomAttributes(typeof(CleanerTypeAttribute), true).FirstOrDefault();
                // The cleaner class needs a public parameterless constructor, invoked below.
                var ctor = attrClass.Value.GetConstructor(new Type[0]);

                var attrTooltip = f.GetCustomAttribute<ItemTooltipAttribute>();
                string tooltipStr = "";
                // The attribute text is tried as the name of a static property on the resource
                // class; if one exists its string is shown, otherwise the text itself. Without the
                // attribute the tooltip is empty.
                if (attrTooltip != null)
                {
                    tooltipStr = attrTooltip.Tooltip;
                    var property = cleanItemType.GetProperty(tooltipStr);
                    if (property != null)
                    {
                        tooltipStr = property.GetValue(null) as string;
                    }
                }

                var cleaner = ctor.Invoke(new object[] { }) as CleanerBase;
                // Every cleaner reports to the same two handlers, which share the _waitForItems
                // counter.
                cleaner.CalculationFinished += cleaner_CalculationFinished;
                cleaner.CleanFinished += cleaner_CleanFinished;

                var needElevationAttr = ((NeedElevationAttribute[])f.GetCustomAttributes(typeof(NeedElevationAttribute), true)).FirstOrDefault(x => x.IsElevationNeeded);
                // Elevation is needed only when the user is not an administrator and the field has
                // a NeedElevationAttribute with IsElevationNeeded true; for an administrator it is
                // always false.
                bool needElevation = !Utils.isCurrentUserAdmin();
                if (needElevation)
                {
                    needElevation = needElevationAttr != null && needElevationAttr.IsElevationNeeded;
                }

                var checkVisibility = f.GetCustomAttribute<CheckVisibilityAttribute>();

                var uiItem = new UICleanItem(enums[cleanItem], tooltipStr,
                    cleaner, brush, needElevation, indexForDisplay++, checkVisibility.Value);
                _infos.Add(new CleanInfo(brush, cleaner, uiItem));
            }

        }

        /// <summary>
        /// Zero gives the empty-size text; any other size is shown in gigabytes, raised to at least
        /// 0.01. For example 5,368,709,120 bytes gives 5, and 1,000,000 bytes (about 0.00093 GB) is
        /// shown as 0.01.
        /// </summary>
        internal static string getTextForSize(long sizeInBytes, bool notIgnoreSmall = false)
        {
            if (sizeInBytes == 0)
            {
                return CleanDrive.Properties.Strings.gbEmpty;
            }

            // 0.01 - это минимальное значение, которое мы показываем
            double gb = sizeInBytes / GB_DENOMINATOR;

            if (gb < 0.01)
            {
                gb = 0.01;
            }

            return String.Format(CleanDrive.Properties.Strings.gbFormat, gb);
        }

        internal static bool InWork
        {
            get
            {
                return _state != State.Wait;
            }
        }

        static void cleaner_CleanFinished()
        {
            // Clamped at zero, so a finish event that arrives when none is awaited still reaches
            // the finish handler.
            _waitForItems = Math.Max(0, _waitForItems - 1);
            if (_waitForItems == 0)
            {
                onCleanFinished();
            }
        }

        /// <summary>
        /// Runs the finish steps 500 ms later on the UI thread through a one-shot DispatcherTimer.
        /// </summary>
        static void onCleanFinished()
        {
            // надо подождать немного, не просто так же почистили
            var timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromMilliseconds(500.0);
            timer.Tick += (o, e) =>
            {
                timer.Stop();

                CEP.log(CEP.ACTION_STOP, new CEPDictionary()
                {
                    { "reason", "finished" }
                }, null);

                // Back to Wait before enableItems, so items get the normal disabled foreground
                // rather than the black one.
                _state = State.Wait;

                enableItems(true);

                if (CleanFinished != null)
                {
                    CleanFinished();
                }
            };
            timer.Start();
            
        }

        /// <summary>
        /// When disabling, items that need elevation keep their enabled state; enabling covers
        /// every item.
        /// </summary>
        static void enableItems(bool enable)
        {
            var recentCleaning = App.Prefs.Items; 

            foreach (var info in _infos)
            {
                if (enable || !info.NeedElevation)
                {
                    info.UIItem.CheckEnabled = enable;
                }
                

                // Only ticks, never clears: items listed in the preferences as recently cleaned
                // that need no elevation get checked.
                if (!info.NeedElevation && recentCleaning.Contains(info.Cleaner.ItemType))
                {
                    info.UIItem.IsChecked = true;
                }

                // The black disabled foreground is used only while a calculation runs.
                info.UIItem.setBlackDisabledForeground(_state == State.Calculating);

                if (enable)
                {
                    // On enable, the displayed size is refreshed from what the cleaner still has
                    // left.
                    info.UIItem.Size = info.Cleaner.RemainedSize;
                }
            }
        }

        static void cleaner_CalculationFinished()
        {
            _waitForItems = Math.Max(0, _waitForItems - 1);
            if (_waitForItems == 0)
            {
                onCalculationFinished();
            }
        }

        static void onCalculationFinished()
        {
            // Runs while _state is still Calculating, so enableItems applies the black disabled
            // foreground; _state changes to Wait further down.
            enableItems(true);

            var recentCleaning = App.Prefs.Items; 
                

            foreach (var info in Infos)
            {
                // Unlike enableItems, this both sets and clears: an item stays checked only if it
                // is enabled, needs no elevation and is among the recently cleaned items.
                info.UIItem.IsChecked = info.UIItem.CheckEnabled && ! info.NeedElevation && 
                    recentCleaning.Contains(info.Cleaner.ItemType);
                if (! info.Cleaner.IsFolderListEmpty())
                {
                    info.UIItem.CheckboxVisibility = (info.UIItem.CheckEnabled) ?
                        System.Windows.Visibility.Visible : System.Windows.Visibility.Visible;
                }
                
            }

            _state = State.Wait;

            // Taken after every counted cleaner has reported; PreferredSize shows this during the
            // next calculation.
            _lastSize = getSize(true);

            AmountIndicator.updateValue();

            if (CalculationFinished != null)
            {
                CalculationFinished();
            }
            
        }

        internal static IReadOnlyList<CleanInfo> Infos
        {
            get
            {
                return _infos;
            }
        }

        internal static CleanInfo getInfo(CleanItemsType item)
        {
            return _infos[(int)item];
        }

        /// <summary>
        /// Items needing elevation get size 0 and are neither started nor counted. The counter
        /// grows after calculate() returns, which works because calculate only schedules its thread
        /// on a 500 ms timer, so no finish event can be handled before this loop ends.
        /// </summary>
        internal static void calculateSize()
        {
            _waitForItems = 0;
            _state = State.Calculating;

            enableItems(false);

            foreach (var info in _infos)
            {
                if (info.NeedElevation)
                {
                    info.UIItem.Size = 0;
                }
                else
                {
                    info.Cleaner.calculate();
                    _waitForItems++;
                }
            }
        }

        /// <summary>
        /// With full true every cleaner's remaining size is added; otherwise only checked items
        /// count.
        /// </summary>
        internal static long getSize(bool full)
        {
            long size = 0;

            foreach (var info in _infos)
            {
                if (full || info.IsChecked)
                {
                    size += info.Cleaner.RemainedSize;
                }
            }

            return size;
        }

        internal static long Size
        {
            get
            {
                return getSize(true);
            }
        }

        /// <summary>
        /// Cleaners zero their sizes when a calculation starts, so while calculating the larger of
        /// the live and saved totals is returned; e.g. a saved 3 GB and 1 GB found so far gives 3
        /// GB.
        /// </summary>
        internal static long PreferredSize
        {
            get
            {
                if (_state == State.Calculating)
                {
                    return Math.Max(getSize(true), _lastSize);
                }

                return getSize(true);
            }
        }

        internal static long SizeSelected
        {
            get
            {
                return getSize(false);
            }
        }

        internal static void startClean()
        {
            CEP.log(CEP.ACTION_START, null, null);

            _state = State.Cleaning;


            enableItems(false);

            _waitForItems = 0;
            foreach (var info in _infos)
            {
                if (info.IsChecked)
                {
                    // Counted before clean() starts the worker; finish events are posted to the
                    // dispatcher, so when this runs on the UI thread they are handled after the
                    // loop.
                    _waitForItems++;
                    info.Cleaner.clean();
                }

                info.UIItem.CheckEnabled = false;
            }

            // With nothing checked, the finish path runs directly, still after its 500 ms delay.
            if (_waitForItems == 0)
            {
                onCleanFinished();
            }
            

        }

        // if terminate performed - return true
        internal static bool terminate()
        {
            bool result = false;
            foreach (var info in _infos)
            {
                // The non-short-circuit |= calls terminate on every cleaner, even after one has
                // returned true.
                result |= info.Cleaner.terminate();
            }

            if (result)
            {
                // Logged only when at least one cleaner had a worker thread to stop.
                CEP.log(CEP.ACTION_STOP, new CEPDictionary()
                {
                    { "reason", "terminate" }
                }, null);
            }

            return result;
        }

        enum State
        {
            Wait,
            Calculating,
            Cleaning
        }
    }
}
