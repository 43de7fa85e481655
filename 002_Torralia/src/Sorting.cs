using System;
using System.Collections.Generic;

namespace Torralia
{
    /// <summary>
    /// Provides methods to sort strings, int, double, decimal, float, and generic arrays.
    /// </summary>
    /// <example><code>
    /// int[] Data = { 8, 3, 153, 8, 32 };
    /// Sorting.Sort(ref Data);
    /// </code></example>
    public static class Sorting
    {
        #region - Overloaded Public Methods -

        #region - Custom Comparer Methods -

        #region - Strings -

        public static void Sort(ref string[] s, IComparer<String> Comparer)
        {
            Sorting.Sort<string>(ref s, Comparer);
        }

        public static void Sort(ref string[] s, IComparer<String> Comparer, SortingMethod SortingMethod)
        {
            Sorting.Sort<string>(ref s, Comparer, SortingMethod);
        }


        #endregion
        #region - Int -

        public static void Sort(ref int[] n, IComparer<int> Comparer)
        {
            Sorting.Sort<int>(ref n, Comparer);
        }

        public static void Sort(ref int[] n, IComparer<int> Comparer, SortingMethod SortingMethod)
        {
            Sorting.Sort<int>(ref n, Comparer, SortingMethod);
        }

        #endregion
        #region - Double -

        public static void Sort(ref double[] n, IComparer<double> Comparer)
        {
            Sorting.Sort<double>(ref n, Comparer);
        }

        public static void Sort(ref double[] n, IComparer<double> Comparer, SortingMethod SortingMethod)
        {
            Sorting.Sort<double>(ref n, Comparer, SortingMethod);
        }

        #endregion
        #region - Decimal -

        public static void Sort(ref decimal[] n, IComparer<decimal> Comparer)
        {
            Sorting.Sort<decimal>(ref n, Comparer);
        }

        public static void Sort(ref decimal[] n, IComparer<decimal> Comparer, SortingMethod SortingMethod)
        {
            Sorting.Sort<decimal>(ref n, Comparer, SortingMethod);
        }

        #endregion
        #region - Float -

        public static void Sort(ref float[] n, IComparer<float> Comparer)
        {
            Sorting.Sort<float>(ref n, Comparer);
        }

        public static void Sort(ref float[] n, IComparer<float> Comparer, SortingMethod SortingMethod)
        {
            Sorting.Sort<float>(ref n, Comparer, SortingMethod);
        }

        #endregion
        #region - Generic -

        public static void Sort<T>(ref T[] Array, IComparer<T> Comparer)
        {
            // check the array is valid
            if (Array == null || Array.Length == 0)
            {
                return;
            }

            // Without a chosen method, the quick sort is used.
            Sorting.QuickSort<T>(ref Array, Comparer);
        }

        public static void Sort<T>(ref T[] Array, IComparer<T> Comparer, SortingMethod SortingMethod)
        {
            // check the array is valid
            if (Array == null || Array.Length == 0)
            {
                return ;
            }

                     // use bubble sort
                     if (SortingMethod == Torralia.SortingMethod.BubbleSort)
                     {
                         Sorting.BubbleSort<T>(ref Array, Comparer);
                         return;
                     }

            // use insertion sort
            else if (SortingMethod == Torralia.SortingMethod.InsertionSort)
            {
                Sorting.InsertionSort<T>(ref Array, Comparer);
                return;
            }

            // use merge sort
            else if (SortingMethod == Torralia.SortingMethod.MergeSort)
            {
                Sorting.MergeSort<T>(ref Array, Comparer);
                return;
            }

            // use quick sort
            else if (SortingMethod == Torralia.SortingMethod.QuickSort)
            {
                Sorting.QuickSort<T>(ref Array, Comparer);
                return;
            }

            // use selection sort
            else if (SortingMethod == Torralia.SortingMethod.SelectionSort)
            {
                Sorting.SelectionSort<T>(ref Array, Comparer);
                return;
            }

            // use shell sort
            else if (SortingMethod == Torralia.SortingMethod.ShellSort)
            {
                Sorting.ShellSort<T>(ref Array, Comparer);
                return;
            }

            // unknown sorting method
            else
            {
                // Only the six listed methods are accepted. Any other enum value raises this
                // exception before the array is touched.
                throw new Exception("The sorting method '" + SortingMethod.ToString() + "' is not a valid sorting method.");
            }
        }







