using System;

namespace Torralia
{
	public partial class StringComparer
	{
		/// <summary>
		/// Returns -1, 0 or 1. In Numeric mode two numbers compare by value, so "9" comes before
		/// "10"; other strings compare ordinally.
		/// </summary>
		public static Int32 Compare(StringCompareMode CompareMode, string a, string b)
		{
			double x, y;
			if (CompareMode == StringCompareMode.Numeric && double.TryParse(a, out x) && double.TryParse(b, out y))
				return Math.Sign(x.CompareTo(y));
			return Math.Sign(string.CompareOrdinal(a, b));
		}
	}
}
