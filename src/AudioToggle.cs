/*
 * Binds a UI Toggle to either the sound or the music setting, syncing it from the manager on
 * enable and flipping the manager's setting whenever the toggle changes.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using MelriLor;

[RequireComponent(typeof(Toggle))]
public class AudioToggle : MonoBehaviour
{
    public enum AudioSelection
    {
        Sound,
        Music
    }

    public AudioSelection Audio;
	// Use this for initialization
	private void OnEnable()
    {
        bool toggle = false;

        if (Audio == AudioSelection.Sound)
        {
            toggle = SoundManager.Instance.IsSoundEnabled();
        }

        if (Audio == AudioSelection.Music)
        {
            toggle = MusicManager.Instance.IsMusicEnabled();
        }

        var uiToggle = this.GetComponent<Toggle>();
        // isOn is set before the listener is added, so this sync does not call Toggle and flip the
        // setting.
        uiToggle.isOn = toggle;
        uiToggle.onValueChanged.AddListener(Toggle);
        uiToggle.OnDeselect(new BaseEventData(EventSystem.current));
    }

    private void OnDisable()
    {
        this.GetComponent<Toggle>().onValueChanged.RemoveListener(Toggle);
    }


    // Update is called once per frame
	private void Update()
    {
        if (Audio == AudioSelection.Music)
        {
            var uiToggle = this.GetComponent<Toggle>();
            if (uiToggle != null)
            {
                // The music toggle cannot be used while music is paused for device playback.
                uiToggle.interactable = !MusicManager.Instance.PausedForDeviceMusic;
            }
        }
    }

   

    /// <summary>
    /// The new value is ignored and the setting is simply flipped, so the two stay in step only
    /// because OnEnable aligned them first.
    /// </summary>
    public void Toggle(bool on)
    {
        if (Audio == AudioSelection.Sound)
        {
            SoundManager.Instance.ToggleSoundSetting();
            
        }

        if (Audio == AudioSelection.Music)
        {
            MusicManager.Instance.ToggleMusicSetting();
        }
    }
}
