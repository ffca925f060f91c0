using System;

/// <summary>
/// One rarity's definition of a character. The first definition's Name is the key the
/// oddball server data ("Resource") uses to find the character.
/// </summary>
[Serializable]
public class CharacterDefinition
{
	public string Name;
}