        #endregion

        #endregion
        #region - Normal Methods -
        
        #region - Strings -

        public static void Sort(ref string[] s)
        {
            Sorting.Sort<string>(ref s);
        }

        public static void Sort(ref string[] s, SortingMethod SortingMethod)
        {
            Sorting.Sort<string>(ref s, SortingMethod);
        }

        #endregion
        #region - Int -

        public static void Sort(ref int[] n)
        {
            Sorting.Sort<int>(ref n);
        }

        public static void Sort(ref int[] n, SortingMethod SortingMethod)
        {
            Sorting.Sort<int>(ref n, SortingMethod);
        }

        #endregion
        #region - Double -

        public static void Sort(ref double[] n)
        {
            Sorting.Sort<double>(ref n);
        }

        public static void Sort(ref double[] n, SortingMethod SortingMethod)
        {
            Sorting.Sort<double>(ref n, SortingMethod);
        }

        #endregion
        #region - Decimal -

        public static void Sort(ref decimal[] n)
        {
            Sorting.Sort<decimal>(ref n);
        }

        public static void Sort(ref decimal[] n, SortingMethod SortingMethod)
        {
            Sorting.Sort<decimal>(ref n, SortingMethod);
        }

        #endregion
        #region - Float -

        public static void Sort(ref float[] n)
        {
            Sorting.Sort<float>(ref n);
        }

        public static void Sort(ref float[] n, SortingMethod SortingMethod)
        {
            Sorting.Sort<float>(ref n, SortingMethod);
        }

        #endregion
        #region - Generic -

        public static void Sort<T>(ref T[] Array)
        {
            // check the array is valid
            if (Array == null || Array.Length == 0)
            {
                return;
            }
            
            // check that the objects support the IComparable interface (generic object)
            if (Array[0] is IComparable)
            {
                Sorting.QuickSort<T>(ref Array, CompareMode.IComparable);
            }

            // check that the objects support the IComparable interface <T>.
            else if (Array[0] is IComparable<T>)
            {
                Sorting.QuickSort<T>(ref Array, CompareMode.GenericIComparable);
            }

            //  Otherwise we can't sort it.
            else
            {
                Sorting.QuickSort<T>(ref Array, CompareMode.None);
            }
        }

