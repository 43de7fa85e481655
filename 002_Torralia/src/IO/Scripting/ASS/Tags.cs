/*
 * Holds the ASS override tag names and strips or reorders tags in dialogue text. Override blocks
 * are the {\...} runs inside a line. RemoveTags(line) drops whole blocks. The overloads taking a
 * tag list, a TagType or a group index drop only the listed tags, and delete a block's braces too
 * when no tag is left in it. The escapes \n, \N and \h are handled by separate replace helpers.
 * Organize merges adjacent blocks and puts karaoke tags first. All lists are built once in the
 * static constructor, and the karaoke names come from KaraokeLine.KTags.
 */
namespace Torralia.IO.Scripting.ASS
{
    using System;

    public static class Tags
    {
        private static string[] vTags;
        private static readonly string[] vSpecialCharacters;
        private static TagGroup[] vTagGroups;

        static Tags()
        {
            vTags = new string[] { 
                @"\1a", @"\2a", @"\3a", @"\4a", @"\1c", @"\2c", @"\3c", @"\4c", @"\a", @"\alpha", @"\an", @"\b", @"\be", @"\bord", @"\c", @"\clip", 
                @"\fad", @"\fade", @"\fe", @"\fn", @"\fr", @"\frx", @"\fry", @"\frz", @"\fs", @"\fscx", @"\fscy", @"\fsp", @"\i", @"\k", @"\K", @"\kf", 
                @"\ko", @"\move", @"\org", @"\p", @"\pbo", @"\pos", @"\q", @"\r", @"\s", @"\shad", @"\t", @"\u"
             };
            vSpecialCharacters = new string[] { @"\n", @"\N", @"\h" };
            // Group order fixes the indexes that RemoveTags(line, groupIndex) takes: 0 Fade, 1
            // Position And Move, 2 Clip, 3 Alignment And Wrapping, 4 Style, 5 Drawing, 6
            // Transition, 7 Karaoke. Within a group a longer name sits before a name that begins
            // it (\bord before \b, \fscx before \fs, \pbo before \p). The alpha and colour entries
            // carry the &H that starts their value.
            vTagGroups = new TagGroup[] { new TagGroup("Fade", new string[] { @"\fad", @"\fade" }), new TagGroup("Position And Move", new string[] { @"\move", @"\pos" }), new TagGroup("Clip", new string[] { @"\clip" }), new TagGroup("Alignment And Wrapping", new string[] { @"\an", @"\a", @"\q" }), new TagGroup("Style", new string[] { @"\1a&H", @"\2a&H", @"\3a&H", @"\4a&H", @"\1c&H", @"\2c&H", @"\3c&H", @"\4c&H", @"\alpha&H", @"\bord", @"\be", @"\b", @"\c", @"\fe", @"\fn", @"\frx", @"\fry", @"\frz", @"\fr", @"\fscx", @"\fscy", @"\fsp", @"\fs", @"\i", @"\org", @"\r", @"\shad", @"\s", @"\u" }), new TagGroup("Drawing", new string[] { @"\pbo", @"\p" }), new TagGroup("Transition", new string[] { @"\t" }), new TagGroup("Karaoke", KaraokeLine.KTags) };
        }

        /// <summary>
        /// Returns the array itself, so a caller that writes into it changes the list for every
        /// later caller.
        /// </summary>
        public static string[] TagList
        {
            get
            {
                return Tags.vTags;
            }
        }

        /// <summary>
        /// Also returns the array itself: readonly fixes only the field, not its elements, and
        /// RemoveSpecialCharacters reads whatever the array holds.
        /// </summary>
        public static string[] SpecialCharacters
        {
            get
            {
                return Tags.vSpecialCharacters;
            }
        }

