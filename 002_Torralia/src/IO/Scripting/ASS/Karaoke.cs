using System;
using Torralia.IO.Scripting;

namespace Torralia.IO.Scripting.ASS
{
    /// <summary>
    /// Helper class containing various karaoke parsing and converting methods.
    /// </summary>
    public static class Karaoke
    {
		/// <summary>
		/// Constant array containing the valid karaoke tags.
		/// </summary>
		public static string[] KTags { get { return vKTags; } }
		/// <summary>
		/// Order matters: the position of each tag matches the integer value of KTag, which
		/// KaraokeTiming casts in both directions.
		/// </summary>
		private static string[] vKTags = { "\\k", "\\kf", "\\K", "\\ko" };

		/// <summary>
		/// Adds timing tags automatically to a line.
		/// </summary>
		/// <param name="Line">String. The line to add the timing tags to.</param>
		/// <param name="DivideMode">KaraokeDivideMode. How to divide up the line for tags.</param>
		/// <returns>String. The line with the timing tags.</returns>
		public static string AutoKaraTime(this string Line, KaraokeDivideMode DivideMode)
        {
            // Existing karaoke tags are stripped first, so running this again replaces the timing
            // instead of stacking it.
            Line = Tags.RemoveTags(Line, TagType.Karaoke);
            string OutputLine = "";
            // Text inside braces and the special character sequences are skipped, so override tags
            // and \N-style codes get no timing of their own.
            SkipStringStream Skip = new SkipStringStream(new SkipItem("{", "}"));
            for (int i = 0; i <= Tags.SpecialCharacters.GetUpperBound(0); ++i)
                Skip.AddIgnoreString(Tags.SpecialCharacters[i]);
            if (DivideMode == KaraokeDivideMode.Character)
            {
                for (int i = 0; i < Line.Length; ++i)
                {
                    if (Skip.Skip(Line, i) == false)
                        OutputLine += "{\\k1}" + PString.CharAt(Line, i);
                    else
                        OutputLine += PString.CharAt(Line, i);
                }
            }
            else if (DivideMode == KaraokeDivideMode.CharacterNoSpace)
            {
                for (int i = 0; i < Line.Length; ++i)
                {
                    if (Skip.Skip(Line, i) == false)
                    {
                        // Whitespace is copied without a tag, so it joins the timing of the
                        // character before it.
                        if (char.IsWhiteSpace(Line, i) == true)
                            OutputLine += PString.CharAt(Line, i);
                        else
                            OutputLine += "{\\k1}" + PString.CharAt(Line, i);
                    }
                    else
                        OutputLine += PString.CharAt(Line, i);
                }
            }
            else if (DivideMode == KaraokeDivideMode.Word)
            {
                // In word mode the special sequences also split words here, unlike the overload
                // that takes an initial time, which splits on whitespace only.
                string[] Delimiters = Tags.SpecialCharacters;
                PArray.Concat<string>(ref Delimiters, PString.WhiteSpace);
                string[] Word = PString.SplitString(Line, Delimiters, Skip, TorraliaStringSplitOptions.KeepDelimiter);
                for (int i = 0; i <= Word.GetUpperBound(0); ++i)
                    OutputLine += "{\\k1}" + Word[i];
            }
            return OutputLine;
        }

		/// <summary>
		/// Adds timing tags automatically to a line, with an initial time.
		/// </summary>
		/// <param name="Line">String. The line to add the timing tags to.</param>
		/// <param name="Time">Integer. The initial time.</param>
		/// <param name="DivideMode">KaraokeDivideMode. How to divide up the line for tags.</param>
		/// <returns>String. The line with the timing tags.</returns>
		public static string AutoKaraTime(this string Line, int Time, KaraokeDivideMode DivideMode)
        {
            Line = Tags.RemoveTags(Line, TagType.Karaoke);
            string OutputLine = "";
            SkipStringStream Skip = new SkipStringStream(new SkipItem("{", "}"));
            for (int i = 0; i <= Tags.SpecialCharacters.GetUpperBound(0); ++i)
                Skip.AddIgnoreString(Tags.SpecialCharacters[i]);
            if (DivideMode == KaraokeDivideMode.Character)
            {
                for (int i = 0; i < Line.Length; ++i)
                {
                    if (Skip.Skip(Line, i) == false)
                        OutputLine += "{\\k" + Time + "}" + PString.CharAt(Line, i);
                    else
                        OutputLine += PString.CharAt(Line, i);
                }
            }
            else if (DivideMode == KaraokeDivideMode.CharacterNoSpace)
            {
                for (int i = 0; i < Line.Length; ++i)
                {
                    if (Skip.Skip(Line, i) == false)
                    {
                        if (char.IsWhiteSpace(Line, i) == true)
                            OutputLine += PString.CharAt(Line, i);
                        else
                            OutputLine += "{\\k" + Time + "}" + PString.CharAt(Line, i);
                    }
                    else
                        OutputLine += PString.CharAt(Line, i);
                }
            }
            else if (DivideMode == KaraokeDivideMode.Word)
            {
                string[] Word = PString.SplitString(Line, PString.WhiteSpace, Skip, TorraliaStringSplitOptions.KeepDelimiter);
                for (int i = 0; i <= Word.GetUpperBound(0); ++i)
                    OutputLine += "{\\k" + Time + "}" + Word[i];
            }
            return OutputLine;
        }

