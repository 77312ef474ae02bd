/*
 * Two small immutable holders that each keep a pair of values of any types and compare by value.
 * Equality and hashing go through the default equality comparers for each type argument, so two
 * instances match when both members match in that sense. The two classes differ only in which
 * string table entries their ToString places around the values.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Glink.Internal
{
    internal sealed class Pair<TFirst, TSecond>
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly TFirst first;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly TSecond second;
		[DebuggerHidden]
		public Pair(TFirst first, TSecond second)
		{
			this.first = first;
			this.second = second;
		}
		public TFirst First
		{
			get
			{
				return this.first;
			}
		}
		public TSecond Second
		{
			get
			{
				return this.second;
			}
		}
		[DebuggerHidden]
		public override bool Equals(object obj)
		{
			// The "as" cast yields null for any other type, so a Couple never equals a Pair, even
			// with the same members.
			Pair<TFirst, TSecond> other = obj as Pair<TFirst, TSecond>;
			return other != null
				&& EqualityComparer<TFirst>.Default.Equals(this.first, other.first)
				&& EqualityComparer<TSecond>.Default.Equals(this.second, other.second);
		}
		[DebuggerHidden]
		public override int GetHashCode()
		{
			// Each member's hash is folded in turn with an xor and a multiply by a fixed odd
			// constant, so swapping the first and second values usually changes the result.
			int num = (-2128831035 ^ EqualityComparer<TFirst>.Default.GetHashCode(this.first)) * 16777619;
			num = ((num ^ EqualityComparer<TSecond>.Default.GetHashCode(this.second)) * 16777619);
			// These shift-and-add and shift-and-xor steps mix high and low bits of the combined
			// value before it is returned.
			num += num << 13;
			num ^= num >> 7;
			num += num << 3;
			num ^= num >> 17;
			num += num << 5;
			return num;
		}
		[DebuggerHidden]
		public override string ToString()
		{
			string[] array = new string[6];
			array[0] = StringTable.GetString2(63466);
			array[1] = StringTable.GetString2(63469);
			// A null member is shown as an empty string, so ToString works for unset reference or
			// nullable values.
			array[2] = this.first != null ? this.first.ToString() : string.Empty;
			array[3] = StringTable.GetString2(63480);
			array[4] = this.second != null ? this.second.ToString() : string.Empty;
			array[5] = StringTable.GetString2(63493);
			return string.Concat(array);
		}
    }

    internal sealed class Couple<TFirst, TSecond>
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly TFirst first;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly TSecond second;
		[DebuggerHidden]
		public Couple(TFirst first, TSecond second)
		{
			this.first = first;
			this.second = second;
		}
		public TFirst First
		{
			get
			{
				return this.first;
			}
		}
		public TSecond Second
		{
			get
			{
				return this.second;
			}
		}
		[DebuggerHidden]
		public override bool Equals(object obj)
		{
			// As in Pair, only another Couple of the same type arguments can compare equal.
			Couple<TFirst, TSecond> other = obj as Couple<TFirst, TSecond>;
			return other != null
				&& EqualityComparer<TFirst>.Default.Equals(this.first, other.first)
				&& EqualityComparer<TSecond>.Default.Equals(this.second, other.second);
		}
		[DebuggerHidden]
		public override int GetHashCode()
		{
			int num = (-2128831035 ^ EqualityComparer<TFirst>.Default.GetHashCode(this.first)) * 16777619;
			num = ((num ^ EqualityComparer<TSecond>.Default.GetHashCode(this.second)) * 16777619);
			num += num << 13;
			num ^= num >> 7;
			num += num << 3;
			num ^= num >> 17;
			num += num << 5;
			return num;
		}
		[DebuggerHidden]
		public override string ToString()
		{
			string[] array = new string[6];
			array[0] = StringTable.GetString2(63466);
			array[1] = StringTable.GetString2(63498);
			// As in Pair, null members are rendered as empty strings.
			array[2] = this.first != null ? this.first.ToString() : string.Empty;
			array[3] = StringTable.GetString2(63509);
			array[4] = this.second != null ? this.second.ToString() : string.Empty;
			array[5] = StringTable.GetString2(63493);
			return string.Concat(array);
		}
    }
}
