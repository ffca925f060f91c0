/*
 * Creates the assets the managers hold and registers templates with Resources under the paths
 * their data refers to. Several lists are built in step: s_parts names both the character
 * evolution nodes and the rig's part labels, and each apocalypse's paths match its Register calls.
 * Local helper functions collect what they make, so the order of calls is the order of each result
 * list.
 */
using System.Collections.Generic;
using MelriLor.Core;
using UnityEngine;
using UnityEngine.UI;
using static SceneKit;
using T = Tutorial.TutorialType;
using U = TutorialManager.Unlockable;

/// <summary>
/// The scene's assets: tutorials, sounds and music with placeholder clips, the apocalypse
/// templates and their share data, the presents and the drone, the oddball definitions and
/// the share screenshot widgets.
/// </summary>
public sealed partial class MainScene
{
	List<Tutorial> BuildTutorials()
	{
		var all = new List<Tutorial>();
		// Each call adds the tutorial to all, so the returned list follows creation order. The
		// prerequisite list is copied from after.
		Tutorial Make(T type, Tutorial.CompletionType completion, Tutorial[] after, U[] unlocks, params string[] parts)
		{
			var tut = Asset<Tutorial>(type.ToString());
			tut.ObjectID = type.ToString();
			tut.Type = type;
			tut.CompletionTrigger = completion;
			tut.PreRequisites = new List<Tutorial>(after);
			tut.Unlockables = unlocks;
			tut.Parts = new List<Tutorial.TutorialPart>();
			foreach (string key in parts)
			{
				tut.Parts.Add(new Tutorial.TutorialPart { TextKey = key });
			}
			all.Add(tut);
			return tut;
		}
		// A one-part tutorial that completes once its text is read. For example,
		// Text(T.UpgradeRoom1, intro) calls Make with ViewAllText, prerequisites [intro], no
		// unlockables and the single key "Tutorial_UpgradeRoom1_01". A null after gives no
		// prerequisites.
		Tutorial Text(T type, Tutorial after, params U[] unlocks) =>
			Make(type, Tutorial.CompletionType.ViewAllText, after == null ? new Tutorial[0] : new[] { after }, unlocks, "Tutorial_" + type + "_01");

		// The root of the chain: it has no prerequisites and a Custom completion, and all other
		// tutorials depend on it through intro. It and intro keep null Unlockables, whereas Text
		// always passes an array, empty when nothing is unlocked.
		var cause = Make(T.CauseDoomsday, Tutorial.CompletionType.Custom, new Tutorial[0], null,
			"Tutorial_CauseDoomsday_01", "Tutorial_CauseDoomsday_02");
		var intro = Make(T.DoomsdayIntro, Tutorial.CompletionType.ViewAllText, new[] { cause }, null,
			"Tutorial_DoomsdayIntro_01", "Tutorial_DoomsdayIntro_02");
		intro.Parts[1].FacialExpression = Tutorial.ExpressionType.Manic;
		var room1 = Text(T.UpgradeRoom1, intro);
		Text(T.UpgradeRoom2, room1);
		// The gauge chain runs UnlockPressureGauge, then UsePressureGauge, then
		// EnableNotifications, each waiting on the one before.
		var gauge = Text(T.UnlockPressureGauge, intro, U.PressureGaugeScreen);
		var useGauge = Text(T.UsePressureGauge, gauge);
		Text(T.EnableNotifications, useGauge);
		Text(T.UnlockUpgrades, intro, U.UpgradesScreen, U.ShopScreen);
		Text(T.Presents1, intro, U.PresentsWithCoins, U.PresentsWithGold);
		var doomsday = Text(T.UnlockDoomsday, intro, U.DoomsdayScreen, U.PresentsWithShares);
		Text(T.UseDoomsday, doomsday);
		Text(T.NotEnoughHumans, doomsday);
		// ShopScreen is unlocked by both this and UnlockUpgrades.
		Text(T.UnlockShop, intro, U.ShopScreen);
		Text(T.MultiBuyButton, intro, U.MultiBuyButton);
		Text(T.UnlockEnvironment, intro, U.Enviroments);
		var space = Text(T.UnlockSpace, intro);
		Text(T.GoToSpace, space);
		Text(T.SpaceFacebook, space);
		return all;
	}