		/// <summary>
		/// Adds karaoke timing tags automatically to a line, allows for specification of timing by start and end times.
		/// </summary>
		/// <param name="line">String. The line to add tags to.</param>
		/// <param name="StartTime">String. The start time of the line.</param>
		/// <param name="EndTime">String. The end time of the line.</param>
		/// <returns>String. The line with timing tags.</returns>
		public static string AutoKaraTime(string Line, string StartTime, string EndTime)
        {
            string OutputLine = "";
            Line = Tags.RemoveTags(Line, TagType.Karaoke);
            // Karaoke tags count centiseconds, so the millisecond difference is divided by 10;
            // from 0:00:01.00 to 0:00:03.00 gives 200.
            int TotalTime = (TimeFormat.UnFormatTime(EndTime) - TimeFormat.UnFormatTime(StartTime)) / 10;
            SkipStringStream Skip = new SkipStringStream(new SkipItem("{", "}"));
            for (int i = 0; i <= Tags.SpecialCharacters.GetUpperBound(0); ++i)
                Skip.AddIgnoreString(Tags.SpecialCharacters[i]);
            // The weight is the count of visible characters with whitespace removed, so each
            // word's time is in proportion to its length.
            int TotalWeight = PString.SkipLength(PString.RemoveWhiteSpace(Line), Skip);
            // With AddDelimiterToArray, even indices hold words and odd indices hold the
            // whitespace between them, so the loop steps by 2.
            string[] Word = PString.SplitString(Line, PString.WhiteSpace, Skip, TorraliaStringSplitOptions.AddDelimiterToArray);
            for (int i = 0; i <= Word.GetUpperBound(0); i += 2)
            {
                int CurrentWeight = PString.SkipLength(Word[i], Skip);
                // For a TotalTime of 200, "ab cd" gives 2/4 of 200 = 100 for each word. Each word
                // is rounded on its own, so the sum can differ from TotalTime by a few units. A
                // line with no visible character has a TotalWeight of zero and gets times of 0.
                int CurrentTime = TotalWeight == 0 ? 0 : (int)Math.Round((double)(TotalTime*CurrentWeight)/TotalWeight, MidpointRounding.AwayFromZero);
                OutputLine += "{\\k" + CurrentTime + "}" + Word[i];
                if (i < Word.GetUpperBound(0))
                    OutputLine += Word[i + 1];
            }
            return OutputLine;
        }

        ///<summary>
        ///Stores a KaraokeLine object. Includes methods to parse, manipulate, and output parsed karaoke lines.
        ///</summary>
        public class KaraokeLine : System.ICloneable
        {
            private KaraokeTiming[] vTimings = new KaraokeTiming[0];
            private string vStartTags = string.Empty;

            ///<summary>Initializes a KaraokeLine object by parsing an ASS line.</summary>
            ///<param name="Line">String. The ASS line to parse.</param>
            public KaraokeLine(string Line)
            {
                ParseKaraTimings(Line);
            }

            ///<summary>Initializes a KaraokeLine object by parsing an ASS line.</summary>
            ///<param name="Line">String. The ASS line to parse.</param>
            ///<param name="Organize">Optimizes the tag order before parsing.</param>
            public KaraokeLine(string Line, bool Organize)
            {
                string OLine;
                if (Organize)
                    OLine = Torralia.IO.Scripting.ASS.Tags.Organize(Line);
                else
                    OLine = Line;
                ParseKaraTimings(OLine);
            }

