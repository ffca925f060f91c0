using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The component on the oddball rig. The rig holds every possible body part under PartsRoot,
/// each named as the Character.EvoNode.Context it stands for; the builder keeps the parts a
/// character uses and shows those of an evolution state.
/// </summary>
public class CharacterBuilder : MonoBehaviour
{
	public static readonly string OddballRigAsset = "Oddballs/OddballRig";

	public Transform PartsRoot;

	public void CullUnusedNodes(Character character)
	{
		var used = new HashSet<string>();
		foreach (Character.EvoNode node in character.EvolutionData)
		{
			used.Add(node.Context);
		}

		for (int i = PartsRoot.childCount - 1; i >= 0; i--)
		{
			GameObject part = PartsRoot.GetChild(i).gameObject;
			if (!used.Contains(part.name))
			{
				Destroy(part);
			}
		}
	}

	public void Build(Character character, CharacterEvolutionMappings.EvoState state)
	{
		foreach (Character.EvoNode node in character.EvolutionData)
		{
			Transform part = PartsRoot.Find(node.Context);
			if (part != null)
			{
				part.gameObject.SetActive(CharacterEvolutionMappings.IsActive(node, state));
			}
		}
	}

	/// <summary>
	/// UI draws in hierarchy order: the rig's locator moves offset places from siblingIndex
	/// among its siblings, so the character draws above (positive) or below (negative) them.
	/// </summary>
	public void SetSpriteOffsets(int siblingIndex, int offset)
	{
		transform.parent.SetSiblingIndex(Mathf.Max(siblingIndex + offset, 0));
	}
}
