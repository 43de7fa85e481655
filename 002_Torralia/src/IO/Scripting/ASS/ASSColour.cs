using System;
using System.Drawing;

using Torralia;
using Torralia.IO.Scripting;

namespace Torralia.IO.Scripting.ASS
{
	/// <summary>
	/// Represents colour aquired from the ASS scripting system.
	/// </summary>
	public class ASSColour: ICloneable
	{
		/// <summary>
		/// Initializes a new instance of the ASSColour class.
		/// </summary>
		public ASSColour()
		{
			vRed = 0;
			vGreen = 0;
			vBlue = 0;
			vAlpha = 0;
		}
		/// <summary>
		/// Initializes a new instance of the ASSColour class.
		/// </summary>
		public ASSColour(byte alpha, byte blue, byte green, byte red)
		{
			vRed = red;
			vGreen = green;
			vBlue = blue;
			vAlpha = alpha;
		}
		/// <summary>
		/// Initializes a new instance of the ASSColour class.
		/// </summary>
		public ASSColour(Color colour)
		{
			vRed = colour.R;
			vGreen = colour.G;
			vBlue = colour.B;
			// The script's alpha runs the other way: 00 is opaque.
			vAlpha = (byte)(255 - colour.A);
		}
		/// <summary>
		/// Initializes a new instance of the ASSColour class.
		/// </summary>
		public ASSColour(string colour)
		{
			// "&HAABBGGRR" is read as alpha then blue, green and red. The script's alpha runs the
			// opposite way to System.Drawing's, but no inversion is done here.
			if (colour.Length == 10 && colour.Substring(0, 2) == "&H" && PString.IsHex(colour.Substring(2, 8)))
			{
				vRed = (byte)PNum.ChangeBase.HexToDecimal(colour.Substring(8, 2));
				vGreen = (byte)PNum.ChangeBase.HexToDecimal(colour.Substring(6, 2));
				vBlue = (byte)PNum.ChangeBase.HexToDecimal(colour.Substring(4, 2));
				vAlpha = (byte)PNum.ChangeBase.HexToDecimal(colour.Substring(2, 2));
			}
			else if (colour.Length == 9 && colour.Substring(0, 2) == "&H" && colour.Substring(8, 1) == "&" && PString.IsHex(colour.Substring(2, 6)))
			{
				vRed = (byte)PNum.ChangeBase.HexToDecimal(colour.Substring(6, 2));
				vGreen = (byte)PNum.ChangeBase.HexToDecimal(colour.Substring(4, 2));
				vBlue = (byte)PNum.ChangeBase.HexToDecimal(colour.Substring(2, 2));
				vAlpha = 0;
			}
			else if (colour.Length == 5 && colour.Substring(0, 2) == "&H" && colour.Substring(4, 1) == "&" && PString.IsHex(colour.Substring(2, 2)))
			{
				vRed = 0;
				vGreen = 0;
				vBlue = 0;
				vAlpha = (byte)PNum.ChangeBase.HexToDecimal(colour.Substring(2, 2));
			}
			else if (colour.Length == 7 && colour.Substring(0, 1) == "#" && PString.IsHex(colour.Substring(1, 6)))
			{
				vRed = (byte)PNum.ChangeBase.HexToDecimal(colour.Substring(1, 2));
				vGreen = (byte)PNum.ChangeBase.HexToDecimal(colour.Substring(3, 2));
				vBlue = (byte)PNum.ChangeBase.HexToDecimal(colour.Substring(5, 2));
				vAlpha = 0;
			}
			else
				throw Errors.InvalidStringColour(colour);
		}

		private byte vRed;
		private byte vBlue;
		private byte vGreen;
		private byte vAlpha;

