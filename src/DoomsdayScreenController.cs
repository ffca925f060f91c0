/*
 * Runs the doomsday screen, which is shown in a Popup, as a two-press red button. The first press
 * opens the cover and sounds the alarm; the second blocks input, claims the mutants and picks an
 * apocalypse prefab that OnDoomsdayApocalypseStart later spawns under ApocalypseLocator. Awake
 * subscribes to Popup animation callbacks, tutorial events and the server refresh event, and those
 * handlers move the screen between states. NUFEvent marks a tutorial-driven run, which skips the
 * claim and the share panel and uses the fixed tutorial apocalypse. RefreshData rebuilds the
 * mutant texts from InvestorManager when the popup opens, when localization loads and after a
 * purchase.
 */
using MelriLor.Analytics;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DoomsdayScreenController : MonoBehaviour
{
    /// <summary>
    /// The first press moves RedButtonClosed to RedButtonOpen and the second moves it to
    /// Apocalypse; OnButtonSequenceComplete, a server refresh and OnEnable put it back to
    /// RedButtonClosed.
    /// </summary>
    public enum State
    {
        RedButtonClosed,
        RedButtonOpen,
        Apocalypse
    }

    [Tooltip("Nodes to toggle on when the tutorial is available")]
    [Header("Tutorial Nodes")]
    public GameObject[] TutorialNodes;
    [Tooltip("Nodes to toggle off when the tutorial is available")]
    public GameObject[] NonTutorialNodes;
    /// <summary>
    /// The background nodes follow only the CauseDoomsday tutorial, not DoomsdayIntro, and
    /// SwapEnvironments turns them back during a tutorial run.
    /// </summary>
    [Tooltip("Nodes to toggle on when the tutorial is available")]
    public GameObject[] TutorialBackgroundNodes;
    [Tooltip("Nodes to toggle off when the tutorial is available")]
    public GameObject[] NonTutorialBackgroundNodes;

    public ApocalypseCharacters ApocalypseCharacterController;

    [Header("Apocalypse Effect")]
    [Tooltip("Where the apocalypses will be parented to")]
    public Transform ApocalypseLocator;

    [Header("Text")]
    public Text MutationHeader;
    public Text MutationBonus;
    public Text ApocalypseWarning;
    public Text DetonationGain;
    public Text DetonationGainAttaboy;

    [Header("Other")]
    public Popup Popup;
    public CanvasGroup InputShield;
    public Animator Animator;
    public SocialSharePanel SharePanel;

    /// <summary>
    /// This is reset to RedButtonClosed on every enable, so each opening starts with the cover
    /// shut.
    /// </summary>
    State CurrentState { get; set; }
    /// <summary>
    /// The prefab is chosen on the second press; OnDoomsdayApocalypseStart instantiates it, and a
    /// server refresh searches it for the sound to stop.
    /// </summary>
    GameObject CurrentDoomsdayTemplate { get; set; }

    /// <summary>
    /// This is true while a doomsday tutorial drives the screen. Awake and OnTutorialStarted set
    /// it; a completed DoomsdayIntro, the end of DoomsdayIntro and a server refresh clear it.
    /// </summary>
    public bool NUFEvent { get; private set; }

    /// <summary>
    /// The value -1 means no doomsday is queued; any other value is used directly as an index into
    /// ApocalypseTemplates.
    /// </summary>
    private int m_debugDoomsday = -1;
    private int DebugQueudDoomsday {  get { return m_debugDoomsday; } set { m_debugDoomsday = value; } }

    private void Awake()
    {
        NUFEvent = false;

        Popup.OnEnterAnimationStart += OnEnterAnimationStart;
        Popup.OnEnterAnimationEnd += OnEnterAnimationEnd;
        Popup.OnReopenAnimationEnd += OnReopenAnimationEnd;
        Popup.OnExitAnimationStart += OnExitAnimationStart;
        Popup.OnExitAnimationEnd += OnExitAnimationEnd;

        ClickerGameController.RefreshGameStateFromServerEvent += OnRefreshGameStateFromServer;

        var instance = TutorialManager.Instance;
        instance.OnTutorialStarted += OnTutorialStarted;
        instance.OnTutorialWaiting += OnTutorialWaiting;
        instance.OnTutorialEnded += OnTutorialEnded;

        // If the popup is created while CauseDoomsday is already running, the screen starts in
        // tutorial mode.
        if ((instance.CurrentTutorial != null) && instance.IsInProgress(Tutorial.TutorialType.CauseDoomsday))
        {
            NUFEvent = true;
        }
    }

    void Start()
    {
        // Reloading localization re-runs RefreshData, so the texts pick up the new language.
        LocalizationManager.Instance.onLocalizationLoaded += RefreshData;
    }

    private void OnEnable()
    {
        CurrentState = State.RedButtonClosed;
        // Once DoomsdayIntro is complete, tutorial mode and its characters are cleared, overriding
        // a NUFEvent set in Awake.
        if (TutorialManager.Instance.IsComplete(Tutorial.TutorialType.DoomsdayIntro))
        {
            NUFEvent = false;
            ApocalypseCharacterController.NukeAllCharacters();
        }

        // Tutorial runs show the characters and keep the current music; normal runs switch to the
        // button track.
        if (NUFEvent)
        {
            ApocalypseCharacterController.SpawnCharacters();
        }
        else
        {
            MusicManager.Instance.PlayMusic(MusicTrackType.Button, true, false);
        }

        SharePanel.gameObject.SetActive(false);
        // Triggers left over from a previous run are cleared, because an unconsumed Animator
        // trigger would otherwise fire on the next matching transition.
        if (Animator != null)
        {
            Animator.ResetTrigger("apocalypse_complete");
            Animator.ResetTrigger("press_02");
            Animator.SetBool("nuf_event", NUFEvent);
            Animator.SetBool("show_share", false);
        }

        // This subscription is removed in OnDisable, so purchases refresh the texts only while the
        // screen is enabled.
        InvestorManager.PurchaseMade += OnPurchaseMade;
    }

    private void OnDisable()
    {
        if(SoundManager.Instance != null)
            SoundManager.Instance.StopSound(ClickerSound.alarm);

        if (!NUFEvent)
        {
            // The main theme is restored only outside tutorial runs, and is skipped when the game
            // state is Wheel or Doomsday.
            if((ClickerGameController.Instance.State != ClickerGameController.GameState.Wheel) && (ClickerGameController.Instance.State != ClickerGameController.GameState.Doomsday))
                MusicManager.Instance.PlayMainTheme(true, false);
        }

        InvestorManager.PurchaseMade -= OnPurchaseMade;
    }

    private void Update()
    {
        if (DetonationGain != null)
        {
            var manager = InvestorManager.Instance;
            if (manager != null)
            {
                // This is re-rendered every frame, so the gain tracks InvestorsGainedOnRestart
                // between RefreshData calls.
                DetonationGain.text = ClickerHelpers.PrettyPrintDoubleStripZeroes(manager.InvestorsGainedOnRestart, 0);
            }
        }

        DebugTestSocialShares();
    }

    private void OnEnterAnimationStart()
    {
        TutorialManager instance = TutorialManager.Instance;

        // The foreground nodes use either doomsday tutorial, but the background nodes use only
        // CauseDoomsday. During DoomsdayIntro, for example, the tutorial nodes show while the
        // normal background stays on.
        bool tutorialInProgress = instance.IsInProgress(Tutorial.TutorialType.CauseDoomsday) || instance.IsInProgress(Tutorial.TutorialType.DoomsdayIntro);

        for (int i = 0; i < TutorialNodes.Length; i++)
        {
            TutorialNodes[i].SetActive(tutorialInProgress);
        }

        for (int i = 0; i < NonTutorialNodes.Length; i++)
        {
            NonTutorialNodes[i].SetActive(!tutorialInProgress);
        }

        bool causeDoomsday = instance.IsInProgress(Tutorial.TutorialType.CauseDoomsday);
        for (int i = 0; i < TutorialBackgroundNodes.Length; i++)
        {
            TutorialBackgroundNodes[i].SetActive(causeDoomsday);
        }

        for (int i = 0; i < NonTutorialBackgroundNodes.Length; i++)
        {
            NonTutorialBackgroundNodes[i].SetActive(!causeDoomsday);
        }
        
        if (tutorialInProgress)
        {
            ClickerGameController.Instance._clickerUIController.ScreenMask.SetActive(false);
        }

        RefreshData();
    }

    private void OnEnterAnimationEnd()
    {
        var instance = TutorialManager.Instance;
        // Each time the popup finishes opening after UnlockDoomsday is complete, UseDoomsday is
        // started.
        if (instance.IsComplete(Tutorial.TutorialType.UnlockDoomsday))
        {
            instance.StartTutorial(Tutorial.TutorialType.UseDoomsday);
        }

        ClickerGameController.Instance._clickerUIController.ScreenMask.SetActive(false);
    }

    private void OnReopenAnimationEnd()
    {
        // If the popup is reopened with the cover up, the cover animation is reset and the alarm
        // is silenced.
        if (CurrentState == State.RedButtonOpen)
        {
            Animator.SetTrigger("reset_screen");
            SoundManager.Instance.StopSound(ClickerSound.alarm);
        }
    }

    private void OnExitAnimationStart()
    {
        // The screen is masked on exit, and ApocalypseDataManager is told the apocalypse is over;
        // CloseSharePanel makes the same call.
        ClickerGameController.Instance._clickerUIController.ScreenMask.SetActive(true);
        ApocalypseDataManager.Instance.OnApocalypseComplete();
    }

    private void OnExitAnimationEnd()
    {
        // Here the share panel gets null, whereas a real detonation populates it with the chosen
        // ApocalypseData.
        SharePanel.Populate(null);
    }

    private void OnPurchaseMade()
    {
        RefreshData();
    }

    private void RefreshData()
    {
        var localization = LocalizationManager.Instance;

        InvestorManager manager = InvestorManager.Instance;

        string currentShares = localization.GetLocalizedText("Shares_Current_Shares", "Current Mutants: {0}");
        string currentSharesString = ClickerHelpers.PrettyPrintDoubleStripZeroes(manager.CurrentInvestorTotal, 0, true);
        MutationHeader.text = string.Format(currentShares, currentSharesString);

        string bonusPerShare = localization.GetLocalizedText("Shares_Bonus_Per_Share", "Bonus Per Mutant: <color=white>+{0}%</color>");
        MutationBonus.text = string.Format(bonusPerShare, manager.Bonus);

        DetonationGain.text = ClickerHelpers.PrettyPrintDoubleStripZeroes(manager.InvestorsGainedOnRestart, 0);
        // The warning depends on a 25% threshold. With 400 current mutants, a gain of 100 (at
        // least 400 * 0.25 = 100) shows the gain-and-profit confirmation, while a gain of 99 shows
        // the wait suggestion.
        if (manager.InvestorsGainedOnRestart >= manager.CurrentInvestorTotal * 0.25f)
        {
            string warning = LocalizationManager.Instance.GetLocalizedText("Dialog_Sell_Shares_Confirm_Description", "You're about up your mutant quotient by <color=#aeff00>{0}</color>, and profits by <color=#aeff00>{1}</color>. This will blow everything up, but it's worth it!");
            string sharesGain = ClickerHelpers.PrettyPrintDouble(manager.InvestorsGainedOnRestart, 0);
            // The restart percent is formatted with no decimals and " %" appended, then placed in
            // slot {1} of the warning.
            string restartPercent = ClickerHelpers.PrettyPrintDouble(manager.InvestorRestartPercent, 0) + " %";
            ApocalypseWarning.text = string.Format(warning, sharesGain, restartPercent);
        }
        else
        {
            string minShares = LocalizationManager.Instance.GetLocalizedText("Dialog_25_Percent_Min_Shares_Description", "I suggest we wait until we have 25% of your current Mutants in Humans. Do it anyway?");
            ApocalypseWarning.text = minShares;
        }
    }

    private void OnTutorialStarted(Tutorial tutorial)
    {
        if ((tutorial.Type == Tutorial.TutorialType.UseDoomsday) || (tutorial.Type == Tutorial.TutorialType.DoomsdayIntro))
        {
            NUFEvent = true;
        }
    }

    private void OnTutorialWaiting(Tutorial tutorial)
    {
        // When UseDoomsday waits, the screen presses the button for the player. Forcing the closed
        // state makes OnRedButtonClicked take the first-press branch, which opens the cover.
        if (tutorial.Type == Tutorial.TutorialType.UseDoomsday)
        {
            CurrentState = State.RedButtonClosed;
            OnRedButtonClicked();
        }
    }

    private void OnTutorialEnded(Tutorial tutorial)
    {
        if (tutorial.Type == Tutorial.TutorialType.DoomsdayIntro)
        {
            // When the intro tutorial ends, the popup is closed and the screen leaves tutorial
            // mode.
            Popup.ClosePopup();
            NUFEvent = false;
        }
    }

    /// <summary>
    /// A server refresh abandons any run partway through: it stops the template's sound, removes
    /// the effect, replays the setup animation, restores input and closes the popup.
    /// </summary>
    private void OnRefreshGameStateFromServer()
    {
        // Stop any playing sounds
        if (CurrentDoomsdayTemplate != null)
        {
            var soundEffect = CurrentDoomsdayTemplate.GetComponentInChildren<AnimationSoundEvent>(true);
            if (soundEffect != null)
            {
                SoundManager.Instance.StopSound(soundEffect.sound);
            }
        }

        // Remove any doomsday fx left alive
        if (ApocalypseLocator.childCount > 0)
        {
            // Only the first child of the locator is destroyed.
            GameObject oldDoomsday = ApocalypseLocator.GetChild(0).gameObject;
            Destroy(oldDoomsday);
        }

        // restart any animations played so far
        Animator.Play("investors_setup");
        CurrentState = State.RedButtonClosed;

        // Close any popups from the animation
        ClickerGameController.Instance._clickerUIController.ScreenMask.SetActive(false);

        // Make sure input works again and the screen is working
        ClickerGameController.Instance._clickerUIController.UnblockInput();
        ClickerGameController.Instance.GetComponent<CanvasGroup>().interactable = true;

        // Close the Doomsday nuf event if it's open
        Popup.ClosePopup();
        NUFEvent = false;
    }

    public void OnRedButtonClicked()
    {
        // Presses are ignored while the share panel is visible, so the sequence cannot restart
        // until CloseSharePanel hides it.
        if(SharePanel.gameObject.activeInHierarchy)
        {
            return;
        }

        if (CurrentState == State.RedButtonClosed)
        {
            Animator.SetTrigger("press_01");
            CurrentState = State.RedButtonOpen;

            SoundManager.Instance.PlaySoundType(ClickerSound.alarm, true, 0.3f, false, false);
            SoundManager.Instance.PlaySoundType(ClickerSound.redButtonCoverOpen, 0.35f, false, false);

            InvestorManager manager = InvestorManager.Instance;
            // If the gain is below 25% of the current total, the NotEnoughHumans tutorial starts,
            // but the cover still opens.
            if (manager.InvestorsGainedOnRestart < manager.CurrentInvestorTotal * 0.25f)
            {
                TutorialManager.Instance.StartTutorial(Tutorial.TutorialType.NotEnoughHumans);
            }
        }
        else if (CurrentState == State.RedButtonOpen)
        {
            Animator.SetTrigger("press_02");
            CurrentState = State.Apocalypse;

            // Input stays blocked until DoomsdaySequenceBehaviour or OnRefreshGameStateFromServer
            // unblocks it and makes the canvas interactable again.
            ClickerGameController.Instance._clickerUIController.BlockInput();
            ClickerGameController.Instance.GetComponent<CanvasGroup>().interactable = false;

            // Only a real run claims mutants. The attaboy text copies the gain shown at the moment
            // of the press, before SharesSold runs.
            if (NUFEvent == false)
            {
                DetonationGainAttaboy.text = DetonationGain.text;
                ClickerGameController.Instance.SharesSold();
                ClickerAnalytics.Instance.ReportShareClaim();
            }

            // A tutorial run always uses the NUF apocalypse; a normal run takes the next one from
            // ApocalypseDataManager and passes it to the share panel.
            if (NUFEvent)
            {
                CurrentDoomsdayTemplate = ApocalypseDataManager.Instance.GetNUFApocalypse().LoadedTemplate;
            }
            else
            {
                ApocalypseDataManager.ApocalypseData apocalypse = ChooseDoomsdayTemplate();
                CurrentDoomsdayTemplate = apocalypse.LoadedTemplate;

                SharePanel.Populate(apocalypse);
            }

            // The search includes inactive children. The music after the effect starts 0.1 s
            // before the clip ends, so a 4 s clip schedules it at 3.9 s.
            var soundEffect = CurrentDoomsdayTemplate.GetComponentInChildren<AnimationSoundEvent>(true);
            if (soundEffect != null)
            {
                AudioClip clip = SoundManager.Instance.GetSoundClip(soundEffect.sound);
                if (clip != null)
                {
                    SoundManager.Instance.PlaySound(clip, 0.3f, true, false);

                    if (NUFEvent == false)
                    {
                        StartCoroutine(PlayWhyDidYouMusicAfterDoomsday(clip.length - 0.1f));
                    }
                }
            }

            // The music and alarm are stopped, then the button and siren sounds play, whether or
            // not a template sound was found.
            MusicManager.Instance.StopMusic(true);
            SoundManager.Instance.StopSound(ClickerSound.alarm);
            SoundManager.Instance.PlaySoundType(ClickerSound.redButton, 0.35f, false, false);
            SoundManager.Instance.PlaySoundType(ClickerSound.siren, 0.28f, false, false);
        }
    }

    public void OnRedButtonClosed()
    {
        if(SharePanel.gameObject.activeInHierarchy)
        {
            return;
        }

        // Player closed the button cover without apocalypsing
        if ((NUFEvent == false) && (CurrentState == State.RedButtonOpen))
        {
            CurrentState = State.RedButtonClosed;
            Animator.SetTrigger("reset_screen");
            SoundManager.Instance.StopSound(ClickerSound.alarm);
        }
    }

    private ApocalypseDataManager.ApocalypseData ChooseDoomsdayTemplate()
    {
        return ApocalypseDataManager.Instance.GetNextApocalypse();
    }

    /// <summary>
    /// This needs CurrentDoomsdayTemplate from the second press and an ApocalypseEffect on the
    /// prefab. The instance keeps its local layout under the locator because worldPositionStays is
    /// false, and it gets a reference back to this controller.
    /// </summary>
    public void OnDoomsdayApocalypseStart()
    {
        GameObject newItem = Instantiate(CurrentDoomsdayTemplate);
        newItem.transform.SetParent(ApocalypseLocator, false);

        ApocalypseEffect controller = newItem.GetComponent<ApocalypseEffect>();
        controller.Controller = this;
    }

    public void SwapEnvironments()
    {
        // This has an effect only in tutorial runs: it swaps the tutorial background for the
        // normal one, removes the characters and refreshes the texts.
        if (NUFEvent)
        {
            for (int i = 0; i < TutorialBackgroundNodes.Length; i++)
            {
                TutorialBackgroundNodes[i].SetActive(false);
            }

            for (int i = 0; i < NonTutorialBackgroundNodes.Length; i++)
            {
                NonTutorialBackgroundNodes[i].SetActive(true);
            }

            ApocalypseCharacterController.NukeAllCharacters();
            RefreshData();
        }
    }

    public void OnDoomsdayAnimationComplete()
    {
        // OnEnable clears this trigger again before the next run.
        Animator.SetTrigger("apocalypse_complete");
    }

    public void OnButtonSequenceComplete()
    {
        // A tutorial run hands over from CauseDoomsday to DoomsdayIntro; a normal run resets the
        // cover animation. Both paths leave the button closed.
        if (NUFEvent)
        {
            TutorialManager.Instance.StopTutorial(Tutorial.TutorialType.CauseDoomsday);
            TutorialManager.Instance.StartTutorial(Tutorial.TutorialType.DoomsdayIntro);
        }
        else
        {
            Animator.SetTrigger("reset_screen");
            SoundManager.Instance.StopSound(ClickerSound.alarm);
        }

        CurrentState = State.RedButtonClosed;
    }

    public void OnMutantsApplied()
    {
        // This happens only in normal runs: it refreshes the texts, updates the user state and
        // shows the share panel 1.5 s later.
        if (NUFEvent == false)
        {
            RefreshData();

            // This clears any reset_screen trigger still pending, such as the one
            // OnButtonSequenceComplete sets.
            Animator.ResetTrigger("reset_screen");
            SoundManager.Instance.StopSound(ClickerSound.alarm);

            StartCoroutine(OddballManager.Instance.UpdateUserState());
            StartCoroutine(ShowSharePanelAfterTime(1.5f));
        }
    }

    private IEnumerator ShowSharePanelAfterTime(float waitTime)
    {
        // Unity stops this coroutine if the object is disabled first, in which case the panel is
        // never shown.
        yield return new WaitForSeconds(waitTime);

        SharePanel.gameObject.SetActive(true);
        Animator.SetBool("show_share", true);
    }

    private IEnumerator PlayWhyDidYouMusicAfterDoomsday(float waitTime)
    {
        yield return new WaitForSeconds(waitTime);
        MusicManager.Instance.PlayMusic(MusicTrackType.ButtonPost, false, true);
    }

    public void CloseSharePanel()
    {
        // Hiding the panel lets the red button react again and lets OnRedButtonClosed run.
        SharePanel.gameObject.SetActive(false);
        Animator.SetBool("show_share", false);

        ApocalypseDataManager.Instance.OnApocalypseComplete();
    }

    private void DebugTestSocialShares()
    {
    }

    public void DebugIncrementDoomsday()
    {
    }

    public void DebugDecrementDoomsday()
    {
    }

    public string DebugGetDoomsdayName()
    {
        // The value -1 returns a placeholder label; any other value indexes ApocalypseTemplates
        // directly, with no range check.
        if (DebugQueudDoomsday == -1)
        {
            return "No doomsday queued";
        }
        
        return ApocalypseDataManager.Instance.ApocalypseTemplates[DebugQueudDoomsday].Name;
    }
}
