/*
 * Gives each music track its own AudioSource, wrapped in an AudioPlayingEvent and keyed by
 * MusicTrackType, and remembers one current event. Start builds all eleven tracks, subscribes to
 * AudioPlayingEvent's static callbacks, applies the saved mute setting and starts the main theme.
 * Update ticks every track each frame so that fades and end detection go on. PlayMusic and
 * PlayMainTheme switch tracks by stopping the current event, usually with a fade, before playing
 * the new one. Fade-out callbacks chain follow-on tracks based on game state, and the three main
 * themes rotate in order.
 */
using UnityEngine;
using UnityEngine.Audio;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Inspector slots, one per track, each handed to CreatePlayingEvent in Start.
/// </summary>
[System.Serializable]
public class MusicList
{
	[Header("MAIN THEMES")]
	public AudioEvent Main0;
	public AudioEvent Main1;
	public AudioEvent Main2;
	
	[Header("OTHER THEMES")]
	public AudioEvent Button;
	public AudioEvent ButtonPost;
	public AudioEvent Wheel;
	public AudioEvent WheelPost;

	[Header("SPACE BASE")]
	public AudioEvent SpaceBaseNoFriends;
	public AudioEvent SpaceBaseNoFriendsInstrumental;
	public AudioEvent SpaceBaseHaveFriends;
	public AudioEvent SpaceBaseHaveFriendsInstrumental;
}

public class MusicManager : MonoBehaviour 
{
	public AudioMixerGroup MixerGroup;

	[Header("MUSIC LIST")]
	[Space(5)]
	public MusicList MusicList;

	/// <summary>
	/// Index into m_mainThemeTracks, kept between 0 and 2.
	/// </summary>
	private int m_mainThemeTrack;
	private AudioPlayingEvent m_currentPlayingEvent;

	/// <summary>
	/// Holds each track once. Dictionary.Add throws on a duplicate key, so the setup in Start can
	/// only run once.
	/// </summary>
	private Dictionary<MusicTrackType, AudioPlayingEvent> m_musicDictionary = new Dictionary<MusicTrackType, AudioPlayingEvent>();
	private List<AudioPlayingEvent> m_mainThemeTracks = new List<AudioPlayingEvent>();
	/// <summary>
	/// Every track's source, so that muting can be applied to all of them together.
	/// </summary>
	private List<AudioSource> m_audioSources = new List<AudioSource>();
	
	public AudioPlayingEvent CurrentPlayingEvent
	{
		get { return m_currentPlayingEvent; }
	}
	
	#region Instance Management - Boilerplate

	public bool PausedForDeviceMusic { get; set; }
	
	private static MusicManager _instance = null;
	public static MusicManager Instance
	{
		get
		{
			if (_instance == null)
			{
				// Lazily finds the first MusicManager in the scene and returns null if there is
				// none.
				_instance = GameObject.FindObjectOfType(typeof(MusicManager)) as MusicManager;
			}
			return _instance;
		}
	}
	
	#endregion