        /// <summary>
        /// Builds one list from every TagType that BitWise.IsIn finds in tagType, appending in the
        /// fixed order of the checks below; Alignment together with Wrapping gives \an, \a, \q.
        /// When no type matches the result is an empty array, and RemoveTags then returns the line
        /// unchanged.
        /// </summary>
        private static string[] TagListsFromType(TagType tagType)
        {
            string[] output = new string[0];
            if (BitWise.IsIn(tagType, TagType.Alignment))
            {
                PArray.Concat<string>(ref output, new string[] { @"\an", @"\a" });
            }
            if (BitWise.IsIn(tagType, TagType.Alpha))
            {
                PArray.Concat<string>(ref output, new string[] { @"\1a", @"\2a", @"\3a", @"\4a", @"\alpha" });
            }
            if (BitWise.IsIn(tagType, TagType.BlurEdges))
            {
                PArray.Concat<string>(ref output, new string[] { @"\be" });
            }
            if (BitWise.IsIn(tagType, TagType.BorderAndShadow))
            {
                PArray.Concat<string>(ref output, new string[] { @"\bord", @"\shad" });
            }
            if (BitWise.IsIn(tagType, TagType.Clipping))
            {
                PArray.Concat<string>(ref output, new string[] { @"\clip" });
            }
            if (BitWise.IsIn(tagType, TagType.Colour))
            {
                PArray.Concat<string>(ref output, new string[] { @"\1c", @"\2c", @"\3c", @"\4c", @"\c" });
            }
            if (BitWise.IsIn(tagType, TagType.Drawing))
            {
                PArray.Concat<string>(ref output, new string[] { @"\pbo", @"\p" });
            }
            if (BitWise.IsIn(tagType, TagType.Encoding))
            {
                PArray.Concat<string>(ref output, new string[] { @"\fe" });
            }
            if (BitWise.IsIn(tagType, TagType.Fade))
            {
                PArray.Concat<string>(ref output, new string[] { @"\fad", @"\fade" });
            }
            if (BitWise.IsIn(tagType, TagType.Font))
            {
                PArray.Concat<string>(ref output, new string[] { @"\fn" });
            }
            if (BitWise.IsIn(tagType, TagType.FontStyle))
            {
                PArray.Concat<string>(ref output, new string[] { @"\b", @"\i", @"\s", @"\u", @"\fsp", @"\fs" });
            }
            if (BitWise.IsIn(tagType, TagType.Karaoke))
            {
                PArray.Concat<string>(ref output, KaraokeLine.KTags);
            }
            if (BitWise.IsIn(tagType, TagType.Origin))
            {
                PArray.Concat<string>(ref output, new string[] { @"\org" });
            }
            if (BitWise.IsIn(tagType, TagType.PositionAndMove))
            {
                PArray.Concat<string>(ref output, new string[] { @"\move", @"\pos" });
            }
            if (BitWise.IsIn(tagType, TagType.Restore))
            {
                PArray.Concat<string>(ref output, new string[] { @"\r" });
            }
            if (BitWise.IsIn(tagType, TagType.Rotation))
            {
                PArray.Concat<string>(ref output, new string[] { @"\frx", @"\fry", @"\frz", @"\fr" });
            }
            if (BitWise.IsIn(tagType, TagType.Scale))
            {
                PArray.Concat<string>(ref output, new string[] { @"\fscx", @"\fscy" });
            }
            if (BitWise.IsIn(tagType, TagType.Transition))
            {
                PArray.Concat<string>(ref output, new string[] { @"\t" });
            }
            if (BitWise.IsIn(tagType, TagType.Wrapping))
            {
                PArray.Concat<string>(ref output, new string[] { @"\q" });
            }
            return output;
        }

