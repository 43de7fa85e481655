/*
 * Holds the appearance settings of one subtitle style and converts them to and from a single
 * "Style:" text line of 23 comma-separated fields. The string constructor checks the prefix and
 * field count, then hands the fields to SetStyle, which parses each one by position and falls back
 * to a preset value when a field does not parse; any other input falls back to Clear. ToString
 * writes the fields back in the same order, so its output can be read again by the string
 * constructor. The Font and FontStyle properties turn the stored flags and sizes into
 * System.Drawing objects for rendering, and Clone gives an independent copy.
 */
using System;
using System.Drawing;

namespace Torralia.IO.Scripting.ASS
{
	/// <summary>
	/// Contains information about subtile appearance.
	/// </summary>
	public class Style : ICloneable
	{
		/// <summary>
		/// Shared style with default properties.
		/// </summary>
		private static readonly Style vDefaultStyle = new Style();

		/// <summary>
		/// Fields are written directly by Clear and SetStyle, skipping the property setters, so the
		/// setters' limits only apply to values assigned after construction.
		/// </summary>
		private string vName;
		private string vFontname;
		private double vFontsize;
		private ASSColour vPrimaryColour;
		private ASSColour vSecondaryColour;
		private ASSColour vBorderColour;
		private ASSColour vShadowColour;
		private bool vBold;
		private bool vItalic;
		private bool vUnderline;
		private bool vStrikeout;
		private double vScaleX;
		private double vScaleY;
		private double vSpacing;
		private double vAngle;
		private int vBorderStyle;
		private double vBorder;
		private double vShadow;
		private int vAlignment;
		private int vLeftMargin;
		private int vRightMargin;
		private int vVerticalMargin;
		private byte vEncoding;

		/// <summary>
		/// Creates a style with default properties.
		/// </summary>
		public Style()
		{
			// Every field gets its preset value here, so a new style never has a null name, font
			// name or colour.
			Clear();
		}

		/// <summary>
		/// Reads appearance from a style.
		/// </summary>
		/// <param name="style">Style to read.</param>
		public Style(string style)
		{
			// Only the first six characters are compared, so "Style: Default,..." passes; the
			// space after the colon stays in the first field and is trimmed away by SetStyle.
			if (PString.SafeSubstring(style, 0, 6) == "Style:")
			{
				string[] Parts = PString.SplitString(style.Substring(6), ",");
				// The field count must be exactly 23; a line with one field too many or too few is
				// rejected as a whole and gives a cleared style rather than a partly read one.
				if (Parts.Length == 23)
					SetStyle(Parts);
				else
					Clear();
			}
			else
				Clear();
		}

		/// <summary>
		/// Name of the style.
		/// </summary>
		public string Name
		{
			get
			{
				return vName;
			}
			set
			{
				// Commas are removed because the text form separates fields with commas; a name
				// such as "Top,Left" would become "TopLeft", since a comma left in would add a
				// field and the line would no longer split into 23 parts.
				vName = PString.RemoveString(value, ",").Trim();
			}
		}

		/// <summary>
		/// Fontname to render text.
		/// </summary>
		public string Fontname
		{
			get
			{
				return vFontname;
			}
			set
			{
				vFontname = PString.RemoveString(value, ",").Trim();
			}
		}

		/// <summary>
		/// Fontsize to render text.
		/// </summary>
		public double Fontsize
		{
			get
			{
				return vFontsize;
			}
			set
			{
				vFontsize = PNum.EnsureAboveZero(value);
			}
		}

		/// <summary>
		/// Colour to fill in text.
		/// </summary>
		public ASSColour PrimaryColour
		{
			get
			{
				return vPrimaryColour;
			}
			set
			{
				vPrimaryColour = value;
			}
		}

		/// <summary>
		/// Karaoke colour.
		/// </summary>
		public ASSColour SecondaryColour
		{
			get
			{
				return vSecondaryColour;
			}
			set
			{
				vSecondaryColour = value;
			}
		}

