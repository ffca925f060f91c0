using System;
using UnityEngine;

/// <summary>
/// On a sector: shows the sector's characters mutated. Each character takes an evolution state
/// drawn from the profile's seed (ClickerGameController.EvolutionManagerSeed) and the sector, so
/// a profile always shows the same mutants; each doomsday caused opens one more state.
/// </summary>
public class EvolutionManager : MonoBehaviour
{
	[Tooltip("The character the rooms of this sector show")]
	public Character Character;

	public void RefreshEvolutions()
	{
		ClickerGameController game = ClickerGameController.Instance;
		Sector sector = GetComponent<Sector>();
		System.Random random = new System.Random(game.EvolutionManagerSeed + sector.SectorIndex);
		int states = Math.Min(Enum.GetValues(typeof(CharacterEvolutionMappings.EvoState)).Length, game.LifeTimeResets + 1);

		foreach (CharacterBuilder builder in GetComponentsInChildren<CharacterBuilder>(true))
		{
			builder.Build(Character, (CharacterEvolutionMappings.EvoState)random.Next(states));
		}
	}
}
