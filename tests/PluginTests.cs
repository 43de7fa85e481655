/*
 * Tests the section plug-in end to end: each test instance copies the assembly that holds
 * KM3SectionPlugin into the "plugins" subfolder of a fresh temporary folder, beside an empty
 * "none" subfolder and a sample script. Each test then points the static
 * PluginServices.PluginDirectory at one of these subfolders and calls Initialize before reading
 * scripts. The plug-in list is static and shared, so Dispose re-initializes against the empty
 * folder, and later tests do not see the plug-in loaded here.
 */
using System;
using System.IO;
using KM3;
using Torralia.IO.Scripting.ASS;
using Torralia.Plugins;
using Xunit;

namespace Torralia.Tests
{
	/// <summary>
	/// The KM3 section plug-in, loaded from a folder by PluginServices as a host would.
	/// </summary>
	public class PluginTests : IDisposable
	{
		/// <summary>
		/// A GUID-named folder keeps each test instance apart from other instances and from
		/// anything left behind by earlier runs.
		/// </summary>
		private readonly string vFolder = Path.Combine(Path.GetTempPath(), "km3-" + Guid.NewGuid().ToString("N"));

		/// <summary>
		/// The bare "Script:" line should survive as an empty line, while "Ignored: line" lacks the
		/// Script key and should be dropped by the plug-in, though it is kept when the section
		/// stays unknown.
		/// </summary>
		private const string Sample =
			"[Script Info]\n" +
			"Title: Plug-in\n" +
			"\n" +
			"[KM3 Script]\n" +
			"Script: Template t { template=[s]; }\n" +
			"Script:\n" +
			"Ignored: line\n" +
			"Script: Run { ev.t(); }\n";

		public PluginTests()
		{
			Directory.CreateDirectory(Path.Combine(vFolder, "plugins"));
			Directory.CreateDirectory(Path.Combine(vFolder, "none"));
			// The copy is named KM3.dll, which gives the loader a real assembly to discover, and
			// the AssemblyPath assertion relies on that name.
			File.Copy(typeof(KM3SectionPlugin).Assembly.Location, Path.Combine(vFolder, "plugins", "KM3.dll"));
			File.WriteAllText(Path.Combine(vFolder, "in.ass"), Sample);
		}

		public void Dispose()
		{
			// The shared static plug-in list is reset to empty before the folder is deleted.
			PluginServices.PluginDirectory = Path.Combine(vFolder, "none");
			PluginServices.Initialize();
			// IO and access errors during deletion are ignored, so cleanup cannot turn a passing
			// test into a failure.
			try { Directory.Delete(vFolder, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
		}

		private void LoadPlugins(string Folder)
		{
			// The directory must be set before Initialize, because Initialize rebuilds
			// SectionPlugins from it.
			PluginServices.PluginDirectory = Path.Combine(vFolder, Folder);
			PluginServices.Initialize();
		}

		[Fact]
		public void InitializeListsTheKm3PluginOfTheFolder()
		{
			// A DLL that is no assembly is skipped.
			File.WriteAllText(Path.Combine(vFolder, "plugins", "native.dll"), "not an assembly");
			LoadPlugins("plugins");
			Assert.Single(PluginServices.SectionPlugins);
			Assert.Equal("Karaoke Maker 3 Section Plugin", PluginServices.SectionPlugins[0].Instance.Info.Name);
			Assert.Equal("KM3 Script", PluginServices.SectionPlugins[0].Instance.SectionName);
			Assert.EndsWith("KM3.dll", PluginServices.SectionPlugins[0].AssemblyPath);
			// Loading the same folder again must still list exactly one plug-in, so Initialize
			// replaces the list rather than appending to it.
			LoadPlugins("plugins");
			Assert.Single(PluginServices.SectionPlugins);
		}

		[Fact]
		public void Km3SectionIsReadAndWrittenBack()
		{
			LoadPlugins("plugins");
			Script script = new Script(Path.Combine(vFolder, "in.ass"));
			Assert.Empty(script.UnknownSections);
			Section section = script.KnownSections[script.GetKnownSectionIndex("KM3 Script")];
			// Kept lines are joined with Environment.NewLine: the bare Script: line becomes the
			// empty middle line and the Ignored line is gone.
			string expected = "Template t { template=[s]; }" + Environment.NewLine + Environment.NewLine + "Run { ev.t(); }" + Environment.NewLine;
			Assert.Equal(expected, section.ToString());

			string saved = Path.Combine(vFolder, "out.ass");
			script.Save(saved);
			string[] lines = File.ReadAllLines(saved);
			int header = Array.IndexOf(lines, "[KM3 Script]");
			// On save every line gets its Script: prefix back, and the empty one is written as
			// "Script: " with a trailing space, unlike the source.
			Assert.Equal(new[] { "Script: Template t { template=[s]; }", "Script: ", "Script: Run { ev.t(); }" }, new[] { lines[header + 1], lines[header + 2], lines[header + 3] });
			Assert.Equal(expected, new Script(saved).KnownSections[0].ToString());
		}

		[Fact]
		public void EmptyKm3SectionIsNotWritten()
		{
			LoadPlugins("plugins");
			// The file has no Script: lines, so the section is empty and Save leaves out even its
			// header.
			File.WriteAllText(Path.Combine(vFolder, "empty.ass"), "[KM3 Script]\nOther: line\n");
			Script script = new Script(Path.Combine(vFolder, "empty.ass"));
			Assert.True(script.KnownSections[0].Empty());
			script.Save(Path.Combine(vFolder, "out.ass"));
			Assert.DoesNotContain("KM3 Script", File.ReadAllText(Path.Combine(vFolder, "out.ass")));
		}

		[Fact]
		public void WithoutThePluginTheSectionStaysUnknown()
		{
			LoadPlugins("none");
			Assert.Empty(PluginServices.SectionPlugins);
			Script script = new Script(Path.Combine(vFolder, "in.ass"));
			Assert.Empty(script.KnownSections);
			Assert.Equal("KM3 Script", script.UnknownSections[0].Name);
			// With no plug-in loaded, the raw lines are kept verbatim, including the Ignored line
			// and the bare "Script:" without a trailing space.
			Assert.StartsWith("Script: Template t { template=[s]; }" + Environment.NewLine + "Script:" + Environment.NewLine + "Ignored: line", script.UnknownSections[0].Lines);
		}

		[Fact]
		public void SetScriptSplitsTextIntoLines()
		{
			KM3Section section = new KM3Section();
			// Leading and trailing newlines yield no empty entries, so only the two text lines
			// remain.
			section.SetScript(Environment.NewLine + "Event ev { }" + Environment.NewLine + "Run { ev.t(); }" + Environment.NewLine);
			Assert.Equal(new[] { "Event ev { }", "Run { ev.t(); }" }, section.Lines);
			section.Clear();
			Assert.True(section.Empty());
		}
	}
}
