/*
 * Holds the converter's stored settings as dependency properties registered on this type.
 * Favorites, LastUsed, LastCrData and the two date strings have no default and read as null until
 * set. WindowHeight defaults to 400, WindowWidth to 320 and SortType to alphabetical. CrCloudDate
 * and LastCrCheck are DateTime views over their string properties, so only the strings are stored.
 */
using System;
using System.Windows;
using System.Xml.Serialization;
using ToolboxCommon;
using UnitConverter.Controls;

namespace UnitConverter
{
    [ToolName("UnitConverter")]
    public class UCPreferences : ToolPreferences
    {
        #region Configuration

        public static DependencyProperty FavoritesProp = DependencyProperty.Register("Favorites", typeof(string), typeof(UCPreferences));
        public string Favorites
        {
            // The "as" cast yields null rather than throwing when no value has been set.
            get { return GetValue(FavoritesProp) as string; }
            set { SetValue(FavoritesProp, value); }
        }

        public static DependencyProperty LastUsedProp = DependencyProperty.Register("LastUsed", typeof(string), typeof(UCPreferences));
        public string LastUsed
        {
            get { return GetValue(LastUsedProp) as string; }
            set { SetValue(LastUsedProp, value); }
        }

        /// <summary>
        /// The float literal 400 converts to Double exactly; MainWindow.restoreSize reads this
        /// value, and the window writes it back when leaving the main panel or closing.
        /// </summary>
        public static DependencyProperty WindowHeightProp = DependencyProperty.Register("WindowHeight", typeof(Double), typeof(UCPreferences), new PropertyMetadata((Double)400f));
        public Double WindowHeight
        {
            get { return (Double)GetValue(WindowHeightProp); }
            set { SetValue(WindowHeightProp, value); }
        }

        public static DependencyProperty WindowWidthProp = DependencyProperty.Register("WindowWidth", typeof(Double), typeof(UCPreferences), new PropertyMetadata((Double)320f));
        public Double WindowWidth
        {
            get { return (Double)GetValue(WindowWidthProp); }
            set { SetValue(WindowWidthProp, value); }
        }

        /// <summary>
        /// The default is used until a sort type is stored.
        /// </summary>
        public static DependencyProperty SortTypeProp = DependencyProperty.Register("SortType", typeof(UnitsSortType), typeof(UCPreferences), new PropertyMetadata(UnitsSortType.Alphabetically));
        public UnitsSortType SortType
        {
            get { return (UnitsSortType)GetValue(SortTypeProp); }
            set { SetValue(SortTypeProp, value); }
        }

        public static DependencyProperty LastCrDataProp = DependencyProperty.Register("LastCrData", typeof(byte[]), typeof(UCPreferences));
        public byte[] LastCrData
        {
            // Returns null until a byte array has been assigned.
            get { return GetValue(LastCrDataProp) as byte[]; }
            set { SetValue(LastCrDataProp, value); }
        }

        public static DependencyProperty CrCloudDateStrProp = DependencyProperty.Register("CrCloudDateStr", typeof(string), typeof(UCPreferences));
        public string CrCloudDateStr
        {
            get { return GetValue(CrCloudDateStrProp) as string; }
            set { SetValue(CrCloudDateStrProp, value); }
        }

        public static DependencyProperty LastCrCheckStrProp = DependencyProperty.Register("LastCrCheckStr", typeof(string), typeof(UCPreferences));
        public string LastCrCheckStr
        {
            get { return GetValue(LastCrCheckStrProp) as string; }
            set { SetValue(LastCrCheckStrProp, value); }
        }

        /// <summary>
        /// Each read parses CrCloudDateStr through dateFromString, and each write replaces that
        /// string through stringFromDate.
        /// </summary>
        public DateTime CrCloudDate
        {
            get { return dateFromString(CrCloudDateStr); }
            set { CrCloudDateStr = stringFromDate(value); }
        }

        /// <summary>
        /// Works like CrCloudDate but over LastCrCheckStr, so the two dates are stored
        /// independently.
        /// </summary>
        public DateTime LastCrCheck
        {
            get { return dateFromString(LastCrCheckStr); }
            set { LastCrCheckStr = stringFromDate(value); }
        }

        #endregion
    }
}