        /// <summary>
        /// Sorts the Array using the SortingMethod specified.
        /// </summary>
        public static void Sort<T>(ref T[] Array, SortingMethod SortingMethod)
        {
            // check the array is valid
            if (Array == null || Array.Length == 0)
            {
                return;
            }

            // use bubble sort
            if (SortingMethod == Torralia.SortingMethod.BubbleSort)
            {
                if (Array[0] is IComparable)
                {
                    Sorting.BubbleSort<T>(ref Array, CompareMode.IComparable);
                }

                // check that the objects support the IComparable interface <T>.
                else if (Array[0] is IComparable<T>)
                {
                    Sorting.BubbleSort<T>(ref Array, CompareMode.GenericIComparable);
                }

                //  Otherwise we can't sort it.
                else
                {
                    Sorting.BubbleSort<T>(ref Array, CompareMode.None);
                }
                return;
            }

            // use insertion sort
            else if (SortingMethod == Torralia.SortingMethod.InsertionSort)
            {
                if (Array[0] is IComparable)
                {
                    Sorting.InsertionSort<T>(ref Array, CompareMode.IComparable);
                }

                // check that the objects support the IComparable interface <T>.
                else if (Array[0] is IComparable<T>)
                {
                    Sorting.InsertionSort<T>(ref Array, CompareMode.GenericIComparable);
                }

                //  Otherwise we can't sort it.
                else
                {
                    Sorting.InsertionSort<T>(ref Array, CompareMode.None);
                }
                return;
            }

            // use merge sort
            else if (SortingMethod == Torralia.SortingMethod.MergeSort)
            {
                // This branch calls MergeSort with the same three compare modes as the
                // branches above.
                if (Array[0] is IComparable)
                {
                    Sorting.MergeSort<T>(ref Array, CompareMode.IComparable);
                }

                // check that the objects support the IComparable interface <T>.
                else if (Array[0] is IComparable<T>)
                {
                    Sorting.MergeSort<T>(ref Array, CompareMode.GenericIComparable);
                }

                //  Otherwise we can't sort it.
                else
                {
                    Sorting.MergeSort<T>(ref Array, CompareMode.None);
                }
                return;
            }

            // use quick sort
            else if (SortingMethod == Torralia.SortingMethod.QuickSort)
            {
                if (Array[0] is IComparable)
                {
                    Sorting.QuickSort<T>(ref Array, CompareMode.IComparable);
                }

                // check that the objects support the IComparable interface <T>.
                else if (Array[0] is IComparable<T>)
                {
                    Sorting.QuickSort<T>(ref Array, CompareMode.GenericIComparable);
                }

                //  Otherwise we can't sort it.
                else
                {
                    Sorting.QuickSort<T>(ref Array, CompareMode.None);
                }
                return;
            }

            // use selection sort 
            else if (SortingMethod == Torralia.SortingMethod.SelectionSort)
            {
                if (Array[0] is IComparable)
                {
                    Sorting.SelectionSort<T>(ref Array, CompareMode.IComparable);
                }

                // check that the objects support the IComparable interface <T>.
                else if (Array[0] is IComparable<T>)
                {
                    Sorting.SelectionSort<T>(ref Array, CompareMode.GenericIComparable);
                }

                //  Otherwise we can't sort it.
                else
                {
                    Sorting.SelectionSort<T>(ref Array, CompareMode.None);
                }
                return;
            }

            // use shell sort
            else if (SortingMethod == Torralia.SortingMethod.ShellSort)
            {
                if (Array[0] is IComparable)
                {
                    Sorting.ShellSort<T>(ref Array, CompareMode.IComparable);
                }

                // check that the objects support the IComparable interface <T>.
                else if (Array[0] is IComparable<T>)
                {
                    Sorting.ShellSort<T>(ref Array, CompareMode.GenericIComparable);
                }

                //  Otherwise we can't sort it.
                else
                {
                    Sorting.ShellSort<T>(ref Array, CompareMode.None);
                }
                return;
            }

            // Unknown Sorting Method
            else
            {
                // Every other enum value ends here, and the array is left unchanged.
                throw new Exception("The sorting method '" + SortingMethod.ToString() + "' is not a valid sorting method.");
            }
        }

        #endregion

        #endregion
        #endregion

        #region - Private Methods -

        #region - Shared -

        /// <summary>
        /// This records which interface the first element supports. None makes every sort routine
        /// throw instead of sorting.
        /// </summary>
        private enum CompareMode
        {
            None,
            IComparable,
            GenericIComparable
        };

        /// <summary>
        /// Swaps two items over.
        /// </summary>
        /// <typeparam name="T">The type of item.</typeparam>
        /// <param name="t1">The first item which will be swapped.</param>
        /// <param name="t2">The second item which will be swapped.</param>
        private static void Swap<T>(ref T t1, ref T t2)
        {
            // The ref parameters let the two array slots be exchanged in place.
            T t = t1;
            t1 = t2;
            t2 = t;
        }

        #endregion

        #region - Bubble Sort -

