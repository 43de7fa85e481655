/*
 * Unit tests for the library's value types and static helpers: Style and Event lines, the
 * ASSColour forms, ScriptTime and TimeFormat arithmetic, tag removal in Tags, and karaoke timing
 * in Karaoke and KaraokeLine. No files or shared state are involved; each test builds values from
 * literal strings and checks exact text or numbers. Several cases fix fallback behaviour:
 * malformed input yields defaults, false or an exception, and times outside the printable range
 * are clamped.
 */
using System;
using System.Drawing;
using Torralia.IO.Scripting;
using Torralia.IO.Scripting.ASS;
using Xunit;

namespace Torralia.Tests
{
	/// <summary>
	/// Styles, colours, events, times, tags and karaoke timings of the library.
	/// </summary>
	public class SubtitleTests
	{
		[Fact]
		public void StyleLineParsesAndWritesBackFieldForField()
		{
			// Fractional size, scale, spacing and a negative angle must be written back exactly as
			// read.
			string line = "Style: Sign,Times New Roman,40.13,&H00FFFFFF,&H0000FFFF,&H00202020,&H80000000,1,1,0,1,95.5,100,1.25,-12.5,3,2.5,1.5,7,30,40,50,128";
			Style style = new Style(line);
			Assert.Equal(line, style.ToString());
			Assert.Equal("Sign", style.Name);
			Assert.Equal("Times New Roman", style.Fontname);
			Assert.Equal(40.13, style.Fontsize);
			// Script colours are &HAABBGGRR, so the red byte of &H00202020 is 0x20.
			Assert.Equal(0x20, style.BorderColour.Red);
			Assert.True(style.Italic);
			Assert.False(style.Underline);
			Assert.True(style.Strikeout);
			Assert.Equal(-12.5, style.Angle);
			Assert.Equal(7, style.Alignment);
			Assert.Equal(128, style.Encoding);

			// A line of the wrong shape gives the default style, whose white is opaque.
			Assert.Equal("Style: Default,Arial,28,&H00FFFFFF,&H00000000,&H00000000,&H00000000,0,0,0,0,100,100,0,0,1,2,0,2,10,10,10,0", new Style("Style: too,few").ToString());
			// Color.Red has R = 255, and red is the lowest byte, giving &H000000FF with alpha 00.
			Assert.Equal("&H000000FF", new ASSColour(Color.Red).ToString());
		}

		[Fact]
		public void ColoursParseEachFormAndWriteTheOthers()
		{
			ASSColour full = new ASSColour("&H80FF8040");
			Assert.Equal(0x80, full.Alpha);
			Assert.Equal(0xFF, full.Blue);
			Assert.Equal(0x80, full.Green);
			Assert.Equal(0x40, full.Red);
			// The tag forms drop alpha: the colour tag is &HBBGGRR&, the alpha tag is &HAA&, and
			// HTML reverses the bytes to #RRGGBB.
			Assert.Equal("&HFF8040&", full.ASSColourTag);
			Assert.Equal("&H80&", full.ASSAlphaTag);
			Assert.Equal("#4080FF", full.HTMLColour);
			// Script alpha 00 is opaque, System.Drawing's 255.
			Assert.Equal(Color.FromArgb(0x7F, 0x40, 0x80, 0xFF).ToArgb(), full.Colour.ToArgb());
			full.Colour = Color.Red;
			Assert.Equal("&H000000FF", full.ToString());

			ASSColour tag = ASSColour.Parse("&H0000FF&");
			// The six-digit tag form carries no alpha and is read with alpha 00.
			Assert.Equal("&H000000FF", tag.ToString());
			Assert.Equal("#FF0000", tag.HTMLColour);

			ASSColour html;
			Assert.True(ASSColour.TryParse("#102030", out html));
			// #102030 is R 10, G 20, B 30, which becomes &H00302010.
			Assert.Equal("&H00302010", html.ASSScriptColour);
			Assert.Equal("&H302010&", html.ASSColourTag);
			// A two-digit tag is read as alpha alone.
			Assert.Equal(0x7F, new ASSColour("&H7F&").Alpha);
		}

