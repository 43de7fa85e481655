namespace Torralia.IO.Scripting.ASS
{
    /// <summary>
    /// Enumerated type representing all possible line types in an ASS events section.
    /// </summary>
    public enum EventType
	{
		///<summary>Represents an ASS 'Dialogue: ' line.</summary>
		Dialogue = 0,
		///<summary>Represents an ASS 'Comment: ' line.</summary>
		Comment = 1,
		///<summary>Represents an ASS ';' remark line.</summary>
		Remark = 2,
		///<summary>Represents a blank line with no prefix.</summary>
		Space = 3
	}
}
