/*
 * Plays one-shot and looped sound effects through a growing pool of AudioSource components on this
 * GameObject, gated by a sound setting stored in PlayerPrefs. Start builds a lookup from
 * ClickerSound values to clips in soundList and assigns the music clip. PlaySoundType resolves a
 * ClickerSound either to a random clip from one of the themed lists or to that lookup, then hands
 * the clip to PlaySound. PlaySound picks or creates a source, routes it to a mixer group and plays
 * it. StopSound, ClearSounds and ToggleSoundSetting act on the same pool.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.Audio;

public class SoundManager : MonoBehaviour
{
	/// <summary>
	/// Default mixer output for effects, and also the fallback when a showcase sound is requested
	/// but ShowcaseSFXGroup is unset.
	/// </summary>
	public AudioMixerGroup SFXGroup;
	public AudioMixerGroup ShowcaseSFXGroup;

	[Header ("AUDIO SOURCES")]

	// audio Sound
	public List<AudioSource> soundSource;

	// audio Music
	public AudioSource musicSource;

	[Header ("MUSIC CLIP"), Space(5)]
	public AudioClip musicClip;

	[ Header ("SOUND CLIPS"), Space(5)]
	public SoundList soundList;

	[Header ("MENU TOGGLE SOUND CLIPS"), Space(5)]
	public List<AudioClip> toggleSoundList;

	[Header ("MONKEY SOUND CLIPS"), Space(5)]
	public List<AudioClip> monkeySoundList;

	[Header ("CRITTER SOUND CLIPS"), Space(5)]
	public List<AudioClip> critterSoundList;

	[Header ("CRITTER VOX SOUND CLIPS"), Space(5)]
	public List<AudioClip> critterVoxSoundList;

	[Header ("ROOM UPGRADE SOUND CLIPS"), Space(5)]
	public List<AudioClip> roomUpgradeSoundList;

	/// <summary>
	/// Filled in Start and null until then, so PlaySoundType returns null for calls made before
	/// Start; GetSoundClip and StopSound expect Start to have run first.
	/// </summary>
	Dictionary<ClickerSound, AudioClip> soundDictionary = null;

	#region Singleton

	private static SoundManager _instance;

	/// <summary>
	/// Looks the manager up in the scene on first use and caches it; returns null while no
	/// SoundManager exists.
	/// </summary>
	public static SoundManager Instance {
		get {
			if (_instance == null) {
				_instance = FindObjectOfType<SoundManager> ();
			}
			return _instance;
		}
	}

	#endregion

	void Start () 
	{
		// setup quick access dictionary
		soundDictionary = new Dictionary<ClickerSound, AudioClip> ();
		// Each ClickerSound may appear only once here, since Dictionary.Add throws on a duplicate
		// key; some keys map to clips with other names, such as buyBunker to buyCasino.
		soundDictionary.Add (ClickerSound.selection, soundList.selection);
		soundDictionary.Add (ClickerSound.close, soundList.close);
		soundDictionary.Add (ClickerSound.levelUpSmall, soundList.levelUpSmall);
		soundDictionary.Add (ClickerSound.humanConvert, soundList.humanConvert);
		soundDictionary.Add (ClickerSound.buyUpgrade, soundList.buyUpgrade);
		soundDictionary.Add (ClickerSound.critterKillVox, soundList.reset);
		soundDictionary.Add (ClickerSound.buyBunker, soundList.buyCasino);
		soundDictionary.Add (ClickerSound.storePurchase, soundList.storePurchase);
		soundDictionary.Add (ClickerSound.celebration, soundList.celebration);
		soundDictionary.Add (ClickerSound.wheelSpin, soundList.wheelSpin);
		soundDictionary.Add (ClickerSound.wheelBigWin, soundList.wheelBigWin);
		soundDictionary.Add (ClickerSound.redButtonCoverOpen, soundList.redButtonCoverOpen);
		soundDictionary.Add (ClickerSound.redButton, soundList.redButton);
		soundDictionary.Add (ClickerSound.siren, soundList.siren);
		soundDictionary.Add (ClickerSound.alarm, soundList.alarm);

		soundDictionary.Add (ClickerSound.nuke, soundList.nuke);
		soundDictionary.Add (ClickerSound.tsunami, soundList.tsunami);
		soundDictionary.Add (ClickerSound.volcano, soundList.volcano);
		soundDictionary.Add (ClickerSound.meteor, soundList.meteor);
		soundDictionary.Add (ClickerSound.ufo, soundList.ufo);
		soundDictionary.Add (ClickerSound.locusts, soundList.locusts);
		soundDictionary.Add (ClickerSound.monkeyDoomsday, soundList.monkeyDoomsday);
		soundDictionary.Add (ClickerSound.zombies, soundList.zombies);
		soundDictionary.Add (ClickerSound.robotApocalypse, soundList.robots);

		soundDictionary.Add (ClickerSound.workshop, soundList.unlockWorkshop);
		soundDictionary.Add (ClickerSound.power, soundList.unlockPower);
		soundDictionary.Add (ClickerSound.water, soundList.unlockWater);
		soundDictionary.Add (ClickerSound.food, soundList.unlockFood);
		soundDictionary.Add (ClickerSound.kitchen, soundList.unlockKitchen);
		soundDictionary.Add (ClickerSound.science, soundList.unlockScience);
		soundDictionary.Add (ClickerSound.training, soundList.unlockTraining);
		soundDictionary.Add (ClickerSound.housing, soundList.unlockHousing);
		soundDictionary.Add (ClickerSound.hobbies, soundList.unlockHobbies);
		soundDictionary.Add (ClickerSound.fun, soundList.unlockFun);

		soundDictionary.Add (ClickerSound.silverUpgrade, soundList.silverUpgrade);
		soundDictionary.Add (ClickerSound.goldUpgrade, soundList.goldUpgrade);
		soundDictionary.Add (ClickerSound.platinumUpgrade, soundList.platinumUpgrade);

		soundDictionary.Add (ClickerSound.droneExplode, soundList.droneExplode);
		soundDictionary.Add (ClickerSound.droneFlying, soundList.droneFlying);
		soundDictionary.Add (ClickerSound.dronePopup, soundList.dronePopup);

		soundDictionary.Add (ClickerSound.wheelSpinCrazy, soundList.wheelSpinCrazy);

		soundDictionary.Add (ClickerSound.spaceBaseGatchaCreate, soundList.spaceBaseGatchaCreate);
		soundDictionary.Add (ClickerSound.spaceBaseGatchaRocket, soundList.spaceBaseGatchaRocket);
		soundDictionary.Add (ClickerSound.spaceBaseGatchaDuplicate, soundList.spaceBaseGatchaDuplicate);

		// asign sounds
		if (musicSource != null && musicClip != null) {
			// Only assigns the clip; this class never calls Play on musicSource.
			musicSource.clip = musicClip;
		}

		// setup sound
		soundSource = new List<AudioSource> ();
	}

	/// <summary>
	/// Resolves a ClickerSound to a clip and plays it, returning the AudioSource used. Returns null
	/// when sound is off, Start has not run, or no clip is found. Five types draw a random clip
	/// from a list, and all others use the dictionary.
	/// </summary>
	public AudioSource PlaySoundType (ClickerSound value, float volume = 0.3f, bool isShowcase = false, bool overridePrevious = false) {
		if (soundDictionary != null) {
			if (IsSoundEnabled () && soundSource != null) {
				// Stays null when no clip matches, and then nothing plays. The random-list checks
				// run before the dictionary lookup, so critterKillVox is drawn from
				// critterVoxSoundList even though it also has a dictionary entry.
				AudioClip sound = null;

				// go through our special types first
				if (value == ClickerSound.critterKill) {
					sound = GetRandomClip (ClickerSound.critterKill);
				} else if (value == ClickerSound.critterKillVox) {
					sound = GetRandomClip (ClickerSound.critterKillVox);
				} else if (value == ClickerSound.toggle) {
					sound = GetRandomClip (ClickerSound.toggle);
				} else if (value == ClickerSound.nufPopup) {
					sound = GetRandomClip (ClickerSound.nufPopup);
				} else if (value == ClickerSound.roomUpgrade) {
					sound = GetRandomClip (ClickerSound.roomUpgrade);
				} else if (soundDictionary.ContainsKey (value)) {
					sound = soundDictionary [value];
				}

				if (sound != null) {
					return PlaySound (sound, volume, isShowcase, overridePrevious);
				}
			}
		}

		return null;
	}

	/// <summary>
	/// Maps each list-backed ClickerSound to its inspector list and returns a random entry; any
	/// other type, or an unassigned list, yields null.
	/// </summary>
	AudioClip GetRandomClip (ClickerSound type) {
		List<AudioClip> listToPullFrom = null;

		if (type == ClickerSound.critterKill) {
			listToPullFrom = critterSoundList;
		} else if (type == ClickerSound.critterKillVox) {
			listToPullFrom = critterVoxSoundList;
		} else if (type == ClickerSound.toggle) {
			listToPullFrom = toggleSoundList;
		} else if (type == ClickerSound.nufPopup) {
			listToPullFrom = monkeySoundList;
		} else if (type == ClickerSound.roomUpgrade) {
			listToPullFrom = roomUpgradeSoundList;
		}

		if (listToPullFrom != null) {
			// Integer Random.Range excludes its upper bound, so for a list of 4 the index is 0 to
			// 3.
			return listToPullFrom [Random.Range (0, listToPullFrom.Count)];
		}

		return null;
	}

	/// <summary>
	/// Plays a clip once on a pooled source at the given volume and returns that source, or null
	/// when sound is off or the clip is null.
	/// </summary>
	public AudioSource PlaySound (AudioClip sound, float volume = 0.3f, bool isShowcase = false, bool overridePrevious = false) {

		// if sounds are turned off, then just return null
		if (!IsSoundEnabled ())
			return null;

		if (sound != null) {
			// check to see if it's already been used and if we're overriding that
			AudioSource audioSource = null;

			// see if we have an instance of the exact sound being played
			if (overridePrevious) {
				// With overridePrevious, a source already playing this exact clip is restarted
				// instead of layering a second copy.
				audioSource = soundSource.Find(item => item.isPlaying && item.clip == sound);
			}

			// if we weren't overriding or didn't find it, just find one we can use
			if (audioSource == null) {
				// look for one thats not playing
				audioSource = soundSource.Find (item => !item.isPlaying);

				// didn't find one, create one
				if (audioSource == null) {
					// The pool only grows: a new source is added when every existing one is busy,
					// and this class never removes one.
					audioSource = gameObject.AddComponent<AudioSource> ();
					soundSource.Add (audioSource);
				}
			}

			// When both groups are unset, neither branch applies, and a reused source keeps
			// whichever group it had before.
			if (isShowcase && ShowcaseSFXGroup != null) {
				audioSource.outputAudioMixerGroup = ShowcaseSFXGroup;
			} else if (SFXGroup != null) {
				audioSource.outputAudioMixerGroup = SFXGroup;
			}

			// set sound playblack
			audioSource.volume = volume; // typically 0.3f;
			// Pitch and loop are reset because a reused source may carry settings from its last
			// use, such as the loop flag set by the looped overload.
			audioSource.pitch = 1;
			audioSource.clip = sound;
			audioSource.loop = false;
			audioSource.Play ();

			return audioSource;
		}
		return null;
	}

	/// <summary>
	/// Works like the first overload, then sets looping on the returned source; passing a bool in
	/// second place is what selects this overload.
	/// </summary>
	public AudioSource PlaySoundType (ClickerSound value, bool looped, float volume = 0.3f, bool isShowcase = false, bool overwritePrevious = false) {
		AudioSource source = PlaySoundType (value, volume, isShowcase, overwritePrevious);
		if (source != null) {
			// Set after Play has already started; an AudioSource picks up a loop change while
			// playing.
			source.loop = looped;
		}
		return source;
	}

	/// <summary>
	/// Reads only the dictionary, so list-backed types such as toggle return null, while
	/// critterKillVox returns its dictionary clip.
	/// </summary>
	public AudioClip GetSoundClip (ClickerSound value) {
		if (soundDictionary.ContainsKey (value)) {
			return soundDictionary [value];
		}
		return null;
	}

	public void StopSound (ClickerSound value) {
		if (soundSource != null && soundDictionary.ContainsKey (value)) {
			AudioClip sound = soundDictionary [value];
			// Stops only the first playing source that holds the dictionary clip; other copies
			// keep playing, and randomly chosen list clips are not matched.
			AudioSource source = soundSource.Find (item => item.clip == sound && item.isPlaying);
			if (source != null) {
				source.Stop ();
			}
		}
	}

	#region SETTINGS

	/// <summary>
	/// Any stored value other than 1 counts as off.
	/// </summary>
	public bool IsSoundEnabled () {
		// default is ON
		return PlayerPrefs.GetInt ("SoundSetting", 1) == 1;
	}

	public void ToggleSoundSetting () {
		PlayerPrefs.SetInt ("SoundSetting", IsSoundEnabled () ? 0 : 1);
		// Stops every pooled source on each toggle, including when sound is switched back on.
		ClearSounds ();
	}

	public void ClearSounds() {
		if(soundSource != null) {
			soundSource.ForEach (item => item.Stop ());
		}
	}

	#endregion
}