	void Start() 
	{
		// These handlers receive callbacks from every AudioPlayingEvent, not only this manager's
		// current one.
		AudioPlayingEvent.AudioClipFadingOut += OnAudioPlayingEventFadeOutStarted;
		AudioPlayingEvent.AudioClipFinished += OnAudioPlayingEventEnded;

		// The order of the AddMainMusic calls makes Main0, Main1 and Main2 indices 0, 1 and 2 of
		// m_mainThemeTracks.
		AddMainMusic(MusicTrackType.Main0, CreatePlayingEvent(MusicTrackType.Main0, MusicList.Main0));
		AddMainMusic(MusicTrackType.Main1, CreatePlayingEvent(MusicTrackType.Main1, MusicList.Main1));
		AddMainMusic(MusicTrackType.Main2, CreatePlayingEvent(MusicTrackType.Main2, MusicList.Main2));
		AddMusic(MusicTrackType.Button, CreatePlayingEvent(MusicTrackType.Button, MusicList.Button));
		AddMusic(MusicTrackType.ButtonPost, CreatePlayingEvent(MusicTrackType.ButtonPost, MusicList.ButtonPost));
		AddMusic(MusicTrackType.Wheel, CreatePlayingEvent(MusicTrackType.Wheel, MusicList.Wheel));
		AddMusic(MusicTrackType.WheelPost, CreatePlayingEvent(MusicTrackType.WheelPost, MusicList.WheelPost));

		AddMusic(MusicTrackType.SpaceBaseNoFriends, CreatePlayingEvent(MusicTrackType.SpaceBaseNoFriends, MusicList.SpaceBaseNoFriends));
		AddMusic(MusicTrackType.SpaceBaseNoFriendsInstrumental, CreatePlayingEvent(MusicTrackType.SpaceBaseNoFriendsInstrumental, MusicList.SpaceBaseNoFriendsInstrumental));
		AddMusic(MusicTrackType.SpaceBaseHaveFriends, CreatePlayingEvent(MusicTrackType.SpaceBaseHaveFriends, MusicList.SpaceBaseHaveFriends));
		AddMusic(MusicTrackType.SpaceBaseHaveFriendsInstrumental, CreatePlayingEvent(MusicTrackType.SpaceBaseHaveFriendsInstrumental, MusicList.SpaceBaseHaveFriendsInstrumental));

		RestoreMusicSetting();

		PlayMainTheme();
	}

	void Update()
	{
		// Every track is ticked, not only the current one, so a previous track that is still
		// fading out finishes its fade and stops.
		foreach (KeyValuePair<MusicTrackType, AudioPlayingEvent> pair in m_musicDictionary)
		{
			pair.Value.Update();
		}
	}

	#region Play Music

	public void PlayMusic(MusicTrackType trackType, bool continuePrevious = false, bool mustPlayUntilFinished = false)
	{
		// A current event flagged MustPlayTillFinished blocks every switch until Stop, a fade-out
		// start or its fade-out window clears the flag.
		if (m_currentPlayingEvent != null && m_currentPlayingEvent.MustPlayTillFinished)
		{
			return;
		}

		if (m_musicDictionary.ContainsKey(trackType))
		{
			if (m_currentPlayingEvent != null)
			{
				// When the same track is asked for again, it is replayed with the given flags, and
				// continuePrevious leaves it running.
				if (m_currentPlayingEvent == m_musicDictionary[trackType])
				{
					m_musicDictionary[trackType].Play(continuePrevious, mustPlayUntilFinished);
					return;
				}

				// Called without immediate, this fades the old track out if it has a fade-out
				// curve, so it overlaps the new one.
				m_currentPlayingEvent.Stop();
			}

			m_currentPlayingEvent = m_musicDictionary[trackType];
			m_currentPlayingEvent.Play(continuePrevious, mustPlayUntilFinished);
		}
		else
		{
			Debug.LogWarning(trackType.ToString() + " does not exist.", gameObject);
		}
	}

