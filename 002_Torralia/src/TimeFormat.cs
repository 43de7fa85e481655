using System;
using Torralia.IO.Scripting;

namespace Torralia
{
    ///<summary>
    ///Represents a valid timestamp for scripts. Includes method to parse from and to milliseconds for easy manipulation.
    ///</summary>
    public class TimeFormat
    {
        private string vTime;
        private TimePrecision vPrecision;

        /// <summary>
		/// Supported values for precision
        /// </summary>
        public enum TimePrecision
        {
			///<summary>Formats the time string with two digits, timing units are by centiseconds (100 per second).</summary>
            TwoDigits = 0,
			///<summary>Formats the time string with three digits, timing units are by milliseconds (1000 per second).</summary>
			ThreeDigits = 1,
			///<summary>The name ScriptTime uses for TwoDigits.</summary>
			Two_Digits = TwoDigits,
			///<summary>The name ScriptTime uses for ThreeDigits.</summary>
			Three_Digits = ThreeDigits
		};

		///<summary>Initializes the TimeFormat by the string.</summary>
		///<param name="Time">String. The formatted time, should adhere to time format of 0:00:00.00 (ASS) or 0:00:00.000.</param>
		public TimeFormat(string Time)
        {
            vTime = Time;
            vPrecision = TimePrecision.TwoDigits;
        }
		
		///<summary>Initializes the TimeFormat by the number of milliseconds.</summary>
		///<param name="Time">Integer. The time in milliseconds.</param>
		public TimeFormat(int Time)
		{
			vTime = FormatTime(Time);
			vPrecision = TimePrecision.TwoDigits;
		}

		///<summary>Initializes the TimeFormat by the string and the precision.</summary>
		///<param name="Time">String. The formatted time, should adhere to time format of 0:00:00.00 (ASS) or 0:00:00.000.</param>
		///<param name="Precision">TimePrecision. The number of digits to use to store/omit the milliseconds.</param>
		public TimeFormat(string Time, TimePrecision Precision)
        {
            vTime = Time;
            vPrecision = Precision;
        }
		
		///<summary>Initializes the TimeFormat by the number of milliseconds.</summary>
		///<param name="Time">Integer. The number of millisecond.s</param>
		///<param name="Precision">TimePrecision. The number of digits to use to store/omit the milliseconds.</param>
		public TimeFormat(int Time, TimePrecision Precision)
		{
			vTime = FormatTime(Time, Precision);
			vPrecision = Precision;
		}

		///<summary>Initializes the TimeFormat by the string "0:00:00.00".</summary>
		public TimeFormat()
        {
            vTime = "0:00:00.00";
            vPrecision = TimePrecision.TwoDigits;
        }

		///<summary>Initializes the TimeFormat by the string "0:00:00.00" and sets the Precision.</summary>
		///<param name="Precision">TimePrecision. The number of digits to use to store/omit the milliseconds.</param>
		public TimeFormat(TimePrecision Precision)
        {
            vPrecision = Precision;
            if (vPrecision == TimePrecision.ThreeDigits)
                vTime = "0:00:00.000";
            else
                vTime = "0:00:00.00";
        }

		///<summary>Retreives the Formatted Time.</summary>
		public string GetFormattedTime()
        {
            return vTime;
        }

		///<summary>Retreives the UnFormatted Time.</summary>
		public int GetUnFormattedTime()
        {
            return UnFormatTime(vTime, vPrecision);
        }
		
		///<summary>Returns the value represented by the time string to milliseconds.</summary>
        ///<param name="Time">String. The value to convert. Use the format 0:00:00.00 (ASS) or 0:00:00.000.</param>
		public static int UnFormatTime(string Time)
		{
			// Parsing is by fixed position, so the hour must be a single digit; "1:02:03.45" gives
			// 3723450 ms. Any other layout breaks the offsets or makes int.Parse throw.
			int h = int.Parse(Time.Substring(0, 1));		//Hours
			int m = int.Parse(Time.Substring(2, 2));			//Minutes
			int s = int.Parse(Time.Substring(5, 2));			//Seconds
			// Only two fraction digits are read, so a three-digit string loses its last digit with
			// this overload.
			int cs = int.Parse(Time.Substring(8, 2));				//Centiseconds

			return h * 3600 * 1000 + m * 60 * 1000 + s * 1000 + cs * 10 + 0;
		}
		
		///<summary>Returns the value represented by the time string to milliseconds.</summary>
        ///<param name="Time">String. The value to convert. Use the format 0:00:00.00 (ASS) or 0:00:00.000.</param>
		///<param name="Precision">TimePrecision. What format of time is used in the string.</param>
		public static int UnFormatTime(string Time, TimePrecision Precision)
		{
			if (Precision == TimePrecision.ThreeDigits)
			{
				int h = int.Parse(Time.Substring(0, 1));		//Hours
				int m = int.Parse(Time.Substring(2, 2));			//Minutes
				int s = int.Parse(Time.Substring(5, 2));			//Seconds
				int ms = int.Parse(Time.Substring(8, 3));				//Milliseconds

				return h * 3600 * 1000 + m * 60 * 1000 + s * 1000 + ms + 0;
			}
			else
				return UnFormatTime(Time);
		}
		