        /// <summary>
        /// Both compare modes run the same two loops, and they differ only in the interface the
        /// items are cast to.
        /// </summary>
        private static void BubbleSort<T>(ref T[] a, CompareMode Compare)
        {
            // end the cycle from the bottom of the scale.
            if (Compare == CompareMode.IComparable)
            {
                // After each pass the largest remaining item has moved to index i. The next pass
                // can therefore stop one slot earlier.
                for (int i = a.GetUpperBound(0); 0 <= i; i--)
                {
                    // bubble the current sorting number one step ahead on the scale.
                    for (int j = 1; j <= i; j++)
                    {
                        // Neighbours are swapped only when CompareTo returns more than zero.
                        if (((System.IComparable)a[j - 1]).CompareTo(a[j]) > 0)
                        {
                            Sorting.Swap<T>(ref a[j - 1], ref a[j]);
                        }
                    }
                }
            }
            else if (Compare == CompareMode.GenericIComparable)
            {
                // end the cycle from the bottom of the scale.
                for (int i = a.GetUpperBound(0); 0 <= i; i--)
                {
                    // bubble the current sorting number one step ahead on the scale.
                    for (int j = 1; j <= i; j++)
                    {
                        if (((System.IComparable<T>)a[j - 1]).CompareTo(a[j]) > 0)
                        {
                            Sorting.Swap<T>(ref a[j - 1], ref a[j]);
                        }
                    }
                }
            }
            else
            {
                // The exception message uses the type of the first element, because that is the
                // only element inspected.
                throw new Exception("Unable to 'Bubble Sort' as " + a[0].GetType() + " isn't comparable.");
            }
        }

        private static void BubbleSort<T>(ref T[] a, IComparer<T> Comparer)
        {
            // end the cycle from the bottom of the scale.
            for (int i = a.GetUpperBound(0); 0 <= i; i--)
            {
                // bubble the current sorting number one step ahead on the scale.
                for (int j = 1; j <= i; j++)
                {
                    // A swap happens only when Compare is above zero, so equal neighbours keep
                    // their order.
                    if (Comparer.Compare(a[j - 1], a[j]) > 0)
                    {
                        Sorting.Swap<T>(ref a[j - 1], ref a[j]);
                    }
                }
            }
        }

        #endregion

        #region - Insertion Sort -

        private static void InsertionSort<T>(ref T[] a, CompareMode Compare)
        {
            if (Compare == CompareMode.IComparable)
            {
                // sort the rest of the numbers by starting at the second element of the array
                for (int i = 1; i <= a.GetUpperBound(0); i++)
                {
                    // Key is held aside because the shifting loop overwrites a[i].
                    T Key = a[i];
                    int j;

                    // cycle through the array in opposite order 
                    for (j = i; (0 < j) && ((System.IComparable)a[j - 1]).CompareTo(Key) > 0; j--)
                    {
                        a[j] = a[j - 1];
                    }
                    // After the loop, j is the gap left by the last shift, or i itself if nothing
                    // moved.
                    a[j] = Key;
                }
            }
            else if (Compare == CompareMode.GenericIComparable)
            {
                // sort the rest of the numbers by starting at the second element of the array
                for (int i = 1; i <= a.GetUpperBound(0); i++)
                {
                    T Key = a[i];
                    int j;

                    // cycle through the array in opposite order 
                    for (j = i; (0 < j) && ((System.IComparable<T>)a[j - 1]).CompareTo(Key) > 0; j--)
                    {
                        a[j] = a[j - 1];
                    }
                    a[j] = Key;
                }
            }
            else
            {
                throw new Exception("Unable to 'Insertion Sort' as " + a[0].GetType() + " isn't comparable.");
            }

        }

        private static void InsertionSort<T>(ref T[] a, IComparer<T> Comparer)
        {
            // sort the rest of the numbers by starting at the second element of the array
            for (int i = 1; i <= a.GetUpperBound(0); i++)
            {
                T Key = a[i];
                int j;

                // cycle through the array in opposite order 
                for (j = i; (0 < j) && Comparer.Compare(a[j - 1], Key) > 0; j--)
                {
                    a[j] = a[j - 1];
                }
                a[j] = Key;
            }
        }

        #endregion

        #region - Merge Sort -

        private static void MergeSort<T>(ref T[] a, CompareMode Compare)
        {
            // One scratch array is allocated for the whole sort and shared by every merge. Its
            // length must match the array's.
            T[] Temp = new T[a.Length];
            Sorting.MergeSortRecursion<T>(ref a, ref Temp, 0, a.GetUpperBound(0), Compare);
        }