	void BuildSound(SoundManager sound)
	{
		sound.soundList = Clips(new SoundList());
		// Assigned after Clips, so this 3-second clip replaces whatever nuke held.
		sound.soundList.nuke = Clip("nuke", 3f);
		sound.toggleSoundList = new List<AudioClip> { Clip("toggle1", 0.2f), Clip("toggle2", 0.2f) };
		sound.monkeySoundList = new List<AudioClip> { Clip("monkey1"), Clip("monkey2") };
		sound.critterSoundList = new List<AudioClip> { Clip("critter1"), Clip("critter2") };
		sound.critterVoxSoundList = new List<AudioClip> { Clip("vox1"), Clip("vox2") };
		sound.roomUpgradeSoundList = new List<AudioClip> { Clip("upgrade1"), Clip("upgrade2") };
		sound.musicSource = sound.gameObject.AddComponent<AudioSource>();
	}

	void BuildMusic(MusicManager music)
	{
		// Every track is a 60-second clip at half volume; only the Main and Post tracks are built
		// not to loop.
		AudioEvent Track(string name, bool loop = true)
		{
			var e = Asset<AudioEvent>(name);
			e.Sample = Clip(name, 60f);
			e.Loop = loop;
			e.Volume = 0.5f;
			return e;
		}
		// One track per MusicTrackType value, eleven in all, with matching names.
		music.MusicList = new MusicList
		{
			Main0 = Track("Main0", false), Main1 = Track("Main1", false), Main2 = Track("Main2", false),
			Button = Track("Button"), ButtonPost = Track("ButtonPost", false),
			Wheel = Track("Wheel"), WheelPost = Track("WheelPost", false),
			SpaceBaseNoFriends = Track("SpaceBaseNoFriends"),
			SpaceBaseNoFriendsInstrumental = Track("SpaceBaseNoFriendsInstrumental"),
			SpaceBaseHaveFriends = Track("SpaceBaseHaveFriends"),
			SpaceBaseHaveFriendsInstrumental = Track("SpaceBaseHaveFriendsInstrumental"),
		};
	}

	/// <summary>
	/// Each apocalypse is a template (registered with Resources under its path) whose animation
	/// swaps the environments and then ends, and a share data asset beside it.
	/// </summary>
	void BuildApocalypses(ApocalypseDataManager manager)
	{
		var list = new List<ApocalypseDataManager.ApocalypseData>();
		// A 2.5-second clip calls SwapEnvironments at 1 s and OnAnimationComplete at 2 s. The data
		// finds the template and the share asset through the same path strings passed to Register,
		// so the two must stay equal.
		void Make(string name, ClickerSound sound, int resets)
		{
			var go = Node(m_prefabs, name);
			go.AddComponent<ApocalypseEffect>();
			var anim = go.AddComponent<Animation>();
			anim.clip = AnimClip(name, 2.5f, (1f, "SwapEnvironments"), (2f, "OnAnimationComplete"));
			Add<AnimationSoundEvent>(go.transform, "Sound").sound = sound;
			Label(go.transform, "Title", name + "!");
			Resources.Register("Apocalypses/" + name, go);

			var share = Asset<SocialShareData>(name + "Share");
			share.SocialText = new[] { "Social_Share_Text_01", "Social_Share_Text_02", "Social_Share_Text_03" };
			share.BackgroundLayer = Sprite(name + "Background");
			share.ApocalypseLayer = Sprite(name);
			Resources.Register("Apocalypses/" + name + "Share", share);

			list.Add(new ApocalypseDataManager.ApocalypseData
			{
				Name = name,
				Template = new ResourcesObject { Path = "Apocalypses/" + name },
				ShareData = new ResourcesObject { Path = "Apocalypses/" + name + "Share" },
				MinNumResetsRequired = resets,
			});
		}
		// The last argument is MinNumResetsRequired: Nuke and Tsunami from the start, Meteor after
		// one reset, Zombies after two.
		Make("Nuke", ClickerSound.nuke, 0);
		Make("Tsunami", ClickerSound.tsunami, 0);
		Make("Meteor", ClickerSound.meteor, 1);
		Make("Zombies", ClickerSound.zombies, 2);
		manager.ApocalypseTemplates = list.ToArray();
		// Must equal one of the Names made above.
		manager.NUFApocalypseName = "Nuke";
		manager.MaxNumLoadedApocalypses = 2;
	}