		/// <summary>
		/// Outline Colour.
		/// </summary>
		public ASSColour BorderColour
		{
			get
			{
				return vBorderColour;
			}
			set
			{
				vBorderColour = value;
			}
		}

		/// <summary>
		/// Background Colour.
		/// </summary>
		public ASSColour ShadowColour
		{
			get
			{
				return vShadowColour;
			}
			set
			{
				vShadowColour = value;
			}
		}

		/// <summary>
		/// Use bold text.
		/// </summary>
		public bool Bold
		{
			get
			{
				return vBold;
			}
			set
			{
				vBold = value;
			}
		}

		/// <summary>
		/// Use italic text.
		/// </summary>
		public bool Italic
		{
			get
			{
				return vItalic;
			}
			set
			{
				vItalic = value;
			}
		}

		/// <summary>
		/// Underline text.
		/// </summary>
		public bool Underline
		{
			get
			{
				return vUnderline;
			}
			set
			{
				vUnderline = value;
			}
		}

		/// <summary>
		/// Strike through text.
		/// </summary>
		public bool Strikeout
		{
			get
			{
				return vStrikeout;
			}
			set
			{
				vStrikeout = value;
			}
		}

		/// <summary>
		/// Horizontal scale percentage.
		/// </summary>
		public double ScaleX
		{
			get
			{
				return vScaleX;
			}
			set
			{
				vScaleX = PNum.EnsureAboveZero(value);
			}
		}

		/// <summary>
		/// Vertical scale percentage.
		/// </summary>
		public double ScaleY
		{
			get
			{
				return vScaleY;
			}
			set
			{
				vScaleY = PNum.EnsureAboveZero(value);
			}
		}

		/// <summary>
		/// Horizontal letter spacing.
		/// </summary>
		public double Spacing
		{
			get
			{
				return vSpacing;
			}
			set
			{
				vSpacing = value;
			}
		}

		/// <summary>
		/// Rotation angle.
		/// </summary>
		public double Angle
		{
			get
			{
				return vAngle;
			}
			set
			{
				vAngle = value;
			}
		}

		/// <summary>
		/// Shadow/fill style of subtitles.
		/// </summary>
		public int BorderStyle
		{
			get
			{
				return vBorderStyle;
			}
			set
			{
				vBorderStyle = PNum.EnsureAboveZero(value);
			}
		}

		/// <summary>
		/// Outline width.
		/// </summary>
		public double Border
		{
			get
			{
				return vBorder;
			}
			set
			{
				vBorder = PNum.EnsureAboveZero(value);
			}
		}

		/// <summary>
		/// Shadow distance.
		/// </summary>
		public double Shadow
		{
			get
			{
				return vShadow;
			}
			set
			{
				vShadow = PNum.EnsureAboveZero(value);
			}
		}

		/// <summary>
		/// Alignment in the playback viewport.
		/// </summary>
		public int Alignment
		{
			get
			{
				return vAlignment;
			}
			set
			{
				vAlignment = PNum.MaxMin(value, 1, 9);
			}
		}

		/// <summary>
		/// Left Margin.
		/// </summary>
		public int LeftMargin
		{
			get
			{
				return vLeftMargin;
			}
			set
			{
				vLeftMargin = PNum.MaxMin(value, 0, 9999);
			}
		}

		/// <summary>
		/// Right Margin.
		/// </summary>
		public int RightMargin
		{
			get
			{
				return vRightMargin;
			}
			set
			{
				vRightMargin = PNum.MaxMin(value, 0, 9999);
			}
		}

		/// <summary>
		/// Vertical Margin.
		/// </summary>
		public int VerticalMargin
		{
			get
			{
				return vVerticalMargin;
			}
			set
			{
				vVerticalMargin = PNum.MaxMin(value, 0, 9999);
			}
		}

		/// <summary>
		/// Encoding constant.
		/// </summary>
		public byte Encoding
		{
			get
			{
				return vEncoding;
			}
			set
			{
				vEncoding = PNum.MaxMin(value, (byte)0, (byte)255);
			}
		}

