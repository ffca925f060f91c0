/*
 * A serializable set of audio clip slots grouped by Header attributes into UI, doomsday, room
 * unlock, upgrade, drone and space base sections, so they appear as labelled groups in the Unity
 * inspector. It holds clip references only and has no behaviour of its own.
 */
using UnityEngine;

/// <summary>
/// Serializable lets Unity store and edit an instance inline as a field of a component.
/// </summary>
[System.Serializable]
public class SoundList {
	
	[Header("UI")]
	public AudioClip selection;
	public AudioClip close;
	public AudioClip denomination;
	public AudioClip toggle;
	public AudioClip levelUpSmall;
	public AudioClip humanConvert;
	public AudioClip fairieGift;
	public AudioClip buyUpgrade;
	public AudioClip reset;
	public AudioClip buyCasino;
	public AudioClip storePurchase;
	public AudioClip nufPopup;
	public AudioClip celebration;
	public AudioClip wheelSpin;
	public AudioClip wheelBigWin;
	public AudioClip roomUpgrade;

	[Header("Doomsdays")]
	public AudioClip redButtonCoverOpen;
	public AudioClip redButton;
	public AudioClip siren;
	public AudioClip alarm;
	public AudioClip nuke;
	public AudioClip tsunami;
	public AudioClip volcano;
	public AudioClip meteor;
	public AudioClip ufo;
	public AudioClip locusts;
	public AudioClip monkeyDoomsday;
	public AudioClip zombies;
	public AudioClip robots;

	[Header("Rooms")]
	public AudioClip unlockWorkshop;
	public AudioClip unlockPower;
	public AudioClip unlockWater;
	public AudioClip unlockFood;
	public AudioClip unlockKitchen;
	public AudioClip unlockScience;
	public AudioClip unlockTraining;
	public AudioClip unlockHousing;
	public AudioClip unlockHobbies;
	public AudioClip unlockFun;

	[Header("Upgrades")]
	public AudioClip silverUpgrade;
	public AudioClip goldUpgrade;
	public AudioClip platinumUpgrade;

	[Header("IVI Drone")]
	public AudioClip droneExplode;
	public AudioClip droneFlying;
	public AudioClip dronePopup;
	
	/// <summary>
	/// In the inspector this slot appears under the IVI Drone heading, because a Header only draws
	/// a label above the field it decorates.
	/// </summary>
	public AudioClip wheelSpinCrazy;

	[Header("Space Base")]
	public AudioClip spaceBaseGatchaCreate;
	public AudioClip spaceBaseGatchaRocket;
	public AudioClip spaceBaseGatchaDuplicate;

}