        /// <summary>
        /// Walks the line once and copies text outside blocks. Inside a block opened by {\ each
        /// backslash starts a tag. A tag is dropped when FindIndex finds one of tags there, and
        /// kept in headString otherwise. The block's closing brace writes headString back. With
        /// FindIndex finding \b at the first backslash, "{\b1\i1}x" gives "{\i1}x". Any exception
        /// returns the line unchanged.
        /// </summary>
        private static string RemoveTags(string line, string[] tags)
        {
            if (tags.Length == 0)
            {
                return line;
            }
            int startIndex = 0;
            int lastTag = 0;
            string output = string.Empty;
            string headString = string.Empty;
            bool inOverride = false;
            bool inParentheses = false;
            try
            {
                for (int i = 0; i <= (line.Length - 1); i++)
                {
                    // A closing parenthesis ends a \t(...) span, and the character itself is
                    // skipped rather than treated as a tag start.
                    if (inParentheses && (PString.CharAt(line, i) == ")"))
                    {
                        inParentheses = false;
                        continue;
                    }
                    if (PString.SafeSubstring(line, i, 2) == @"{\")
                    {
                        inOverride = true;
                        output = output + PString.SafeSubstring(line, startIndex, i - startIndex);
                        headString = "{";
                        startIndex = i + 1;
                        continue;
                    }
                    if (inOverride && ((PString.CharAt(line, i) == @"\") && !inParentheses))
                    {
                        if (PString.FindIndex(line, i, tags) >= 0)
                        {
                            // startIndex past lastTag means the run since startIndex opened with a
                            // kept tag, so that run goes into headString before this dropped tag
                            // begins.
                            if (startIndex > lastTag)
                            {
                                headString = headString + PString.SafeSubstring(line, startIndex, i - startIndex);
                            }
                            lastTag = i;
                        }
                        else if (lastTag >= startIndex)
                        {
                            startIndex = i;
                        }
                        // \t holds other tags in parentheses; the flag stops their backslashes
                        // from being read as separate tags, so they stay with the \t.
                        if (PString.SafeSubstring(line, i, 2) == @"\t")
                        {
                            inParentheses = true;
                        }
                        continue;
                    }
                    if (inOverride && PString.CharAt(line, i) == "}")
                    {
                        if (startIndex > lastTag)
                        {
                            headString = headString + PString.SafeSubstring(line, startIndex, i - startIndex);
                        }
                        // When every tag in the block was dropped, headString is still "{" and the
                        // block disappears, braces included.
                        if (headString != "{")
                        {
                            output = output + headString + "}";
                        }
                        startIndex = i + 1;
                        continue;
                    }
                    if (i == (line.Length - 1))
                    {
                        output = output + PString.SafeSubstring(line, startIndex);
                    }
                }
                return output;
            }
            catch
            {
                return line;
            }
        }

        /// <summary>
        /// Drops every {\...} block and keeps the text around it. lastTag marks the latest block
        /// start and startIndex the start of the pending text. The pending run is copied one
        /// character after a block opens, and the tail is copied at the last character. So "x{\b1}"
        /// gives "x", with "x" written when the backslash after the brace is reached.
        /// </summary>
        public static string RemoveTags(string line)
        {
            int startIndex = 0;
            int lastTag = 0;
            string output = "";
            bool inOverride = false;
            for (int i = 0; i < line.Length; i++)
            {
                if (PString.SafeSubstring(line, i, 2) == @"{\")
                {
                    lastTag = i;
                    inOverride = true;
                }
                else if (PString.CharAt(line, i) == "}" && inOverride)
                {
                    startIndex = i + 1;
                    inOverride = false;
                }
                else if (lastTag > startIndex)
                {
                    output = output + PString.SafeSubstring(line, startIndex, lastTag - startIndex);
                    startIndex = lastTag + 1;
                }
                else if (i == (line.Length - 1))
                {
                    output = output + PString.SafeSubstring(line, startIndex, (line.Length - startIndex) + 1);
                }
            }
            return output;
        }

        public static string RemoveTags(string line, TagType tagType)
        {
            return RemoveTags(line, TagListsFromType(tagType));
        }

        /// <summary>
        /// groupIndex is a position in vTagGroups, in the order noted there; outside 0 to 7 the
        /// array access throws.
        /// </summary>
        public static string RemoveTags(string line, int groupIndex)
        {
            return RemoveTags(line, vTagGroups[groupIndex].Items);
        }

        /// <summary>
        /// Strips the blocks first, then removes \n, \N and \h from what is left.
        /// </summary>
        public static string RemoveTags(string line, bool removeSpecial)
        {
            if (removeSpecial)
            {
                return RemoveSpecialCharacters(RemoveTags(line));
            }
            return RemoveTags(line);
        }

        /// <summary>
        /// An extension method, so it can be called as line.RemoveLineBreaks(); it differs from
        /// RemoveSoftLineBreaks only in the false passed to PString.Replace.
        /// </summary>
        public static string RemoveLineBreaks(this string line)
        {
            return PString.Replace(line, @"\n", "", false);
        }

        public static string RemoveSoftLineBreaks(string line)
        {
            return PString.Replace(line, @"\n", "");
        }

        public static string RemoveHardLineBreaks(string line)
        {
            return PString.Replace(line, @"\N", "");
        }

        public static string RemoveHardSpaces(string line)
        {
            // Removing \h joins the words it separated; ConvertHardSpacesToSpaces puts a plain
            // space there instead.
            return PString.Replace(line, @"\h", "");
        }

        public static string ConvertHardSpacesToSpaces(string line)
        {
            return PString.Replace(line, @"\h", " ");
        }

        public static string RemoveSpecialCharacters(string line)
        {
            // Removes every entry of SpecialCharacters, so it follows any change made to that
            // array.
            return PString.RemoveString(line, SpecialCharacters);
        }

        /// <summary>
        /// Merges adjacent override blocks and moves the karaoke tags to the front of each block,
        /// the other tags keeping their order; "{\b1\k10}ab{\i1}{\k20}cd" gives
        /// "{\k10\b1}ab{\k20\i1}cd". A tag's parentheses, as in \t(...), are not split.
        /// </summary>
        public static string Organize(string line)
        {
            string output = string.Empty;
            int i = 0;
            while (i < line.Length)
            {
                int close = line.IndexOf('}', i);
                // Any character other than {, or a { with no } after it, is copied as is.
                if (line[i] != '{' || close == -1)
                {
                    output = output + line[i];
                    i++;
                    continue;
                }
                string block = string.Empty;
                // Blocks that follow each other with no text between them are merged into one tag
                // run; any { with a later } counts as a block, with or without a backslash after
                // it.
                while (i < line.Length && line[i] == '{' && close != -1)
                {
                    block = block + line.Substring(i + 1, close - i - 1);
                    i = close + 1;
                    close = line.IndexOf('}', i);
                }
                string karaoke = string.Empty;
                string others = string.Empty;
                int start = 0;
                int depth = 0;
                // The extra pass at c == block.Length flushes the last tag.
                for (int c = 0; c <= block.Length; c++)
                {
                    if (c < block.Length && block[c] == '(')
                    {
                        depth++;
                    }
                    else if (c < block.Length && block[c] == ')')
                    {
                        depth--;
                    }
                    else if (c == block.Length || (c > 0 && block[c] == '\\' && depth <= 0))
                    {
                        string tag = PString.Cut(block, start, c - 1);
                        // A piece that starts with a karaoke name goes to the front; the other
                        // pieces keep their order relative to each other.
                        if (PString.FindIndex(tag, 0, KaraokeLine.KTags) >= 0)
                        {
                            karaoke = karaoke + tag;
                        }
                        else
                        {
                            others = others + tag;
                        }
                        start = c;
                    }
                }
                output = output + "{" + karaoke + others + "}";
            }
            return output;
        }

        /// <summary>
        /// Pairs a group name with its tag names; Items returns the array that was passed in.
        /// </summary>
        private class TagGroup
        {
            private string[] vItems;
            private string vName;

            public TagGroup(string Name, string[] Items)
            {
                this.vName = Name;
                this.vItems = Items;
            }

            public string[] Items
            {
                get
                {
                    return this.vItems;
                }
            }

            public string Name
            {
                get
                {
                    return this.vName;
                }
            }
        }
    }
}