            private void ParseKaraTimings(string Line)
            {
                // A line too short for the loop, or with no karaoke tag, is all starting tags.
                vStartTags = Line;
                int TStart = 0;
                int TEnd = 0;
                int CurrentTagType = -1;
                // Starts at 1 because a tag is checked against the character before it, and a
                // karaoke tag is always preceded by "{" or another tag.
                for (int i = 1; i < Line.Length; ++i)
                {
                    int Check = PString.FindIndex(Line, i, Karaoke.KTags);
                    // A null last entry means the previous tag's number has not ended yet; a new
                    // tag right after it, as in "\k10\k20", ends it at i-1.
                    if (vTimings.Length != 0 && Check >= 0 && vTimings[vTimings.GetUpperBound(0)] == null)
                    {
                        TEnd = i-1;
                        // The number begins right after the tag name, so its length is added to
                        // TStart; "\k10" gives 10, and int.Parse throws if the text is not a
                        // number.
                        vTimings[vTimings.GetUpperBound(0)] = new KaraokeTiming((KTag)CurrentTagType, int.Parse(PString.Cut(Line, TStart + Torralia.IO.Scripting.ASS.Karaoke.KTags[CurrentTagType].Length, i - 1)));
                    }
                    if (Check >= 0)
                    {
                        CurrentTagType = Check;
                        if (vTimings.Length != 0)
                        {
                            // If a "{" comes just before the new tag, the text since the last "}"
                            // belongs to the previous syllable and the brace is left out.
                            // Otherwise the tag shares the previous one's block, and that syllable
                            // is closed with a "}".
                            if (Line.Substring(i - 1, 1) == "{")
                                vTimings[vTimings.GetUpperBound(0)].Syllable += PString.Cut(Line, TEnd + 1, i - 2);
                            else if (vTimings[vTimings.GetUpperBound(0)].Syllable != string.Empty)
                                vTimings[vTimings.GetUpperBound(0)].Syllable += PString.Cut(Line, TEnd + 1, i - 1) + "}";
                        }
                        else
                        {
                            // Everything before the first karaoke tag is kept as the starting
                            // tags, with its block closed by a "}" when the tag was not the first
                            // in its braces.
                            if (Line.Substring(i - 1, 1) == "{")
                                vStartTags = Line.Substring(0, i - 1);
                            else
                                vStartTags = Line.Substring(0, i) + "}";
                        }
                        TStart = i;
                        // The new slot stays null until the end of the tag's number is found,
                        // which is what the null check above relies on.
                        PArray.IncrementArray<KaraokeTiming>(ref vTimings);
                    }
                    else
                    {
                        // TStart > TEnd means a tag's number is still open; "}" ends it and the
                        // syllable text starts after the brace.
                        if (Line.Substring(i, 1) == "}" && TStart > TEnd)
                        {
                            TEnd = i;
                            vTimings[vTimings.GetUpperBound(0)] = new KaraokeTiming((KTag)CurrentTagType, int.Parse(PString.Cut(Line, TStart + Torralia.IO.Scripting.ASS.Karaoke.KTags[CurrentTagType].Length, i - 1)));
                        }
                        else if (Line.Substring(i, 1) == "\\" && TStart > TEnd)
                        {
                            TEnd = i - 1;
                            // Another tag follows in the same block, so the syllable is opened
                            // with "{" and later text up to "}" completes that block.
                            vTimings[vTimings.GetUpperBound(0)] = new KaraokeTiming((KTag)CurrentTagType, int.Parse(PString.Cut(Line, TStart + Torralia.IO.Scripting.ASS.Karaoke.KTags[CurrentTagType].Length, i - 1)), "{");
                        }
                        else if (i == Line.Length - 1 && vTimings.Length != 0)
                        {
                            // Reaching the last character adds the rest of the line to the last
                            // syllable.
                            vTimings[vTimings.GetUpperBound(0)].Syllable += PString.Cut(Line, TEnd + 1, i);
                        }
                    }
                }
            }

            /// <summary>Gives the total timing of all syllables in the line.</summary>
            /// <returns>Integer. The total time of all syllables in the line. Each value is 10ms.</returns>
            public int TotalTime()
            {
                int TotalTime = 0;
                if (vTimings.Length != 0)
                    for (int i = 0; i <= vTimings.GetUpperBound(0); ++i)
                        TotalTime += vTimings[i].Time;
                return TotalTime;
            }

