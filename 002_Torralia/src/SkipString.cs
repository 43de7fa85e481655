using System;

namespace Torralia {
    ///<summary>
    ///Tracks nested regions of a string that are opened and closed by the start and end strings of SkipItems.
    ///</summary>
    ///
    public class SkipStringStream {
        private SkipItem[] vSkipItems;
        private string[] vIgnoreStrings;
        private Int32 vMinSkip;
        private Int32 vMaxSkip;
        private Int32 vLastSkipLength;
        /// <summary>
        /// Stack of indices into vSkipItems for the open regions, innermost last. Its length is the
        /// nesting depth, and it starts empty.
        /// </summary>
        private Int32[] vOpenSkips;
        ///<summary>
        ///Initialize the SkipStringStream with 1 SkipItem.
        ///</summary>
        public SkipStringStream(SkipItem SkipItem) {
            vSkipItems = new SkipItem[1];
            vSkipItems[0] = SkipItem;
            vIgnoreStrings = new string[0];
            vMinSkip = -1;
            vMaxSkip = -1;
            // 1 is the value Skip leaves after a position that opened or closed nothing, so a new
            // or reset stream reports a one-character step.
            vLastSkipLength = 1;
            vOpenSkips = new Int32[0];
        }
        ///<summary>
        ///Initialize the SkipStringStream with an array of SkipItems.
        ///</summary>
        public SkipStringStream(SkipItem[] SkipItems) {
            // The given array itself is kept, not a copy, so the caller shares it. A null array
            // makes Skip throw.
            vSkipItems = SkipItems;
            vIgnoreStrings = new string[0];
            vMinSkip = -1;
            vMaxSkip = -1;
            vLastSkipLength = 1;
            vOpenSkips = new Int32[0];
        }
        ///<summary>
        ///Initialize the SkipStringStream.[no SkipItems/IgnoreStrings]
        ///</summary>
        public SkipStringStream() {
            this.Clear();
        }
        ///<summary>
        ///Gets or sets the Strings to ignore by the SkipStringStream.
        ///</summary>
        public string[] IgnoreStrings {
            get { return vIgnoreStrings; }
            set { vIgnoreStrings = value; }
        }
        ///<summary>
        ///Gets or sets the nesting depth up to which opened regions are not reported as skipped (-1 for none).
        ///<para></para>
        ///Raising it above MaxSkip raises MaxSkip too.
        ///</summary>
        public Int32 MinSkip {
            get { return vMinSkip; }
            set {
                // Values below -1 are clamped to -1. MaxSkip is raised only when it is limited,
                // since -1 means no limit.
                vMinSkip = Math.Max(-1, value);
                if(vMinSkip > vMaxSkip && vMaxSkip != -1) {
                    vMaxSkip = vMinSkip;
                }
            }
        }
        ///<summary>
        ///Gets or sets the maximum nesting depth of regions that can be opened (-1 for no limit).
        ///<para></para>
        ///Lowering it below MinSkip lowers MinSkip too.
        ///</summary>
        public Int32 MaxSkip {
            get { return vMaxSkip; }
            set {
                // Same clamp. Lowering to 0 also forces MinSkip to 0, yet the outermost region can
                // still open because Skip does not check the limit at depth 0.
                vMaxSkip = Math.Max(-1, value);
                if(vMaxSkip < vMinSkip && vMaxSkip != -1) {
                    vMinSkip = vMaxSkip;
                }
            }
        }
        ///<summary>
        ///Gets the SkipItem of the innermost open region.
        ///</summary>
        public SkipItem CurrentSkip {
            // Throws IndexOutOfRangeException when no region is open, because GetUpperBound(0) of
            // the empty stack is -1.
            get { return vSkipItems[vOpenSkips[vOpenSkips.GetUpperBound(0)]]; }
        }
        ///<summary>
        ///Gets how deep the current position is nested in open regions.
        ///</summary>
        public Int32 Length {
            get { return vOpenSkips.Length; }
        }
        ///<summary>
        ///Gets the SkipItem(s) to search for in the SkipStringStream(s).
        ///</summary>
        public SkipItem[] SkipItems {
            get { return vSkipItems; }
        }
        ///<summary>
        ///Gets the length of the last matched start or end string.
        ///</summary>
        public Int32 LastSkipLength {
            get { return vLastSkipLength; }
        }
        ///<summary>
        ///Adds an SkipItem to the skip item collection.
        ///</summary>
        public void AddSkipItem(SkipItem SkipItem) {
            PArray.IncrementArrayAndSetValue<SkipItem>(ref vSkipItems, SkipItem);
        }
        ///<summary>
        ///Removes an item from the the skip item collection.
        ///</summary>
        public void RemoveSkipItem(int index) {
            PArray.RemoveItem<SkipItem>(ref vSkipItems, index);
        }
        ///<summary>
        ///Removes an item from the the skip item collection.
        ///</summary>
        public void RemoveSkipItem(string Start, string End) {
            // Walks backward so removing an item does not shift the ones still to be visited.
            // Every item with that Start and End is removed.
            for(Int32 i = vSkipItems.GetUpperBound(0); i >= 0; i--) {
                if(vSkipItems[i].Start == Start && vSkipItems[i].End == End) {
                    PArray.RemoveItem<SkipItem>(ref vSkipItems, i);
                }
            }
        }
        ///<summary>
        ///Adds a string to the ignore string collection.
        ///</summary>
        public void AddIgnoreString(string IgnoreString) {
            PArray.IncrementArrayAndSetValue<string>(ref this.vIgnoreStrings, IgnoreString);
        }
        ///<summary>
        ///Removes an item from the ignored string collection.
        ///</summary>
        public void RemoveIgnoreString(int index) {
            PArray.RemoveItem<string>(ref vIgnoreStrings, index);
        }
        ///<summary>
        ///Resets the stream, closing all open regions.
        ///</summary>
        public void Reset() {
            // Items, ignore strings and both limits are kept. Only the open regions and the last
            // length are dropped.
            this.vOpenSkips = new Int32[0];
            this.vLastSkipLength = 1;
        }
        ///<summary>
        ///Totally resets the stream and removes all SkipItems and IgnoreStrings, results in Reset() too.
        ///</summary>
        public void Clear() {
            this.vSkipItems = new SkipItem[0];
            this.vIgnoreStrings = new string[0];
            this.vMinSkip = -1;
            this.vMaxSkip = -1;
            this.vLastSkipLength = 1;
            this.vOpenSkips = new Int32[0];
        }
        ///<summary>
        ///Handles the skipping.
        ///</summary>
        public bool Skip(string s, Int32 index) {
            if(vSkipItems.Length == 0) {
                return false;
            }
            // Ignore strings are tested first, so a delimiter inside one neither opens nor closes
            // a region. The state and LastSkipLength stay unchanged, and the position counts as
            // skipped.
            if(!IsIgnore(s, index)) {
                // The innermost end string is tested before any start string. So when Start equals
                // End, as with quotes, the second quote closes the region instead of nesting a new
                // one.
                if((vOpenSkips.Length != 0) && (vSkipItems[vOpenSkips[vOpenSkips.GetUpperBound(0)]].End == PString.SafeSubstring(s, index, vSkipItems[vOpenSkips[vOpenSkips.GetUpperBound(0)]].End.Length))) {
                    vLastSkipLength = vSkipItems[vOpenSkips[vOpenSkips.GetUpperBound(0)]].End.Length;
                    // vOpenSkips.Length is still the depth before closing. With MinSkip 1, closing the
                    // outermost region gives 1 <= 1, so its end string is reported as not skipped.
                    // With MinSkip -1, every end string is reported as skipped.
                    if(vOpenSkips.Length <= MinSkip && !vSkipItems[(vOpenSkips[vOpenSkips.GetUpperBound(0)])].IgnoreMaxMin) {
                        PArray.DecrementArray<Int32>(ref vOpenSkips);
                        return false;
                    } else {
                        PArray.DecrementArray<Int32>(ref vOpenSkips);
                        return true;
                    }
                } else {
                    Int32 found = FindSkipItemIndex(s, index);
                    // At depth 0 any start opens a region, whatever its Rank or MaxSkip. Deeper
                    // down, a start opens a region only if its rank is at least the innermost
                    // one's and the depth limit allows it.
                    if(found >= 0 && (vOpenSkips.Length == 0 || (IsHighRank(found) && IsNotMax(found)))) {
                        vLastSkipLength = vSkipItems[found].Start.Length;
                        PArray.IncrementArrayAndSetValue<Int32>(ref vOpenSkips, found);
                        if(vOpenSkips.Length <= IgnoreMinSkip()) {
                            return false;
                        } else {
                            return true;
                        }
                    }
                }
            } else {
                return true;
            }
            // Reached when nothing opened or closed here. A start of lower rank, or one blocked by
            // MaxSkip, is treated as plain text inside the current region.
            vLastSkipLength = 1;
            if(vOpenSkips.Length == 0 || vOpenSkips.Length <= IgnoreMinSkip()) {
                return false;
            } else {
                return true;
            }
        }
        ///<summary>
        ///Determines if the current position lies inside one of the IgnoreStrings.
        ///</summary>
        public bool Ignore(string s, Int32 index) {
            return IsIgnore(s, index);
        }
        ///<summary>
        ///Finds the index of the SkipItem with the longest start string found at the position, or -1.
        ///</summary>
        private Int32 FindSkipItemIndex(string s, Int32 index) {
            // The longest start wins, and among equal lengths the first in the array. With "(" and
            // "(*" at "(*x", the second is chosen.
            Int32 longest = -1;
            for(Int32 i = 0; i < vSkipItems.Length; i++) {
                if(vSkipItems[i].Start == PString.SafeSubstring(s, index, vSkipItems[i].Start.Length)) {
                    if(longest == -1 || (vSkipItems[longest].Start.Length < vSkipItems[i].Start.Length)) {
                        longest = i;
                    }
                }
            }
            return longest;
        }
        ///<summary>
        ///Determines if any of the IgnoreStrings covers the position.
        ///</summary>
        private bool IsIgnore(string s, Int32 index) {
            for(Int32 i = 0; i <= vIgnoreStrings.GetUpperBound(0); i++) {
                // Every start position from which this ignore string could still cover index is
                // tried. Example: a two-character ignore string at index 5 is looked for at 4 and
                // at 5.
                for(Int32 start = PNum.EnsureAboveZero(index - vIgnoreStrings[i].Length + 1); start <= index; start++) {
                    if(PString.SafeSubstring(s, start, vIgnoreStrings[i].Length) == vIgnoreStrings[i]) {
                        return true;
                    }
                }
            }
            return false;
        }
        ///<summary>
        ///Determines if the SkipItem ranks at least as high as the innermost open one.
        ///</summary>
        private bool IsHighRank(Int32 index) {
            return vSkipItems[index].Rank >= vSkipItems[vOpenSkips[vOpenSkips.GetUpperBound(0)]].Rank;
        }
        ///<summary>
        ///Determines if another region may be opened without passing MaxSkip.
        ///</summary>
        private bool IsNotMax(Int32 index) {
            // vOpenSkips.Length is the depth before opening, so with MaxSkip 2 a third nested region is
            // refused unless its item ignores the limits.
            return (vMaxSkip == -1 || vOpenSkips.Length < vMaxSkip || vSkipItems[index].IgnoreMaxMin);
        }
        ///<summary>
        ///Returns the depth up to which regions are not reported as skipped,
        ///<para></para>
        ///cut short by the first open region that ignores the max and min.
        ///</summary>
        private int IgnoreMinSkip() {
            // With MinSkip -1 the loop does not run and -1 is returned, so every open depth is
            // reported as skipped. Example: with MinSkip 2 and an IgnoreMaxMin item at vOpenSkips[1], it
            // returns 1, so depths 2 and deeper are reported as skipped.
            int depth = Math.Min(vOpenSkips.Length, vMinSkip);
            for(int i = 0; i < depth; i++) {
                if(vSkipItems[vOpenSkips[i]].IgnoreMaxMin) {
                    return i;
                }
            }
            return vMinSkip;
        }
    }
    ///<summary>
    ///SkipStringStream under its older names: items are given as start and end strings.
    ///</summary>
    public class SkipString : SkipStringStream {
        public SkipString(string Start, string End) : base(new SkipItem(Start, End)) {
        }
        public SkipString(string Start, string End, Int32 Rank) : base(new SkipItem(Start, End, Rank)) {
        }
        public SkipString(string Start, string End, Int32 Rank, bool IgnoreMaxMin) : base(new SkipItem(Start, End, Rank, IgnoreMaxMin)) {
        }
        ///<summary>
        ///Gets how deep the current position is nested in open regions.
        ///</summary>
        public Int32 SkipLevel {
            get { return Length; }
        }
        public void Add(string Start, string End) {
            AddSkipItem(new SkipItem(Start, End));
        }
        public void Add(string Start, string End, Int32 Rank) {
            AddSkipItem(new SkipItem(Start, End, Rank));
        }
        public void Add(string Start, string End, Int32 Rank, bool IgnoreMaxMin) {
            AddSkipItem(new SkipItem(Start, End, Rank, IgnoreMaxMin));
        }
        public void AddIgnore(string IgnoreString) {
            AddIgnoreString(IgnoreString);
        }
        public bool CheckSkip(string s, Int32 index) {
            return Skip(s, index);
        }
    }
    ///<summary>
    ///Represents a SkipItem for use inside SkipStringStream.
    ///</summary>
    public class SkipItem {
        private string vStart;
        private string vEnd;
        private Int32 vRank;
        private bool vIgnoreMaxMin;
        ///<summary>
        ///Initialize the SkipItem with a starting and ending string, a rank and whether max and min are ignored.
        ///</summary>
        public SkipItem(string Start, string End, Int32 Rank, bool IgnoreMaxMin) {
            vStart = Start;
            vEnd = End;
            vRank = Rank;
            vIgnoreMaxMin = IgnoreMaxMin;
        }
        ///<summary>
        ///Initialize the SkipItem with a starting and ending string and a rank.
        ///</summary>
        public SkipItem(string Start, string End, Int32 Rank) {
            vStart = Start;
            vEnd = End;
            vRank = Rank;
            vIgnoreMaxMin = false;
        }
        ///<summary>
        ///Initialize the SkipItem with a starting and ending string and whether max and min are ignored.
        ///</summary>
        public SkipItem(string Start, string End, bool IgnoreMaxMin) {
            vStart = Start;
            vEnd = End;
            vRank = 0;
            vIgnoreMaxMin = IgnoreMaxMin;
        }
        ///<summary>
        ///Initialize the SkipItem with a starting and ending string.
        ///</summary>
        public SkipItem(string Start, string End) {
            vStart = Start;
            vEnd = End;
            vRank = 0;
            vIgnoreMaxMin = false;
        }
        ///<summary>
        ///Initialize an empty SkipItem.
        ///</summary>
        public SkipItem() {
            vStart = "";
            vEnd = "";
            vRank = 0;
            vIgnoreMaxMin = false;
        }
        ///<summary>
        ///Gets or sets the starting string for the SkipItem.
        ///</summary>
        public string Start {
            get { return vStart; }
            set { vStart = value; }
        }
        ///<summary>
        ///Gets or sets the ending string for the SkipItem.
        ///</summary>
        public string End {
            get { return vEnd; }
            set { vEnd = value; }
        }
        ///<summary>
        ///Gets or sets the rank(degree of intensity)
        ///</summary>
        public Int32 Rank {
            get { return vRank; }
            set { vRank = value; }
        }
        ///<summary>
        ///Gets or sets wether the max and min skip are ignored for the SkipItem.
        ///</summary>
        public bool IgnoreMaxMin {
            get { return vIgnoreMaxMin; }
            set { vIgnoreMaxMin = value; }
        }
        ///<summary>
        ///Determine's if the SkipItem is empty.
        ///</summary>
        public bool IsEmpty() {
            if(this.vEnd == "" & this.vStart == "") {
                return true;
            }
            return false;
        }
        private bool Equals(object obj) {
            return base.Equals(obj);
        }
        ///<summary>
        ///Determine's if the SkipItem equals the start and ending string.
        ///</summary>
        public bool Equals(string s1, string s2) {
            // Only the start and end strings are compared; Rank and IgnoreMaxMin play no part.
            if(vStart == s1 & vEnd == s2) {
                return true;
            }
            return false;
        }
    }
}
