using System;
using ScriptTimePrecision = Torralia.TimeFormat.TimePrecision;

namespace Torralia.IO.Scripting
{
	/// <summary>
	/// Represents time from the ASS system.
	/// </summary>
	public class ScriptTime
	{
		#region Constructors
		/// <summary>
		/// Initializes a new instance of an ScriptTime class.
		/// </summary>
		public ScriptTime()
		{
			Clear();
			vPrecision = ScriptTimePrecision.Two_Digits;
		}
		/// <summary>
		/// Initializes a new instance of an ScriptTime class.
		/// </summary>
		/// <param name="precision">The precision that this ScriptTime will have.</param>
		public ScriptTime(ScriptTimePrecision precision)
		{
			Clear();
			vPrecision = precision;
		}

		/// <summary>
		/// Initializes a new instance of an ScriptTime class.
		/// </summary>
		/// <param name="time">Time to parse.</param>
		public ScriptTime(string time)
		{
			Milliseconds = ToMilliseconds(time);
			vPrecision = ScriptTimePrecision.Two_Digits;
		}
		/// <summary>
		/// Initializes a new instance of an ScriptTime class.
		/// </summary>
		/// <param name="time">Time in Milliseconds.</param>
		public ScriptTime(int time)
		{
			Milliseconds = time;
			vPrecision = ScriptTimePrecision.Two_Digits;
		}

		/// <summary>
		/// Initializes a new instance of an ScriptTime class.
		/// </summary>
		/// <param name="time">Time to parse.</param>
		/// <param name="precision">The precision that this ScriptTime will have.</param>
		public ScriptTime(string time, ScriptTimePrecision precision)
		{
			Milliseconds = ToMilliseconds(time);
			vPrecision = precision;
		}
		/// <summary>
		/// Initializes a new instance of an ScriptTime class.
		/// </summary>
		/// <param name="time">Time in Milliseconds.</param>
		/// <param name="precision">The precision that this ScriptTime will have.</param>
		public ScriptTime(int time, ScriptTimePrecision precision)
		{
			Milliseconds = time;
			vPrecision = precision;
		}
		#endregion
		#region Properties
		/// <summary>
		/// 9:59:59.999 in milliseconds; the time format allows only one hours digit.
		/// </summary>
		public const int MaxValue = 35999999;
		public const int MinValue = 0;

		private ushort vMilliseconds;
		private byte vSeconds;
		private byte vMinutes;
		private byte vHours;

		private ScriptTimePrecision vPrecision;

		public ScriptTimePrecision Precision
		{
			get {return vPrecision;}
			set {vPrecision = value;}
		}
		/// <summary>
		/// Gets or sets the hours value of this ScriptTime.
		/// </summary>
		public int HoursValue
		{
			get {return vHours;}
			// These setters clamp each field to its range on its own, whereas the total setters
			// below carry overflow into the higher units.
			set {vHours = (byte)PNum.MaxMin(value, 0, 9);}
		}
		/// <summary>
		/// Gets or sets the minutes value of this ScriptTime.
		/// </summary>
		public int MinutesValue
		{
			get {return vMinutes;}
			set {vMinutes = (byte)PNum.MaxMin(value, 0, 59);}
		}
		/// <summary>
		/// Gets or sets the seconds value of this ScriptTime.
		/// </summary>
		public int SecondsValue
		{
			get {return vSeconds;}
			set {vSeconds = (byte)PNum.MaxMin(value, 0, 59);}
		}
		/// <summary>
		/// Gets or sets the milliseconds value of this ScriptTime.
		/// </summary>
		public int MillisecondsValue
		{
			get {return vMilliseconds;}
			set {vMilliseconds= (ushort)PNum.MaxMin(value, 0, 999);}
		}