		[Fact]
		public void InvalidColourStringsAreRefused()
		{
			// The constructor throws a plain Exception with this message, Parse throws
			// FormatException, and TryParse returns false.
			Assert.Equal("&HGG0000 is not a valid colour.", Assert.Throws<Exception>(() => new ASSColour("&HGG0000")).Message);
			Assert.Throws<FormatException>(() => ASSColour.Parse("red"));
			ASSColour colour;
			Assert.False(ASSColour.TryParse("#12345", out colour));
			// After a failed TryParse the out value is the zero colour.
			Assert.Equal("&H00000000", colour.ToString());
		}

		[Fact]
		public void EventLinesParseAndWriteBack()
		{
			// The last field keeps its comma, and margins are written as four digits.
			string dialogue = "Dialogue: 2,0:01:02.03,0:01:04.50,Main,Actor,0010,0020,0030,Scroll up,Hello, world";
			Event ev = new Event(dialogue);
			Assert.Equal(dialogue, ev.ToString());
			Assert.Equal(2, ev.Layer);
			// 0:01:02.03 is 62 s plus 3 cs, 62030 ms.
			Assert.Equal(62030, ev.StartTime.Milliseconds);
			Assert.Equal(20, ev.RightMargin);
			Assert.Equal("Scroll up", ev.Effect);
			Assert.Equal("Hello, world", ev.Dialogue);

			string comment = "Comment: 0,0:00:00.00,0:00:01.00,Default,,0000,0000,0000,,note";
			Assert.Equal(EventType.Comment, new Event(comment).EventType);
			Assert.Equal(comment, new Event(comment).ToString());
			// A Comment line with too few fields becomes a default Comment, and even the start
			// time it did give is dropped.
			Assert.Equal("Comment: 0,0:00:00.00,0:00:00.00,Default,,0000,0000,0000,,", new Event("Comment: 0,0:00:01.00").ToString());
			Assert.Equal(";remark", new Event(";remark").ToString());
			Assert.Equal(EventType.Space, new Event("   ").EventType);
			// A whitespace-only line becomes a Space event written as an empty string.
			Assert.Equal(string.Empty, new Event("   ").ToString());
			// Anything else becomes a blank default dialogue line.
			Assert.Equal("Dialogue: 0,0:00:00.00,0:00:00.00,Default,,0000,0000,0000,,", new Event("nonsense").ToString());
		}

		[Fact]
		public void EventSectionRemovesEventsByType()
		{
			EventSection events = new EventSection();
			events.ReadSection("Format: Layer, Start, End, Style, Actor, MarginL, MarginR, MarginV, Effect, Text");
			events.ReadSection("Dialogue: 0,0:00:00.00,0:00:01.00,Default,,0000,0000,0000,,a");
			events.ReadSection("Comment: 0,0:00:00.00,0:00:01.00,Default,,0000,0000,0000,,b");
			events.ReadSection(";c");
			events.ReadSection("Dialogue: 0,0:00:00.00,0:00:01.00,Default,,0000,0000,0000,,d");
			// The Format line adds no event, so the count is four.
			Assert.Equal(4, events.Count);

			// The clone is independent, so removing comments from it leaves the original with four
			// events.
			EventSection noComments = (EventSection)events.Clone();
			noComments.RemoveEventsOfType(EventType.Comment);
			Assert.Equal(new[] { "a", "c", "d" }, new[] { noComments[0].Dialogue, noComments[1].Dialogue, noComments[2].Dialogue });

			events.RemoveEventsOfAllButType(EventType.Dialogue);
			Assert.Equal(2, events.Count);
			// Only the Dialogue events "a" and "d" remain, in their original order.
			Assert.Equal("d", events[1].Dialogue);
		}

