/*
 * Reads and writes the "KM3 Script" section of an ASS script, keeping each script line as one
 * array entry. The plugin returns a new, empty section object on each access. ReadSection takes
 * one line per call and appends it, and WriteSection emits a bracketed header followed by every
 * entry re-prefixed with "Script: ".
 */
using System;
using System.IO;
using Torralia;
using Torralia.Plugins;
using Torralia.IO;
using Torralia.IO.Scripting.ASS;

namespace KM3 {
	public class KM3SectionPlugin : ISectionPlugin {
		private PluginInfo vInfo = new PluginInfo("Karaoke Maker 3 Section Plugin", "Stores data from a KM3 section of an ASS script.", "Sample Group", "Alex Example", "v1.0");

		public Torralia.IO.Scripting.ASS.Section Section {
			// Each get builds a fresh section, so two gets never share one line array.
			get { return new KM3Section(); }
		}

		public string SectionName {
			get { return "KM3 Script"; }
		}

		public PluginInfo Info {
			get { return vInfo; }
		}
	}

	public class KM3Section : Section {
		private string[] vLines;

		public KM3Section() : base("KM3 Script") {
			vLines = new string[0];
		}

		#region Accessors
		public string[] Lines {
			get { return vLines; }
			set { vLines = value; }
		}
		#endregion

		#region Base Class Methods
		public override void ReadSection(string line) {
			// Only lines starting with the eight characters "Script: " are kept, minus that
			// prefix; lines of any other form are ignored.
			if (PString.SafeSubstring(line, 0, 8) == "Script: ") {
				PArray.IncrementArray(ref vLines);
				vLines[vLines.GetUpperBound(0)] = PString.SafeSubstring(line, 8);
			} else if (line == "Script:") {
				PArray.IncrementArray(ref vLines);
				vLines[vLines.GetUpperBound(0)] = String.Empty;
			}
		}

		public override void WriteSection(StreamWriter sw) {
			sw.WriteLine("[" + Name + "]");
			// On an empty array GetUpperBound returns -1, so only the header is written.
			for (int i = 0; i <= vLines.GetUpperBound(0); ++i) {
				sw.WriteLine("Script: " + vLines[i]);
			}
		}

		public override void Clear() {
			vLines = new string[0];
		}

		public override bool Empty() {
			return vLines.Length == 0;
		}
		#endregion

		public void SetScript(string Script) {
			// Replaces all stored lines; trimming first drops blank lines at either end.
			vLines = PString.SplitString(Script.Trim(), Environment.NewLine);
		}

		public override object Clone() {
			return base.Clone();
		}

		public override string ToString() {
			string ToReturn = String.Empty;
			for (int i = 0; i <= vLines.GetUpperBound(0); ++i) {
				ToReturn += vLines[i] + Environment.NewLine;
			}
			return ToReturn;
		}
	}
}
