/*
 * Holds the CEP settings as dependency properties, read and written through the base class's
 * GetValueAsync and SetValueAsync. They live under the Toolbox registry key that getRegKeyPath
 * returns.
 */
using System;
using System.Windows;

namespace ToolboxCommon
{
    [ToolName("PrlToolboxAgent")]
    public class CEPPreferences : AsyncToolPreferences
    {
        /// <summary>
        /// Defaults to DateTime.MinValue until a date is stored.
        /// </summary>
        public static readonly DependencyProperty CEPSyncDateProp = DependencyProperty.Register("CEPSyncDate", typeof(DateTime), typeof (CEPPreferences),
            new AsyncPropertyMetadata(DateTime.MinValue));

        /// <summary>
        /// Defaults to true; CEP.log writes events only while this is true.
        /// </summary>
        public static readonly DependencyProperty SendCEPLogsProp = DependencyProperty.Register("SendCEPLogs", typeof(bool), typeof(CEPPreferences),
            new AsyncPropertyMetadata((object) true));

        /// <summary>
        /// Defaults to false.
        /// </summary>
        public static readonly DependencyProperty SendLastCEPProp = DependencyProperty.Register("SendLastCEP", typeof(bool), typeof(CEPPreferences),
            new AsyncPropertyMetadata((object) false));

        public CEPPreferences()
            : base("PrlToolboxAgent")
        {
        }

        public DateTime CEPSyncDate
        {
            get { return (DateTime)GetValueAsync(CEPSyncDateProp); }
            set { SetValueAsync(CEPSyncDateProp, value); }
        }

        public Boolean SendCEPLogs
        {
            get { return (Boolean)GetValueAsync(SendCEPLogsProp); }
            set { SetValueAsync(SendCEPLogsProp, value); }
        }

        public Boolean SendLastCEP
        {
            get { return (Boolean)GetValueAsync(SendLastCEPProp); }
            set { SetValueAsync(SendLastCEPProp, value); }
        }

        protected override string getRegKeyPath()
        {
            // The shared Toolbox registry path with a trailing backslash appended.
            return CommonDefines.ToolsRegPath + "\\";
        }
    }
}