		[Fact]
		public void ScriptTimesParseFormatAndCarry()
		{
			ScriptTime time = new ScriptTime("1:02:03.45");
			// 1 h, 2 min and 3.45 s is 3600000 + 120000 + 3450 = 3723450 ms, or 372345 cs.
			Assert.Equal(3723450, time.Milliseconds);
			Assert.Equal(372345, time.Centiseconds);
			Assert.Equal("1:02:03.45", time.ToString());

			ScriptTime precise = ScriptTime.Parse("0:00:01.234");
			// Three fractional digits switch Precision to ThreeDigits.
			Assert.Equal(TimeFormat.TimePrecision.ThreeDigits, precise.Precision);
			Assert.Equal("0:00:01.234", precise.Time);

			// 995 ms rounds to 100 cs, shown as 1.00 s; 59995 ms likewise carries to a full
			// minute.
			Assert.Equal("0:00:01.00", new ScriptTime(995).ToString());
			Assert.Equal("0:01:00.00", ScriptTime.ToTimeString(59995));
			// int.MaxValue clamps to 9:59:59.999, the most the single-digit hour field can show.
			Assert.Equal("9:59:59.999", new ScriptTime(int.MaxValue, TimeFormat.TimePrecision.ThreeDigits).ToString());
			// Negative milliseconds clamp to zero.
			Assert.Equal("0:00:00.000", ScriptTime.ToTimeString(-1, TimeFormat.TimePrecision.ThreeDigits));

			ScriptTime parsed;
			// Single-digit minutes and seconds and a one-digit fraction are refused, and parsed is
			// left at zero.
			Assert.False(ScriptTime.TryParse("1:2:3.4", out parsed));
			Assert.Equal(0, parsed.Milliseconds);
			Assert.Throws<FormatException>(() => ScriptTime.ToMilliseconds("x:00:00.00"));
		}

		[Fact]
		public void TimeFormatsFormatUnformatAddAndSubtract()
		{
			Assert.Equal("1:02:03.45", TimeFormat.FormatTime(3723450));
			Assert.Equal("0:00:01.00", TimeFormat.FormatTime(995));
			Assert.Equal(3723450, TimeFormat.UnFormatTime("1:02:03.45"));
			Assert.Equal(1234, TimeFormat.UnFormatTime("0:00:01.234", TimeFormat.TimePrecision.ThreeDigits));
			Assert.Equal("0:00:01.234", new TimeFormat(1234, TimeFormat.TimePrecision.ThreeDigits).ToString());
			Assert.Equal("0:00:00.000", TimeFormat.FormatTime(-10, TimeFormat.TimePrecision.ThreeDigits));

			TimeFormat time = new TimeFormat("0:00:59.50");
			time.AddTime(600);
			// 59.50 s plus 600 ms is 60.10 s, which carries to 0:01:00.10.
			Assert.Equal("0:01:00.10", time.GetFormattedTime());
			time.AddTime("0:00:01.00");
			Assert.Equal(61100, time.GetUnFormattedTime());
			time.SubtractTime(100);
			Assert.Equal("0:01:01.00", time.ToString());
			time.SubtractTime("0:02:00.00");
			// Subtracting 2 minutes from 61 s stops at zero rather than going negative.
			Assert.Equal("0:00:00.00", time.ToString());

			TimeFormat precise = new TimeFormat(1500, TimeFormat.TimePrecision.ThreeDigits);
			precise.AddTime(2751);
			// 1500 + 2751 = 4251 ms, shown with three fractional digits.
			Assert.Equal("0:00:04.251", precise.ToString());
			Assert.Equal(4251, precise.GetUnFormattedTime());
			precise.SubtractTime("0:00:01.00");
			// A two-digit time string can be subtracted from a three-digit value.
			Assert.Equal("0:00:03.251", precise.ToString());
			precise.SetTime(1234);
			Assert.Equal("0:00:01.234", precise.ToString());
		}

		[Fact]
		public void TagsAreRemovedAllByTypeAndByGroup()
		{
			Assert.Equal("abcd", Tags.RemoveTags(@"{\b1}ab{\i1\k5}cd"));
			// Removing karaoke tags also removes the blocks they leave empty.
			Assert.Equal("abcd", Tags.RemoveTags(@"{\k10}ab{\k20}cd", TagType.Karaoke));
			// \kf20 goes, but the \k1 inside \t(...) stays, and so does its block.
			Assert.Equal(@"{\b1}ab{\t(0,10,\k1)}cd", Tags.RemoveTags(@"{\b1\k10}ab{\kf20\t(0,10,\k1)}cd", TagType.Karaoke));
			// The flags combine; \b1 and \i1 are removed, while \k1 is kept.
			Assert.Equal(@"{\k1}ab", Tags.RemoveTags(@"{\b1\i1\k1}ab", TagType.FontStyle | TagType.Colour));
			// \fs20 counts as FontStyle and is removed, while \fnArial is kept.
			Assert.Equal(@"{\fnArial}x", Tags.RemoveTags(@"{\fs20\fnArial}x", TagType.FontStyle));
			// The integer overload with 1 removes \pos and \move and keeps \b1; an emptied block
			// disappears.
			Assert.Equal(@"{\b1}x", Tags.RemoveTags(@"{\pos(1,2)\b1}x", 1));
			Assert.Equal("x", Tags.RemoveTags(@"{\move(1,2,3,4)}x", 1));
			// Passing true also strips \N and \h.
			Assert.Equal(@"ab", Tags.RemoveTags(@"{\b1}a\Nb\h", true));
			// A lone closing brace is not a block, so it is kept.
			Assert.Equal("a}", Tags.RemoveTags("a}"));
			Assert.Equal("a}", Tags.RemoveTags("a}", TagType.Karaoke));
		}

