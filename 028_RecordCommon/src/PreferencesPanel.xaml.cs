/*
 * Preferences panel for a recording tool, plus converter and markup extension types for the
 * RecordQuality enum. Key handlers let Return and Space toggle checkboxes and open combo-box
 * drop-downs.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ToolboxCommon;

namespace RecordCommon
{
    /// <summary>
    /// These non-generic subclasses fix the enum type, so XAML can refer to them by a plain name.
    /// </summary>
    public sealed class QualityToStringConverter : EnumToStringConverter<RecordQuality> { }
    public sealed class QualityEnumExtension : EnumToStringExtension<RecordQuality> { }

    public partial class PrefPanel : ToolPrefsPanel
    {
        public PrefPanel()
        {
            InitializeComponent();
            saveComboPanel.prepareComboBox();
        }

        // fix for checkboxes cannot be toggled by Space and Enter keys
        private void checkBoxKeyDown(Object sender, KeyEventArgs e)
        {
            CheckBox curCheck = sender as CheckBox;
            // A null (indeterminate) IsChecked stays null, because negating a null bool? gives
            // null.
            if (e.Key == Key.Return || e.Key == Key.Space)
                curCheck.IsChecked = !curCheck.IsChecked;
        }

        private void comboBoxKeyDown(object sender, KeyEventArgs e)
        {
            ComboBox curCombo = sender as ComboBox;
            // This only opens the drop-down; it never closes it.
            if (e.Key == Key.Return || e.Key == Key.Space)
                curCombo.IsDropDownOpen = true;
        }
    }
}