            /// <summary>Gives the total timing of all syllables in the line.</summary>
            /// <param name="Syllable">Integer. The index of the last syllable to add.</param>
            /// <returns>Integer. The total time of all syllables in the line. Each value is 10ms.</returns>
            public int TotalTime(int Syllable)
            {
                // -1 means no syllable yet, so nothing is summed.
                if (Syllable == -1)
                    return 0;
                int TotalTime = 0;
                if (vTimings.Length != 0)
                    for (int i = Math.Min(Syllable, vTimings.GetUpperBound(0)), counter=0 ; counter <= i; ++counter)
                        TotalTime += vTimings[counter].Time;
                return TotalTime;
            }

            /// <summary>Adds the lead in time to the line.</summary>
            /// <param name="Time">Integer. The time in ms to add.</param>
            public void AddLeadInTime(int Time)
            {
                // The lead-in is stored as a new first \k syllable with no text, and Time is taken
                // as karaoke units. Zero or negative values are ignored.
                if (Time > 0)
                {
                    PArray.InsertItem<KaraokeTiming>(ref vTimings, 0);
                    vTimings[0] = new KaraokeTiming(KTag.k_Highlight, Time);
                }
            }

            ///<summary>Gives the line's data in String format.</summary>
            ///<returns>String. The ASS line.</returns>
            public override string ToString()
            {
                string Line = vStartTags;
                for (int i = 0; i <= vTimings.GetUpperBound(0); ++i)
                    Line += vTimings[i].ToString();
                return Line;
            }

            ///<summary>Returns a clone of the KaraokeLine.</summary>
            public object Clone()
            {
                // MemberwiseClone copies the string fields, which cannot be changed in place; only
                // the timing array needs a deep copy.
                KaraokeLine copy = (KaraokeLine)MemberwiseClone();
                copy.Timings = new KaraokeTiming[vTimings.Length];
                for (int i = 0; i <= vTimings.GetUpperBound(0); i++)
                {
                    copy.Timings[i] = (KaraokeTiming)vTimings[i].Clone();
                }
                return copy;
            }

            /// <summary>KaraokeTiming array representing the timings of the syllables of the line.</summary>
            public KaraokeTiming[] Timings { get { return vTimings; } set { vTimings = value; } }
            /// <summary>The starting tags of a line.</summary>
            public string StartTags { get { return vStartTags; } set { vStartTags = value; } }
            /// <summary>The string representation of all the data in the line.</summary>
            public string Line { get { return ToString(); } }
            /// <summary>The string representation of all non-tag data in the line.</summary>
            public string LineNoTags { get { return Tags.RemoveTags(ToString()); } }
            /// <summary>The string representation of all non-tag data in the line with \h and \n converted to spaces.</summary>
            public string LineNoTagsOrSpecialCharacters { get { return PString.Replace(Tags.RemoveLineBreaks(Tags.RemoveTags(ToString())), @"\h", " "); } }
            /// <summary>The count of the LineNoTagsOrSpecialCharacters.</summary>
            public int Length { get { return LineNoTagsOrSpecialCharacters.Length; } }
        }

        ///<summary>Stores a specific section in a KaraokeLine</summary>
        public class KaraokeTiming : System.ICloneable
        {
            private int vTime;
            private KTag vKTag;
            private string vSyllable;

            /// <summary>Initializes a KaraokeTiming object.</summary>
            public KaraokeTiming()
            {
                vTime = 0;
                vKTag = KTag.k_Highlight;
                vSyllable = "";
            }

            /// <summary>Initializes a KaraokeTiming object with the specified values.</summary>
			/// <param name="KTag">KTag. The action of this syllable.</param>
			/// <param name="Time">String. The number of centiseconds it takes complete the action.</param>
			public KaraokeTiming(KTag KTag, int Time)
            {
                vTime = Time;
                vKTag = KTag;
                vSyllable = "";
            }

            /// <summary>Initializes a KaraokeTiming object with the specified values.</summary>
            /// <param name="KTag">KTag. The action of this syllable.</param>
            /// <param name="Time">String. The number of centiseconds it takes complete the action.</param>
            /// <param name="Syllable">String. The text of the syllable.</param>
            public KaraokeTiming(KTag KTag, int Time, string Syllable)
            {
                vTime = Time;
                vKTag = KTag;
                vSyllable = Syllable;
            }

            /// <summary>Gets just the tags of the particular character index, including characters.</summary>
            /// <param name="index">Integer. The index of the character to find.</param>
            /// <returns>String. The tags of the character including said character.</returns>
            public string CharacterTagsOnly(int index)
            {
                SkipStringStream SkipIndex = new SkipStringStream(new SkipItem("{", "}"));
                return PString.SkipRemove(vSyllable, SkipIndex, index);
            }

