using System;
using System.Text;

namespace Torralia
{
	/// <summary>
	/// String helpers shared by the library and its callers; the methods that take a
	/// SkipStringStream reset it first and ask it about every index in order.
	/// </summary>
	public static class PString
	{
		/// <summary>
		/// White-space characters, one per string, as used to split words.
		/// </summary>
		public static readonly string[] WhiteSpace = new string[] { " ", "\t", "\r", "\n" };

		/// <summary>
		/// Substring that never throws: a length running past the end is clipped, and a start at
		/// or after the end, or a length of zero or less, gives an empty string.
		/// </summary>
		public static string SafeSubstring(this string S, int Start, int Length)
		{
			if (Start < 0)
			{
				Length += Start;
				Start = 0;
			}
			if (Start >= S.Length || Length <= 0)
				return string.Empty;
			return S.Substring(Start, Math.Min(Length, S.Length - Start));
		}

		/// <summary>
		/// The rest of the string from Start; empty past the end.
		/// </summary>
		public static string SafeSubstring(this string S, int Start)
		{
			return SafeSubstring(S, Start, S.Length - Start);
		}

		/// <summary>
		/// The character at Index as a string; empty when Index is out of range.
		/// </summary>
		public static string CharAt(this string S, int Index)
		{
			return SafeSubstring(S, Index, 1);
		}

		/// <summary>
		/// The text from StartIndex to EndIndex, both included; empty when EndIndex is before
		/// StartIndex.
		/// </summary>
		public static string Cut(this string S, int StartIndex, int EndIndex)
		{
			return SafeSubstring(S, StartIndex, EndIndex - StartIndex + 1);
		}

		/// <summary>
		/// Index in Items of the item found in S at Index, the longest one winning, or -1.
		/// </summary>
		public static int FindIndex(this string S, int Index, string[] Items)
		{
			int found = -1;
			for (int i = 0; i < Items.Length; i++)
			{
				if (Index >= 0 && Items[i].Length > 0 && Index + Items[i].Length <= S.Length && string.CompareOrdinal(S, Index, Items[i], 0, Items[i].Length) == 0)
				{
					if (found == -1 || Items[found].Length < Items[i].Length)
						found = i;
				}
			}
			return found;
		}

		public static bool IsHex(string S)
		{
			foreach (char c in S)
				if (!Uri.IsHexDigit(c))
					return false;
			return true;
		}

		public static bool IsNumeric(this string S)
		{
			double d;
			return double.TryParse(S, out d);
		}

		public static string RemoveString(string S, string Remove)
		{
			return S.Replace(Remove, string.Empty);
		}

		public static string RemoveString(string S, string[] Removes)
		{
			foreach (string remove in Removes)
				S = RemoveString(S, remove);
			return S;
		}

		/// <summary>
		/// Removes one copy of Surround from each end where it stands: "word" gives word.
		/// </summary>
		public static string RemoveSurroundingString(this string S, string Surround)
		{
			if (S.StartsWith(Surround, StringComparison.Ordinal))
				S = S.Substring(Surround.Length);
			if (S.EndsWith(Surround, StringComparison.Ordinal))
				S = S.Substring(0, S.Length - Surround.Length);
			return S;
		}

		public static string RemoveWhiteSpace(this string S)
		{
			StringBuilder sb = new StringBuilder();
			foreach (char c in S)
				if (!char.IsWhiteSpace(c))
					sb.Append(c);
			return sb.ToString();
		}

		/// <summary>
		/// Removes white space only where Skip reports the position as not skipped.
		/// </summary>
		public static string RemoveWhiteSpace(this string S, SkipStringStream Skip)
		{
			Skip.Reset();
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < S.Length; i++)
				if (Skip.Skip(S, i) || !char.IsWhiteSpace(S[i]))
					sb.Append(S[i]);
			return sb.ToString();
		}

		public static string Replace(string S, string Find, string Replacement)
		{
			return S.Replace(Find, Replacement);
		}

		/// <summary>
		/// With CaseSensitive false, Find matches whatever its case.
		/// </summary>
		public static string Replace(string S, string Find, string Replacement, bool CaseSensitive)
		{
			if (CaseSensitive)
				return S.Replace(Find, Replacement);
			StringBuilder sb = new StringBuilder();
			int start = 0;
			int found = S.IndexOf(Find, StringComparison.OrdinalIgnoreCase);
			while (found >= 0)
			{
				sb.Append(S, start, found - start).Append(Replacement);
				start = found + Find.Length;
				found = S.IndexOf(Find, start, StringComparison.OrdinalIgnoreCase);
			}
			return sb.Append(S.Substring(start)).ToString();
		}

		/// <summary>
		/// Counts the positions that Skip reports as not skipped.
		/// </summary>
		public static int SkipLength(string S, SkipStringStream Skip)
		{
			Skip.Reset();
			int length = 0;
			for (int i = 0; i < S.Length; i++)
				if (!Skip.Skip(S, i))
					length++;
			return length;
		}

