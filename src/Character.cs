using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Defines the parts of the <see cref="EvolutionTree"/>, and properties
/// of a <see cref="Character"/>
/// </summary>
/// @category Character
public class Character : ScriptableObject 
{
	/// <summary>
	/// Defines the parts that need to be switched on or off,
	/// depending on the current nodal state of the character
	/// </summary>
	/// @category Character
	[System.Serializable]
	public class EvoNode
	{
		/// <summary>
		/// See <see cref="AssetDataType"/> for the possible parts that
		/// can be toggled
		/// </summary>
		public string Context;
		
		/// <summary>
		/// Is the object to be toggled active by default?
		/// </summary>
		public bool ActiveOnNormal;
		
		/// <summary>
		/// Should it be active for the Gasmask context?
		/// </summary>
		public bool ActiveOnGasMask;
		
		/// <summary>
		/// Should it be active for the Energy context?
		/// </summary>
		public bool ActiveOnGlow;
		
		/// <summary>
		/// Should it be active for the GreenSkin context?
		/// </summary>
		public bool ActiveOnGreenSkin;
		
		/// <summary>
		/// Should it be active for the Antenna context?
		/// </summary>
		public bool ActiveOnAntenna;
		
		/// <summary>
		/// Should it be active for the Nose context?
		/// </summary>
		public bool ActiveOnNose;
		
		/// <summary>
		/// Should it be active for the Arms context?
		/// </summary>
		public bool ActiveOnArms;
	}
	
	/// <summary>
	/// Specifies the different character definitions across all rarities
	/// of character
	/// </summary>
	/// @see CharacterDefinition
	public CharacterDefinition[] Definitions;
	
	/// <summary>
	/// Defines the list of toggleable parts for a character
	/// </summary>
	/// @see EvoNode
	public List<EvoNode> EvolutionData;

	/// <summary>
	/// Defines the animation that plays when choosing a
	/// <see cref="Character"/> in the game
	/// </summary>
	/// @see CharacterAnimation
	public AnimationClip Animation;

	[Header("Audio")]
	public AudioClip[] RandomVoiceClips;
	public AudioClip[] SetVoiceClips;

	[Header("UI")]
	public float UIScaleFactor = 1f;
}
