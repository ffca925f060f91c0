using System.Collections.Generic;

/// <summary>
/// Picks one of its entries at random, each with a chance proportional to its weight.
/// </summary>
public class ProportionChance<T>
{
	private readonly List<KeyValuePair<T, float>> m_entries = new List<KeyValuePair<T, float>>();
	private float m_total;

	public void Add(T value, float weight)
	{
		if (weight > 0)
		{
			m_entries.Add(new KeyValuePair<T, float>(value, weight));
			m_total += weight;
		}
	}

	/// <summary>
	/// Returns fallback when there is nothing to pick from.
	/// </summary>
	public T GetRandom(T fallback)
	{
		float roll = UnityEngine.Random.Range(0f, m_total);
		for (int i = 0; i < m_entries.Count; i++)
		{
			roll -= m_entries[i].Value;
			if (roll < 0)
			{
				return m_entries[i].Key;
			}
		}
		return m_entries.Count > 0 ? m_entries[m_entries.Count - 1].Key : fallback;
	}
}
