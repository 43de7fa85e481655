using System;

namespace Torralia
{
	/// <summary>
	/// Static helper class for exceptions.
	/// </summary>
	public static class Error
	{
		///<summary>Creates an ArgumentOutOfRangeException representing a value less than the specified minimum.</summary>
		///<param name="Name">String. The name of the value causing the error.</param>
		///<param name="Value">String. The numerical value of the minimum.</param>
		public static ArgumentOutOfRangeException LessThan(string Name, string Value)
		{
			// The first argument is the parameter name; the message repeats Name and shows the
			// minimum as text.
			return new ArgumentOutOfRangeException(Name, Name + " cannot be less than " + Value + ".");
		}
	}
}