		/// <summary>
		/// Gets the hour component of the time represented by this instance.
		/// </summary>
		public int Hours
		{
			get {return vHours;}
			set
			{
				if (value < 0)
				{
					// Negative totals clear the whole time to zero rather than throwing.
					Clear();
				}
				else if (value > 9)
				{
					// More than 9 hours saturates to the maximum time instead of wrapping.
					vMilliseconds = 999;
					vSeconds = 59;
					vMinutes = 59;
					vHours = 9;
				}
				else
					vHours = (byte)System.Math.Min(value, 9);
			}
		}
		/// <summary>
		/// Gets the total minutes component of the time represented by this instance.
		/// </summary>
		public int Minutes
		{
			get {return (vHours * 60) + vMinutes;}
			set
			{
				if (value < 0)
				{
					Clear();
				}
				else if (value > 59)
				{
					vMinutes = (byte)(value % 60);
					// The carry goes through the Hours setter, so an overflow beyond 9 hours
					// clamps every field to its maximum.
					Hours = (value - vMinutes) / 60;
				}
				else
				{
					// A total under one hour resets the hours, because the value replaces the
					// whole time, not only the minutes field.
					vHours = 0;
					vMinutes = (byte)value;
				}
			}
		}
		/// <summary>
		/// Gets the total seconds component of this ScriptTime.
		/// </summary>
		public int Seconds
		{
			get {return ((vHours * 60) + vMinutes) * 60 + vSeconds;}
			set
			{
				if (value < 0)
				{
					Clear();
				}
				else if (value > 59)
				{
					vSeconds = (byte)(value % 60);
					// The carry cascades into Minutes, which carries into Hours. For example, 3725
					// gives 5 seconds, then 62 minutes, which becomes 1 hour and 2 minutes.
					Minutes = (value - vSeconds) / 60;
				}
				else
				{
					vHours = 0;
					vMinutes = 0;
					vSeconds = (byte)value;
				}
			}
		}
		/// <summary>
		/// Gets the total milliseconds component of this ScriptTime.
		/// </summary>
		public int Milliseconds
		{
			get {return (((vHours * 60) + vMinutes) * 60 + vSeconds) * 1000 + vMilliseconds;}
			set
			{
				if (value < 0)
				{
					Clear();
				}
				else if (value > 999)
				{
					vMilliseconds = (ushort)(value % 1000);
					// 3723004 ms gives 4 ms, then 3723 s, which becomes 1:02:03.004.
					Seconds = (value - vMilliseconds) / 1000;
				}
				else
				{
					vHours = 0;
					vMinutes = 0;
					vSeconds = 0;
					vMilliseconds = (ushort)value;
				}
			}
		}
		/// <summary>
		/// Gets or sets the time of this ScriptTime.
		/// </summary>
		public string Time
		{
			get {return ToString();}
			set {Milliseconds = ToMilliseconds(value);}
		}

		/// <summary>
		/// Gets the total centiseconds component of this ScriptTime.
		/// </summary>
		public int Centiseconds
		{
			// Rounds half away from zero, so 15 ms becomes 2 centiseconds.
			get {return (int)System.Math.Round(Milliseconds / 10.0, System.MidpointRounding.AwayFromZero);}
		}
		#endregion

		#region Methods
		/// <summary>
		/// Clears the ScriptTime to "0:00:00.000".
		/// </summary>
		public void Clear()
		{
			vHours = 0;
			vMinutes = 0;
			vSeconds = 0;
			vMilliseconds = 0;
		}

		/// <summary>
		/// Converts a string representation of time to its ScriptTime equivalent. A return value indicates whether the operation succeeded.
		/// </summary>
		public static bool TryParse(string s, out ScriptTime result)
		{
			// Accepts only "H:MM:SS.cc" (10 characters) or "H:MM:SS.mmm" (11 characters), with one
			// hours digit. Minutes and seconds are not range-checked here.
			if (s.Length == 10 || s.Length == 11)
			{
				byte hours, minutes, seconds;
				ushort milliseconds;

				if (s.Substring(1, 1) == ":" && s.Substring(4, 1) == ":" && s.Substring(7, 1) == "." &&
					byte.TryParse(s.Substring(0, 1), out hours) && byte.TryParse(s.Substring(2, 2), out minutes) && byte.TryParse(s.Substring(5, 2), out seconds) && ushort.TryParse(s.Substring(8), out milliseconds))
				{
					if (s.Substring(8).Length == 2)
					{
						// Two fraction digits are centiseconds; multiplying by 10 turns them into
						// milliseconds.
						milliseconds *= 10;
						result = new ScriptTime(((hours * 60 + minutes) * 60 + seconds) * 1000 + milliseconds, ScriptTimePrecision.Two_Digits);
					}
					else
					{
						result = new ScriptTime(((hours * 60 + minutes) * 60 + seconds) * 1000 + milliseconds, ScriptTimePrecision.Three_Digits);
					}

					return true;
				}
			}

			// On failure, result is still a zero time, not null.
			result = new ScriptTime();
			return false;
		}
		/// <summary>
		/// Converts a string representation of time to its ScriptTime equivalent.
		/// </summary>
		public static ScriptTime Parse(string s)
		{
			// Parse decides precision by length alone and relies on ToMilliseconds to throw a
			// FormatException for any other form.
			if (s.Length == 10)
				return new ScriptTime(ToMilliseconds(s), ScriptTimePrecision.Two_Digits);
			else
				return new ScriptTime(ToMilliseconds(s), ScriptTimePrecision.Three_Digits);
		}