		[Fact]
		public void LineBreakAndHardSpaceHelpers()
		{
			Assert.Equal("abc", Tags.RemoveLineBreaks(@"a\nb\Nc"));
			// Lowercase \n is treated as the soft break and uppercase \N as the hard break.
			Assert.Equal(@"ab\Nc", Tags.RemoveSoftLineBreaks(@"a\nb\Nc"));
			Assert.Equal(@"a\nbc", Tags.RemoveHardLineBreaks(@"a\nb\Nc"));
			Assert.Equal("ab", Tags.RemoveHardSpaces(@"a\hb"));
			// \h becomes an ordinary space.
			Assert.Equal("a b", Tags.ConvertHardSpacesToSpaces(@"a\hb"));
			Assert.Equal("abcd", Tags.RemoveSpecialCharacters(@"a\nb\Nc\hd"));
		}

		[Fact]
		public void AutoKaraTimeDividesLinesInEachMode()
		{
			// The old \k9 is dropped and the remaining tags keep their own leading block; every
			// character, the space included, gets \k1.
			Assert.Equal(@"{\b1}{\k1}a{\k1}b{\k1} {\k1}c", Karaoke.AutoKaraTime(@"{\b1\k9}ab c", KaraokeDivideMode.Character));
			// In CharacterNoSpace mode the space joins the preceding syllable.
			Assert.Equal(@"{\k1}a{\k1}b {\k1}c", Karaoke.AutoKaraTime("ab c", KaraokeDivideMode.CharacterNoSpace));
			// Word mode splits at \N and at spaces, and each break stays with the word before it.
			Assert.Equal(@"{\k1}one\N{\k1}two {\k1}three", Karaoke.AutoKaraTime(@"one\Ntwo three", KaraokeDivideMode.Word));
			// With an explicit duration, Word mode splits only at spaces, so one\Ntwo stays one
			// syllable.
			Assert.Equal(@"{\k30}one\Ntwo {\k30}three", Karaoke.AutoKaraTime(@"one\Ntwo three", 30, KaraokeDivideMode.Word));
			Assert.Equal(@"{\k7}a{\k7}b", Karaoke.AutoKaraTime("ab", 7, KaraokeDivideMode.Character));
			// From 1 s to 4 s is 300 cs; spread over the six non-space characters that is 50 each,
			// giving 2 × 50 = 100 and 4 × 50 = 200; the old \k5 is dropped and the new \k goes
			// before {\i1}.
			Assert.Equal(@"{\k100}{\i1}ab {\k200}cdef", Karaoke.AutoKaraTime(@"{\k5}{\i1}ab cdef", "0:00:01.00", "0:00:04.00"));
			// Text with no characters gets \k0.
			Assert.Equal(@"{\k0}{\i1}", Karaoke.AutoKaraTime(@"{\i1}", "0:00:01.00", "0:00:04.00"));

			Assert.Equal(@"{\k1}one\N{\k1}two {\k1}three", KaraokeLine.AutoKaraTime(@"{\k9}one\Ntwo three", KaraokeDivideMode.Word));
			Assert.Equal(@"{\k100}ab {\k200}cdef", KaraokeLine.AutoKaraTime(@"{\k5}ab {\k5}cdef", new ScriptTime(1000), new ScriptTime(4000)));
			// An end before the start throws ArgumentOutOfRangeException.
			Assert.Throws<ArgumentOutOfRangeException>(() => KaraokeLine.AutoKaraTime("ab", new ScriptTime(2000), new ScriptTime(1000)));
		}