		/// <summary>
		/// Default style.
		/// </summary>
		public static Style DefaultStyle
		{
			get
			{
				// The same shared instance is returned on every call, so changing its properties
				// changes it for every caller; use Clone for a private copy.
				return vDefaultStyle;
			}
		}

		/// <summary>
		/// Gets the fontstyle. Regular, if all properties are false.
		/// </summary>
		public FontStyle FontStyle
		{
			get
			{
				// Flags are combined with OR, so bold and underline together give Bold |
				// Underline, and no flags leave Regular.
				FontStyle Result = FontStyle.Regular;
				if (vBold)
					Result |= FontStyle.Bold;
				if (vItalic)
					Result |= FontStyle.Italic;
				if (vUnderline)
					Result |= FontStyle.Underline;
				if (vStrikeout)
					Result |= FontStyle.Strikeout;

				return Result;
			}
		}

		/// <summary>
		/// Gets a representing font object.
		/// </summary>
		public Font Font
		{
			get
			{
				// A new Font is created on each read, in pixel units, with the encoding passed as
				// the GDI character set; the caller owns it and should dispose of it.
				return new Font(vFontname, (float)(vFontsize), FontStyle, GraphicsUnit.Pixel, vEncoding);
			}
		}

		private void SetStyle(string[] style)
		{
			// Name and font name go through their setters so that commas are removed; the other
			// fields are parsed straight into the backing fields.
			Name = style[0].Trim();
			Fontname = style[1].Trim();

			if (!(double.TryParse(style[2].Trim(), out vFontsize)))
				vFontsize = 28d;

			if (!(ASSColour.TryParse(style[3].Trim(), out vPrimaryColour)))
				vPrimaryColour = new ASSColour(Color.White);

			if (!(ASSColour.TryParse(style[4].Trim(), out vSecondaryColour)))
				vSecondaryColour = new ASSColour(Color.Yellow);

			ASSColour.TryParse(style[5].Trim(), out vBorderColour);
			ASSColour.TryParse(style[6].Trim(), out vShadowColour);

			int temp;

			// Any nonzero integer counts as true, so "-1" and "1" both mean bold, "0" means not
			// bold, and text such as "yes" means false.
			if (!(int.TryParse(style[7].Trim(), out temp)))
				vBold = false;
			else
				vBold = Convert.ToBoolean(temp);

			if (!(int.TryParse(style[8].Trim(), out temp)))
				vItalic = false;
			else
				vItalic = Convert.ToBoolean(temp);

			if (!(int.TryParse(style[9].Trim(), out temp)))
				vUnderline = false;
			else
				vUnderline = Convert.ToBoolean(temp);

			if (!(int.TryParse(style[10].Trim(), out temp)))
				vStrikeout = false;
			else
				vStrikeout = Convert.ToBoolean(temp);

			if (!(double.TryParse(style[11].Trim(), out vScaleX)))
				vScaleX = 100;
			else
				vScaleX = PNum.EnsureAboveZero(vScaleX);

			if (!(double.TryParse(style[12].Trim(), out vScaleY)))
				vScaleY = 100d;
			else
				vScaleY = PNum.EnsureAboveZero(vScaleY);

			// Spacing and angle have no fallback of their own: a field that does not parse leaves
			// zero, as double.TryParse sets on failure.
			double.TryParse(style[13].Trim(), out vSpacing);
			double.TryParse(style[14].Trim(), out vAngle);

			if (!(int.TryParse(style[15].Trim(), out vBorderStyle)))
				vBorderStyle = 1;
			else
				vBorderStyle = PNum.EnsureAboveZero(vBorderStyle);

			// The outline width falls back to 2, and the shadow distance below is left at zero on
			// failure; both keep a parsed value as it is, without the above-zero check that their
			// setters apply.
			if (!(double.TryParse(style[16].Trim(), out vBorder)))
				vBorder = 2d;

			double.TryParse(style[17].Trim(), out vShadow);

			// An unreadable alignment becomes 2; a readable one is passed through PNum.MaxMin with
			// bounds 1 and 9.
			if (!(int.TryParse(style[18].Trim(), out vAlignment)))
				vAlignment = 2;
			else
				vAlignment = PNum.MaxMin(vAlignment, 1, 9);

			if (!(int.TryParse(style[19].Trim(), out vLeftMargin)))
				vLeftMargin = 10;
			else vLeftMargin = PNum.MaxMin(vLeftMargin, 0, 9999);

			if (!(int.TryParse(style[20].Trim(), out vRightMargin)))
				vRightMargin = 10;
			else vRightMargin = PNum.MaxMin(vRightMargin, 0, 9999);

			if (!(int.TryParse(style[21].Trim(), out vVerticalMargin)))
				vVerticalMargin = 10;
			else vVerticalMargin = PNum.MaxMin(vVerticalMargin, 0, 9999);

			// A value outside 0 to 255, for example "300", makes byte.TryParse fail and leaves the
			// encoding at 0.
			byte.TryParse(style[22].Trim(), out vEncoding);
		}

