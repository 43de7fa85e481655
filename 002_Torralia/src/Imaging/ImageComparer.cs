using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace Torralia.Imaging
{
	/// <summary>
	/// Compares two bitmaps over CompareArea and reports the share of sampled pixels whose channel
	/// bytes lie within Precision of each other.
	/// </summary>
	public class ImageComparer
	{
		/// <summary>
		/// Level of tolerance to accept two images as the same (graphically).
		/// </summary>
		public enum ToleranceLevel
		{
			/// <summary>Tolerance of 100%</summary>
			High = 0,

			/// <summary>Tolerance of 66%</summary>
			Medium = 1,

			/// <summary>Tolerance of 33%</summary>
			Low = 2
		}

		/// <summary>
		/// Way of iterating through pixels in both images.
		/// </summary>
		public enum SampleModes
		{
			/// <summary>Every pixel is tested</summary>
			Pixel = 0,

			/// <summary>Every other 2 pixels are checked</summary>
			CheckerBoard = 1,

			/// <summary>Every other 3 pixels are checked</summary>
			EveryOtherThree = 2,

			/// <summary>Every other 4 pixels are checked</summary>
			EveryOtherFour = 3
		}

		/// <summary>
		/// The color variance to check when comparing pixels.
		/// </summary>
		private int vPrecision = 30;

		/// <summary>
		/// What percentage of tolerance to accept two images as matched.
		/// </summary>
		private int vTolerance = 75;

		/// <summary>
		/// Sampling mode method for checking pixels in images.
		/// </summary>
		private SampleModes vSampleMode;

		/// <summary>
		/// Area to compare.
		/// </summary>
		private Rectangle vCompareArea = new Rectangle(0, 0, 1, 1);

		/// <summary>
		/// The color variance to check when comparing pixels.
		/// </summary>
		public int Precision
		{
			get
			{
				return vPrecision;
			}
			set
			{
				vPrecision = value;
			}
		}

		/// <summary>
		/// What percentage of tolerance to accept two images as matched.
		/// </summary>
		public int Tolerance
		{
			get
			{
				return vTolerance;
			}
			set
			{
				vTolerance = value;
			}
		}

		/// <summary>
		/// Area to compare.
		/// </summary>
		public Rectangle CompareArea
		{
			get
			{
				return vCompareArea;
			}
			set
			{
				vCompareArea = value;
			}
		}

		/// <summary>
		/// Sampling mode method for checking pixels in images.
		/// </summary>
		public SampleModes SampleMode
		{
			get
			{
				return vSampleMode;
			}
			set
			{
				vSampleMode = value;
			}
		}

		/// <summary>
		/// Initializes a new instance of the ImageComparer class.
		/// </summary>
		/// <param name="SampleMode">Sample mode to search pixels.</param>
		public ImageComparer(SampleModes SampleMode)
		{
			vSampleMode = SampleMode;
		}

		/// <summary>
		/// Calculates percent match of images.
		/// </summary>
		/// <param name="Image1">First image.</param>
		/// <param name="Image2">Second image.</param>
		public unsafe int PercentCompare(ref Bitmap Image1, ref Bitmap Image2)
		{
			int TotalMatch = 0;
			int TotalSample = 0;
			// CompareArea must lie inside both bitmaps for LockBits to succeed. Both bitmaps are
			// read as 24-bit RGB, three bytes per pixel, whatever their own format.
			BitmapData BitmapData1 = Image1.LockBits(vCompareArea, ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
			BitmapData BitmapData2 = Image2.LockBits(vCompareArea, ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);

			if (vSampleMode == SampleModes.Pixel)
			{
				for (int y = 0; y <= BitmapData1.Height - 1; y += 1)
				{
					// Rows are reached through Stride, not through width times pixel size, because
					// Stride can include padding at the end of each row.
					byte* P1Pixels = (byte*)(BitmapData1.Scan0 + y * BitmapData1.Stride);
					byte* P2Pixels = (byte*)(BitmapData2.Scan0 + y * BitmapData2.Stride);

					for (int x = 0; x <= BitmapData1.Width - 1; x += 1)
					{
						if (IsPixelMatch(x, P1Pixels, P2Pixels))
							TotalMatch += 1;
					}
				}
				// Every pixel in the area is visited, so the sample count is simply width times
				// height.
				TotalSample = BitmapData1.Width * BitmapData1.Height;

			}
			else if (vSampleMode == SampleModes.CheckerBoard)
			{
				for (int y = 0; y <= BitmapData1.Height - 1; y += 1)
				{
					byte* P1Pixels = (byte*)(BitmapData1.Scan0 + y * BitmapData1.Stride);
					byte* P2Pixels = (byte*)(BitmapData2.Scan0 + y * BitmapData2.Stride);

					// The start column shifts by one on each row, so samples form a diagonal
					// pattern. For example, row 0 samples x = 0, 2, 4 and row 1 samples x = 1, 3,
					// 5.
					for (int x = (y % 2); x <= BitmapData1.Width - 1; x += 2)
					{
						if (IsPixelMatch(x, P1Pixels, P2Pixels))
							TotalMatch += 1;
						TotalSample += 1;
					}
				}

			}
			else if (vSampleMode == SampleModes.EveryOtherThree)
			{
				for (int y = 0; y <= BitmapData1.Height - 1; y += 1)
				{
					byte* P1Pixels = (byte*)(BitmapData1.Scan0 + y * BitmapData1.Stride);
					byte* P2Pixels = (byte*)(BitmapData2.Scan0 + y * BitmapData2.Stride);

					// The start column cycles through 0, 1, 2 as rows advance, so with step 3 each
					// column is sampled on every third row.
					for (int x = (y % 3); x <= BitmapData1.Width - 1; x += 3)
					{
						if (IsPixelMatch(x, P1Pixels, P2Pixels))
							TotalMatch += 1;
						TotalSample += 1;
					}
				}

			}
			else
			{
				for (int y = 0; y <= BitmapData1.Height - 1; y += 1)
				{
					byte* P1Pixels = (byte*)(BitmapData1.Scan0 + y * BitmapData1.Stride);
					byte* P2Pixels = (byte*)(BitmapData2.Scan0 + y * BitmapData2.Stride);

					for (int x = (y % 4); x <= BitmapData1.Width - 1; x += 4)
					{
						if (IsPixelMatch(x, P1Pixels, P2Pixels))
							TotalMatch += 1;
						TotalSample += 1;
					}
				}

			}

			// Both bitmaps are unlocked before returning. A bitmap left locked cannot be locked or
			// drawn again.
			Image1.UnlockBits(BitmapData1);
			Image2.UnlockBits(BitmapData2);

			// The cast truncates the result, so 149 matches out of 200 samples gives 74, not 75.
			return (int)(((double)TotalMatch / TotalSample) * 100);
		}

		/// <summary>
		/// Checks two images to see if they are the same.
		/// </summary>
		/// <param name="Image1">First image.</param>
		/// <param name="Image2">Second image.</param>
		public bool IsTheSame(ref Bitmap Image1, ref Bitmap Image2, ToleranceLevel Tolerance)
		{
			int Result = PercentCompare(ref Image1, ref Image2);

			// Thresholds use integer division on vTolerance. With the default of 75, High needs
			// 75, Medium needs 50 and Low needs 25. The non-short-circuit & evaluates both sides,
			// which has no side effects here.
			if (Tolerance == ToleranceLevel.High & Result >= vTolerance)
				return true;
			else if (Tolerance == ToleranceLevel.Medium & Result >= vTolerance * 2 / 3)
				return true;
			else if (Tolerance == ToleranceLevel.Low & Result >= vTolerance / 3)
				return true;
			return false;
		}

		private unsafe bool IsPixelMatch(int x, byte* Pixels1, byte* Pixels2)
		{
			// The three colour channels of pixel x, bytes x*3 to x*3+2 of the row, are compared.
			for (int i = x * 3; i <= x * 3 + 2; i += 1)
			{
				// A byte matches only when it differs from the other by less than vPrecision. With
				// precision 30, values 100 and 129 match, while 100 and 130 do not.
				if (Pixels1[i] <= Pixels2[i] - vPrecision | Pixels1[i] >= Pixels2[i] + vPrecision)
					return false;
			}

			return true;
		}
	}
}