        private static void MergeSortRecursion<T>(ref T[] a, ref T[] Temp, int Left, int Right, CompareMode Compare)
        {
            // A range of one item is already sorted, which ends the recursion.
            if (Right > Left)
            {
                // Mid rounds down, so for the range 0..4 the halves are 0..2 and 3..4.
                int Mid = (Right + Left) / 2;
                Sorting.MergeSortRecursion<T>(ref a, ref Temp, Left, Mid, Compare);
                Sorting.MergeSortRecursion<T>(ref a, ref Temp, (Mid + 1), Right, Compare);

                Sorting.Merge<T>(ref a, ref Temp, Left, (Mid + 1), Right, Compare);
            }
        }

        /// <summary>
        /// Mid is the first index of the right run, not the last index of the left run. The callers
        /// pass Mid + 1, so the left run is Left..Mid-1 and the right run is Mid..Right.
        /// </summary>
        private static void Merge<T>(ref T[] a, ref T[] Temp, int Left, int Mid, int Right, CompareMode Compare)
        {
            // For example, with Left = 0, Mid = 3 and Right = 5, the runs are 0..2 and 3..5, and
            // Left_End is 2.
            int Left_End = Mid - 1;
            int start_pos = Left;
            // The output goes into Temp at the same indexes as the input range. This lets one Temp
            // array of full length serve every level of the recursion.
            int size = Left;


            if (Compare == CompareMode.IComparable)
            {
                while ((Left <= Left_End) && (Mid <= Right))
                {
                    // Taking the left item on a tie (<= 0) keeps equal items in their original
                    // order.
                    if (((System.IComparable)a[Left]).CompareTo(a[Mid]) <= 0)
                    {
                        Temp[size] = a[Left];
                        size = (size + 1);
                        Left = (Left + 1);
                    }
                    else
                    {
                        Temp[size] = a[Mid];
                        size = (size + 1);
                        Mid = (Mid + 1);
                    }
                }
            }
            else if (Compare == CompareMode.GenericIComparable)
            {
                while ((Left <= Left_End) && (Mid <= Right))
                {
                    if (((System.IComparable<T>)a[Left]).CompareTo(a[Mid]) <= 0)
                    {
                        Temp[size] = a[Left];
                        size = (size + 1);
                        Left = (Left + 1);
                    }
                    else
                    {
                        Temp[size] = a[Mid];
                        size = (size + 1);
                        Mid = (Mid + 1);
                    }
                }
            }
            else
            {
                throw new Exception("Unable to 'Merge Sort' as " + a[0].GetType() + " isn't comparable.");
            }

            // Only one of these two loops can still have items, because the loop above ended when
            // one run ran out.
            while (Left <= Left_End)
            {
                Temp[size] = a[Left];
                Left = (Left + 1);
                size = (size + 1);
            }
            while (Mid <= Right)
            {
                Temp[size] = a[Mid];
                Mid = (Mid + 1);
                size = (size + 1);
            }
            // Only Left..Right is copied back, so other ranges of Temp may hold stale values
            // without harm.
            for (int i = Right; i >= start_pos; i--)
            {
                a[i] = Temp[i];
            }
        }

        private static void MergeSort<T>(ref T[] a, IComparer<T> Comparer)
        {
            // Same scheme as the CompareMode merge sort. The single Temp array must be as long as
            // the array being sorted.
            T[] Temp = new T[a.Length];
            Sorting.MergeSortRecursion<T>(ref a, ref Temp, 0, a.GetUpperBound(0), Comparer);
        }

        private static void MergeSortRecursion<T>(ref T[] a, ref T[] Temp, int Left, int Right, IComparer<T> Comparer)
        {
            if (Right > Left)
            {
                int Mid = (Right + Left) / 2;
                Sorting.MergeSortRecursion<T>(ref a, ref Temp, Left, Mid, Comparer);
                Sorting.MergeSortRecursion<T>(ref a, ref Temp, (Mid + 1), Right, Comparer);

                Sorting.Merge<T>(ref a, ref Temp, Left, (Mid + 1), Right, Comparer);
            }
        }

