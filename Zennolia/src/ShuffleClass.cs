using System.Collections.Generic;

/// <summary>
/// Fisher-Yates shuffles.
/// </summary>
public static class ShuffleClass
{
	/// <summary>
	/// Shuffles the list in place, drawing from rng, or from UnityEngine.Random without one.
	/// </summary>
	public static void Shuffle<T>(this IList<T> list, RNG rng = null)
	{
		for (int i = list.Count - 1; i > 0; --i)
		{
			int j = rng != null ? rng.Range(0, i + 1) : UnityEngine.Random.Range(0, i + 1);
			T tmp = list[i];
			list[i] = list[j];
			list[j] = tmp;
		}
	}

	/// <summary>
	/// A shuffled copy of the sequence.
	/// </summary>
	public static IEnumerable<T> Shuffle<T>(this IEnumerable<T> source)
	{
		List<T> list = new List<T>(source);
		list.Shuffle();
		return list;
	}
}
