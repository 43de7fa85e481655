using System;

namespace Torralia
{
	/// <summary>
	/// Helpers that grow, shrink and join arrays held by reference.
	/// </summary>
	public static class PArray
	{
		/// <summary>
		/// Adds one slot at the end, left at its default (null for reference types).
		/// </summary>
		public static void IncrementArray<T>(ref T[] A)
		{
			Array.Resize(ref A, A.Length + 1);
		}

		public static void IncrementArrayAndSetValue<T>(ref T[] A, T Value)
		{
			IncrementArray(ref A);
			A[A.Length - 1] = Value;
		}

		public static void DecrementArray<T>(ref T[] A)
		{
			Array.Resize(ref A, A.Length - 1);
		}

		/// <summary>
		/// Removes the slot at Index, shifting the later ones down.
		/// </summary>
		public static void RemoveItem<T>(ref T[] A, int Index)
		{
			T[] result = new T[A.Length - 1];
			Array.Copy(A, 0, result, 0, Index);
			Array.Copy(A, Index + 1, result, Index, A.Length - Index - 1);
			A = result;
		}

		/// <summary>
		/// Inserts a default slot at Index, shifting the later ones up.
		/// </summary>
		public static void InsertItem<T>(ref T[] A, int Index)
		{
			T[] result = new T[A.Length + 1];
			Array.Copy(A, 0, result, 0, Index);
			Array.Copy(A, Index, result, Index + 1, A.Length - Index);
			A = result;
		}

		/// <summary>
		/// Stores a new array holding A and then Items; the array A held before is not changed.
		/// </summary>
		public static void Concat<T>(ref T[] A, T[] Items)
		{
			T[] result = new T[A.Length + Items.Length];
			A.CopyTo(result, 0);
			Items.CopyTo(result, A.Length);
			A = result;
		}

		public static void ResizeArrayTo<T>(ref T[] A, int Length)
		{
			Array.Resize(ref A, Length);
		}
	}
}