        private static void Merge<T>(ref T[] a, ref T[] Temp, int Left, int Mid, int Right, IComparer<T> Comparer)
        {
            int Left_End = Mid - 1;
            int start_pos = Left;
            int size = Left;

            while ((Left <= Left_End) && (Mid <= Right))
            {
                // Ties take the left item, so the comparer's equal items keep their input order.
                if (Comparer.Compare(a[Left], a[Mid]) <= 0)
                {
                    Temp[size] = a[Left];
                    size = (size + 1);
                    Left = (Left + 1);
                }
                else
                {
                    Temp[size] = a[Mid];
                    size = (size + 1);
                    Mid = (Mid + 1);
                }
            }

            while (Left <= Left_End)
            {
                Temp[size] = a[Left];
                Left = (Left + 1);
                size = (size + 1);
            }
            while (Mid <= Right)
            {
                Temp[size] = a[Mid];
                Mid = (Mid + 1);
                size = (size + 1);
            }
            for (int i = Right; i >= start_pos; i--)
            {
                a[i] = Temp[i];
            }
        }

        #endregion

        #region - Quick Sort -

        private static void QuickSort<T>(ref T[] a, CompareMode Compare)
        {
            // Array is known to be non-empty here, so the upper bound is at least 0 and a[Left]
            // exists.
            Sorting.QuickSortRecursion<T>(ref a, 0, a.GetUpperBound(0), Compare);
        }

        private static void QuickSortRecursion<T>(ref T[] a, int Left, int Right, CompareMode Compare)
        {
            int LeftCopy = Left;
            int RightCopy = Right;
            // The middle element of the range is swapped to the front and taken as the pivot, so
            // sorted input splits evenly, and this leaves a hole at Left. The loop then fills
            // holes alternately from the right end and from the left end, and the pivot is
            // written back into the final hole.
            Sorting.Swap<T>(ref a[Left], ref a[(Left + Right) / 2]);
            T Pivot = a[Left];

            if (Compare == CompareMode.IComparable)
            {
                while (Left < Right)
                {
                    // Scans leftwards past items that compare greater than or equal to the pivot.
                    // The first smaller item found is moved into the hole at Left.
                    while ((((System.IComparable)a[Right]).CompareTo(Pivot) >= 0) && Left < Right)
                    {
                        Right--;
                    }

                    // When Left equals Right the scans have met, so there is nothing to move.
                    // Moving anyway would advance Left past the final hole.
                    if (Left != Right)
                    {
                        a[Left] = a[Right];
                        Left++;
                    }

                    // Scans rightwards past items that compare less than or equal to the pivot.
                    // The first larger item found is moved into the hole at Right, the slot just
                    // emptied.
                    while ((((System.IComparable)a[Left]).CompareTo(Pivot) <= 0) && (Left < Right))
                    {
                        Left++;
                    }

                    if (Left != Right)
                    {
                        a[Right] = a[Left];
                        Right--;
                    }
                }
            }
            else if (Compare == CompareMode.GenericIComparable)
            {
                while (Left < Right)
                {
                    while ((((System.IComparable<T>)a[Right]).CompareTo(Pivot) >= 0) && Left < Right)
                    {
                        Right--;
                    }

                    if (Left != Right)
                    {
                        a[Left] = a[Right];
                        Left++;
                    }

                    while ((((System.IComparable<T>)a[Left]).CompareTo(Pivot) <= 0) && (Left < Right))
                    {
                        Left++;
                    }

                    if (Left != Right)
                    {
                        a[Right] = a[Left];
                        Right--;
                    }
                }
            }
            else
            {
                throw new Exception("Unable to 'Quick Sort' as " + a[0].GetType() + " isn't comparable.");
            }

            // Left and Right now meet at the remaining hole. Everything before it is no greater
            // than the pivot and everything after it is no smaller, so this slot is the pivot's
            // final place.
            a[Left] = Pivot;
            int Partition = Left;
            // The range bounds are restored from the copies because Left and Right were consumed
            // by the scans.
            Left = LeftCopy;
            Right = RightCopy;

            // Each side is recursed into only when it holds at least one item. For example, with
            // range 0..4 and the pivot landing at 0, only 1..4 is sorted next.
            if (Left < Partition)
            {
                Sorting.QuickSortRecursion<T>(ref a, Left, (Partition - 1), Compare);
            }
            if (Right > Partition)
            {
                Sorting.QuickSortRecursion<T>(ref a, (Partition + 1), Right, Compare);
            }
        }