		/// <summary>
		/// Gets or sets the red value.
		/// </summary>
		public byte Red
		{
			get {return vRed;}
			set {vRed = value;}
		}
		/// <summary>
		/// Gets or sets the blue value.
		/// </summary>
		public byte Blue
		{
			get {return vBlue;}
			set {vBlue = value;}
		}
		/// <summary>
		/// Gets or sets the green value.
		/// </summary>
		public byte Green
		{
			get {return vGreen;}
			set {vGreen = value;}
		}
		/// <summary>
		/// Gets or sets the alpha value.
		/// </summary>
		public byte Alpha
		{
			get {return vAlpha;}
			set {vAlpha = value;}
		}
		/// <summary>
		/// Gets or sets the colour.
		/// </summary>
		public Color Colour
		{
			// The script's alpha runs the other way, so it is inverted both ways: a colour parsed
			// without alpha is an opaque Color.
			get {return Color.FromArgb(255 - vAlpha, vRed, vGreen, vBlue);}
			set
			{
				vRed = value.R;
				vBlue = value.B;
				vGreen = value.G;
				vAlpha = (byte)(255 - value.A);
			}
		}
		/// <summary>
		/// Gets the colour in ASS format.
		/// </summary>
		public string ASSColourTag
		{
			// The tag form omits alpha and ends with "&". For example, red 255 gives "&H0000FF&".
			get {return "&H" + PNum.ChangeBase.DecimalToHex(vBlue, 2) + PNum.ChangeBase.DecimalToHex(vGreen, 2) + PNum.ChangeBase.DecimalToHex(vRed, 2) + "&";}
		}
		/// <summary>
		/// Gets the alpha in ASS format.
		/// </summary>
		public string ASSAlphaTag
		{
			get {return "&H" + PNum.ChangeBase.DecimalToHex(vAlpha, 2) + "&";}
		}
		/// <summary>
		/// Gets the colour in ASS script format.
		/// </summary>
		public string ASSScriptColour
		{
			// The style-line form has no trailing "&" and includes alpha first. This is the form
			// that ToString returns.
			get {return "&H" + PNum.ChangeBase.DecimalToHex(vAlpha, 2) + PNum.ChangeBase.DecimalToHex(vBlue, 2) + PNum.ChangeBase.DecimalToHex(vGreen, 2) + PNum.ChangeBase.DecimalToHex(vRed, 2);}
		}
		/// <summary>
		/// Gets the colour in HTML format.
		/// </summary>
		public string HTMLColour
		{
			get {return "#" + PNum.ChangeBase.DecimalToHex(vRed, 2) + PNum.ChangeBase.DecimalToHex(vGreen, 2) + PNum.ChangeBase.DecimalToHex(vBlue, 2);}
		}
		/// <summary>
		/// Gets the name of the ASSColour.
		/// </summary>
		public string Name
		{
			get {return Colour.Name;}
		}
		/// <summary>
		/// Gets the saturation value.
		/// </summary>
		public float Saturation
		{
			get {return Colour.GetSaturation();}
		}
		/// <summary>
		/// Gets the hue value.
		/// </summary>
		public float Hue
		{
			get {return Colour.GetHue();}
		}
		/// <summary>
		/// Gets the brightness value.
		/// </summary>
		public float Brightness
		{
			get {return Colour.GetBrightness();}
		}

