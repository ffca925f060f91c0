/*
 * Drives one AudioSource through playing an AudioEvent. It tracks elapsed play time and a fade
 * state, and writes volume, pitch and pan to the source only when they are marked dirty. The owner
 * must call Update once per frame. Update advances PlayTime by the frame delta, steps fade-in or
 * fade-out along the event's curves and stops a non-looping clip once PlayTime passes EndTime. It
 * also raises the static AudioClipFadingOut callback once per Play when the fade-out window is
 * reached. Only Play moves the event out of Stopped, so Update does nothing until Play has run and
 * set EndTime.
 */
using UnityEngine;

using System;


public class AudioPlayingEvent
{
    /// <summary>
    /// IsPlaying depends on Stopped being 0 and every other state being positive.
    /// </summary>
    public enum PlayState
    {
        Stopped    = 0,
        Playing    = 1,
        FadingIn   = 2,
        FadingOut  = 3,
    }
    
    /// <summary>
    /// Static, so one subscriber list is shared by every instance, and handlers receive the
    /// instance that raised the callback.
    /// </summary>
    public static Action <AudioPlayingEvent> AudioClipFadingOut;
    public static Action <AudioPlayingEvent> AudioClipFinished;
    
    //=================================================================
    
    private float           m_fadeInLength;
    /// <summary>
    /// Each fade length is the time of the last key on its curve, so curve time is measured in
    /// seconds of fade.
    /// </summary>
    private float           m_fadeOutLength;
    
    private bool            m_stopAfterFade;
    
    /// <summary>
    /// Makes AudioClipFadingOut fire at most once per Play, and Play resets it.
    /// </summary>
    private bool            m_fadeOutInvoked        = false;
    
    private float           m_fadeInTimeElapsed;
    private float           m_fadeOutTimeElapsed;
    
    /// <summary>
    /// Fade multiplier read from the active curve. It starts at 1 so that events without a fade-in
    /// play at full volume.
    /// </summary>
    private float           m_fFadeVol              = 1f;
    private float           m_fPan;
    
    /// <summary>
    /// All three flags start dirty so the first UpdateChannels writes every value to the source.
    /// </summary>
    private bool            m_volIsDirty            = true;
    private bool            m_pitchIsDirty          = true;
    private bool            m_panIsDirty            = true;
    
    private float           m_fVolume               = 1f;
    private float           m_fPitch                = 1f;
    private PlayState       m_state;
    
    //=================================================================
    
    public AudioPlayingEvent(AudioEvent audioEvent, AudioSource source, MusicTrackType type)
    {
        // The clip, loop flag and fade lengths are set only when an event is given.
        if (audioEvent != null)
        {
            Event = audioEvent;
           
            if (Event.DoFadeIn)
            {
                // Starting volume comes from the curve at time 0, so the first frame is not heard
                // at full volume.
                m_fFadeVol = Event.FadeIn.Evaluate(0.0f);
                // For example, a fade-in curve with keys at 0 and 2.5 gives a fade-in length of
                // 2.5 seconds.
                m_fadeInLength = Event.FadeIn.keys[Event.FadeIn.length-1].time;
            }
            
            if (Event.DoFadeOut)
            {
                m_fadeOutLength = Event.FadeOut.keys[Event.FadeOut.length-1].time;
            }
    
            source.clip = Event.Sample;
            source.loop = audioEvent.Loop;
        }
        Source = source;
        
        TrackType = type;
    }
    
    //=================================================================
    
    public float PlayTime { get; private set; }
    public float EndTime { get; private set; }
    
    /// <summary>
    /// Only the fade-out length is exposed. MusicManager uses it to decide when to move on to the
    /// next main theme.
    /// </summary>
    public float FadeLength
    {
        get
        {
            return m_fadeOutLength;
        }
    }
    
    public AudioEvent Event { get; private set; }
    public AudioSource Source { get; private set; }
    
    public MusicTrackType TrackType { get; set; }
    public bool MustPlayTillFinished { get; set; }
    
