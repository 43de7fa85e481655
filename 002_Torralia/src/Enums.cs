using System;

namespace Torralia
{
	/// <summary>
	/// Options of PString.SplitString; names that mean the same thing share a value.
	/// </summary>
	[Flags]
	public enum TorraliaStringSplitOptions
	{
		///<summary>Empty pieces are kept (the default).</summary>
		DoNotRemoveEmptyEntires = 0,
		///<summary>Each separator stays at the end of the piece before it.</summary>
		KeepDelimiter = 1,
		///<summary>Each separator is put in its own element after the piece before it.</summary>
		AddDelimiterToArray = 2,
		IncludeSplitString = AddDelimiterToArray,
		///<summary>Empty pieces are dropped.</summary>
		RemoveEmptySplitString = 4,
		RemoveEmptyEntires = RemoveEmptySplitString,
		///<summary>Each piece is trimmed.</summary>
		TrimWhiteSpace = 8
	}

	public enum SortingMethod
	{
		BubbleSort,
		InsertionSort,
		MergeSort,
		QuickSort,
		SelectionSort,
		ShellSort
	}

	/// <summary>
	/// How a Filterer combines its filters.
	/// </summary>
	public enum FilterType
	{
		IsNotInAll,
		IsInAll,
		IsNotInAny,
		IsInAny
	}

	/// <summary>
	/// Where a Filter's string must stand.
	/// </summary>
	public enum FilterMode
	{
		Anywhere = 0,
		Start,
		End
	}

	public enum StringCompareMode
	{
		///<summary>Numeric strings are ordered by value.</summary>
		Numeric
	}
}