		/// <summary>
		/// Clears all values to 0.
		/// </summary>
		public void Clear()
		{
			vRed = 0;
			vBlue = 0;
			vGreen = 0;
			vAlpha = 0;
		}
		/// <summary>
		/// Converts a string representation of a colour to its ASSColour equivalent. The return value indicates whether the operation succeeded.
		/// </summary>
		public static bool TryParse(string s, out ASSColour result)
		{
			if (s.Length == 10 && s.Substring(0, 2) == "&H" && PString.IsHex(s.Substring(2, 8)))
			{
				byte red = (byte)PNum.ChangeBase.HexToDecimal(s.Substring(8, 2));
				byte green = (byte)PNum.ChangeBase.HexToDecimal(s.Substring(6, 2));
				byte blue = (byte)PNum.ChangeBase.HexToDecimal(s.Substring(4, 2));
				byte alpha = (byte)PNum.ChangeBase.HexToDecimal(s.Substring(2, 2));

				result = new ASSColour(alpha, blue, green, red);
				return true;
			}
			else if (s.Length == 9 && s.Substring(0, 2) == "&H" && s.Substring(8, 1) == "&" && PString.IsHex(s.Substring(2, 6)))
			{
				byte red = (byte)PNum.ChangeBase.HexToDecimal(s.Substring(6, 2));
				byte green = (byte)PNum.ChangeBase.HexToDecimal(s.Substring(4, 2));
				byte blue = (byte)PNum.ChangeBase.HexToDecimal(s.Substring(2, 2));
				byte alpha = 0;

				result = new ASSColour(alpha, blue, green, red);
				return true;
			}
			else if (s.Length == 5 && s.Substring(0, 2) == "&H" && s.Substring(4, 1) == "&" && PString.IsHex(s.Substring(2, 2)))
			{
				byte red = 0;
				byte green = 0;
				byte blue = 0;
				byte alpha = (byte)PNum.ChangeBase.HexToDecimal(s.Substring(2, 2));

				result = new ASSColour(alpha, blue, green, red);
				return true;
			}
			else if (s.Length == 7 && s.Substring(0, 1) == "#" && PString.IsHex(s.Substring(1, 6)))
			{
				byte red = (byte)PNum.ChangeBase.HexToDecimal(s.Substring(1, 2));
				byte green = (byte)PNum.ChangeBase.HexToDecimal(s.Substring(3, 2));
				byte blue = (byte)PNum.ChangeBase.HexToDecimal(s.Substring(5, 2));
				byte alpha = 0;

				result = new ASSColour(alpha, blue, green, red);
				return true;
			}
			else
			{
				// On failure, result is set to a non-null black colour, so callers that ignore the
				// return value still get an object.
				result = new ASSColour(Color.Black);
				return false;
			}
		}
		/// <summary>
		/// Converts a string representation of a colour to its ASSColour equivalent.
		/// </summary>
		public static ASSColour Parse(string s)
		{
			if (s.Length == 10 && s.Substring(0, 2) == "&H" && PString.IsHex(s.Substring(2, 8)))
			{
				byte red = (byte)PNum.ChangeBase.HexToDecimal(s.Substring(8, 2));
				byte green = (byte)PNum.ChangeBase.HexToDecimal(s.Substring(6, 2));
				byte blue = (byte)PNum.ChangeBase.HexToDecimal(s.Substring(4, 2));
				byte alpha = (byte)PNum.ChangeBase.HexToDecimal(s.Substring(2, 2));

				return new ASSColour(alpha, blue, green, red);
			}
			else if (s.Length == 9 && s.Substring(0, 2) == "&H" && s.Substring(8, 1) == "&" && PString.IsHex(s.Substring(2, 6)))
			{
				byte red = (byte)PNum.ChangeBase.HexToDecimal(s.Substring(6, 2));
				byte green = (byte)PNum.ChangeBase.HexToDecimal(s.Substring(4, 2));
				byte blue = (byte)PNum.ChangeBase.HexToDecimal(s.Substring(2, 2));
				byte alpha = 0;

				return new ASSColour(alpha, blue, green, red);
			}
			else if (s.Length == 5 && s.Substring(0, 2) == "&H" && s.Substring(4, 1) == "&" && PString.IsHex(s.Substring(2, 2)))
			{
				byte red = 0;
				byte green = 0;
				byte blue = 0;
				byte alpha = (byte)PNum.ChangeBase.HexToDecimal(s.Substring(2, 2));

				return new ASSColour(alpha, blue, green, red);
			}
			else if (s.Length == 7 && s.Substring(0, 1) == "#" && PString.IsHex(s.Substring(1, 6)))
			{
				byte red = (byte)PNum.ChangeBase.HexToDecimal(s.Substring(1, 2));
				byte green = (byte)PNum.ChangeBase.HexToDecimal(s.Substring(3, 2));
				byte blue = (byte)PNum.ChangeBase.HexToDecimal(s.Substring(5, 2));
				byte alpha = 0;

				return new ASSColour(alpha, blue, green, red);
			}
			else
				throw new FormatException();
		}
		/// <summary>
		/// Returns the Script-format string.
		/// </summary>
		public override string ToString()
		{
			return ASSScriptColour;
		}

		#region ICloneable
		public object Clone()
		{
			return MemberwiseClone();
		}
		#endregion
	}
}