	public void PlayMainTheme(bool continuePrevious = false, bool mustPlayUntilFinished = false)
	{
		if (m_currentPlayingEvent != null && m_currentPlayingEvent.MustPlayTillFinished)
		{
			return;
		}

		// In the space base main state, a main theme request plays the space base music instead.
		if (ClickerGameController.Instance.MainState == ClickerGameController.GameMainState.SpaceBase)
		{
			PlaySpaceBaseTheme(true);
			return;
		}

		AudioPlayingEvent newEvent = m_mainThemeTracks[m_mainThemeTrack];

		// EndTime 0 means the theme has never played. Once a theme reaches its fade-out window it
		// moves to the next one: for EndTime 180 and FadeLength 5, that happens from PlayTime 175.
		if (newEvent.EndTime != 0f && newEvent.PlayTime >= newEvent.EndTime - newEvent.FadeLength)
		{
			newEvent = IncrementMainTheme();

			bool currentPlayingEventIsMainTheme = false;

			// Start a main theme playing.
			for(int i = 0; i < 3; ++i)
			{
				// Restarts the chosen theme from the beginning and stops the other two. The loop
				// also records whether the current event was one of the main themes.
				if (i == m_mainThemeTrack)
				{
					m_mainThemeTracks[i].Play(false, mustPlayUntilFinished);
				}
				else
				{
					m_mainThemeTracks[i].Stop();
				}

				currentPlayingEventIsMainTheme |= m_currentPlayingEvent != null && m_currentPlayingEvent == m_mainThemeTracks[i];
			}

			// A non-theme current track, such as Button, is not covered by the loop, so it is
			// stopped here.
			if (m_currentPlayingEvent != null && !currentPlayingEventIsMainTheme)
			{
				m_currentPlayingEvent.Stop();
			}
			
			m_currentPlayingEvent = newEvent;
			return;
		}
		
		// The same theme asked for again is just played with the given flags.
		if (m_currentPlayingEvent != null && m_currentPlayingEvent == newEvent)
		{
			newEvent.Play(continuePrevious, mustPlayUntilFinished);
			return;
		}
		
		if (m_currentPlayingEvent != null)
		{
			m_currentPlayingEvent.Stop();
		}

		m_currentPlayingEvent = newEvent;
		m_currentPlayingEvent.Play(continuePrevious, mustPlayUntilFinished);
	}

	#endregion

	public void StopMusic(bool immediate = false)
	{
		if (m_currentPlayingEvent != null)
		{
			m_currentPlayingEvent.Stop(immediate);
		}
	}

	public void FadeMusicToVolume(float targetVolume, float duration)
	{
		if (m_currentPlayingEvent != null)
		{
			StartCoroutine(FadeMusicToVolumeCoroutine(m_currentPlayingEvent, targetVolume, duration));
		}
	}

	private IEnumerator FadeMusicToVolumeCoroutine(AudioPlayingEvent currentEvent, float targetVolume, float duration)
	{
		// Interpolates linearly from the volume at the start. For example, going from 1 to 0 over
		// 2 s gives 0.75 at 0.5 s. The coroutine works on the event it was given, even if the
		// current track changes meanwhile.
		float initialVolume = currentEvent.Volume;
		float elapsedTime = 0.0f;
		while (elapsedTime <= duration)
		{
			float percentage = elapsedTime / duration;
			currentEvent.Volume = Mathf.Lerp(initialVolume, targetVolume, percentage);
			elapsedTime += Time.deltaTime;
			yield return null;
		}

		// The last step in the loop may stop short of 100%, so the exact target is set at the end.
		currentEvent.Volume = targetVolume;
	}

	public void PauseMusicForDeviceMusic(bool pause)
	{
		// Pausing mutes every source. Unpausing re-applies the saved setting, which also takes
		// PausedForDeviceMusic into account.
		PausedForDeviceMusic = pause;
		
		if (pause)
		{
			MuteMusic();
		}
		else
		{
			RestoreMusicSetting();
		}
	}

	public bool IsCurrentlyPlaying(MusicTrackType track)
	{
		if (m_musicDictionary.ContainsKey(track) == false)
		{
			return false;
		}

		// True only for the current track while it is in a playing state, and fading out counts as
		// playing.
		return m_currentPlayingEvent != null && m_currentPlayingEvent.TrackType == track && m_currentPlayingEvent.IsPlaying;
	}

	//=================================================================

	public AudioPlayingEvent IncrementMainTheme()
	{
		// Wraps from 2 back to 0 and only returns the next theme. The caller decides when it
		// plays.
		m_mainThemeTrack++;

		if (m_mainThemeTrack > 2)
		{
			m_mainThemeTrack = 0;
		}

		return m_mainThemeTracks[m_mainThemeTrack];
	}