    //=================================================================
    //	Volume
    //================================================================= 
    
    public float Volume
    {
        get { return m_fVolume; }
        set
        { 
            m_fVolume = value;
            m_volIsDirty = true;
            // Setters push the change to the source at once instead of waiting for the next
            // Update.
            UpdateChannels();
        }
    }
    
    public float Pitch
    {
        get { return m_fPitch; }
        set
        { 
            // Clamped to 0–2, so for example a value of 3 is stored as 2.
            m_fPitch = Mathf.Clamp(value, 0f, 2f);
            m_pitchIsDirty = true;
            UpdateChannels();
        }
    }
    
    public float Pan
    {
        get { return m_fPan; }
        set
        { 
            m_fPan = Mathf.Clamp(value, -1f, 1f);
            m_panIsDirty = true;
            UpdateChannels();
        }
    }
    
    //=================================================================
    
    public PlayState State
    {
        get { return m_state; }
        private set { m_state = value; }
    }
    
    public bool IsPlaying
    {
        get { return m_state > 0; }
    }
    
    //=================================================================
    
    public void Play(bool continuePrevious = false, bool mustPlayUntilFinished = false)
    {
        MustPlayTillFinished = mustPlayUntilFinished;
        m_fadeOutInvoked = false;
        
        // With continuePrevious, a track already playing or fading in is left as it is. A stopped
        // track resumes from PlayTime, and a fading-out track keeps its source position and fades
        // back in.
        if (continuePrevious)
        {
            if (State == PlayState.Playing || State == PlayState.FadingIn)
            {
                return;
            }
            else if (State != PlayState.FadingOut)
            {
                Source.time = PlayTime;
            }
        }
        else
        {    
            PlayTime = 0f;
            Source.time = 0f;
        }
        
        // EndTime is refreshed from the clip length on every Play, so Source.clip must be set.
        EndTime = Source.clip.length;

        Source.loop = Event.Loop;
        
        // The source is started only if it is silent, so reversing a fade-out does not restart the
        // audio.
        if (!Source.isPlaying)
        {
            Source.Play();
        }
        
        if (Event.DoFadeIn)
        {
            StartFadeIn();
        }
        else
        {
            State = PlayState.Playing;
        }
    }
    
    public void Stop(bool immediate = false)
    {
        if (!IsPlaying)
        {
            return;
        }

        // The source stops at once when immediate is asked or no fade-out curve exists. Otherwise
        // a fade-out starts and Update stops the source when it ends.
        if (immediate || !Event.DoFadeOut)
        {
            State = PlayState.Stopped;
            MustPlayTillFinished = false;
            Source.Stop();
            
            // AudioClipFinished is raised only when PlayTime has passed EndTime, meaning a natural
            // end found by Update, not a stop partway through the clip.
            if (PlayTime > EndTime && AudioClipFinished != null)
            {
                AudioClipFinished(this);
            }
            
            return;
        }

        StartFadeOut(true);
    }
    
