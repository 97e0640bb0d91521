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

	public enum SelectionTypes
	{
		SelectOldest,
		SelectNewest,
		SelectUnset,
	}
}
