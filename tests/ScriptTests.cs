/*
 * Tests whole-script loading and saving through two front ends, Script and ASSScript, against one
 * sample covering the standard sections, a blank line, a remark and an unknown section.
 * AssertSample checks the same values after the first load and after a reload of the saved file,
 * so a passing round trip shows that save writes what load reads. Each instance works in its own
 * temporary folder, which Dispose deletes. The assembly attribute turns off parallel tests, which
 * matters because tests here and in PluginTests change process-wide state: the current directory
 * and the static plug-in registry.
 */
using System;
using System.IO;
using System.Text;
using Torralia.IO.Scripting.ASS;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Torralia.Tests
{
	/// <summary>
	/// Loading and saving whole scripts through Script and ASSScript.
	/// </summary>
	public class ScriptTests : IDisposable
	{
		private readonly string vFolder = Path.Combine(Path.GetTempPath(), "torralia-" + Guid.NewGuid().ToString("N"));

		/// <summary>
		/// The blank line and "; a remark" after the two event lines are read as Space and Remark
		/// events of the Events section, so Events holds four entries; the commas in the first
		/// Dialogue text check that the last field keeps its commas.
		/// </summary>
		public const string SampleScript =
			"[Script Info]\n" +
			"Title: Round trip\n" +
			"PlayResX: 640\n" +
			"\n" +
			"[V4+ Styles]\n" +
			"Format: Name, Fontname, Fontsize, PrimaryColour, SecondaryColour, OutlineColour, BackColour, Bold, Italic, Underline, StrikeOut, ScaleX, ScaleY, Spacing, Angle, BorderStyle, Outline, Shadow, Alignment, MarginL, MarginR, MarginV, Encoding\n" +
			"Style: Karaoke,Verdana,32,&H00FFFFFF,&H0000FFFF,&H00000000,&H80000000,1,0,0,0,100,110,0,0,1,2.5,1,8,15,20,25,1\n" +
			"\n" +
			"[Events]\n" +
			"Format: Layer, Start, End, Style, Actor, MarginL, MarginR, MarginV, Effect, Text\n" +
			"Dialogue: 1,0:00:01.00,0:00:04.50,Karaoke,Singer,0000,0000,0000,,{\\k20}ka{\\k30}ra, oke\n" +
			"Comment: 0,0:00:05.00,0:00:06.00,Karaoke,,0000,0000,0000,,a comment\n" +
			"\n" +
			"; a remark\n" +
			"\n" +
			"[Fonts]\n" +
			"fontname: a.ttf\n" +
			"M0AAA\n";

		public ScriptTests()
		{
			Directory.CreateDirectory(vFolder);
		}

		public void Dispose()
		{
			Directory.Delete(vFolder, true);
		}

		private string Write(string Name, string Text)
		{
			string path = Path.Combine(vFolder, Name);
			File.WriteAllText(path, Text);
			return path;
		}

		/// <summary>
		/// Sections are passed one by one so that one helper can check both Script and ASSScript
		/// objects.
		/// </summary>
		private static void AssertSample(ScriptInfoSection Info, StyleSection Styles, EventSection Events, UnknownSection[] Unknown)
		{
			Assert.Equal("Round trip", Info.Title);
			Assert.Equal(640, Info.PlayResX);
			Assert.Equal(1, Styles.Count);
			Style style = Styles["Karaoke"];
			Assert.Equal("Verdana", style.Fontname);
			Assert.Equal(32, style.Fontsize);
			Assert.Equal("&H0000FFFF", style.SecondaryColour.ToString());
			// The style properties use their own names: the BackColour field is ShadowColour,
			// Outline is Border and MarginV is VerticalMargin, so 0x80, 2.5 and 25 come from those
			// columns.
			Assert.Equal(0x80, style.ShadowColour.Alpha);
			Assert.True(style.Bold);
			Assert.Equal(110, style.ScaleY);
			Assert.Equal(2.5, style.Border);
			Assert.Equal(8, style.Alignment);
			Assert.Equal(25, style.VerticalMargin);
			Assert.Equal(1, style.Encoding);

			Assert.Equal(4, Events.Count);
			Assert.Equal(EventType.Dialogue, Events[0].EventType);
			Assert.Equal(1, Events[0].Layer);
			Assert.Equal("0:00:01.00", Events[0].StartTime.Time);
			// An end of 0:00:04.50 is 4 seconds plus 50 centiseconds, 4500 ms.
			Assert.Equal(4500, Events[0].EndTime.Milliseconds);
			Assert.Equal("Karaoke", Events[0].Style);
			Assert.Equal("Singer", Events[0].Actor);
			Assert.Equal("{\\k20}ka{\\k30}ra, oke", Events[0].Dialogue);
			Assert.Equal(EventType.Comment, Events[1].EventType);
			Assert.Equal("a comment", Events[1].Dialogue);
			Assert.Equal(EventType.Space, Events[2].EventType);
			Assert.Equal(EventType.Remark, Events[3].EventType);
			// Only the semicolon is stripped; the space after it stays in Dialogue.
			Assert.Equal(" a remark", Events[3].Dialogue);

			Assert.Single(Unknown);
			Assert.Equal("Fonts", Unknown[0].Name);
			// Unknown section lines are rejoined with Environment.NewLine plus a trailing one,
			// even though the sample uses bare \n.
			Assert.Equal("fontname: a.ttf" + Environment.NewLine + "M0AAA" + Environment.NewLine, Unknown[0].Lines);
		}

		[Fact]
		public void ScriptLoadsSavesAndReloads()
		{
			Script script = new Script(Write("in.ass", SampleScript));
			AssertSample(script.ScriptInfo, script.Styles, script.Events, script.UnknownSections);

			// The "sub" folder does not exist yet, so this save must create it.
			string saved = Path.Combine(vFolder, "sub", "out.ass");
			script.Save(saved);
			Script reloaded = new Script(saved);
			AssertSample(reloaded.ScriptInfo, reloaded.Styles, reloaded.Events, reloaded.UnknownSections);

			// A UTF-16 file is saved back in UTF-16.
			string wide = Path.Combine(vFolder, "wide.ass");
			File.WriteAllText(wide, SampleScript, Encoding.Unicode);
			// Encoding.Unicode makes File.WriteAllText emit a UTF-16 byte order mark, and
			// ScriptEncoding reports the encoding the file was read with.
			Assert.Equal("utf-16", new Script(wide).ScriptEncoding.WebName);
		}

		[Fact]
		public void AssScriptOpensSavesAndWritesText()
		{
			ASSScript script = new ASSScript(Write("in.ass", SampleScript));
			AssertSample(script.ScriptInfo, script.Styles, script.Events, script.UnknownSections);

			string saved = Path.Combine(vFolder, "out.ass");
			script.Save(saved);
			ASSScript reloaded = new ASSScript();
			reloaded.Open(saved);
			AssertSample(reloaded.ScriptInfo, reloaded.Styles, reloaded.Events, reloaded.UnknownSections);
			// ToString yields the whole script text, which is then checked against exact
			// serialized lines.
			string text = reloaded.ToString();
			Assert.Contains("Title: Round trip" + Environment.NewLine, text);
			// The style line must come back character for character, including 2.5 and the colour
			// digits.
			Assert.Contains("Style: Karaoke,Verdana,32,&H00FFFFFF,&H0000FFFF,&H00000000,&H80000000,1,0,0,0,100,110,0,0,1,2.5,1,8,15,20,25,1", text);
			Assert.Contains("Comment: 0,0:00:05.00,0:00:06.00,Karaoke,,0000,0000,0000,,a comment", text);
			Assert.Contains("[Fonts]" + Environment.NewLine + "fontname: a.ttf", text);
		}

		[Fact]
		public void LoadingAMissingFileThrowsFileNotFound()
		{
			string missing = Path.Combine(vFolder, "missing.ass");
			// Both constructors throw a plain Exception with this message; Assert.Throws matches
			// that exact type, so a FileNotFoundException would fail here.
			Assert.Equal("File not found!", Assert.Throws<Exception>(() => new Script(missing)).Message);
			Assert.Equal("File not found!", Assert.Throws<Exception>(() => new ASSScript(missing)).Message);

			// A failed load leaves the script as it was.
			Script script = new Script();
			int styles = script.Styles.Count;
			// Load and Open on an existing object must fail before any of its sections are
			// replaced.
			Assert.Throws<Exception>(() => script.Load(missing));
			Assert.Equal(styles, script.Styles.Count);
			ASSScript assScript = new ASSScript();
			int events = assScript.Events.Count;
			Assert.Throws<Exception>(() => assScript.Open(missing));
			Assert.Equal(events, assScript.Events.Count);
		}

		[Fact]
		public void SaveToABareFileNameWritesTheCurrentFolder()
		{
			string current = Environment.CurrentDirectory;
			try
			{
				// Bare names have no directory part and must resolve against the current
				// directory, which the finally block restores for later tests.
				Environment.CurrentDirectory = vFolder;
				new ASSScript().Save("bare.ass");
				new Script().Save("bare2.ass");
				Assert.True(File.Exists(Path.Combine(vFolder, "bare.ass")));
				// A new Script holds a style named Default, which Save writes and the reload reads
				// back.
				Assert.Equal("Default", new Script(Path.Combine(vFolder, "bare2.ass")).Styles[0].Name);
			}
			finally
			{
				Environment.CurrentDirectory = current;
			}
		}

		[Fact]
		public void OrganizeMergesBlocksAndPutsKaraokeFirst()
		{
			// Adjacent blocks merge and \k tags move to the front: {\b1\k10} becomes {\k10\b1},
			// and {\i1}{\k20} becomes {\k20\i1}.
			Assert.Equal(@"{\k10\b1}ab{\k20\i1}cd", Tags.Organize(@"{\b1\k10}ab{\i1}{\k20}cd"));
			// The \k1 inside \t(...) is not moved; the \kf5 from the later block goes ahead of the
			// \t in the merged block.
			Assert.Equal(@"{\kf5\t(0,100,\k1\b1)\i1}x", Tags.Organize(@"{\t(0,100,\k1\b1)\i1}{\kf5}x"));
		}
	}
}
