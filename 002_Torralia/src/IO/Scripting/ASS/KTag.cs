namespace Torralia.IO.Scripting.ASS
{
	/// <summary>
	/// Karaoke tag kinds; each value is the index of its tag in Karaoke.KTags.
	/// </summary>
	public enum KTag
	{
		///<summary>\k: the syllable is highlighted at once.</summary>
		k_Highlight = 0,
		///<summary>\kf: the syllable fills from left to right.</summary>
		kf_Fill = 1,
		///<summary>\K: the same as \kf.</summary>
		K_Fill = 2,
		///<summary>\ko: the outline is highlighted.</summary>
		ko_Outline = 3
	}

	/// <summary>
	/// How AutoKaraTime divides a line into timed pieces.
	/// </summary>
	public enum KaraokeDivideMode
	{
		Character,
		CharacterNoSpace,
		Word
	}
}
