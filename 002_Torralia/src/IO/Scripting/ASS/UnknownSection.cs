/*
 * Keeps a section it has no parser for as raw text: every line read is appended with a newline,
 * and writing reproduces the header followed by that text.
 */
using System;
using System.IO;

namespace Torralia.IO.Scripting.ASS
{
	public class UnknownSection : Section 
	{
		public UnknownSection(string name) : base(name)
		{
			vLines = string.Empty;
		}

		public string Lines{
			get { return vLines; }
			set { vLines = value; }
		}

		public override void ReadSection(string line)
		{
			vLines = vLines + line + Environment.NewLine;
		}

		public override void Clear()
		{
			vLines = string.Empty;
		}

		public override void WriteSection(StreamWriter sw)
		{
			if(!this.Empty())
			{
				sw.WriteLine("[" + Name + "]");
				// vLines already ends with a newline, so WriteLine leaves one blank line after the
				// section. Nothing at all is written when no lines were read.
				sw.WriteLine(vLines);
			}
		}

		public override bool Empty()
		{
			return vLines == string.Empty;
		}

		public override object Clone()
		{
			return base.Clone();
		}

		public override string ToString()
		{
			string output;

			output = string.Empty;
			output = output + "[" + Name + "]" + Environment.NewLine;
			output = output + vLines;
			return output;
		}

		private string vLines;
	}
}
