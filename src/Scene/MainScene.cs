/*
 * Creates four inactive roots and fills the online and game roots before the managers.
 * BuildManagers hands the managers controllers and lists that the game root's builders leave in
 * fields, so the build order matters as well as the wake order. ProjectConfig is registered with
 * Resources under a path, as is the template Resources.Register receives.
 */
using System.Collections.Generic;
using MelriLor.Core;
using MelriLor.PCubed;
using MelriLor.Store;
using UnityEngine;
using UnityEngine.EventSystems;
using static SceneKit;

/// <summary>
/// Builds the game's main scene in code, as the scene file and its prefabs held it: the online
/// objects, the managers, and the canvas with the main screen, the HUD and the popups. Every
/// root is built inactive and woken in order (online, managers, game), so each Awake finds
/// its fields set and the managers the screens look up.
/// </summary>
public sealed partial class MainScene
{
	/// <summary>
	/// Parent of templates and assets kept out of the live scene; BuildScene never activates it, so
	/// its children stay inactive.
	/// </summary>
	Transform m_prefabs;
	ClickerGameController m_game;
	ClickerUIController m_ui;
	TutorialManager m_tutorials;

	/// <summary>Builds and wakes the scene; the game talks to the server at serverUrl.</summary>
	public static void Build(string serverUrl)
	{
		new MainScene().BuildScene(serverUrl);
	}

	void BuildScene(string serverUrl)
	{
		m_prefabs = Root("Prefabs").transform;
		GameObject online = Root("Online");
		GameObject managers = Root("Managers");
		GameObject game = Root("Game");

		// BuildManagers must follow BuildGame: it reads m_ui and the lists filled while the game
		// root is built, such as m_investorList from BuildDoomsday.
		BuildOnline(online, serverUrl);
		BuildGame(game);
		BuildManagers(managers.transform);

		// Unity runs Awake on components of an inactive object only when it becomes active. So the
		// online managers wake first, then the managers, then the screens that look them up.
		online.SetActive(true);
		managers.SetActive(true);
		game.SetActive(true);
	}

	static GameObject Root(string name)
	{
		// Starting inactive defers every Awake on the root until BuildScene activates it.
		var go = new GameObject(name, typeof(RectTransform));
		go.SetActive(false);
		return go;
	}

	void BuildOnline(GameObject online, string serverUrl)
	{
		// This one ConnectionConfig, pointed at serverUrl, goes into the project config and every
		// connection slot below.
		var config = Asset<ConnectionConfig>("Server");
		config.ServerURL = serverUrl;
		config.AppKey = "game";
		var project = Asset<ProjectConfig>("ProjectConfig");
		project.AppName = "Game";
		project.BuildVersion = Application.version;
		project.Languages = new List<string> { "English" };
		project.Configs.Add(config);
		Resources.Register("ProjectConfig", project);

		var pcubed = online.AddComponent<PCubedManager>();
		Set(pcubed, "m_connectionConfig", config);
		var tir = online.AddComponent<TIRPCubedManager>();
		// Production and test share the config, so either one talks to serverUrl.
		Set(tir, "m_connectionConfigProduction", config);
		Set(tir, "m_connectionConfigTest", config);
		Set(tir, "m_secondsBetweenOnlineCheck", 1);
		Set(tir, "m_numOnlineCheckAttempts", 2);
		online.AddComponent<DCInboxHandler>();
	}

	void BuildGame(GameObject game)
	{
		game.AddComponent<Canvas>();
		game.AddComponent<EventSystem>();
		m_game = game.AddComponent<ClickerGameController>();
		m_ui = game.AddComponent<ClickerUIController>();
		m_game._clickerUIController = m_ui;

		m_gameRoot = game.transform;
		BuildMain(game.transform);
		m_game.arrowSelector = m_selector;
		// Created before the popups, the HUD is an earlier sibling and draws beneath them, even
		// though BuildHud fills it afterwards.
		var hud = Node(game.transform, "HUD").transform;
		BuildPopups(game.transform);
		BuildHud(hud);
	}

	void BuildManagers(Transform root)
	{
		m_tutorials = Add<TutorialManager>(root, "Tutorials");
		m_tutorials.gameObject.AddComponent<TutorialEventHandler>();
		m_tutorials.ClickerUIController = m_ui;
		m_tutorials.Popup = m_tutorialPopup;
		m_tutorials.Tutorials = BuildTutorials();

		var sectors = Add<SectorManager>(root, "Sectors");
		sectors.Sectors = m_sectors;
		var levels = Add<LevelUpObjectManager>(root, "Rooms");
		// Rooms and locations share m_casinos. The four upgrade effects are in tier order, bronze
		// to platinum.
		levels.listControllers = m_casinos;
		levels.unlockEffect = RoomEffect("UnlockEffect", true);
		levels.upgradeEffectTemplates = new[]
		{
			RoomEffect("BronzeEffect", false), RoomEffect("SilverEffect", false),
			RoomEffect("GoldEffect", false), RoomEffect("PlatinumEffect", false),
		};
		var casinos = Add<CasinoManager>(root, "Locations");
		casinos.casinoControllers = m_casinos;
		casinos.casinoImages = new List<Sprite> { Sprite("Location1"), Sprite("Location2"), Sprite("Location3") };

		Add<UpgradesManager>(root, "Upgrades").listController = m_upgradeList;
		Add<InvestorManager>(root, "Investors").listController = m_investorList;
		var shop = Add<ShopManager>(root, "Shop");
		shop.listController = m_boostList;
		shop.iapController = m_iapStore;

		Add<AdBoostManager>(root, "AdBoost");
		Add<SettingsManager>(root, "Settings");
		Add<ClickerAnalytics>(root, "Analytics");
		var capsules = Add<FriendCapsuleManager>(root, "FriendCapsules");
		capsules.FriendCapsuleParticlesContainer = m_hudRoot;
		capsules.FriendCapsuleParticlesTemplate = ParticlesTemplate("CapsuleGold");

		var oddballs = Add<OddballManager>(root, "Oddballs");
		// The library is read, not added, so it must already be on the Oddballs object once
		// OddballManager is there.
		var library = oddballs.GetComponent<OddballResourceLibrary>();
		library.OddballDefinitions = BuildOddballDefinitions();
		BuildOddballRig();
		library.OddballSprites = new Sprite[0];

		BuildApocalypses(Add<ApocalypseDataManager>(root, "Apocalypses"));
		BuildSound(Add<SoundManager>(root, "Sound"));
		BuildMusic(Add<MusicManager>(root, "Music"));
		Add<SwipeManager>(root, "Swipe").casinoSelector = m_selector;
		BuildFairies(Add<FairieManager>(root, "Fairies"));
		Add<AdvertisingManager>(root, "Ads");
		Add<CloudSaveManagerInstancer>(root, "CloudSave");
		Add<EnvironmentVisualsPool>(root, "Environments");
		Add<GameLoader>(root, "Loader");
		Add<PermissionsManager>(root, "Permissions");
		Add<AdBoostVideoCacher>(root, "VideoCacher");
		Add<StoreManager>(root, "Store");
		// Last, because BuildShare takes the Canvas that BuildGame added to m_gameRoot.
		BuildShare(Add<SocialShareManager>(root, "Share"));
	}

	/// <summary>A prize or gold burst: an object with its amount in a child Text.</summary>
	GameObject ParticlesTemplate(string name)
	{
		var go = Node(m_prefabs, name);
		Label(go.transform, "Amount");
		return go;
	}
}
