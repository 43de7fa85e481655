using System;

using Torralia.IO.Scripting.ASS;

namespace Torralia.IO.Scripting.ASS
{
	/// <summary>
	/// Represents a Karaoke timing.
	/// </summary>
	public class KaraokeTiming: ICloneable
	{
		public KaraokeTiming()
		{
			vTime = 0;
			vKTag = KTag.k_Highlight;
			vSyllable = string.Empty;
		}
		public KaraokeTiming(KTag kTag, int time)
		{
			vTime = time;
			vKTag = kTag;
			vSyllable = string.Empty;
		}
		public KaraokeTiming(KTag kTag, int time, string syllable)
		{
			vTime = time;
			vKTag = kTag;
			vSyllable = syllable;
		}

		private int vTime;
		private KTag vKTag;
		private string vSyllable;

		/// <summary>
		/// Gets the KTag as a string.
		/// </summary>
		public string KTagToString
		{
			// Relies on the KTag enum values being 0 to 3, in the same order as KaraokeLine.KTags.
			get {return KaraokeLine.KTags[(int)vKTag];}
		}
		/// <summary>
		/// Gets or sets the KTag.
		/// </summary>
		public KTag KTag
		{
			get {return vKTag;}
			set {vKTag = value;}
		}
		/// <summary>
		/// Gets or sets the syllable.
		/// </summary>
		public string Syllable
		{
			get {return vSyllable;}
			set {vSyllable = value;}
		}
		/// <summary>
		/// Gets the length of the syllable after all tags and special characters have been removed.
		/// </summary>
		public int Length
		{
			get {return SyllableNoTagsOrSpecialCharacters.Length;}
		}
		/// <summary>
		/// Gets the tag-free version of the syllable.
		/// </summary>
		public string SyllableNoTags
		{
			get {return Tags.RemoveTags(vSyllable);}
		}
		/// <summary>
		/// Gets the tag-free & special character-free version of the syllable.
		/// </summary>
		public string SyllableNoTagsOrSpecialCharacters
		{
			get {return PString.Replace(Tags.RemoveLineBreaks(Tags.RemoveTags(vSyllable)), "\\h", " ");}
		}
		/// <summary>
		/// Gets or sets the time of the timing.
		/// </summary>
		public int Time
		{
			get {return vTime;}
			set {vTime = value;}
		}
		/// <summary>
		/// Returns a character of the processed syllable without losing special characters and tags.
		/// </summary>
		/// <param name="index">The character to take.</param>
		public string Character(int index)
		{
			// A syllable with no visible characters is treated as a single character at index 0;
			// any other index returns empty.
			if (SyllableNoTagsOrSpecialCharacters == string.Empty)
			{
				if (index == 0)
					return vSyllable;
				else
					return string.Empty;
			}

			SkipStringStream skip = new SkipStringStream(new SkipItem("{", "}"));
			// Only the first two special characters are ignored here, unlike the karaoke-line
			// helpers, which ignore all of them.
			skip.AddIgnoreString(Tags.SpecialCharacters[0]);
			skip.AddIgnoreString(Tags.SpecialCharacters[1]);

			bool startFound = false;
			int startIndex = 0;
			int characterIndex = 0;
			for (int c = 0; c < vSyllable.Length; c ++)
			{
				if (skip.Skip(vSyllable, c))
				{
					// Skipped text, such as tags, that comes right before the wanted character is
					// kept with it. Skipped text at the end of the syllable joins the last
					// character.
					if (c == vSyllable.Length - 1 && characterIndex == index)
					{
						return vSyllable.Substring(startIndex);
					}
					else if (!startFound && characterIndex == index)
					{
						startIndex = c;
						startFound = true;
					}
				}
				else if (PString.SafeSubstring(vSyllable, c, 2) == "\\h")
				{
					startFound = false;
					if (characterIndex == index)
						return vSyllable.Substring(startIndex, c - startIndex + 2);

					startIndex = c + 2;
					c ++;
					characterIndex ++;
				}
				else
				{
					startFound = false;
					if (characterIndex == index)
						return vSyllable.Substring(startIndex, c - startIndex + 1);

					startIndex = c + 1;
					characterIndex ++;
				}
			}

			return string.Empty;
		}
		/// <summary>
		/// Returns the KaraokeTiming as a string.
		/// </summary>
		public override string ToString()
		{
			// Writes the time as centiseconds after the tag name. For example, KTag.k_Highlight
			// with a time of 25 and "ka" gives "{\k25}ka".
			return "{" + KTagToString + Time.ToString() + "}" + Syllable;
		}

		#region ICloneable
		public object Clone()
		{
			return MemberwiseClone();
		}
		#endregion
	}
}