        private static void QuickSort<T>(ref T[] a, IComparer<T> Comparer)
        {
            Sorting.QuickSortRecursion<T>(ref a, 0, a.GetUpperBound(0), Comparer);
        }

        private static void QuickSortRecursion<T>(ref T[] a, int Left, int Right, IComparer<T> Comparer)
        {
            int LeftCopy = Left;
            int RightCopy = Right;
            // Same hole-filling partition as the CompareMode version, with the comparer deciding
            // the order. For example, [2,5,8,1] swaps its middle 5 to the front and ends as
            // [1,2,5,8] with the pivot 5 at index 2.
            Sorting.Swap<T>(ref a[Left], ref a[(Left + Right) / 2]);
            T Pivot = a[Left];

            while (Left < Right)
            {
                // Items equal to the pivot stay on whichever side they are scanned past. Because
                // of that, duplicates do not stop either scan.
                while ((Comparer.Compare(a[Right], Pivot) >= 0) && Left < Right)
                {
                    Right--;
                }

                if (Left != Right)
                {
                    a[Left] = a[Right];
                    Left++;
                }

                while ((Comparer.Compare(a[Left], Pivot) <= 0) && (Left < Right))
                {
                    Left++;
                }

                if (Left != Right)
                {
                    a[Right] = a[Left];
                    Right--;
                }
            }
            // The pivot is written into the single slot both scans stopped at.
            a[Left] = Pivot;
            int Partition = Left;
            Left = LeftCopy;
            Right = RightCopy;

            if (Left < Partition)
            {
                Sorting.QuickSortRecursion<T>(ref a, Left, (Partition - 1), Comparer);
            }
            if (Right > Partition)
            {
                Sorting.QuickSortRecursion<T>(ref a, (Partition + 1), Right, Comparer);
            }
        }

        #endregion

        #region - Selection Sort -

        private static void SelectionSort<T>(ref T[] a, CompareMode Compare)
        {
            // end the cycle at one from the bottom of the scale.
            if (Compare == CompareMode.IComparable)
            {
                // The loop stops one short of the last index, because once all others are placed
                // the last item is the largest.
                for (int i = 0; i < a.GetUpperBound(0); i++)
                {
                    // search for the lowest value going upwards.
                    int LowestValue = i;
                    for (int j = i + 1; j <= a.GetUpperBound(0); j++)
                    {
                        // A new lowest item is recorded only when CompareTo returns less than zero.
                        // Ties keep the earlier index.
                        if (((System.IComparable)a[j]).CompareTo(a[LowestValue]) < 0)
                        {
                            LowestValue = j;
                        }
                    }

                    // according to the selection sorting number.
                    // move the lowest value where it should be.
                    Sorting.Swap<T>(ref a[i], ref a[LowestValue]);
                }
            }
            else if (Compare == CompareMode.GenericIComparable)
            {
                for (int i = 0; i < a.GetUpperBound(0); i++)
                {
                    // search for the lowest value going upwards.
                    int LowestValue = i;
                    for (int j = i + 1; j <= a.GetUpperBound(0); j++)
                    {
                        if (((System.IComparable<T>)a[j]).CompareTo(a[LowestValue]) < 0)
                        {
                            LowestValue = j;
                        }
                    }

                    // according to the selection sorting number.
                    // move the lowest value where it should be.
                    Sorting.Swap<T>(ref a[i], ref a[LowestValue]);
                }
            }
            else
            {
                throw new Exception("Unable to 'Selection Sort' as " + a[0].GetType() + " isn't comparable.");
            }
        }