            /// <summary>Gets a particular character index, including tags directly preceeding or following the character.</summary>
            /// <param name="index">Integer. The index of the character to find.</param>
            /// <returns>String. The character with tags directly adjacent to it, if any.</returns>
            public string Character(int index)
            {
                // A syllable with no visible character counts as having just one character, index
                // 0, which returns the whole syllable.
                if (SyllableNoTagsOrSpecialCharacters == string.Empty)
                {
                    if (index == 0)
                        return vSyllable;
                    else
                        return string.Empty;
                }
                SkipStringStream SkipIndex = new SkipStringStream(new SkipItem("{", "}"));
                // Only the first two special sequences are skipped here, unlike TagsOnly, which
                // skips all of them.
                SkipIndex.AddIgnoreString(Tags.SpecialCharacters[0]);
                SkipIndex.AddIgnoreString(Tags.SpecialCharacters[1]);
                bool StartFound = false;
                int Start = 0;
                int CharacterIndex = 0;
                for (int i = 0; i < vSyllable.Length; ++i)
                {
                    if (SkipIndex.Skip(vSyllable, i) == true)
                    {
                        // Tags after the last character are included in that character's result.
                        if (i == vSyllable.Length - 1 && CharacterIndex == index)
                            return vSyllable.Substring(Start);
                        else
                        {
                            if (StartFound == false && CharacterIndex == index)
                            {
                                Start = i;
                                StartFound = true;
                            }
                        }
                    }
                    else if (PString.SafeSubstring(vSyllable,i,2) == @"\h")
                    {
                        StartFound = false;
                        if (CharacterIndex == index)
                            return vSyllable.Substring(Start, (i - Start) + 2);
                        else
                        {
                            Start = i+2;
                            ++i;
                            ++CharacterIndex;
                        }
                    }
                    else
                    {
                        StartFound = false;
                        if (CharacterIndex == index)
                            return vSyllable.Substring(Start, (i - Start) + 1);
                        else
                        {
                            Start = i + 1;
                            ++CharacterIndex;
                        }
                    }
                }
                return string.Empty;
            }
            
            ///<summary>Gives the line's data in String format.</summary>
            ///<returns>String. The ASS representation of the object.</returns>
            public override string ToString()
            {
                // Gives for example "{\k25}la"; Time is written as given, in centiseconds.
                return "{" + KTagToString + Time + "}" + Syllable;
            }

            /// <summary>Gives a string representation of the KTag.</summary>
            public string KTagToString { get { return Karaoke.KTags[(int)vKTag]; } }
            /// <summary>Gets or sets a KTag enum representation of the KTag.</summary>
            public KTag KTag { get { return vKTag; } set { vKTag = value; } }
            /// <summary>Gets or sets the string value of the contents of the syllable.</summary>
            public string Syllable { get { return vSyllable; } set { vSyllable = value; } }
            /// <summary>Gets character count of just the contents of the syllable, no tags or special characters.</summary>
            public int Length { get { return SyllableNoTagsOrSpecialCharacters.Length; } }
            /// <summary>Gets the contents of the syllable with just the tags removed.</summary>
            public string SyllableNoTags { get { return Tags.RemoveTags(vSyllable); } }
            /// <summary>Gets the contents of the syllable with just the tags and special characters (\n, \h, and \N) removed.</summary>
            public string SyllableNoTagsOrSpecialCharacters { get { return PString.Replace(Tags.RemoveLineBreaks(Tags.RemoveTags(vSyllable)), @"\h", " "); } }
            /// <summary>Gets the just the tags of the syllable with everything else removed.</summary>
            public string TagsOnly { get { SkipStringStream SkipIndex = new SkipStringStream(new SkipItem("{", "}"));
            for (int i=0; i <= Tags.SpecialCharacters.GetUpperBound(0); ++i)
                SkipIndex.AddIgnoreString(Tags.SpecialCharacters[i]);
            return PString.SkipRemove(vSyllable, SkipIndex); } }
            /// <summary>Gets or sets the time in centiseconds for the syllable.</summary>
            public int Time { get { return vTime; } set { vTime = value; } }
            /// <summary>Returns a clone of the KaraokeTiming.</summary>
            public object Clone()
            {
                return MemberwiseClone();
            }
        }
    }
}
