using System;

namespace Torralia
{
	//An instance of the class is required to indicate what is being skipped over.
	public class SkipInfo
	{
		private string vStart;
		private string vEnd;
		private int vRank;
		private bool vIgnoreMaxMin;

		/// <summary>
		/// Constructor which sets Start and End, Rank and whether or not it ignores the maximum and minimum range values.
		/// </summary>
		/// <param name="Start">The string that opens a skipped region.</param>
		/// <param name="End">The string that closes a skipped region.</param>
		/// <param name="Rank">The rank of the region; a region opens inside another only if its rank is at least as high.</param>
		/// <param name="IgnoreMaxMin">If ignoring the maximum and minimum range values or not.</param>
		public SkipInfo(string Start, string End, int Rank, bool IgnoreMaxMin)
		{
			vStart = Start;
			vEnd = End;
			vRank = Rank;
			vIgnoreMaxMin = IgnoreMaxMin;
		}
		
		/// <summary>
		/// Constructor which sets Start, End and Rank. It doesn't ignore the maximum and minimum range values.
		/// </summary>
		/// <param name="Start">The string that opens a skipped region.</param>
		/// <param name="End">The string that closes a skipped region.</param>
		/// <param name="Rank">The rank of the region; a region opens inside another only if its rank is at least as high.</param>
		public SkipInfo(string Start, string End, int Rank)
		{
			vStart = Start;
			vEnd = End;
			vRank = Rank;
			vIgnoreMaxMin = false;
		}
		
		/// <summary>
		/// Constructor which sets Start and End and whether or not it ignores the maximum and minimum range values.
		/// </summary>
		/// <param name="Start">The string that opens a skipped region.</param>
		/// <param name="End">The string that closes a skipped region.</param>
		/// <param name="IgnoreMaxMin">If ignoring the maximum and minimum range values or not.</param>
		public SkipInfo(string Start, string End, bool IgnoreMaxMin)
		{
			vStart = Start;
			vEnd = End;
			vRank = 0;
			vIgnoreMaxMin = IgnoreMaxMin;
		}
		
		/// <summary>
		/// Constructor which sets Start and End.
		/// </summary>
		/// <param name="Start">The string that opens a skipped region.</param>
		/// <param name="End">The string that closes a skipped region.</param>
		public SkipInfo(string Start, string End)
		{
			vStart = Start;
			vEnd = End;
			vRank = 0;
			vIgnoreMaxMin = false;
		}
		
		/// <summary>
		/// Default constructor which sets Start and End to "" and Rank to zero. It also doesn't ignore the maximum and minimum range values.  So, if this constructor is used the Start and End properties must be set.
		/// </summary>
		public SkipInfo()
		{
			vStart = "";
			vEnd = "";
			vRank = 0;
			vIgnoreMaxMin = false;
		}				
		
		/// <summary>
		/// Checks to see if this instance of the class is empty by checking if the Start and End properties are equal to "".
		/// </summary>
		/// <returns>True is start and end are "" and false otherwise.</returns>
		public bool IsEmpty()
		{
			if (vEnd == "" & vStart == "")
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Checks if the specified values are the same as the values of Start and End.
		/// </summary>
		/// <param name="s1">Value to compare with Start.</param>
		/// <param name="s2">Value to compare with End.</param>
		/// <returns>True if the values are the same and false if they aren't.</returns>
		public bool Equals(string s1, string s2)
		{
			if (vStart == s1 & vEnd == s2)
			{
				return true;
			}
			else
			{
				return false;
			}
		}
		
		/// <summary>
		/// Gets or sets the string that opens a skipped region.
		/// </summary>
		public string Start
		{
			get
			{
				return vStart;
			}
			set
			{
				vStart = value;
			}
		}
		
		/// <summary>
		/// Gets or sets the string that closes a skipped region.
		/// </summary>
		public string End
		{
			get
			{
				return vEnd;
			}
			set
			{
				vEnd = value;
			}
		}
		
		/// <summary>
		/// Gets or sets the rank of the region.
		/// </summary>
		public int Rank
		{
			get
			{
				return vRank;
			}
			set
			{
				vRank = value;
			}
		}

		/// <summary>
		/// Gets or sets whether or not this instance should ignore the maximum and minimum range values.
		/// </summary>
		public bool IgnoreMaxMin
		{
			get
			{
				return vIgnoreMaxMin;
			}
			set
			{
				vIgnoreMaxMin = value;
			}
		}
		
		private bool Equals(object obj)
		{
			return base.Equals (obj);
		}
	}
}
