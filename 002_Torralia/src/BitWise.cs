using Torralia.IO.Scripting.ASS;

namespace Torralia
{
	/// <summary>
	/// Flag tests on enumerations.
	/// </summary>
	public static class BitWise
	{
		/// <summary>
		/// True when every bit of Flag is set in Value.
		/// </summary>
		public static bool IsIn(TagType Value, TagType Flag)
		{
			return (Value & Flag) == Flag;
		}
	}
}
