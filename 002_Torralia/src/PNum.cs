using System;
using System.Globalization;

namespace Torralia
{
	/// <summary>
	/// Number helpers: padding, clamping, rounding, bases, parity and random values.
	/// </summary>
	public static class PNum
	{
		private static readonly System.Random vRandom = new System.Random();

		/// <summary>
		/// Left-pads with '0' to Digits; longer numbers stay whole. AddLeadingZeros(5, 2) gives "05".
		/// </summary>
		public static string AddLeadingZeros(int Value, int Digits)
		{
			return Value.ToString().PadLeft(Digits, '0');
		}

		public static int MaxMin(this int Value, int Min, int Max)
		{
			return Math.Min(Math.Max(Value, Min), Max);
		}

		public static byte MaxMin(this byte Value, byte Min, byte Max)
		{
			return Math.Min(Math.Max(Value, Min), Max);
		}

		/// <summary>
		/// The value, or 0 when it is negative.
		/// </summary>
		public static int EnsureAboveZero(int Value)
		{
			return Math.Max(Value, 0);
		}

		public static double EnsureAboveZero(double Value)
		{
			return Math.Max(Value, 0d);
		}

		/// <summary>
		/// Rounds half away from zero and writes the result with the invariant culture.
		/// </summary>
		public static string StringRound(double Value, int Decimals)
		{
			return Math.Round(Value, Decimals, MidpointRounding.AwayFromZero).ToString(CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// A random integer from Min to Max, both included.
		/// </summary>
		public static int Random(int Min, int Max)
		{
			return vRandom.Next(Min, Max + 1);
		}

		/// <summary>
		/// 1 gives "1st", 12 gives "12th", 23 gives "23rd".
		/// </summary>
		public static string ToOrdinalNumber(int Value)
		{
			if (Value % 100 >= 11 && Value % 100 <= 13)
				return Value + "th";
			switch (Value % 10)
			{
				case 1: return Value + "st";
				case 2: return Value + "nd";
				case 3: return Value + "rd";
				default: return Value + "th";
			}
		}

		public static bool IsEven(this int Value)
		{
			return Value % 2 == 0;
		}

		public static bool IsOdd(this int Value)
		{
			return !IsEven(Value);
		}

		public static bool IsBitOn(this int Value, int Mask)
		{
			return (Value & Mask) != 0;
		}

		/// <summary>
		/// Conversions between hexadecimal text and integers.
		/// </summary>
		public static class ChangeBase
		{
			/// <summary>
			/// "FF" gives 255.
			/// </summary>
			public static int HexToDecimal(string Hex)
			{
				return Convert.ToInt32(Hex, 16);
			}

			/// <summary>
			/// Upper-case hex padded with zeros to Digits: DecimalToHex(255, 4) gives "00FF".
			/// </summary>
			public static string DecimalToHex(int Value, int Digits)
			{
				return Value.ToString("X" + Digits);
			}
		}
	}
}
