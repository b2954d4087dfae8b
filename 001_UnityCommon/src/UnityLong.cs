/*
 * Keeps a 64-bit integer as two serializable int fields; Value splits and rejoins them on each
 * access, and implicit conversions let it pass for int or long.
 */
using System;

/// <summary>
/// This struct should be used to store longs in the inspector (to collect high-scores, for example)
/// </summary>
[Serializable]
public struct UnityLong
{
	public int high;
	public int low;

	public UnityLong(long value)
	{
		// A struct constructor must assign both fields before it may call the Value setter.
		high = 0;
		low = 0;
		Value = value;
	}

	public static long IntsToLong(int high, int low)
	{
		ulong uhigh = (ulong)(uint)high << 32;
		// The uint cast blocks sign extension, so low = -1 adds only 0xFFFFFFFF and leaves the
		// high half intact.
		ulong ulow = (uint)low;
		ulong combined = uhigh | ulow;
		return (long)combined;
	}

	public static void LongToInts(long value, out int high, out int low)
	{
		ulong ul = (ulong)value;
		ulong ulhigh = ul >> 32;
		ulong combined = ul & 0xffffffffUL;
		high = (int)ulhigh;
		low = (int)combined;
	}

	public long Value
	{
		get { return IntsToLong(high, low); }
		set { LongToInts(value, out high, out low); }
	}

	public override string ToString()
	{
		return Value.ToString();
	}

	public static implicit operator UnityLong(int i)
	{
		return new UnityLong() {Value = i};
	}

	public static implicit operator UnityLong(long l)
	{
		return new UnityLong() { Value = l };
	}

	public static implicit operator long(UnityLong ul)
	{
		return ul.Value;
	}
}
