using System;
using System.Collections.Generic;
namespace Torralia {
    ///<summary>
    ///Manages, Holds and Filters a group of Filters for a string.
    ///</summary>
    public class Filterer {
        private Torralia.FilterType vFilterType;
        private Filter[] vFilters;
        ///<summary>
        ///Starts with singular Filter and sets the FilterType.
        ///</summary>
        public Filterer(Filter Filter, FilterType FilterType) : this(new Torralia.Filter[] { Filter }, FilterType) {
        }
        ///<summary>
        ///Starts with an array of filters and sets the FilterType.
        ///</summary>
        public Filterer(Filter[] Filters, FilterType FilterType) {
            // The array is stored as given, so the caller shares it. The single-filter constructor
            // wraps its filter in a one-element array first.
            vFilters = Filters;
            vFilterType = FilterType;
        }
        ///<summary>
        ///Gets or sets the filtertype of the filtering proccess.
        ///</summary>
        public FilterType FilterType {
            get { return vFilterType; }
            set { vFilterType = value; }
        }
        ///<summary>
        ///Gets the array of filters to filter with.
        ///</summary>
        public Filter[] Filters {
            get { return vFilters; }
        }
        ///<summary>
        ///Adds a filter to the array.
        ///</summary>
        public void AddFilter(Filter Filter) {
            // The array grows by one slot first, so the new filter goes into the last index.
            PArray.IncrementArray<Filter>(ref vFilters);
            vFilters[vFilters.GetUpperBound(0)] = Filter;
        }
        ///<summary>
        ///Clears the collection of filters.
        ///</summary>
        public void Clear() {
            vFilters = new Filter[0];
        }
        ///<summary>
        ///Removes the filter at the index.
        ///</summary>
        public void Remove(int index) {
            PArray.RemoveItem<Filter>(ref vFilters, index);
        }
        ///<summary>
        ///Removes all filters in the array identical to the filter.
        ///</summary>
        public void Remove(Filter Filter) {
            // Walks backward so removals do not shift unvisited filters. The call binds to
            // Equals(Filter), so every filter with the same string and mode is removed, not only
            // the same instance.
            for(Int32 i = vFilters.GetUpperBound(0); i >= 0; i--) {
                if(vFilters[i].Equals(Filter)) {
                    PArray.RemoveItem<Filter>(ref vFilters, i);
                }
            }
        }
        ///<summary>
        ///Filters the string based on the filtertype and the collection of filters.
        ///<para></para>
        ///Returns wether or not it's in.
        ///</summary>
        public bool Filter(string s) {
            // With no filters every type returns false, including IsInAll and IsNotInAny, which
            // would otherwise hold for an empty set.
            if(vFilters.Length == 0) {
                return false;
            } else if(this.vFilterType == Torralia.FilterType.IsNotInAll) {
                // True as soon as one filter does not match, so this is the negation of IsInAll.
                for(Int32 i = 0; i < vFilters.Length; i++) {
                    if(!vFilters[i].IsIn(s)) {
                        return true;
                    }
                }
                return false;
            } else if(this.vFilterType == Torralia.FilterType.IsInAll) {
                for(Int32 i = 0; i < vFilters.Length; i++) {
                    if(!vFilters[i].IsIn(s)) {
                        return false;
                    }
                }
                return true;
            } else if(this.vFilterType == Torralia.FilterType.IsNotInAny) {
                // False as soon as one filter matches, so this is the negation of IsInAny.
                for(Int32 i = 0; i < vFilters.Length; i++) {
                    if(vFilters[i].IsIn(s)) {
                        return false;
                    }
                }
                return true;
            } else if(this.vFilterType == Torralia.FilterType.IsInAny) {
                for(Int32 i = 0; i < vFilters.Length; i++) {
                    if(vFilters[i].IsIn(s)) {
                        return true;
                    }
                }
                return false;
            }
            // Reached only for a value outside the four named types, such as a cast integer.
            throw new Exception("Illegal enum value: " + vFilterType.ToString());
        }
    }
    ///<summary>
    ///Manages, Holds and Filters a string.
    ///</summary>
    public class Filter {
        private string vFilterString;
        private FilterMode vFilterMode;
        ///<summary>
        ///Intializes the filter with the string.
        ///</summary>
        public Filter(string FilterString) {
            vFilterString = FilterString;
            vFilterMode = Torralia.FilterMode.Anywhere;
        }
        ///<summary>
        ///Intializes the filter with the string and sets the filtermode.
        ///</summary>
        public Filter(string FilterString, FilterMode FilterMode) {
            vFilterString = FilterString;
            vFilterMode = FilterMode;
        }
        ///<summary>
        ///Gets or sets the filterString.
        ///</summary>
        public string FilterString {
            get { return vFilterString; }
            set { vFilterString = value; }
        }
        ///<summary>
        ///Gets or sets the filtermode, used to determine where the FilterString could be to decide whether or not it's IN.
        ///</summary>
        public FilterMode FilterMode {
            get { return vFilterMode; }
            set { vFilterMode = value; }
        }
        ///<summary>
        ///Filters and returns whether or not the FilterString is IN.
        ///</summary>
        public bool IsIn(string s) {
            // A null s throws. Contains compares ordinally, while StartsWith and EndsWith with a
            // plain string argument use the current culture, so matching rules differ between
            // modes.
            if(this.vFilterMode == Torralia.FilterMode.Anywhere) {
                if(s.Contains(vFilterString)) {
                    return true;
                }
                return false;
            } else if(this.vFilterMode == Torralia.FilterMode.Start) {
                if(s.StartsWith(vFilterString)) {
                    return true;
                }
                return false;
            } else {
                if(s.EndsWith(vFilterString)) {
                    return true;
                }
                return false;
            }
        }
        ///<summary>
        ///Checks if the filter equals the same as another filter.
        ///</summary>
        public bool Equals(Filter Filter) {
            // A null Filter throws NullReferenceException here.
            if(vFilterString == Filter.FilterString && vFilterMode == Filter.FilterMode) {
                return true;
            }
            return false;
        }
    }
    ///<summary>
    ///Compares strings.
    ///</summary>
    public partial class StringComparer : IComparer<string> {
        private StringCompareMode vCompareMode;
        ///<summary>
        ///Initialize the with a comparemode.
        ///</summary>
        public StringComparer(StringCompareMode CompareMode) {
            vCompareMode = CompareMode;
        }
        ///<summary>
        ///Gets or sets the comparemode.
        ///</summary>
        public StringCompareMode CompareMode {
            get { return vCompareMode; }
            set { vCompareMode = value; }
        }
        ///<summary>
        ///Compares the 2 strings using the specificed CompareMode
        ///<para></para>
        ///This function will return an integer value indicating the lexical relationship between
        ///the given objects:
        ///<para></para>
        ///Less than zero if     a &lt; b.
        ///<para></para>
        ///Zero if               a = b.
        ///<para></para>
        ///Greater than zero if  a &gt; b.
        ///</summary>
        public Int32 Compare(string a, string b) {
            // The mode is read at each call, so changing CompareMode while a sort uses this
            // comparer gives an inconsistent order.
            return Compare(vCompareMode, a, b);
        }
    }
}