		/// <summary>
		/// Clears the style to a default style.
		/// </summary>
		public void Clear()
		{
			// All 23 fields are reset here, matching the 23 fields that SetStyle reads.
			vName = "Default";
			vFontname = "Arial";
			vFontsize = 28;
			vPrimaryColour = new ASSColour(Color.White);
			vSecondaryColour = new ASSColour(Color.Black);
			vBorderColour = new ASSColour(Color.Black);
			vShadowColour = new ASSColour(Color.Black);
			vBold = false;
			vItalic = false;
			vUnderline = false;
			vStrikeout = false;
			vScaleX = 100;
			vScaleY = 100;
			vSpacing = 0;
			vAngle = 0;
			vBorderStyle = 1;
			vBorder = 2;
			vShadow = 0;
			vAlignment = 2;
			vLeftMargin = 10;
			vRightMargin = 10;
			vVerticalMargin = 10;
			vEncoding = 0;
		}

		/// <summary>
		/// Gets the string that this style is based off.
		/// </summary>
		public override string ToString()
		{
			// Fields are written in the order SetStyle reads them. Font size and scales are
			// rounded to two places away from zero, for example 28.125 is written as 28.13, and
			// the booleans are written as 0 or 1, which the int parse in SetStyle turns back into
			// false or true.
			return "Style: " + vName + "," + vFontname + "," + Math.Round(vFontsize, 2, MidpointRounding.AwayFromZero) + "," + vPrimaryColour + "," + vSecondaryColour + "," + vBorderColour + "," + vShadowColour + "," + Convert.ToByte(vBold) + "," + Convert.ToByte(vItalic) + "," + Convert.ToByte(vUnderline) + "," + Convert.ToByte(vStrikeout) + "," + Math.Round(vScaleX, 2, MidpointRounding.AwayFromZero) + "," + Math.Round(vScaleY, 2, MidpointRounding.AwayFromZero) + "," + PNum.StringRound(vSpacing, 2) + "," + PNum.StringRound(vAngle, 2) + "," + vBorderStyle + "," + PNum.StringRound(vBorder, 2) + "," + PNum.StringRound(vShadow, 2) + "," + vAlignment + "," + vLeftMargin + "," + vRightMargin + "," + vVerticalMargin + "," + vEncoding;
		}

		public object Clone()
		{
			// MemberwiseClone copies every field, including the strings and numbers.
			Style Result = (Style)MemberwiseClone();

			// Each colour is replaced with the result of its own Clone, so the copy does not reuse
			// the source style's colour objects.
			Result.PrimaryColour = (ASSColour)vPrimaryColour.Clone();
			Result.SecondaryColour = (ASSColour)vSecondaryColour.Clone();
			Result.BorderColour = (ASSColour)vBorderColour.Clone();
			Result.ShadowColour = (ASSColour)vShadowColour.Clone();

			return Result;
		}
	}
}
