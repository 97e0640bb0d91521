/*
 * Three preferences of the duplicate finder, each a dependency property with a default: how
 * duplicates get selected, what the list is sorted by, and in which direction. Each CLR property
 * reads and writes through GetValue and SetValue, so code and bindings share one stored value.
 */
using System.Windows;
using ToolboxCommon;

namespace FindDuplicates
{
    [ToolName("FindDuplicates")]
    public class FindDuplicatesPrefs : ToolPreferences
    {
        /// <summary>
        /// Until it is set, SelectionType reads SelectionCriteria.SelectOldest, the metadata
        /// default; nameof keeps the registered name equal to the CLR property's name.
        /// </summary>
        public static readonly DependencyProperty SelectionTypeProp = DependencyProperty.Register(
            nameof(SelectionType), typeof(SelectionCriteria), typeof(FindDuplicatesPrefs), new UIPropertyMetadata(SelectionCriteria.SelectOldest));

        public static readonly DependencyProperty SortTypeProp = DependencyProperty.Register(
            nameof(SortType), typeof(SortCharacteristics), typeof(FindDuplicatesPrefs), new UIPropertyMetadata(SortCharacteristics.Name));

        /// <summary>
        /// The default direction is SortDirections.Ascenting, paired with sorting by Name.
        /// </summary>
        public static readonly DependencyProperty SortDirectionProp = DependencyProperty.Register(
            nameof(SortDirection), typeof(SortDirections), typeof(FindDuplicatesPrefs), new UIPropertyMetadata(SortDirections.Ascenting));

        public SelectionCriteria SelectionType
        {
            get { return (SelectionCriteria)GetValue(SelectionTypeProp); }
            set { SetValue(SelectionTypeProp, value); }
        }

        public SortCharacteristics SortType
        {
            get { return (SortCharacteristics)GetValue(SortTypeProp); }
            set { SetValue(SortTypeProp, value); }
        }

        public SortDirections SortDirection
        {
            get { return (SortDirections)GetValue(SortDirectionProp); }
            set { SetValue(SortDirectionProp, value); }
        }
    }
}