		/// <summary>
		/// Returns this ScriptTime as string.
		/// </summary>
		/// <returns>This ScriptTime as string.</returns>
		public override string ToString()
		{
			return ToTimeString(Milliseconds, vPrecision);
		}
		#endregion

		#region ICloneable
		/// <summary>
		/// Creates a new object that is a copy of the current instance.
		/// </summary>
		public object Clone()
		{
			return MemberwiseClone();
		}
		#endregion
		#region Public Static

		/// <summary>
		/// Converts a string time to Milliseconds.
		/// </summary>
		public static int ToMilliseconds(string s)
		{
			if (s.Length == 10 || s.Length == 11)
			{
				byte hours, minutes, seconds;
				ushort milliseconds;

				if (s.Substring(1, 1) == ":" && s.Substring(4, 1) == ":" && s.Substring(7, 1) == "." &&
					byte.TryParse(s.Substring(0, 1), out hours) && byte.TryParse(s.Substring(2, 2), out minutes) && byte.TryParse(s.Substring(5, 2), out seconds) && ushort.TryParse(s.Substring(8), out milliseconds))
				{
					if (s.Substring(8).Length == 2)
						return ((hours * 60 + minutes) * 60 + seconds) * 1000 + milliseconds * 10;
					else
						return ((hours * 60 + minutes) * 60 + seconds) * 1000 + milliseconds;
				}
			}

			throw new FormatException();
		}
		/// <summary>
		/// Converts a numeric value of time to its ScriptTime string representation.
		/// </summary>
		public static string ToTimeString(int time)
		{
			return ToTimeString(time, ScriptTimePrecision.Two_Digits);
		}
		/// <summary>
		/// Converts a numeric value of time to its ScriptTime string representation.
		/// </summary>
		public static string ToTimeString(int time, ScriptTimePrecision precision)
		{
			// Negative times print as zero, in the requested precision.
			if (time < 0)
			{
				if (precision == ScriptTimePrecision.Two_Digits)
					return "0:00:00.00";
				else
					return "0:00:00.000";
			}

			// For two digits the whole time is converted to centiseconds first, so rounding can
			// carry correctly into the seconds, for example 59995 ms becomes 0:01:00.00.
			if (precision == ScriptTimePrecision.Two_Digits)
				time = (int)System.Math.Round(time / 10.0, System.MidpointRounding.AwayFromZero);

			int milliseconds, seconds, minutes, hours;

			if (precision == ScriptTimePrecision.Two_Digits)
			{
				milliseconds = time % 100;
				// hours holds the running total of whole seconds here and is reduced step by step
				// to minutes and then hours.
				hours = (time - milliseconds) / 100;
			}
			else
			{
				milliseconds = time % 1000;
				hours = (time - milliseconds) / 1000;
			}
			seconds = hours % 60;
			hours = (hours - seconds) / 60;
			minutes = hours % 60;
			hours = (hours - minutes) / 60;
			// Times beyond 9 hours saturate to 9:59:59 with the largest fraction, which matches
			// the Hours setter.
			if (hours > 9)
			{
				milliseconds = precision == ScriptTimePrecision.Two_Digits ? 99 : 999;
				seconds = 59;
				minutes = 59;
				hours = 9;
			}

			object[] returnVal;
			if (precision == ScriptTimePrecision.Two_Digits)
			{
				returnVal = new object[7];
				returnVal[0] = hours;
				returnVal[1] = ":";
				returnVal[2] = PNum.AddLeadingZeros(minutes, 2);
				returnVal[3] = ":";
				returnVal[4] = PNum.AddLeadingZeros(seconds, 2);
				returnVal[5] = ".";
				returnVal[6] = PNum.AddLeadingZeros(milliseconds, 2);
			}
			else
			{
				returnVal = new object[7];
				returnVal[0] = hours;
				returnVal[1] = ":";
				returnVal[2] = PNum.AddLeadingZeros(minutes, 2);
				returnVal[3] = ":";
				returnVal[4] = PNum.AddLeadingZeros(seconds, 2);
				returnVal[5] = ".";
				returnVal[6] = PNum.AddLeadingZeros(milliseconds, 3);
			}

			return string.Concat(returnVal);
		}
		#endregion
	}
}
