/*
 * Runs KM3 scripts through KaraokeMaker.RunScript over small generated timing scripts and compares
 * the text, times and style of the lines written to KaraokeMaker.KM3Karaoke. Timings builds the
 * input, Execute sets KaraokeMaker's static Timings and progress delegates before each run and
 * closes any error dialog the run shows, and Run or RunWithError assert success or failure around
 * it. Because that state is static, the test that changes OrganizeTags puts it back in a finally
 * block. Each test covers one part of the KM3 language: templates and line modes, events,
 * variables, arrays, conditions, computed tags and errors.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Torralia.Automation;
using Torralia.IO.Scripting.ASS;
using Xunit;

namespace Torralia.Tests
{
	/// <summary>
	/// KaraokeMaker keeps its state in static fields, so all of its tests stay in this class.
	/// </summary>
	public class KaraokeMakerTests
	{
		private static Script Timings(params string[] Lines)
		{
			Script script = new Script();
			script.Styles.Add();
			script.Events.Add("Comment: 0,0:00:00.00,0:00:01.00,Default,,0000,0000,0000,,{\\k10}not processed");
			for (int i = 0; i < Lines.Length; i++)
				script.Events.Add("Dialogue: 0,0:00:0" + (i * 5 + 1) + ".00,0:00:0" + (i * 5 + 4) + ".50,Default,,0000,0000,0000,," + Lines[i]);
			return script;
		}

		/// <summary>
		/// Shared input: syllables of 200, 300 and 250 ms, then "la " of 500 ms and "la" of 1000
		/// ms, as each \k value is in hundredths of a second.
		/// </summary>
		private static readonly Script Song = Timings(@"{\k20}ka{\k30}ra{\k25}oke", @"{\k50}la {\k100}la");

		/// <summary>
		/// Runs a script, closing any ErrorDialog it shows; Dialog gets that dialog's text, or null.
		/// </summary>
		private static bool Execute(string Km3, Script Input, out string Dialog)
		{
			string text = null;
			// A Forms timer ticks on the message loop that a modal ErrorDialog runs, so it can
			// close the dialog that would otherwise block RunScript.
			Timer timer = new Timer();
			timer.Interval = 50;
			timer.Tick += delegate
			{
				// Open forms are copied first, since closing one changes Application.OpenForms
				// during the loop.
				List<Form> forms = new List<Form>();
				foreach (Form form in Application.OpenForms)
					forms.Add(form);
				foreach (Form form in forms)
				{
					if (form.GetType().Name == "ErrorDialog")
					{
						foreach (Control control in form.Controls)
							if (control is TextBox)
								text = control.Text;
						// Setting DialogResult closes the modal dialog and lets RunScript return.
						form.DialogResult = DialogResult.OK;
					}
				}
			};
			timer.Start();
			KaraokeMaker.Timings = Input;
			KaraokeMaker.SetProgressMax = delegate(int Value) { };
			KaraokeMaker.SetProgressValue = delegate(int Value) { };
			bool result = KaraokeMaker.RunScript(Km3);
			timer.Stop();
			timer.Dispose();
			// Line breaks become \n so the expected messages can be written with \n alone.
			Dialog = text == null ? null : text.Replace("\r\n", "\n");
			return result;
		}

		private static List<string> Run(string Km3, Script Input)
		{
			string dialog;
			Assert.True(Execute(Km3, Input, out dialog), dialog);
			List<string> lines = new List<string>();
			for (int i = 0; i < KaraokeMaker.KM3Karaoke.Events.Count; i++)
				lines.Add(KaraokeMaker.KM3Karaoke.Events[i].Dialogue);
			return lines;
		}

		private static List<string> Run(string Km3)
		{
			return Run(Km3, Song);
		}

		private static string RunWithError(string Km3)
		{
			string dialog;
			Assert.False(Execute(Km3, Song, out dialog));
			Assert.NotNull(dialog);
			return dialog;
		}

		[Fact]
		public void RunScriptBuildsOneEffectLinePerDialogueLine()
		{
			// -2 shows whether SetProgressMax was called at all; it should get the last line
			// index, 1, and SetProgressValue each index in turn.
			int max = -2;
			List<int> values = new List<int>();
			KaraokeMaker.Timings = Song;
			KaraokeMaker.SetProgressMax = delegate(int Value) { max = Value; };
			KaraokeMaker.SetProgressValue = delegate(int Value) { values.Add(Value); };
			Assert.True(KaraokeMaker.RunScript("Template kara { template={\\t([0],[1],\\1c&H0000FF&)}[s]; } Event ev { } Run { ev.kara(); }"));

			EventSection events = KaraokeMaker.KM3Karaoke.Events;
			Assert.Equal(2, events.Count);
			// [0] and [1] are each syllable's start and end in ms from the line start: ka 0 to
			// 200, ra 200 to 500, oke 500 to 750.
			Assert.Equal(@"{\t(0,200,\1c&H0000FF&)}ka{\t(200,500,\1c&H0000FF&)}ra{\t(500,750,\1c&H0000FF&)}oke", events[0].Dialogue);
			Assert.Equal(@"{\t(0,500,\1c&H0000FF&)}la {\t(500,1500,\1c&H0000FF&)}la", events[1].Dialogue);
			Assert.Equal("0:00:01.00", events[0].StartTime.Time);
			Assert.Equal("0:00:04.50", events[0].EndTime.Time);
			Assert.Equal("0:00:06.00", events[1].StartTime.Time);
			Assert.Equal("Default", events[1].Style);
			Assert.Equal(1, max);
			Assert.Equal(new[] { 0, 1 }, values);
		}

		[Fact]
		public void LineModesWriteALinePerSyllableOrPerCharacter()
		{
			// linemode=1 writes a line per syllable; lpc writes one per character, and [cchar]
			// counts from 0 again on each line.
			Assert.Equal(new[] { "ka", "ra", "oke", "la ", "la" }, Run("Template t { template=[s]; linemode=1; } Event ev { } Run { ev.t(); }"));
			Assert.Equal(new[] { "k0", "a1", "r2", "a3", "o4", "k5", "e6", "l0", "a1", "l2", "a3" }, Run("Template t { template=[s][cchar]; linemode=lpc; } Event ev { } Run { ev.t(); }"));
		}

		[Fact]
		public void PauseTemplatesFillSyllablesWithoutText()
		{
			// The {\k20} syllable has no text, so the pause string | takes its place; with
			// linemode=1 it makes no line of its own.
			Assert.Equal(new[] { "la|li" }, Run("Template t { template=[s]; pause=|; } Event ev { } Run { ev.t(); }", Timings(@"{\k10}la{\k20}{\k30}li")));
			Assert.Equal(new[] { "la", "li" }, Run("Template t { template=[s]; pause=|; linemode=1; } Event ev { } Run { ev.t(); }", Timings(@"{\k10}la{\k20}{\k30}li")));
		}

		[Fact]
		public void EventsSetTimesStyleLeadInAndRetiming()
		{
			// The start is 300 ms before 0:00:01.00 and the end 100 ms after 0:00:04.50.
			Run("Template t { template=[0]:[s]; } Event ev { start=<[start]-300>; end=<[end]+100>; style=Other; } Run { ev.t(); }");
			Torralia.IO.Scripting.ASS.Event first = KaraokeMaker.KM3Karaoke.Events[0];
			Assert.Equal("0:00:00.70", first.StartTime.Time);
			Assert.Equal("0:00:04.60", first.EndTime.Time);
			Assert.Equal("Other", first.Style);
			// The 300 ms the event starts early become a lead-in before the first syllable.
			Assert.Equal("300:ka500:ra800:oke", first.Dialogue);
			// flags=0 turns the lead-in off, so the offsets start at 0 again.
			Assert.Equal("0:ka200:ra500:oke", Run("Template t { template=[0]:[s]; } Event ev { start=<[start]-300>; flags=0; } Run { ev.t(); }")[0]);

			Assert.Equal(new[] { @"{\k1}k{\k1}a{\k1}r{\k1}a{\k1}o{\k1}k{\k1}e", @"{\k1}la {\k1}la" }, Run("Template t { template=[k][s]; } Event ev { template=[x,2]; } Event ch { template=[x,character]; } Run { if([cline]==0){ ch.t(); } else { ev.t(); } }"));
			Assert.Equal(new[] { @"{\kf5}la {\kf5}la" }, Run("Template t { template=[k,kf][s]; } Event ev { template=[x,\"word\",5]; } Run { ev.t(); }", Timings(@"{\k50}la {\k100}la")));
		}

		[Fact]
		public void VariablesRefreshInEachMode()
		{
			Assert.Equal(new[] { "0,1,2,", "3,4," }, Run("Variable n { } Template t { template=[n],; } Event ev { } Run { ev.t(); }"));
			// refresh=before counts up before the use, so the values start at 1.
			Assert.Equal(new[] { "1,2,3,", "4,5," }, Run("Variable n { refresh=before; } Template t { template=[n],; } Event ev { } Run { ev.t(); }"));
			Assert.Equal(new[] { "7,7,7,", "7,7," }, Run("Variable n { startvalue=7; refresh=no; } Template t { template=[n],; } Event ev { } Run { ev.t(); }"));
			// set stores 10, reset goes back to the start value 0, and refresh applies the
			// template <[v]+1> once, giving 1.
			Assert.Equal(new[] { "10", "0", "1" }, Run("Variable v { template=<[v]+1>; refresh=0; } Template t { start=[v]; template=; } Event ev { } Run { if([cline]==0){ v.set(<2*5>); ev.t(); v.reset(); ev.t(); v.refresh(); ev.t(); } }"));
			// [v.refresh()] writes nothing but evaluates v's template with n at 0, so both later
			// [v] give a5b.
			Assert.Equal(new[] { "a5ba5b" }, Run("Variable v { template=a<[n]+5>b; refresh=no; } Variable n { refresh=no; } Template t { start=[v.refresh()][v][v]; template=; } Event ev { } Run { if([cline]==0){ ev.t(); } }"));
		}

		[Fact]
		public void ArraysGrowFromTheirTemplateAndKeepSetValues()
		{
			// Reading index 2 grows a to three slots filled from its template x; set writes
			// nothing and changes only slot 1; b, with no template, reads 0.
			Assert.Equal(new[] { "x,x,hi,0" }, Run("Array a { template=x; } Array b { } Template t { start=[a,2],[a,1],[a.set(1,hi)][a,1],[b,0]; template=; } Event ev { } Run { if([cline]==0){ ev.t(); } }"));
			Assert.Equal(new[] { "q|x", "x|x" }, Run("Array a { template=x; } Template t { start=[a,0]|[a,1]; template=; } Event ev { } Run { if([cline]==0){ a.set(0,q); } ev.t(); a.reset(); }"));
		}

		[Fact]
		public void ConditionsCombineAndOrAndComparisons()
		{
			string km3 = "Template a { start=A; template=; } Template b { start=B; template=; } Template c { start=C; template=; } Event ev { } " +
				"Run { if([cline]<1 || [cline]>5){ ev.a(); } elseif([sc]==2 && [cline]!=0){ ev.b(); } else { ev.c(); } }";
			Script three = Timings(@"{\k1}a{\k1}b{\k1}c", @"{\k1}a{\k1}b", @"{\k1}a{\k1}b{\k1}c");
			Assert.Equal(new[] { "A", "B", "C" }, Run(km3, three));
			Assert.Equal(new[] { "B", "B", "B" }, Run("Template b { start=B; template=; } Event ev { } Run { if([cline]>=0 && ([style]!=\"x\" || [cline]<=0)){ ev.b(); } }", three));
			// <2(3)> multiplies by juxtaposition, and / gives a fractional 2.5.
			Assert.Equal(new[] { "10|6|2.5" }, Run("Template m { start=<2*3+4>|<2(3)>|<10/4>; template=; } Event ev { } Run { if([cline]==0){ ev.m(); } }"));

			Script styled = Timings(@"{\k30}hi{\k45}ka{\k20}ri {\k55}no", @"{\kf70}so{\kf80}ra", @"{\k40}u{\k60}mi {\k35}e {\k25}to");
			styled.Events[1].Style = "Verse";
			styled.Events[2].Style = "Verse";
			// These conditions put spaces around their operators; the syllable counts are 4, 2 and
			// 4.
			string spaced = "Template a { start=A; template=; } Template b { start=B; template=; } Event ev { } Run { if(";
			Assert.Equal(new[] { "A", "A", "B" }, Run(spaced + "[style] == \"Verse\"){ ev.a(); } else { ev.b(); } }", styled));
			Assert.Equal(new[] { "B", "A", "A" }, Run(spaced + "[sc] == 2 || [style] != \"Verse\"){ ev.a(); } else { ev.b(); } }", styled));
			Assert.Equal(new[] { "A", "B", "A" }, Run(spaced + "[sc]>3 && ([cline]==0 || [cline]==2)){ ev.a(); } else { ev.b(); } }", styled));
		}

		[Fact]
		public void TagsComputeValues()
		{
			// for writes [i] for 0 to 2; hcs at step 1 of 2 from 000000 to FFFFFF gives 808080;
			// median of an even count averages the middle two, 2 and 3; mode with &m writes
			// nothing and stores the tied modes 2 and 3 in m; a quoted [ stays literal.
			Assert.Equal(new[] { "012|yes|808080|2.5|10|2-3|a[b" }, Run("Array m { } Template t { start=[for,(i=0;i<3;i++),[i]]|[if,([cline]==0),yes,else,no]|[hcs,1,2,000000,FFFFFF]|[median,1,3,2,4]|[median,10,9,100]|[mode,&m,1,2,2,3,3][m,0]-[m,1]|\"a[b\"; template=; } Event ev { } Run { if([cline]==0){ ev.t(); } }"));
			// \" writes a literal quote, and tags between the quotes are still evaluated.
			Assert.Equal(new[] { "\"0|x\"" }, Run("Template t { start=\\\"[cline]|x\\\"; template=; } Event ev { } Run { if([cline]==0){ ev.t(); } }"));
			// [sleft] and [sright] are the line's text before and after the current syllable.
			Assert.Equal(new[] { @"{\kf20}|raoke", @"{\kf30}ka|oke", @"{\kf25}kara|" }, Run("Template t { template=[k,kf][sleft]|[sright]; linemode=1; } Event ev { } Run { if([cline]==0){ ev.t(); } }"));
		}

		[Fact]
		public void OrganizeTagsMergesTheBlocksOfEachLine()
		{
			string km3 = "Template t { start={\\b1}{\\i1}; template=[s]; } Event ev { } Run { if([cline]==0){ ev.t(); } }";
			Assert.Equal(@"{\b1\i1}karaoke", Run(km3)[0]);
			// OrganizeTags is static, so it is set back in finally even when the assertion fails.
			try
			{
				KaraokeMaker.OrganizeTags = false;
				Assert.Equal(@"{\b1}{\i1}karaoke", Run(km3)[0]);
			}
			finally
			{
				KaraokeMaker.OrganizeTags = true;
			}
		}

		[Fact]
		public void ScriptErrorsShowTheErrorDialogAndFail()
		{
			// Each message gives the error, its Source, any Info and the Location where it was
			// raised; here the Template's closing brace is missing.
			Assert.Equal("Error: } expected.\n\nSource:  Karaoke Maker 3\nInfo: Parse Error\n\nLocation: CheckScriptForErrors(string Script)", RunWithError("Template t { template=[s]; Event ev { } Run { ev.t(); }"));
			Assert.Equal("Error: Invalid tag, variable, or array.\n\nSource:  nosuchtag\nLocation: SyllableTimeOffset(string Tag)", RunWithError("Template t { template=[nosuchtag]; } Event ev { } Run { ev.t(); }"));
			// ns needs an integer as its first parameter, so x is refused.
			Assert.Equal("Error: Cannot implicitly convert type 'string' to 'integer'.\n\nSource:  ns\nInfo: The 1st parameter in '[...,x]' was linked to this error.\n\nLocation: SyllableDuration(string Tag)", RunWithError("Template t { template=[ns,x]; } Event ev { } Run { ev.t(); }"));
			Assert.Contains("Location: ProcessEventTemplate(int Index, string Method)", RunWithError("Template t { template=[s]; } Event ev { start=abc; } Run { ev.t(); }"));
			// Replace makes the check pass whichever case the Source line uses for "for".
			Assert.Contains("Source:  For", RunWithError("Template t { template=[for,(i=0;i<3;i++)]; } Event ev { } Run { ev.t(); }").Replace("for", "For"));
		}
	}
}
