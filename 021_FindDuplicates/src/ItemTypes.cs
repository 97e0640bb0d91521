using System.ComponentModel;

namespace FindDuplicates
{
	/// <summary>
	/// The names SortAscenting and SortDescenting may be spelled as they are elsewhere, so renaming
	/// them can break references.
	/// </summary>
	public enum ItemTypes
	{
		SortName,
		SortSize,
		SortType,
		SortAscenting,
		SortDescenting,
	}

	/// <summary>
	/// Which copies of a set are selected for removal: all but the oldest, all but the newest, or none.
	/// The descriptions are resource keys.
	/// </summary>
	public enum SelectionCriteria
	{
		[Description("selectOldest")]
		SelectOldest,
		[Description("selectNewest")]
		SelectNewest,
		[Description("selectUnset")]
		SelectUnset,
	}

	public enum SortCharacteristics
	{
		[Description("sortName")]
		Name,
		[Description("sortSize")]
		Size,
		[Description("sortType")]
		FileType,
	}

	/// <summary>
	/// A stored value at or above AscentingBackups is shifted back by it (see SortingProvider).
	/// </summary>
	public enum SortDirections
	{
		[Description("sortAsc")]
		Ascenting,
		[Description("sortDesc")]
		Descenting,
		AscentingBackups,
	}
}