        private static void SelectionSort<T>(ref T[] a, IComparer<T> Comparer)
        {
            // end the cycle at one from the bottom of the scale.
            for (int i = 0; i < a.GetUpperBound(0); i++)
            {
                // search for the lowest value going upwards.
                int LowestValue = i;
                for (int j = i + 1; j <= a.GetUpperBound(0); j++)
                {

                    // Only a result below zero replaces the current lowest. With duplicates,
                    // the first one found is the one swapped forward.
                    if (Comparer.Compare(a[j], a[LowestValue]) < 0)
                    {
                        LowestValue = j;
                    }
                }

                // according to the selection sorting number.
                // move the lowest value where it should be.
                Sorting.Swap<T>(ref a[i], ref a[LowestValue]);
            }
        }

        #endregion

        #region - Shell Sort -

        private static void ShellSort<T>(ref T[] a, CompareMode Compare)
        {
            // start off increment half way through the array
            int Increment = a.Length / 2;

            if (Compare == CompareMode.IComparable)
            {
                // we want the increment to reach at least one
                while (0 < Increment)
                {
                    // in the array... reach a certain number
                    for (int i = Increment; i <= a.GetUpperBound(0); i++)
                    {
                        // when reach a certain number, bleed the number
                        // past all numbers after it until a certain criteria
                        // is met
                        T Key = a[i];
                        // Key is an insertion sort over the items spaced Increment apart, moving
                        // backwards through earlier members of its chain.
                        int j = i - Increment;
                        while (j >= 0)
                        {
                            // The shifting stops at the first item that Key is not smaller than.
                            if (((System.IComparable)Key).CompareTo(a[j]) >= 0)
                            {
                                break;
                            }
                            a[j + Increment] = a[j];
                            j -= Increment;
                        }
                        // j has gone one gap too far, so the item goes back one gap to j +
                        // Increment.
                        a[j + Increment] = Key;
                    }

                    // half the increment for the next time around
                    // while we are still above one...
                    Increment = Increment / 2;
                }
            }
            else if (Compare == CompareMode.GenericIComparable)
            {
                // we want the increment to reach at least one
                while (0 < Increment)
                {
                    // in the array... reach a certain number
                    for (int i = Increment; i <= a.GetUpperBound(0); i++)
                    {
                        // when reach a certain number, bleed the number
                        // past all numbers after it until a certain criteria
                        // is met
                        T Key = a[i];
                        int j = i - Increment;
                        while (j >= 0)
                        {
                            if (((System.IComparable<T>)Key).CompareTo(a[j]) >= 0)
                            {
                                break;
                            }
                            a[j + Increment] = a[j];
                            j -= Increment;
                        }
                        a[j + Increment] = Key;
                    }

                    // half the increment for the next time around
                    // while we are still above one...
                    Increment = Increment / 2;
                }
            }
            else
            {
                throw new Exception("Unable to 'Shell Sort' as " + a[0].GetType() + " isn't comparable.");
            }
        }

        private static void ShellSort<T>(ref T[] a, IComparer<T> Comparer)
        {
            // start off increment half way through the array
            int Increment = a.Length / 2;

            // we want the increment to reach at least one
            while (0 < Increment)
            {
                // in the array... reach a certain number
                for (int i = Increment; i <= a.GetUpperBound(0); i++)
                {
                    // when reach a certain number, bleed the number
                    // past all numbers after it until a certain criteria
                    // is met
                    T Key = a[i];
                    // The final pass always uses a gap of 1, which is a plain insertion sort and
                    // leaves the whole array ordered.
                    int j = i - Increment;
                    while (j >= 0)
                    {
                        // Equal items stop the shift, so the comparer's ties are not moved past
                        // one another within a chain.
                        if (Comparer.Compare(Key, a[j]) >= 0)
                        {
                            break;
                        }
                        a[j + Increment] = a[j];
                        j -= Increment;
                    }
                    a[j + Increment] = Key;
                }

                // half the increment for the next time around
                // while we are still above one...
                Increment = Increment / 2;
            }
        }

        #endregion

        #endregion
    }
}
