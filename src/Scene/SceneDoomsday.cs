/*
 * Fills the popup with a DoomsdayScreenController and an Animator whose state machine is built in
 * code. Its states fire named events and toggle input through state behaviours. Controls that
 * input shielding covers sit under the Controls CanvasGroup. The Gained label and the share panel
 * sit outside it. The investor list built here is the one BuildManagers gives to InvestorManager,
 * so this must run first.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static SceneKit;

/// <summary>
/// The doomsday popup ("Investors"): the red button and its cover, the apocalypse locator,
/// the mutant texts and perks, the share panel, and the animator controller whose states and
/// events drive the sequence.
/// </summary>
public sealed partial class MainScene
{
	void BuildDoomsday(Popup popup)
	{
		Transform d = popup.transform;
		var screen = popup.gameObject.AddComponent<DoomsdayScreenController>();
		screen.Popup = popup;
		screen.Animator = popup.gameObject.AddComponent<Animator>();
		screen.Animator.runtimeAnimatorController = DoomsdayController();

		// The Earth node is meant for the tutorial run and the Wasteland node for the others.
		screen.TutorialBackgroundNodes = new[] { Label(d, "Earth", "Earth").gameObject };
		screen.NonTutorialBackgroundNodes = new[] { Label(d, "Wasteland", "Wasteland").gameObject };
		var characters = Add<ApocalypseCharacters>(d, "Humans");
		characters.CharacterTemplate = Label(m_prefabs, "Human", "human").gameObject;
		characters.Locators = new[] { Node(characters.transform, "Spot1").transform, Node(characters.transform, "Spot2").transform };
		screen.ApocalypseCharacterController = characters;
		screen.ApocalypseLocator = Node(d, "Apocalypse").transform;

		// The CanvasGroup parents the red button, cover, texts and perks, so shielding input acts
		// on all of them at once.
		screen.InputShield = Add<CanvasGroup>(d, "Controls");
		Transform c = screen.InputShield.transform;
		screen.MutationHeader = Label(c, "Mutants");
		screen.MutationBonus = Label(c, "Bonus");
		screen.DetonationGain = Label(c, "Gain");
		Add<HumanCountAttaboy>(c, "PerRoom");
		Btn(c, "RedButton", screen.OnRedButtonClicked);
		Btn(c, "Cover", screen.OnRedButtonClosed);

		var perks = Node(c, "Perks");
		// Perks are listed as non-tutorial nodes only, and no tutorial-only nodes are given.
		screen.NonTutorialNodes = new[] { perks };
		screen.TutorialNodes = new GameObject[0];
		m_investorList = CellList<DCInvestorObjectController>(perks.transform, "List", 15);
		m_investorClaim = Btn(perks.transform, "Claim");
		screen.ApocalypseWarning = Label(perks.transform, "Warning");
		m_doomsdayClose = Btn(perks.transform, "Close");
		m_doomsdayClose.gameObject.AddComponent<BackButtonController>();

		screen.DetonationGainAttaboy = Label(d, "Gained");

		var share = Add<SocialSharePanel>(d, "Share", false);
		share.DoomsdayCountText = Label(share.transform, "Doomsdays");
		share.MutantCountText = Label(share.transform, "Mutants");
		share.BackgroundLayer = Add<Image>(share.transform, "Background");
		share.ApocalypseBehindLayer = Add<Image>(share.transform, "Behind");
		share.EnvironmentLayer = Add<Image>(share.transform, "Environment");
		share.ApocalypseLayer = Add<Image>(share.transform, "Apocalypse");
		share.Environments = new List<SocialShareData>();
		// One share asset per location, counting from 1. The first is Location1Share, showing the
		// sprite Location1.
		for (int i = 1; i <= LocationCount; i++)
		{
			var environment = Asset<SocialShareData>("Location" + i + "Share");
			environment.EnvironmentLayer = Sprite("Location" + i);
			share.Environments.Add(environment);
		}
		Btn(share.transform, "Post", share.Share);
		Btn(share.transform, "Close", screen.CloseSharePanel);
		screen.SharePanel = share;
	}

	Button m_investorClaim;
	Button m_doomsdayClose;

	/// <summary>
	/// investors_setup -press_01-> cover_open -press_02-> button_pressed (starts the apocalypse)
	/// -apocalypse_complete-> apocalypse_end (input back; mutants applied, sequence complete)
	/// -reset_screen-> investors_setup; show_share shows the share panel, and its reset returns.
	/// </summary>
	static RuntimeAnimatorController DoomsdayController()
	{
		// Holds six states; button_pressed is reached only from cover_open, and
		// apocalypse_complete is its only way out.
		var c = new RuntimeAnimatorController { name = "Doomsday" };
		var setup = c.AddState("investors_setup", 1f, loop: true);
		var open = c.AddState("cover_open", 1f, loop: true);
		var pressed = c.AddState("button_pressed", 1f);
		// At 0.3 s into button_pressed, which disables input on entry and enables it on exit.
		pressed.clip.AddEvent(new AnimationEvent { time = 0.3f, functionName = "OnDoomsdayApocalypseStart" });
		var shield = ScriptableObject.CreateInstance<DoomsdayScreenBehaviour>();
		shield.DisableInputOnEnter = true;
		shield.EnableInputOnExit = true;
		pressed.behaviours.Add(shield);
		var end = c.AddState("apocalypse_end", 1.5f);
		// The mutants are applied at 0.5 s and the sequence completes at 1 s of the 1.5-second
		// clip.
		end.clip.AddEvent(new AnimationEvent { time = 0.5f, functionName = "OnMutantsApplied" });
		end.clip.AddEvent(new AnimationEvent { time = 1f, functionName = "OnButtonSequenceComplete" });
		var unblock = ScriptableObject.CreateInstance<DoomsdaySequenceBehaviour>();
		unblock.UnblockInputOnEnter = true;
		end.behaviours.Add(unblock);
		var share = c.AddState("share", 1f, loop: true);

		c.AddTransition(setup, open, "press_01");
		c.AddTransition(open, setup, "reset_screen");
		c.AddTransition(open, pressed, "press_02");
		c.AddTransition(pressed, end, "apocalypse_complete");
		c.AddTransition(end, setup, "reset_screen");
		// Both show_share transitions use the same name. Their last argument, true into share and
		// false back to investors_setup, tells them apart.
		c.AddTransition(end, share, "show_share", true);
		c.AddTransition(share, setup, "show_share", false);
		return c;
	}
}
