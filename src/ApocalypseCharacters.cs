using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The humans on the doomsday screen's background in the new-user doomsday: spawned one per
/// locator when the screen opens, nuked when the apocalypse swaps the environment.
/// </summary>
public class ApocalypseCharacters : MonoBehaviour
{
	public GameObject CharacterTemplate;
	public Transform[] Locators;

	private readonly List<GameObject> m_characters = new List<GameObject>();

	public void SpawnCharacters()
	{
		if (m_characters.Count > 0)
		{
			return;
		}

		foreach (Transform locator in Locators)
		{
			GameObject character = Instantiate(CharacterTemplate);
			character.transform.SetParent(locator, false);
			character.SetActive(true);
			m_characters.Add(character);
		}
	}

	public void NukeAllCharacters()
	{
		foreach (GameObject character in m_characters)
		{
			if (character != null)
			{
				Destroy(character);
			}
		}
		m_characters.Clear();
	}
}