		/// <summary>
		/// Keeps only the skipped characters, such as the tags of a syllable.
		/// </summary>
		public static string SkipRemove(string S, SkipStringStream Skip)
		{
			Skip.Reset();
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < S.Length; i++)
				if (Skip.Skip(S, i))
					sb.Append(S[i]);
			return sb.ToString();
		}

		/// <summary>
		/// The skipped text just before the Index-th unskipped character, plus that character.
		/// </summary>
		public static string SkipRemove(string S, SkipStringStream Skip, int Index)
		{
			Skip.Reset();
			string skipped = string.Empty;
			int count = 0;
			for (int i = 0; i < S.Length; i++)
			{
				if (Skip.Skip(S, i))
					skipped += S[i];
				else if (count++ == Index)
					return skipped + S[i];
				else
					skipped = string.Empty;
			}
			return string.Empty;
		}

		#region SplitString
		public static string[] SplitString(this string S, string Separator)
		{
			return SplitString(S, new string[] { Separator }, 0, null, TorraliaStringSplitOptions.DoNotRemoveEmptyEntires);
		}

		public static string[] SplitString(this string S, string Separator, int Count)
		{
			return SplitString(S, new string[] { Separator }, Count, null, TorraliaStringSplitOptions.DoNotRemoveEmptyEntires);
		}

		public static string[] SplitString(this string S, string Separator, TorraliaStringSplitOptions Options)
		{
			return SplitString(S, new string[] { Separator }, 0, null, Options);
		}

		public static string[] SplitString(this string S, string[] Separators, TorraliaStringSplitOptions Options)
		{
			return SplitString(S, Separators, 0, null, Options);
		}

		public static string[] SplitString(this string S, string Separator, SkipStringStream Skip)
		{
			return SplitString(S, new string[] { Separator }, 0, Skip, TorraliaStringSplitOptions.DoNotRemoveEmptyEntires);
		}

		public static string[] SplitString(this string S, string Separator, SkipStringStream Skip, TorraliaStringSplitOptions Options)
		{
			return SplitString(S, new string[] { Separator }, 0, Skip, Options);
		}

		public static string[] SplitString(this string S, string[] Separators, SkipStringStream Skip, TorraliaStringSplitOptions Options)
		{
			return SplitString(S, Separators, 0, Skip, Options);
		}

		public static string[] SplitString(this string S, string Separator, int Count, SkipStringStream Skip)
		{
			return SplitString(S, new string[] { Separator }, Count, Skip, TorraliaStringSplitOptions.DoNotRemoveEmptyEntires);
		}

		public static string[] SplitString(this string S, string Separator, int Count, SkipStringStream Skip, TorraliaStringSplitOptions Options)
		{
			return SplitString(S, new string[] { Separator }, Count, Skip, Options);
		}

		/// <summary>
		/// Splits S on the longest separator found where Skip (if any) reports the position as
		/// not skipped, or where no region is open and the separator is one of Skip's
		/// IgnoreStrings. Count (0 for no limit) is the most pieces; the rest, separators included,
		/// goes into the last one.
		/// </summary>
		private static string[] SplitString(string S, string[] Separators, int Count, SkipStringStream Skip, TorraliaStringSplitOptions Options)
		{
			string[] output = new string[0];
			int pieces = 0;
			int start = 0;
			if (Skip != null)
				Skip.Reset();
			for (int i = 0; i < S.Length; i++)
			{
				bool skipped = Skip != null && Skip.Skip(S, i);
				if (i < start || (Count > 0 && pieces >= Count - 1))
					continue;
				int found = FindIndex(S, i, Separators);
				if (found == -1 || (skipped && (Skip.Length != 0 || Array.IndexOf(Skip.IgnoreStrings, Separators[found]) == -1)))
					continue;
				string separator = Separators[found];
				string piece = S.Substring(start, i - start);
				if ((Options & TorraliaStringSplitOptions.KeepDelimiter) != 0)
					piece += separator;
				if (AddPiece(ref output, piece, Options))
					pieces++;
				if ((Options & TorraliaStringSplitOptions.AddDelimiterToArray) != 0)
					PArray.IncrementArrayAndSetValue(ref output, separator);
				start = i + separator.Length;
			}
			AddPiece(ref output, S.Substring(start), Options);
			return output;
		}

		private static bool AddPiece(ref string[] Output, string Piece, TorraliaStringSplitOptions Options)
		{
			if ((Options & TorraliaStringSplitOptions.TrimWhiteSpace) != 0)
				Piece = Piece.Trim();
			if (Piece.Length == 0 && (Options & TorraliaStringSplitOptions.RemoveEmptySplitString) != 0)
				return false;
			PArray.IncrementArrayAndSetValue(ref Output, Piece);
			return true;
		}
		#endregion
	}
}
