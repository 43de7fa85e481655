/*
 * Checks the Torralia helpers through their public behaviour: every SortingMethod on ints,
 * doubles, strings, a custom IComparable struct and explicit comparers, plus the errors for
 * unknown methods and uncomparable items. It also covers Filter and Filterer matching,
 * SkipStringStream region scanning and ImageComparer percentages on generated bitmaps. Scan feeds
 * a stream index by index without resetting it, so each later scan on the same stream relies on
 * the text before it closing every region it opened.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using Torralia.Imaging;
using Xunit;

namespace Torralia.Tests
{
	/// <summary>
	/// Sorting, filtering, skip scanning and image comparing.
	/// </summary>
	public class HelperTests
	{
		/// <summary>
		/// Test item whose CompareTo returns multiples of ten, not just -1, 0 or 1, so the sorts
		/// are checked to use only the sign of a comparison.
		/// </summary>
		private struct Version : IComparable<Version>
		{
			public int Number;

			public int CompareTo(Version Other)
			{
				return (Number - Other.Number) * 10;
			}
		}

		/// <summary>
		/// Every declared SortingMethod, so a method added to the enumeration is tested without
		/// changing this list.
		/// </summary>
		private static readonly SortingMethod[] Methods = (SortingMethod[])Enum.GetValues(typeof(SortingMethod));

		[Fact]
		public void EachSortingMethodSortsEachKindOfArray()
		{
			foreach (SortingMethod method in Methods)
			{
				int[] ints = { 5, 3, 9, 1, 7, 3 };
				Sorting.Sort(ref ints, method);
				Assert.Equal(new[] { 1, 3, 3, 5, 7, 9 }, ints);

				double[] doubles = { 2.5, -1, 0.25 };
				Sorting.Sort(ref doubles, method);
				Assert.Equal(new[] { -1, 0.25, 2.5 }, doubles);

				string[] strings = { "pear", "apple", "fig" };
				Sorting.Sort(ref strings, method);
				Assert.Equal(new[] { "apple", "fig", "pear" }, strings);

				Version[] versions = { new Version { Number = 3 }, new Version { Number = 1 }, new Version { Number = 2 } };
				Sorting.Sort(ref versions, method);
				Assert.Equal(new[] { 1, 2, 3 }, new[] { versions[0].Number, versions[1].Number, versions[2].Number });

				string[] letters = { "e", "a", "c", "b", "d" };
				Sorting.Sort(ref letters, System.StringComparer.Ordinal, method);
				Assert.Equal(new[] { "a", "b", "c", "d", "e" }, letters);

				// Ordinal order would give "10", "100", "9"; Numeric mode compares the parsed
				// values, giving 9, 10, 100.
				string[] numbers = { "10", "9", "100" };
				Sorting.Sort(ref numbers, new StringComparer(StringCompareMode.Numeric), method);
				Assert.Equal(new[] { "9", "10", "100" }, numbers);
			}

			// Reversed and sorted input keep the default quick sort's recursion shallow.
			int[] reversed = new int[20000];
			for (int i = 0; i < reversed.Length; i++)
				reversed[i] = reversed.Length - i;
			// The 128 KiB stack is far smaller than a default thread's, so recursion anywhere near
			// twenty thousand calls deep would overflow it; the second call sorts input already in
			// order.
			Thread thread = new Thread(delegate() { Sorting.Sort(ref reversed); Sorting.Sort(ref reversed); }, 128 * 1024);
			thread.Start();
			thread.Join();
			Assert.Equal(new[] { 1, 2, 20000 }, new[] { reversed[0], reversed[1], reversed[19999] });
		}

		[Fact]
		public void SortingRefusesUnknownMethodsAndUncomparableItems()
		{
			int[] ints = { 2, 1 };
			// 99 is no SortingMethod member and plain objects have no comparison, so each of these
			// calls must throw.
			Assert.Throws<Exception>(() => Sorting.Sort(ref ints, (SortingMethod)99));
			object[] items = { new object(), new object() };
			Assert.Throws<Exception>(() => Sorting.Sort(ref items, SortingMethod.BubbleSort));
			Assert.Equal("Unable to 'Merge Sort' as System.Object isn't comparable.", Assert.Throws<Exception>(() => Sorting.Sort(ref items, SortingMethod.MergeSort)).Message);
			// An empty array is sorted without throwing and stays empty.
			int[] empty = new int[0];
			Sorting.Sort(ref empty);
			Assert.Empty(empty);
		}

		[Fact]
		public void FiltersMatchAnywhereAtTheStartOrAtTheEnd()
		{
			Assert.True(new Filter("ab").IsIn("xaby"));
			Assert.False(new Filter("ba").IsIn("xaby"));
			Assert.True(new Filter("ab", FilterMode.Start).IsIn("abx"));
			Assert.False(new Filter("ab", FilterMode.Start).IsIn("xab"));
			Assert.True(new Filter("ab", FilterMode.End).IsIn("xab"));
			Assert.False(new Filter("ab", FilterMode.End).IsIn("abx"));
		}

		[Fact]
		public void FiltererCombinesFiltersByType()
		{
			// With filters "a" anywhere and "b" at the start, "ba" matches both and "ab" only the
			// first, which decides each FilterType's result below.
			Filterer filterer = new Filterer(new Filter("a"), FilterType.IsInAll);
			filterer.AddFilter(new Filter("b", FilterMode.Start));
			Assert.True(filterer.Filter("ba"));
			Assert.False(filterer.Filter("ab"));
			filterer.FilterType = FilterType.IsInAny;
			Assert.True(filterer.Filter("ab"));
			Assert.False(filterer.Filter("cc"));
			filterer.FilterType = FilterType.IsNotInAll;
			Assert.True(filterer.Filter("ab"));
			Assert.False(filterer.Filter("ba"));
			filterer.FilterType = FilterType.IsNotInAny;
			Assert.True(filterer.Filter("cc"));
			Assert.False(filterer.Filter("ab"));

			// Under IsNotInAny "cc" now matches the end filter, so it is rejected; the duplicate
			// filter is stored too.
			filterer.AddFilter(new Filter("c", FilterMode.End));
			filterer.AddFilter(new Filter("c", FilterMode.End));
			Assert.False(filterer.Filter("cc"));
			// Removing by value drops both equal "c" filters, leaving "a" and "b"; Remove(0) then
			// drops "a".
			filterer.Remove(new Filter("c", FilterMode.End));
			Assert.Equal(2, filterer.Filters.Length);
			filterer.Remove(0);
			Assert.Equal("b", filterer.Filters[0].FilterString);
			// With no filters left, IsNotInAny still rejects "cc".
			filterer.Clear();
			Assert.False(filterer.Filter("cc"));
			// 9 names no FilterType, so filtering throws once a filter exists.
			filterer.FilterType = (FilterType)9;
			filterer.AddFilter(new Filter("c"));
			Assert.Throws<Exception>(() => filterer.Filter("c"));
		}

		/// <summary>
		/// Writes 's' for each position the stream skips and '.' for the others.
		/// </summary>
		private static string Scan(SkipStringStream Skip, string Text)
		{
			string pattern = string.Empty;
			for (int i = 0; i < Text.Length; i++)
				pattern += Skip.Skip(Text, i) ? "s" : ".";
			return pattern;
		}

		[Fact]
		public void SkipStreamTracksNestedRegionsByRank()
		{
			SkipStringStream skip = new SkipStringStream(new SkipItem("(", ")"));
			skip.AddSkipItem(new SkipItem("\"", "\"", 1));
			// A "(" inside the quotes ranks lower than the quote, so it opens nothing.
			Assert.Equal(".sssssssss.", Scan(skip, "a(b\"c(d\"e)f"));
			// Every opened region was closed, so the depth is back to zero.
			Assert.Equal(0, skip.Length);

			// In "a\"b"c the escaped quote is an IgnoreString, so it neither closes nor opens a
			// region and only the final c is left unskipped.
			skip.AddIgnoreString("\\\"");
			Assert.Equal("ssssss.", Scan(skip, "\"a\\\"b\"c"));

			// Two "(" in a row nest two deep; CurrentSkip is the innermost region.
			skip.Skip("((", 0);
			skip.Skip("((", 1);
			Assert.Equal(2, skip.Length);
			Assert.Equal(")", skip.CurrentSkip.End);
			skip.Reset();
			Assert.Equal(0, skip.Length);
		}

		[Fact]
		public void SkipStreamReportsRegionsUpToMinSkipAsNotSkipped()
		{
			SkipStringStream skip = new SkipStringStream(new SkipItem("(", ")"));
			// With MinSkip 1 the outer parentheses count as not skipped and only the nested "(b)"
			// is reported as skipped.
			skip.MinSkip = 1;
			Assert.Equal("..sss...", Scan(skip, "(a(b)c)d"));

			// MaxSkip 1 stops a second region opening, so its ")" closes the first.
			skip.MaxSkip = 1;
			skip.MinSkip = -1;
			Assert.Equal(".sssss..", Scan(skip, "a(b(c)d)"));
		}

		private static Bitmap HalfWhite(bool White)
		{
			// A 100 by 10 black bitmap; with White set its right half is filled white, so exactly
			// half the pixels differ from an all-black one.
			Bitmap bitmap = new Bitmap(100, 10);
			using (Graphics g = Graphics.FromImage(bitmap))
			{
				g.Clear(Color.Black);
				if (White)
					g.FillRectangle(Brushes.White, 50, 0, 50, 10);
			}
			return bitmap;
		}

		[Fact]
		public void ImageComparerMeasuresMatchingPixels()
		{
			Bitmap black = HalfWhite(false);
			Bitmap same = HalfWhite(false);
			Bitmap half = HalfWhite(true);
			ImageComparer comparer = new ImageComparer(ImageComparer.SampleModes.Pixel);
			comparer.CompareArea = new Rectangle(0, 0, 100, 10);
			Assert.Equal(100, comparer.PercentCompare(ref black, ref same));
			// Half the pixels match, which High tolerance rejects and Medium and Low accept.
			Assert.Equal(50, comparer.PercentCompare(ref black, ref half));
			Assert.False(comparer.IsTheSame(ref black, ref half, ImageComparer.ToleranceLevel.High));
			Assert.True(comparer.IsTheSame(ref black, ref half, ImageComparer.ToleranceLevel.Medium));
			Assert.True(comparer.IsTheSame(ref black, ref half, ImageComparer.ToleranceLevel.Low));

			comparer.SampleMode = ImageComparer.SampleModes.CheckerBoard;
			// Sampling a checkerboard of pixels still finds 50 percent on this half-split image.
			Assert.Equal(50, comparer.PercentCompare(ref black, ref half));
			// Raising Tolerance to 90 makes the Medium level reject a 50 percent match.
			comparer.Tolerance = 90;
			Assert.False(comparer.IsTheSame(ref black, ref half, ImageComparer.ToleranceLevel.Medium));
		}
	}
}
