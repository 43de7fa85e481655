/*
 * Holds the Style lines of the styles section in an array grown one slot per add. ReadSection
 * skips blank lines and the Format header and parses every other line into a Style. WriteSection
 * and ToString emit a fixed Format header and each style's text in stored order. Styles can be
 * looked up, tested for and removed by Name.
 */
using System;
using System.IO;

namespace Torralia.IO.Scripting.ASS
{
	public class StyleSection : Section
	{
		public StyleSection() : base("V4+ Styles")
		{
			Clear();
		}

		public StyleSection(bool empty) : base("V4+ Styles")
		{
			if(empty)
			{
				Clear();
			}
			else
			{
				vStyles = new Style[1];
				vStyles[0] = new Style();
			}
		}

		public StyleSection(string style) : base("V4+ Styles")
		{
			vStyles = new Style[1];
			vStyles[0] = new Style(style);
		}

		public Style this[int index]{
			get { return vStyles[index]; }
			set { vStyles[index] = value; }
		}

		/// <summary>
		/// Returns the first style whose Name equals key exactly. With no match it throws
		/// NullReferenceException, so call Contains first when the name may be absent.
		/// </summary>
		public Style this[string key]{
			get
			{
				for(int i=0; i<=vStyles.GetUpperBound(0); i++)
				{
					if(vStyles[i].Name == key)
					{
						return vStyles[i];
					}
				}
				throw new NullReferenceException();
			}
		}

		public int Count{
			get { return vStyles.Length; }
		}

		public void Add()
		{
			PArray.IncrementArray<Style>(ref vStyles);
			vStyles[vStyles.GetUpperBound(0)] = new Style();
		}

		public void Add(string style)
		{
			PArray.IncrementArray<Style>(ref vStyles);
			vStyles[vStyles.GetUpperBound(0)] = new Style(style);
		}

		/// <summary>
		/// Stores the caller's object itself, not a copy, so later changes to it show in this
		/// section; AddRange does the same for each element.
		/// </summary>
		public void Add(Style style)
		{
			PArray.IncrementArray<Style>(ref vStyles);
			vStyles[vStyles.GetUpperBound(0)] = style;
		}

		public void AddRange(Style[] styles)
		{
			for(int i=0; i<=styles.GetUpperBound(0); i++)
			{
				PArray.IncrementArray<Style>(ref vStyles);
				vStyles[vStyles.GetUpperBound(0)] = styles[i];
			}
		}

		public void Remove(int index)
		{
			PArray.RemoveItem<Style>(ref vStyles, index);
		}

		public void RemoveByKey(string key)
		{
			// Removes every style with that name, not just the first; walking backward keeps the
			// indices not yet visited valid.
			for(int i=vStyles.GetUpperBound(0); i>=0; i--)
			{
				if(vStyles[i].Name == key)
				{
					Remove(i);
				}
			}
		}

		public bool Contains(string key)
		{
			for(int i=0; i<=vStyles.GetUpperBound(0); i++)
			{
				if(vStyles[i].Name == key)
				{
					return true;
				}
			}
			return false;
		}

		public override void ReadSection(string line)
		{
			// Unlike the event section, this skips blank lines, so they are not carried through to
			// the written output.
			if(line.Trim() != string.Empty)
			{
				if(PString.SafeSubstring(line, 0, 7) != "Format:")
				{
					Add(line);
				}
			}
		}

		public override void Clear()
		{
			vStyles = new Style[0];
		}

		public override void WriteSection(StreamWriter sw)
		{
			sw.WriteLine("[" + Name + "]");
			sw.WriteLine("Format: Name, Fontname, Fontsize, PrimaryColour, SecondaryColour, OutlineColour, BackColour, Bold, Italic, Underline, StrikeOut, ScaleX, ScaleY, Spacing, Angle, BorderStyle, Outline, Shadow, Alignment, MarginL, MarginR, MarginV, Encoding");
			for(int i=0; i<=vStyles.GetUpperBound(0); i++)
			{
				sw.WriteLine(vStyles[i].ToString());
			}
		}

		public override bool Empty()
		{
			return vStyles.Length == 0;
		}

		public override object Clone()
		{
			StyleSection styles;

			// Clear replaces the array shared by the memberwise copy, and each style is cloned so
			// the copy is independent of the original.
			styles = (StyleSection)base.Clone();
			styles.Clear();
			for(int i=0; i<=vStyles.GetUpperBound(0); i++)
			{
				styles.Add((Style)vStyles[i].Clone());
			}
			return styles;
		}

		public override string ToString()
		{
			string output;

			output = string.Empty;
			output = output + "[" + Name + "]" + Environment.NewLine;
			output = output + "Format: Name, Fontname, Fontsize, PrimaryColour, SecondaryColour, OutlineColour, BackColour, Bold, Italic, Underline, StrikeOut, ScaleX, ScaleY, Spacing, Angle, BorderStyle, Outline, Shadow, Alignment, MarginL, MarginR, MarginV, Encoding" + Environment.NewLine;
			for(int i=0; i<=vStyles.GetUpperBound(0); i++)
			{
				output = output + vStyles[i].ToString() + Environment.NewLine;
			}
			return output;
		}

		private Style[] vStyles;
	}
}
