/*
 * Orders (section, row) pairs by section first and then by row, and provides equality, hashing and
 * text output for them; MinValue and MaxValue hold both fields at the int limits, so they sort at
 * or beyond every other path.
 */
using System;

namespace PeldaRia.UI.ListView
{
	public struct ListViewPath : IEquatable<ListViewPath>, IComparable<ListViewPath>
	{
		public static readonly ListViewPath MinValue = new ListViewPath(Int32.MinValue, Int32.MinValue);
		public static readonly ListViewPath MaxValue = new ListViewPath(Int32.MaxValue, Int32.MaxValue);

		public int section { get; private set; }
		public int row { get; private set; }

		public ListViewPath(int section, int row)
		{
			this.section = section;
			this.row = row;
		}

		public static bool operator ==(ListViewPath lhs, ListViewPath rhs)
		{
			return lhs.section == rhs.section && lhs.row == rhs.row;
		}

		public static bool operator !=(ListViewPath lhs, ListViewPath rhs)
		{
			return !(lhs == rhs);
		}

		/// <summary>
		/// Compares section first and falls back to row only when sections match, e.g. (2, 0) &gt;
		/// (1, 9) is true and (1, 3) &gt; (1, 2) is true.
		/// </summary>
		public static bool operator >(ListViewPath lhs, ListViewPath rhs)
		{
			if (lhs.section > rhs.section) return true;
			return lhs.section == rhs.section && lhs.row > rhs.row;
		}

		public static bool operator <(ListViewPath lhs, ListViewPath rhs)
		{
			if (lhs.section < rhs.section) return true;
			return lhs.section == rhs.section && lhs.row < rhs.row;
		}

		public override bool Equals(Object obj)
		{
			if (!(obj is ListViewPath)) return false;
			return Equals((ListViewPath)obj);
		}

		public bool Equals(ListViewPath other)
		{
			if (section.Equals(other.section))
			{
				return row.Equals(other.row);
			}
			return false;
		}

		public override int GetHashCode()
		{
			// The row hash is shifted left two bits before the XOR, so (1, 0) hashes to 1 while
			// (0, 1) hashes to 4.
			return section.GetHashCode() ^ (row.GetHashCode() << 2);
		}

		public int CompareTo(ListViewPath other)
		{
			// Built from the > and == operators, so it returns 1, 0 or -1 in the same order they
			// define; (1, 5) against (2, 0) falls through to -1.
			if (this > other) return 1;
			if (this == other) return 0;
			return -1;
		}

		public override string ToString()
		{
			return String.Format("({0}, {1})", section, row);
		}
	}
}
