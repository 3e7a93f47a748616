using System.Collections.Generic;
using System;
using System.Linq;

public static class RandomUtils {
	
	/// <summary>
	/// Picks count distinct positions at random. Positions are tracked in a 64-bit mask, so only
	/// the first 64 items can be told apart. If count is larger than data.Count, the loop never
	/// ends.
	/// </summary>
	public static T[] sample_population<T>(List<T> data, int count)
	{
		T[] result = new T[count];
		ulong mask = 0;
		for(int i = 0; i < count; ++i) {
			int index = UnityEngine.Random.Range(0, data.Count);
			while((mask & ((ulong)1 << index)) != 0) {
				index = UnityEngine.Random.Range(0, data.Count);
			}
			mask |= (ulong)1 << index;
			result[i] = data[index];
		}
		return result;
	}
	
	/// <summary>
	/// Generates an array of count non-repeating random numbers between minRange (inclusive)
	/// and maxRange (inclusive). Note that this imposes a limitation on count: maxRange - minRange >= count
	/// </summary>
	/// <returns>The array of random numbers</returns>
	/// <param name="minRange">Lower bound of range (inclusive)</param>
	/// <param name="maxRange">Upper bound of range (inclusive)</param>
	/// <param name="count">Size of array</param>
	public static int[] generate_unique(int minRange, int maxRange, int count)
	{
		int[] result = new int[count];
		UInt64 mask = 0;
		for(int i = 0; i < count; ++i) {
			// Random.Range with ints excludes its upper bound, hence the +1 to make maxRange
			// inclusive.
			int index = UnityEngine.Random.Range(minRange, maxRange + 1);
			// The mask is indexed by the value itself, so values must lie in 0..63 to stay
			// distinct. If count is above the number of values in range, the loop never ends.
			while((mask & ((ulong)1 << index)) != 0) {
				index = UnityEngine.Random.Range(minRange, maxRange + 1);
			}
			mask |= (ulong)1 << index;
			result[i] = index;
		}
		return result;
	}

	/// <summary>
	/// Generates an array of count random numbers between minRange (inclusive) and maxRange (inclusive).
	/// Duplicates may be present
	/// </summary>
	/// <returns>The array of random numbers</returns>
	/// <param name="minRange">Lower bound of range (inclusive)</param>
	/// <param name="maxRange">Upper bound of range (inclusive)</param>
	/// <param name="count">Size of returned array</param>
	public static int[] generate(int minRange, int maxRange, int count)
	{
		int[] result = new int[count];
		for(int i = 0; i < count; ++i) {
			result[i] = UnityEngine.Random.Range(minRange, maxRange + 1);
		}
		return result;
	}
	
	public static T sample<T>(IList<T> data, int start = 0)
	{
		// The upper bound is exclusive, so any index from start to Count-1 can be picked; an empty
		// list throws.
		return data[UnityEngine.Random.Range(start, data.Count)];
	}
	
	public static T sample_range<T>(IList<T> data, int start, int end)
	{
		// end is exclusive.
		return data[UnityEngine.Random.Range(start, end)];
	}
	
	public static void Shuffle(System.Collections.IList data)
	{
		for (int i = data.Count - 1; i >= 1; i--)
		{
			// The upper bound is exclusive, so i + 1 lets the element at index i stay in place.
			int other = UnityEngine.Random.Range(0, i + 1);
			var tmp = data[other];
			data[other] = data[i];
			data[i] = tmp;
		}
	}
}
