using System;

using Torralia;
using Torralia.IO.Scripting;
using Torralia.IO.Scripting.ASS;

namespace Torralia.IO.Scripting.ASS
{
	/// <summary>
	/// Represents a Karaoke line.
	/// </summary>
	public class KaraokeLine: ICloneable
	{
		/// <summary>
		/// Parses the raw line as given; use the overload taking organize to run Tags.Organize
		/// first.
		/// </summary>
		public KaraokeLine(string line)
		{
			ParseKaraTimings(line);
		}
		public KaraokeLine(string line, bool organize)
		{
			string tagLine;

			if (organize)
				tagLine = Tags.Organize(line);
			else
				tagLine = line;

			ParseKaraTimings(tagLine);
		}

		/// <summary>
		/// Starts empty so that ToString, TotalTime and Clone all work on a line with no karaoke
		/// tags.
		/// </summary>
		private KaraokeTiming[] vTimings = new KaraokeTiming[0];
		private string vStartTags = string.Empty;

		/// <summary>
		/// Gets or sets the KaraokeTiming's of the line.
		/// </summary>
		public KaraokeTiming[] Timings
		{
			get {return vTimings;}
			set {vTimings = value;}
		}
		/// <summary>
		/// Gets or sets the starting tag(s) of the line.
		/// </summary>
		public string StartTags
		{
			get {return vStartTags;}
			set {vStartTags = value;}
		}
		/// <summary>
		/// Gets the whole line
		/// </summary>
		public string Line
		{
			get {return ToString();}
		}
		/// <summary>
		/// Gets the tag-free version of the whole line.
		/// </summary>
		public string LineNoTags
		{
			get {return Tags.RemoveTags(ToString());}
		}
		/// <summary>
		/// Gets the tag-free & special character-free version of the whole line.
		/// </summary>
		public string LineNoTagsOrSpecialCharacters
		{
			get {return PString.Replace(Tags.RemoveLineBreaks(Tags.RemoveTags(ToString())), "\\h", " ");}
		}
		/// <summary>
		/// Gets the length of the tag-free & special character-free version of the line.
		/// </summary>
		public int Length
		{
			get {return LineNoTagsOrSpecialCharacters.Length;}
		}
		/// <summary>
		/// Returns an array of the karaoke tags.
		/// </summary>
		public static string[] KTags
		{
			get {return vKTags;}
		}
		/// <summary>
		/// The order must match the KTag enum, because a KTag is cast to an int and used as an
		/// index into this array, and the parser casts a match index back to KTag.
		/// </summary>
		private static string[] vKTags = new string[] {"\\k", "\\kf", "\\K", "\\ko"};
		/*
		 * KTags
		 * {\k[time]} or {\kf[time]}
		 * 	time = length in 1/100 sec of highlighted phase
		 * {\K[time]} or {\ko[time]}
		 * 	time = length in 1/100 sec of outlined phase
		 */
		#region Parse
		private void ParseKaraTimings(string Line)
		{
			// startIndex marks where the current k tag begins and endIndex marks where its tag
			// text ends; startIndex > endIndex means a tag's time has not been closed yet.
			int startIndex = 0, endIndex = 0;
			int KIndex = -1;
			// A line too short for the loop, or with no k tag, is all start tags.
			vStartTags = Line;

			// Scanning starts at 1 because a k tag is always preceded by at least its opening
			// brace, and c - 1 is read on every match.
			for (int c = 1; c < Line.Length; c ++)
			{
				int k = PString.FindIndex(Line, c, KTags);
				// A new k tag inside the same brace block closes the previous timing, whose slot
				// is still null; its time runs up to the character before this tag.
				if (vTimings.Length != 0 && k >= 0 && vTimings[vTimings.GetUpperBound(0)] == null)
				{
					endIndex = c - 1;
					vTimings[vTimings.GetUpperBound(0)] = new KaraokeTiming((KTag)KIndex, int.Parse(PString.Cut(Line, startIndex + KTags[KIndex].Length, c - 1)), string.Empty);
				}
				// is true if: +n - has a tag
				if (k >= 0)
				{
					KIndex = k;

					if (vTimings.Length != 0)
					{
						// If the tag opens its own brace block, the text since the last tag ends
						// before that brace. Otherwise the tag shares a block with other tags, so
						// that block's text is appended and closed again with a brace.
						if (Line.Substring(c - 1, 1) == "{")
							vTimings[vTimings.GetUpperBound(0)].Syllable += PString.Cut(Line, endIndex + 1, c - 2);
						else if (vTimings[vTimings.GetUpperBound(0)].Syllable != string.Empty)
							vTimings[vTimings.GetUpperBound(0)].Syllable += PString.Cut(Line, endIndex + 1, c - 1) + "}";
					}
					else
					{
						// Everything before the first k tag becomes the start tags. When the tag
						// shares a block, the block is re-closed so that ToString, which adds its
						// own "{", stays balanced.
						if (Line.Substring(c - 1, 1) == "{")
							vStartTags = Line.Substring(0, c-1);
						else
							vStartTags = Line.Substring(0, c) + "}";
					}

					startIndex = c;
					
					// Adds an empty (null) slot for the timing just found; it is filled in once
					// the end of the tag's time is seen.
					PArray.IncrementArray(ref vTimings);
				}
				else if (Line.Substring(c, 1) == "}" && startIndex > endIndex)
				{
					endIndex = c;
					// The tag ends its brace block, so the number runs from just after the tag
					// name to before the brace. int.Parse throws if that text is not a number.
					vTimings[vTimings.GetUpperBound(0)] = new KaraokeTiming((KTag)KIndex, int.Parse(PString.Cut(Line, startIndex + KTags[KIndex].Length, c - 1)), string.Empty);
				}
				else if (Line.Substring(c, 1) == "\\" && startIndex > endIndex)
				{
					endIndex = c - 1;
					// Another tag follows in the same block; the syllable starts as "{" so that
					// those following tags stay inside a brace when the line is rebuilt.
					vTimings[vTimings.GetUpperBound(0)] = new KaraokeTiming((KTag)KIndex, int.Parse(PString.Cut(Line, startIndex + KTags[KIndex].Length, c - 1)), "{");
				}
				else if (c == Line.Length - 1 && vTimings.Length != 0)
				{
					// On the last character the remaining text belongs to the last syllable.
					vTimings[vTimings.GetUpperBound(0)].Syllable += PString.Cut(Line, endIndex + 1, c);
				}
			}
		}
		#endregion
		/// <summary>
		/// Returns the total time of a karaoke line.
		/// </summary>
		public int TotalTime()
		{
			int total = 0;

			if (vTimings.Length!= 0)
			{
				for (int i = 0; i <= vTimings.GetUpperBound(0); i ++)
				{
					total += vTimings[i].Time;
				}
			}

			return total;
		}
		/// <summary>
		/// Returns the total time of a karaoke line.
		/// </summary>
		public int TotalTime(int index)
		{
			// An index of -1 means "before the first timing" and sums to 0. An index past the end
			// is clamped, so the whole line is summed.
			if (index == -1)
				return 0;

			int total = 0;

			if (vTimings.Length != 0)
			{
				for (int i = 0; i <= System.Math.Min(index, vTimings.GetUpperBound(0)); i ++)
				{
					total += vTimings[i].Time;
				}
			}

			return total;
		}
		/// <summary>
		/// Adds an {\k}/{\kf}/{\ko} tag to the beginning of the line.
		/// </summary>
		/// <param name="Time"></param>
		public void AddLeadInTime(int Time)
		{
			// Zero or negative lead-in times are ignored, so no empty {\k0} tag is ever added.
			if (Time > 0)
			{
				PArray.InsertItem(ref vTimings, 0);
				vTimings[0] = new KaraokeTiming(KTag.k_Highlight, Time);
			}
		}
		/// <summary>
		///  Adds an {\k}/{\kf}/{\ko} tag before each syllable of a line.
		/// </summary>
		public static string AutoKaraTime(string line, KaraokeDivideMode divideMode)
		{
			// Existing karaoke tags are stripped first so that retiming does not stack new k tags
			// on the old ones.
			line = Tags.RemoveTags(line, TagType.Karaoke);
			string returnVal = "";

			// Brace blocks and the script's special characters are skipped, so a timing tag is
			// never placed inside an override block or inside an escape sequence.
			SkipStringStream skip = new SkipStringStream(new SkipItem("{", "}"));

			for (int c = 0; c < Tags.SpecialCharacters.Length; c ++)
			{
				skip.AddIgnoreString(Tags.SpecialCharacters[c]);
			}

			if (divideMode == KaraokeDivideMode.Character)
			{
				for (int c = 0; c < line.Length; c ++)
				{
					if (!skip.Skip(line, c))
						returnVal += "{\\k1}" + PString.CharAt(line, c);
					else
						returnVal += PString.CharAt(line, c);
				}
			}
			else if (divideMode == KaraokeDivideMode.CharacterNoSpace)
			{
				for (int c = 0; c < line.Length; c ++)
				{
					if (!skip.Skip(line, c))
					{
						if (char.IsWhiteSpace(line, c))
							returnVal += PString.CharAt(line, c);
						else
							returnVal += "{\\k1}" + PString.CharAt(line, c);
					}
					else
						returnVal += PString.CharAt(line, c);
				}
			}
			else if (divideMode == KaraokeDivideMode.Word)
			{
				string[] specialCharacters = Tags.SpecialCharacters;
				// In word mode the special characters also count as word breaks, so a line break
				// splits words just as a space does.
				PArray.Concat(ref specialCharacters, PString.WhiteSpace);

				string[] lineArray = PString.SplitString(line, specialCharacters, skip, TorraliaStringSplitOptions.KeepDelimiter);
				for (int c = 0; c <= lineArray.GetUpperBound(0); c ++)
				{
					returnVal += "{\\k1}" + lineArray[c];
				}
			}

			return returnVal;
		}
		/// <summary>
		///  Adds an {\k}/{\kf}/{\ko} tag before each syllable of a line.
		/// </summary>
		public static string AutoKaraTime(string line, int time, KaraokeDivideMode divideMode)
		{
			line = Tags.RemoveTags(line, TagType.Karaoke);
			string returnVal = "";

			SkipStringStream skip = new SkipStringStream(new SkipItem("{", "}"));

			for (int c = 0; c < Tags.SpecialCharacters.Length; c ++)
			{
				skip.AddIgnoreString(Tags.SpecialCharacters[c]);
			}

			if (divideMode == KaraokeDivideMode.Character)
			{
				for (int c = 0; c < line.Length; c ++)
				{
					if (!skip.Skip(line, c))
						returnVal += "{\\k" + time.ToString() + "}" + PString.CharAt(line, c);
					else
						returnVal += PString.CharAt(line, c);
				}
			}
			else if (divideMode == KaraokeDivideMode.CharacterNoSpace)
			{
				for (int c = 0; c < line.Length; c ++)
				{
					if (!skip.Skip(line, c))
					{
						if (char.IsWhiteSpace(line, c))
							returnVal += PString.CharAt(line, c);
						else
							returnVal += "{\\k" + time.ToString() + "}" + PString.CharAt(line, c);
					}
					else
						returnVal += PString.CharAt(line, c);
				}
			}
			else if (divideMode == KaraokeDivideMode.Word)
			{
				// Unlike the untimed overload, this one splits on whitespace only; special
				// characters stay inside the words.
				string[] lineArray = PString.SplitString(line, PString.WhiteSpace, skip, TorraliaStringSplitOptions.KeepDelimiter);
				for (int c = 0; c <= lineArray.GetUpperBound(0); c ++)
				{
					returnVal += "{\\k" + time.ToString() + "}" + lineArray[c];
				}
			}

			return returnVal;
		}
		/// <summary>
		/// Adds {/k} tags over a time period.
		/// </summary>
		/// <param name="line"></param>
		/// <param name="startTime"></param>
		/// <param name="endTime"></param>
		/// <returns></returns>
		public static string AutoKaraTime(string line, ScriptTime startTime, ScriptTime endTime)
		{
			line = Tags.RemoveTags(line, TagType.Karaoke);

			// The span is converted to centiseconds, the unit of k tags. For example, 1234 ms to
			// 3456 ms gives 222.2, which rounds to 222.
			int availableTime = (int)System.Math.Round((endTime.Milliseconds - startTime.Milliseconds) / 10.0, System.MidpointRounding.AwayFromZero);
			if (availableTime < 0)
				throw new ArgumentOutOfRangeException("startTime", "The start time is greater then the end time.");

			SkipStringStream skip = new SkipStringStream(new SkipItem("{", "}"));
			for (int i = 0; i <= Tags.SpecialCharacters.GetUpperBound(0); i ++)
				skip.AddIgnoreString(Tags.SpecialCharacters[i]);

			// The total length excludes whitespace, tags and special characters, so that only
			// visible characters share the time. A line with no such characters gets times of 0.
			int lenTagFree = PString.SkipLength(PString.RemoveWhiteSpace(line), skip);

			string[] syllables = PString.SplitString(line, PString.WhiteSpace, skip, TorraliaStringSplitOptions.AddDelimiterToArray);
			string returnStr = "";
			// Steps by 2 because AddDelimiterToArray puts each delimiter at the odd index after
			// its syllable.
			for (int i = 0; i <= syllables.GetUpperBound(0); i = i + 2)
			{
				int syllableLength = PString.SkipLength(syllables[i], skip);

				// take the syllable length ratio & multiply by the available time
				// if syllableLength = 3; lenTagFree = 12; availableTime = 5
				// 3 / 12 * 5 = 1.25
				int syllableTime = lenTagFree == 0 ? 0 : (int)System.Math.Round((syllableLength * availableTime) / (double)lenTagFree, System.MidpointRounding.AwayFromZero);
				// Each syllable is rounded on its own, so the sum of the k times can differ from
				// availableTime by a few centiseconds.
				returnStr += "{\\k" + syllableTime.ToString() + "}" + syllables[i];
				if (i < syllables.GetUpperBound(0))	// the last item is the delimiter (if you use TorraliaStringSplitOptions.AddDelimiterToArray)
					returnStr += syllables[i + 1];
			}

			return returnStr;
		}
		/// <summary>
		/// Returns the whole line in string format
		/// This string will be valid for reinsertion into the Script.
		/// </summary>
		public override string ToString()
		{
			string returnStr = vStartTags;
			for (int i = 0; i <= vTimings.GetUpperBound(0); i ++)
			{
				returnStr += vTimings[i].ToString();
			}

			return returnStr;
		}
		#region ICloneable
		public object Clone()
		{
			// MemberwiseClone shares the timings array, so a new array is made and each timing is
			// cloned into it.
			KaraokeLine copy = (KaraokeLine)MemberwiseClone();

			copy.Timings = new KaraokeTiming[vTimings.Length];

			for (int i = 0; i <= vTimings.GetUpperBound(0); i ++)
			{
				copy.Timings[i] = (KaraokeTiming)vTimings[i].Clone();
			}

			return copy;
		}
		#endregion
	}
}