	public void DecrementMainTheme()
	{
		m_mainThemeTrack--;

		if (m_mainThemeTrack < 0)
		{
			m_mainThemeTrack = 2;
		}

		// Wraps from 0 to 2 and plays at once. PlayMainTheme may move forward again if that theme
		// is already inside its fade-out window.
		PlayMainTheme();
	}

	private void AddMainMusic(MusicTrackType trackType, AudioPlayingEvent playingEvent)
	{
		m_mainThemeTracks.Add(playingEvent);
		m_musicDictionary.Add(trackType, playingEvent);
		m_audioSources.Add(playingEvent.Source);
	}

	private void AddMusic(MusicTrackType trackType, AudioPlayingEvent playingEvent)
	{
		m_musicDictionary.Add(trackType, playingEvent);
		m_audioSources.Add(playingEvent.Source);
	}

	public AudioPlayingEvent CreatePlayingEvent(MusicTrackType trackType, AudioEvent audioEvent)
	{
		// Adds one new AudioSource component to this GameObject per track, routed to the mixer
		// group when one is set.
		AudioSource source = gameObject.AddComponent<AudioSource>();
		if (MixerGroup != null)
		{
			source.outputAudioMixerGroup = MixerGroup;
		}

		return new AudioPlayingEvent(audioEvent, source, trackType);
	}

	private void OnAudioPlayingEventFadeOutStarted(AudioPlayingEvent playingEvent)
	{
		// Runs when any event enters its fade-out window. Post tracks and the vocal space base
		// tracks hand over to a follow-on track. Button, Wheel and the instrumental tracks have
		// none.
		ClickerGameController.GameState state = ClickerGameController.Instance.State;

		switch (playingEvent.TrackType)
		{
			case MusicTrackType.Button:
				break;
			case MusicTrackType.ButtonPost:
				// Doomsday leads to Button, Wheel leads to Wheel, and any other state resumes the
				// main theme.
				if (state == ClickerGameController.GameState.Doomsday)
				{
					PlayMusic(MusicTrackType.Button);
				}
				else if (state == ClickerGameController.GameState.Wheel)
				{
					PlayMusic(MusicTrackType.Wheel);
				}
				else
				{
					PlayMainTheme(true);
				}
				break;
			case MusicTrackType.Wheel:
				break;
			case MusicTrackType.WheelPost:
				if (state == ClickerGameController.GameState.Doomsday)
				{
					PlayMusic(MusicTrackType.Button);
				}
				else if (state == ClickerGameController.GameState.Wheel)
				{
					PlayMusic(MusicTrackType.Wheel);
				}
				else
				{
					PlayMainTheme(true);
				}
				break;
		    case MusicTrackType.SpaceBaseNoFriends:
		        // While still in the space base, a vocal track leads into its instrumental
		        // version.
		        if (ClickerGameController.Instance.MainState == ClickerGameController.GameMainState.SpaceBase)
		        {
		            PlayMusic(MusicTrackType.SpaceBaseNoFriendsInstrumental);
		        }
		        else if (state == ClickerGameController.GameState.Doomsday)
		        {
		            PlayMusic(MusicTrackType.Button);
		        }
		        else if (state == ClickerGameController.GameState.Wheel)
		        {
		            PlayMusic(MusicTrackType.Wheel);
		        }
		        else
		        {
		            PlayMainTheme(true);
		        }
		        break;
            case MusicTrackType.SpaceBaseHaveFriends:
                if (ClickerGameController.Instance.MainState == ClickerGameController.GameMainState.SpaceBase)
                {
                    PlayMusic(MusicTrackType.SpaceBaseHaveFriendsInstrumental);
                }
                else if (state == ClickerGameController.GameState.Doomsday)
                {
                    PlayMusic(MusicTrackType.Button);
                }
                else if (state == ClickerGameController.GameState.Wheel)
                {
                    PlayMusic(MusicTrackType.Wheel);
                }
                else
                {
                    PlayMainTheme(true);
                }
                break;

		    case MusicTrackType.SpaceBaseNoFriendsInstrumental:
		        break;
            case MusicTrackType.SpaceBaseHaveFriendsInstrumental:
		        break;
            default:
				break;
		}
	}

