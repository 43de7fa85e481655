/*
 * Builds exception objects with fixed English messages for callers to throw; neither method throws
 * anything itself.
 */
using System;

namespace Torralia
{
	public static class Errors
	{
		public static ArgumentOutOfRangeException LessThan(string Name, string Value)
		{
			return new ArgumentOutOfRangeException(Name, Name + " cannot be less than " + Value + ".");
		}

		public static Exception InvalidStringColour(string s)
		{
			return new Exception(s + " is not a valid colour.");
		}
	}
}