		[Fact]
		public void KaraokeLinesParseIntoStartTagsAndTimings()
		{
			string line = @"{\b1\k10}ka{\kf20}ra{\ko30}oke";
			Karaoke.KaraokeLine nested = new Karaoke.KaraokeLine(line);
			// The non-karaoke tags of the first block go to StartTags, while \k10 becomes the
			// first timing.
			Assert.Equal(@"{\b1}", nested.StartTags);
			Assert.Equal(3, nested.Timings.Length);
			Assert.Equal(KTag.k_Highlight, nested.Timings[0].KTag);
			Assert.Equal(KTag.kf_Fill, nested.Timings[1].KTag);
			Assert.Equal(KTag.ko_Outline, nested.Timings[2].KTag);
			Assert.Equal(new[] { 10, 20, 30 }, new[] { nested.Timings[0].Time, nested.Timings[1].Time, nested.Timings[2].Time });
			Assert.Equal(new[] { "ka", "ra", "oke" }, new[] { nested.Timings[0].Syllable, nested.Timings[1].Syllable, nested.Timings[2].Syllable });
			Assert.Equal(60, nested.TotalTime());
			// TotalTime(1) sums indexes 0 through 1, 10 + 20 = 30; a negative index gives 0.
			Assert.Equal(30, nested.TotalTime(1));
			Assert.Equal(0, nested.TotalTime(-1));
			Assert.Equal(@"{\b1}{\k10}ka{\kf20}ra{\ko30}oke", nested.ToString());
			Assert.Equal("karaoke", nested.LineNoTags);
			nested.AddLeadInTime(5);
			// The lead-in goes in as its own {\k5} block after the start tags; a zero lead-in adds
			// nothing.
			nested.AddLeadInTime(0);
			Assert.Equal(@"{\b1}{\k5}{\k10}ka{\kf20}ra{\ko30}oke", nested.Line);

			KaraokeLine standalone = new KaraokeLine(@"{\i1}{\b1\k10}ka{\kf20}ra{\ko30}oke", true);
			// Organizing moves the \k tag to the front, so the other tags open the first syllable.
			Assert.Equal("", standalone.StartTags);
			Assert.Equal(@"{\i1\b1}ka", standalone.Timings[0].Syllable);
			Assert.Equal(KTag.ko_Outline, standalone.Timings[2].KTag);
			Assert.Equal("oke", standalone.Timings[2].Syllable);
			Assert.Equal(60, standalone.TotalTime());
			Assert.Equal(30, standalone.TotalTime(1));
			standalone.AddLeadInTime(5);
			// StartTags is empty here, so the lead-in block sits at the very front.
			Assert.Equal(@"{\k5}{\k10}{\i1\b1}ka{\kf20}ra{\ko30}oke", standalone.ToString());
			// Without the second argument, \b1 goes to StartTags just as in the nested class.
			Assert.Equal(@"{\b1}", new KaraokeLine(@"{\b1\k10}ka").StartTags);

			// Tags inside a syllable's block stay with that syllable.
			Karaoke.KaraokeLine inner = new Karaoke.KaraokeLine(@"{\k10\i1}ab{\k20}c");
			Assert.Equal(@"{\i1}ab", inner.Timings[0].Syllable);
			// TagsOnly gives the tag part alone, and Character(0) returns the first character with
			// its leading tags.
			Assert.Equal(@"{\i1}", inner.Timings[0].TagsOnly);
			Assert.Equal(@"{\i1}a", inner.Timings[0].Character(0));
			// Without \k tags there are no timings, and the whole text becomes StartTags.
			Assert.Empty(new KaraokeLine("plain").Timings);
			Assert.Equal("plain", new KaraokeLine("plain").StartTags);
			Assert.Equal("a", new KaraokeLine("a").ToString());
			Assert.Equal("a", new Karaoke.KaraokeLine("a").ToString());

			// A syllable of tags alone is one character, index 0.
			Assert.Equal(@"{\i1}", new KaraokeTiming(KTag.k_Highlight, 5, @"{\i1}").Character(0));
			Assert.Equal(@"{\i1}", new Karaoke.KaraokeTiming(KTag.k_Highlight, 5, @"{\i1}").Character(0));
		}
	}
}