		///<summary>Returns the value represented by the time string to milliseconds.</summary>
		///<param name="Time">Integer. The value to convert.</param>
		public static string FormatTime(int Time)
		{
			return FormatTime(Time, TimePrecision.TwoDigits);
		}
		
		///<summary>Returns the value represented by the time string to milliseconds.</summary>
		///<param name="Time">Integer. The value to convert.</param>
		///<param name="Precision">TimePrecision. What format of time is used in the string.</param>
		public static string FormatTime(int Time, TimePrecision Precision)
		{
			int Hours = 0;
			int Minutes = 0;
			int Seconds = 0;

			if (Precision != TimePrecision.ThreeDigits && Time >= 0)
				Time = (int)Math.Round(Time / 10d, MidpointRounding.AwayFromZero) * 10;

			int Read = Time;
			if (Read >= 1000)
			{
				int CalcTotal = Read % 1000;
				Seconds += (Read - CalcTotal) / 1000;
				Read = CalcTotal;
			}
			else if (Read < 0)
				return Precision == TimePrecision.ThreeDigits ? "0:00:00.000" : "0:00:00.00";
			
			if (Seconds >= 60)
			{
				int CalcTotal = Seconds % 60;
				Minutes += (Seconds - CalcTotal) / 60;
				Seconds = CalcTotal;
			}

			if (Minutes >= 60)
			{
				int CalcTotal = Minutes % 60;
				Hours += (Minutes - CalcTotal) / 60;
				Minutes = CalcTotal;
			}

			// Times beyond 9 hours saturate to 9:59:59 with the largest fraction, so the single
			// hour digit that UnFormatTime expects still holds.
			if (Hours > 9)
			{
				Hours = 9;
				Minutes = 59;
				Seconds = 59;
				Read = Precision == TimePrecision.ThreeDigits ? 999 : 990;
			}

			if (Precision == TimePrecision.ThreeDigits)
				return Hours + ":" + PNum.AddLeadingZeros(Minutes, 2) + ":" + PNum.AddLeadingZeros(Seconds, 2) + "." + PNum.AddLeadingZeros(Read, 3);
			else
			{
				// Turns the millisecond remainder into centiseconds: 450 ms gives 45, written as
				// ".45".
				Read = (int)Math.Round(Read / 10d, MidpointRounding.AwayFromZero);
				return Hours + ":" + PNum.AddLeadingZeros(Minutes, 2) + ":" + PNum.AddLeadingZeros(Seconds, 2) + "." + PNum.AddLeadingZeros(Read, 2);
			}
		}

		///<summary>Gets the time as a string value.</summary>
        public override string ToString()
        {
            return vTime;
        }
		
		///<summary>Sets the time.</summary>
        ///<param name="Time">Integer. The time, in milliseconds, to set.</param>
		public void SetTime(int Time)
		{
			vTime = FormatTime(Time, vPrecision);
		}

		///<summary>Sets the time.</summary>
        ///<param name="Time">String. The time the set. Should adhere to the format 0:00:00.00 (ASS) or 0:00:00.000.</param>
		public void SetTime(string Time)
		{
			vTime = Time;
		}

		///<summary>Adds the specified time.</summary>
		///<param name="Time">Integer. The number of milliseconds to add.</param>
		public void AddTime(int Time)
		{
			vTime = FormatTime(UnFormatTime(vTime, vPrecision) + Time, vPrecision);
		}

		///<summary>Adds the specified time.</summary>
		///<param name="Time">String. The difference to add to the existing time.</param>
		///<preconditions>Time should be in the format 0:00:00.00 (ASS) or 0:00:00.000.</preconditions>
		public void AddTime(string Time)
		{
			vTime = FormatTime(UnFormatTime(vTime, vPrecision) + UnFormatTime(Time), vPrecision);
		}

		///<summary>Subtracts the specified time.</summary>
		///<param name="Time">Integer. The number of milliseconds to subtract.</param>
		public void SubtractTime(int Time)
		{
			vTime = FormatTime(UnFormatTime(vTime, vPrecision) - Time, vPrecision);
		}

		///<summary>Subtracts the specified time.</summary>
		///<param name="Time">String. The difference to subtract from the existing time.</param>
		///<preconditions>Time should be in the format 0:00:00.00 (ASS) or 0:00:00.000.</preconditions>
		public void SubtractTime(string Time)
		{
			// A result below zero is clamped to zero by FormatTime.
			vTime = FormatTime(UnFormatTime(vTime, vPrecision) - UnFormatTime(Time), vPrecision);
		}
    }
}