    public void Update()
    {
        if (!IsPlaying)
        {
            return;
        }
        
        // PlayTime counts frame time rather than reading the source. A looping clip re-syncs it to
        // Source.time once it passes EndTime: with a 30 s clip and PlayTime 30.02, it becomes the
        // source's position in the new loop.
        PlayTime += Time.deltaTime;
        
        if (PlayTime > EndTime)
        {
            if (!Event.Loop)
            {
                Stop(true);
            }
            else
            {
                PlayTime = Source.time;
            }
        }
        
        if (State == PlayState.FadingIn)
        {
            m_fadeInTimeElapsed += Time.deltaTime;
            // The curve is evaluated at elapsed seconds, so its values are volume multipliers over
            // time.
            m_fFadeVol = Event.FadeIn.Evaluate(m_fadeInTimeElapsed);
            m_volIsDirty = true;
            if (m_fadeInTimeElapsed >= m_fadeInLength)
            {
                State = PlayState.Playing;
            }
        }
        else if (State == PlayState.FadingOut)
        {
            m_fadeOutTimeElapsed += Time.deltaTime; 
            m_fFadeVol = Event.FadeOut.Evaluate(m_fadeOutTimeElapsed);
            m_volIsDirty = true;
            if (m_fadeOutTimeElapsed >= m_fadeOutLength)
            {
                // m_stopAfterFade is set by StartFadeOut. Stop passes true, so a fade begun by
                // Stop ends with an immediate stop.
                if (m_stopAfterFade)
                {
                    Stop(true);
                }
                else
                {
                    State = PlayState.Playing;
                }
            }
        }
        
        // check for fading in
        if (Event.DoFadeIn && IsPlaying && State != PlayState.FadingIn &&
             State != PlayState.FadingOut && PlayTime < m_fadeInLength)
        {
            // This re-enters fade-in whenever a playing track's PlayTime falls back inside the
            // fade-in window, for example after a loop re-syncs PlayTime to an early Source.time.
            StartFadeIn();
        }
        
        // check for fading out
        if (Event.DoFadeOut && PlayTime >= EndTime - m_fadeOutLength &&
            AudioClipFadingOut != null && !m_fadeOutInvoked)
        {
            // Fires once PlayTime enters the fade-out window, for example at 116 s for EndTime 120
            // and a 4 s fade. MustPlayTillFinished is cleared first so the handler can switch
            // tracks.
            m_fadeOutInvoked = true;
            MustPlayTillFinished = false;
            AudioClipFadingOut(this);
        }
        
        // Writes any volume change from this frame's fade step to the source.
        UpdateChannels();
    }
    
    //=================================================================
    
    private void StartFadeIn()
    {
        if (!Event.DoFadeIn)
        {
            return;
        }
        
        if (State == PlayState.Playing || State == PlayState.FadingOut)
        {
            // Maps the current fade volume onto the fade-in timeline so the fade resumes without a
            // jump. For example, volume 0.5 with a 2 s fade gives an elapsed time of 1 s.
            m_fadeInTimeElapsed = m_fFadeVol*m_fadeInLength;
            State = PlayState.FadingIn;
        }
        else if (State == PlayState.Stopped)
        {
            // From Stopped, the fade starts at curve time 0 and the volume is pushed at once.
            m_fadeInTimeElapsed = 0f;
            m_fFadeVol = Event.FadeIn.Evaluate(m_fadeInTimeElapsed);
            m_volIsDirty = true;
            UpdateChannels();
            State = PlayState.FadingIn;
        }
    }
    
    private void StartFadeOut(bool stopAfterFade)
    {
        if (!Event.DoFadeOut)
        {
            return;
        }
        
        m_stopAfterFade = stopAfterFade;
        if (State == PlayState.Playing || State == PlayState.FadingIn)
        {
            // The mirror of the fade-in mapping: volume 0.75 with a 4 s fade gives elapsed 1 s,
            // leaving 3 s to go. From Stopped or FadingOut only m_stopAfterFade changes.
            m_fadeOutTimeElapsed = m_fadeOutLength - (m_fFadeVol*m_fadeOutLength);
            State = PlayState.FadingOut;
            MustPlayTillFinished = false;
        }
    }
    
    //=================================================================
    
    private void UpdateChannels()
    {
        if (m_volIsDirty)
        {
            // Final volume is the product of the user volume, the fade volume and the event
            // volume, for example 0.8 × 0.5 × 1 = 0.4.
            Source.volume = m_fVolume*m_fFadeVol*Event.Volume;
        }
        
        if (m_pitchIsDirty)
        {
            Source.pitch = m_fPitch;
        }
        
        if (m_panIsDirty)
        {
            Source.panStereo = m_fPan;
        }
        
        // Flags are cleared after writing, so unchanged values are not written again.
        m_volIsDirty = false;
        m_pitchIsDirty = false;
        m_panIsDirty = false;
    }
}