	void BuildFairies(FairieManager fairies)
	{
		var present = Node(m_prefabs, "Present").AddComponent<FairiePresent>();
		present.gameObject.AddComponent<Button>().onClick.AddPersistentListener(present.OnTapPrize);
		present.ParticlesLocator = present.transform;
		fairies.PresentTemplate = present;

		var drone = Node(m_prefabs, "Drone").AddComponent<IVIPresent>();
		drone.gameObject.AddComponent<Button>().onClick.AddPersistentListener(drone.OnTapPrize);
		drone.Animation = drone.gameObject.AddComponent<Animation>();
		// The drone's looping walk and its kill clip are added under the same strings as
		// WalkAnimation and KillAnimation. The kill clip fires EnableDeathParticles at 0.2 s of
		// its 0.5 s.
		drone.Animation.playAutomatically = false;
		drone.WalkAnimation = "walk";
		drone.KillAnimation = "kill";
		var walk = AnimClip("walk", 1f);
		walk.wrapMode = WrapMode.Loop;
		drone.Animation.AddClip(walk, "walk");
		drone.Animation.AddClip(AnimClip("kill", 0.5f, (0.2f, "EnableDeathParticles")), "kill");
		drone.ParticlesLocator = drone.transform;
		drone.Speed = 0.05f;
		fairies.DroneTemplate = drone;

		fairies.ParticlesTemplates = new[]
		{
			ParticlesTemplate("CashPrize"), ParticlesTemplate("MutantPrize"),
			ParticlesTemplate("GoldPrize"), ParticlesTemplate("VideoPrize"),
		};
	}

	/// <summary>
	/// Shared by OddballCharacter and BuildOddballRig, so every EvoNode Context has a rig label of
	/// the same name.
	/// </summary>
	static readonly string[] s_parts = { "Body", "GasMask", "Glow", "GreenSkin", "Antenna", "Nose", "Arms" };

	/// <summary>A character whose parts are the rig's, each shown in its own evolution state.</summary>
	static Character OddballCharacter(string name)
	{
		var c = Asset<Character>(name);
		c.Definitions = new[] { new CharacterDefinition { Name = name } };
		c.EvolutionData = new List<Character.EvoNode>();
		foreach (string part in s_parts)
		{
			// Exactly one flag is true per node, the one for its own part: "Glow" sets only
			// ActiveOnGlow, and "Body" maps to ActiveOnNormal.
			c.EvolutionData.Add(new Character.EvoNode
			{
				Context = part, ActiveOnNormal = part == "Body", ActiveOnGasMask = part == "GasMask", ActiveOnGlow = part == "Glow",
				ActiveOnGreenSkin = part == "GreenSkin", ActiveOnAntenna = part == "Antenna", ActiveOnNose = part == "Nose", ActiveOnArms = part == "Arms",
			});
		}
		c.Animation = new AnimationClip(name + "_idle", 1f, true);
		c.RandomVoiceClips = new[] { Clip(name + "Voice1"), Clip(name + "Voice2") };
		c.SetVoiceClips = new[] { Clip(name + "Line") };
		return c;
	}

	static Character[] BuildOddballDefinitions()
	{
		var names = new[] { "Oddball_Alien", "Oddball_Robot", "Oddball_Yeti", "Oddball_Ghost", "Oddball_Lizard", "Oddball_Cyborg" };
		// Six characters, in the order of names.
		return System.Array.ConvertAll(names, OddballCharacter);
	}

	/// <summary>The rig the oddball wizard instantiates: every part, animation, and a voice button.</summary>
	void BuildOddballRig()
	{
		var rig = Node(m_prefabs, "OddballRig");
		var builder = rig.AddComponent<CharacterBuilder>();
		builder.PartsRoot = Node(rig.transform, "Parts").transform;
		foreach (string part in s_parts)
		{
			Label(builder.PartsRoot, part, part);
		}
		var animation = rig.AddComponent<CharacterAnimation>();
		animation.Animation = rig.AddComponent<Animation>();
		var audio = rig.AddComponent<CharacterAudio>();
		// Two, like the two RandomVoiceClips each oddball character gets.
		audio.MaxNumRandomClips = 2;
		audio.Button = Btn(rig.transform, "Voice", audio.OnClick).gameObject;
		Resources.Register(CharacterBuilder.OddballRigAsset, rig);
	}

	void BuildShare(SocialShareManager share)
	{
		var shot = Node(m_gameRoot, "ShareShot");
		share.Canvas = m_gameRoot.GetComponent<Canvas>();
		share.ScreenShotZone = (RectTransform)shot.transform;
		share.Darkenator = Node(shot.transform, "Darken", false);
		share.Flash = Node(shot.transform, "Flash", false);
		// Layers are added back to front, so Apocalypse, as the last sibling, draws on top of
		// Background.
		var populator = Add<SocialShareDoomsdayPopulator>(shot.transform, "Picture", false);
		populator.Background = Add<Image>(populator.transform, "Background");
		populator.ApocalypseBehind = Add<Image>(populator.transform, "Behind");
		populator.Environment = Add<Image>(populator.transform, "Environment");
		populator.Apocalypse = Add<Image>(populator.transform, "Apocalypse");
		populator.DoomsdayText = Label(populator.transform, "Doomsdays");
		populator.MutantText = Label(populator.transform, "Mutants");
		share.DoomsdayPopulator = populator;
	}
}