    public void PlaySpaceBaseTheme(bool continuePlaying = true)
    {
        if (continuePlaying)
        {
            if (m_currentPlayingEvent != null)
            {
                // With continuePlaying, the current space base track, vocal or instrumental, keeps
                // playing if it matches the friend status. Otherwise the vocal track for the
                // current status starts.
                if (m_currentPlayingEvent.TrackType == MusicTrackType.SpaceBaseHaveFriendsInstrumental ||
                    m_currentPlayingEvent.TrackType == MusicTrackType.SpaceBaseHaveFriends)
                {
                    if (OddballSocialManager.Instance.HasFriends())
                    {
                        return;
                    }
                }

                if (m_currentPlayingEvent.TrackType == MusicTrackType.SpaceBaseNoFriendsInstrumental ||
                    m_currentPlayingEvent.TrackType == MusicTrackType.SpaceBaseNoFriends)
                {
                    if (!OddballSocialManager.Instance.HasFriends())
                    {
                        return;
                    }
                }
            }
        }

        if (OddballSocialManager.Instance.HasFriends())
        {
            PlayMusic(MusicTrackType.SpaceBaseHaveFriends);
        }
        else
        {
            PlayMusic(MusicTrackType.SpaceBaseNoFriends);
        }
    }

    /// <summary>
    /// Switches between the two vocal versions. From any other track it picks the right space base
    /// theme.
    /// </summary>
    public void ChangeSpaceBaseMusic()
    {
        if (m_currentPlayingEvent != null)
        {
            if (m_currentPlayingEvent.TrackType == MusicTrackType.SpaceBaseHaveFriends)
            {
                PlayMusic(MusicTrackType.SpaceBaseNoFriends);
                return;
            }

            if (m_currentPlayingEvent.TrackType == MusicTrackType.SpaceBaseNoFriends)
            {
                PlayMusic(MusicTrackType.SpaceBaseHaveFriends);
                return;
            }
        }

        PlaySpaceBaseTheme();
    }

	private void OnAudioPlayingEventEnded(AudioPlayingEvent playingEvent)
	{
		// Only main themes react to finishing. Because PlayTime is past the fade window,
		// PlayMainTheme moves on to the next theme.
		switch (playingEvent.TrackType)
		{
			case MusicTrackType.Main0:
			case MusicTrackType.Main1:
			case MusicTrackType.Main2:
				PlayMainTheme();
				break;
		}
	}

	#region Music Setting
	
	public bool IsMusicEnabled()
	{
		// A missing key counts as enabled. Of the stored values, only 1 means on.
		if (PlayerPrefs.HasKey("MusicSetting") == false)
		{
			return true;
		}
		
		return PlayerPrefs.GetInt("MusicSetting") == 1 ? true : false;
	}
	
	public void ToggleMusicSetting()
	{
		bool currentSetting = IsMusicEnabled();
		// Saves the opposite setting and re-applies it to every source at once.
		PlayerPrefs.SetInt("MusicSetting", currentSetting ? 0 : 1);
		RestoreMusicSetting();
	}
	
	public void MuteMusic()
	{
		foreach(AudioSource source in m_audioSources)
		{
			source.mute = true;
		}
	}
	
	public void RestoreMusicSetting()
	{
		bool enabled = IsMusicEnabled();
		
		foreach(AudioSource source in m_audioSources)
		{
			// A source is muted when music is turned off or paused for device music.
			source.mute = !enabled || PausedForDeviceMusic;
		}
	}
	
	#endregion
}
