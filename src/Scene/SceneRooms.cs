using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static SceneKit;

/// <summary>
/// The main screen: the scrolling screens (the space base, then one sector per location with
/// its rooms, made by the sector's SectorBuilder from the room template) and the arrows.
/// </summary>
public sealed partial class MainScene
{
	const int LocationCount = 3;
	const int RoomsPerLocation = 5;

	readonly List<Sector> m_sectors = new List<Sector>();
	readonly List<CasinoController> m_casinos = new List<CasinoController>();
	CasinoUISelector m_selector;
	EnvironmentSelector.EnvironmentLayers[] m_environments;
	Character m_roomCharacter;
	ItemScrollAnimation m_screens;

	void BuildMain(Transform game)
	{
		var main = Add<MainScreenAnimation>(game, "Main");
		m_ui.MainScreenAnimation = main;
		main.Curve = EaseCurve();
		main.MaxTime = 0.3f;
		main.Distance = -1080f;

		m_screens = Add<ItemScrollAnimation>(main.transform, "Screens");
		main.Content = m_screens.gameObject;
		m_screens.GetComponent<StaticLinearLayout>().Spacing = 1080f;
		m_screens.DefaultIndex = 1;
		m_screens.MaxTime = 0.4f;
		m_screens.Curve = EaseCurve();
		m_screens.OnAnimationComplete = new UnityEngine.Events.UnityEvent();
		var slide = m_screens.gameObject.AddComponent<Animation>();
		slide.AddClip(AnimClip("screen_left_to_right", 0.2f, (0.1f, "SwapScreens")), "screen_left_to_right");
		slide.AddClip(AnimClip("screen_right_to_left", 0.2f, (0.1f, "SwapScreens")), "screen_right_to_left");
		m_screens.ScreenAnimation = slide;
		m_screens.transform.localPosition = new Vector3(-m_screens.GetComponent<StaticLinearLayout>().Spacing, 0f, 0f);

		var space = Node(m_screens.transform, "SpaceBase", false);
		Label(space.transform, "Title", "Space Base");

		m_environments = new EnvironmentSelector.EnvironmentLayers[LocationCount];
		for (int i = 0; i < LocationCount; i++)
		{
			m_environments[i] = new EnvironmentSelector.EnvironmentLayers
			{
				Background = Add<Image>(m_prefabs, "Backdrop" + (i + 1)).gameObject,
				Foreground = Add<Image>(m_prefabs, "Front" + (i + 1)).gameObject,
			};
		}
		m_roomCharacter = OddballCharacter("Human");
				Room roomTemplate = BuildRoomTemplate();
		for (int i = 0; i < LocationCount; i++)
		{
			BuildLocation(m_screens.transform, "Location" + (i + 1), roomTemplate, i == 0);
		}

		m_selector = Add<CasinoUISelector>(main.transform, "Arrows");
		m_selector.ScrollingContent = m_screens;
		m_selector.PreviousButton = Btn<DCButton>(m_selector.transform, "Prev", m_selector.ShiftLeft);
		m_selector.NextButton = Btn<DCButton>(m_selector.transform, "Next", m_selector.ShiftRight);
		m_selector.RocketButton = Btn<DCButton>(m_selector.transform, "Rocket", m_selector.ShiftLeft);
	}

	void BuildLocation(Transform screens, string name, Room roomTemplate, bool shown)
	{
		var go = Node(screens, name, shown);
		var sector = go.AddComponent<Sector>();
		var builder = go.AddComponent<SectorBuilder>();
		var casino = go.AddComponent<CasinoController>();
		sector.Builder = builder;
		sector.CasinoController = casino;

		casino.Names = new[] { Label(go.transform, "Name") };
		var rooms = Node(go.transform, "Rooms");
		rooms.AddComponent<SproingyScrollRect>().content = (RectTransform)rooms.transform;
		casino.PurchasedContainer = rooms;

		var forSale = Node(go.transform, "ForSale", false);
		casino.PurchasableVisibleContainer = forSale;
		casino.Description = Label(forSale.transform, "Info");
		casino.Costs = new[] { Label(forSale.transform, "Cost") };
		casino.PurchaseButton = Btn(forSale.transform, "Buy", casino.OnCasinoPurchase);
		casino.PurchasableInvisibleContainer = Node(go.transform, "Hidden", false);

		sector.PresentLocator = Node(go.transform, "Presents").transform;
		sector.PresentParticlesContainer = Node(go.transform, "PresentFx").transform;
		sector.IviLocator = Node(go.transform, "DroneSpot").transform;

		var environment = go.AddComponent<EnvironmentSelector>();
		environment.RootNode = sector;
		environment.BackgroundLocator = Node(go.transform, "Background").transform;
		environment.ForegroundLocators = new[] { Node(go.transform, "Foreground").transform };
		environment.Templates = m_environments;
		go.AddComponent<EvolutionManager>().Character = m_roomCharacter;

		builder.RoomTemplate = roomTemplate;
		builder.RoomContainer = rooms.transform;
		builder.NumRooms = RoomsPerLocation;
		BuildRooms(builder, rooms);

		m_sectors.Add(sector);
		m_casinos.Add(casino);
	}

	/// <summary>
	/// The builder finds its sector with GetComponentInParent, which sees active objects only, so
	/// the sector stands alone (active) while it builds; its room container stays off meanwhile,
	/// so the new rooms wake with the rest of the scene.
	/// </summary>
	static void BuildRooms(SectorBuilder builder, GameObject rooms)
	{
		Transform sector = builder.transform;
		Transform parent = sector.parent;
		int index = sector.GetSiblingIndex();
		bool active = sector.gameObject.activeSelf;
		rooms.SetActive(false);
		sector.gameObject.SetActive(true);
		sector.SetParent(null, false);
		builder.Build();
		sector.SetParent(parent, false);
		sector.SetSiblingIndex(index);
		sector.gameObject.SetActive(active);
		rooms.SetActive(true);
	}

	Room BuildRoomTemplate()
	{
		var go = Node(m_prefabs, "Room");
		var room = go.AddComponent<Room>();
		var loc = go.AddComponent<LevelupObjectController>();
		room.Controller = loc;
		room.AnimatorUI = go.AddComponent<Animator>();
		room.AnimatorUI.runtimeAnimatorController = RoomController();

		loc.titleLabels = new[] { Label(go.transform, "Name") };
		room.Locator = Node(go.transform, "Locator").transform;
		var props = Add<RoomProps>(room.Locator, "Props");
		props.Props = new[]
		{
			new RoomProps.Prop { Object = Label(props.transform, "Bronze", "Bronze").gameObject, ActiveOnBronze = true },
			new RoomProps.Prop { Object = Label(props.transform, "Silver", "Silver").gameObject, ActiveOnSilver = true },
			new RoomProps.Prop { Object = Label(props.transform, "Gold", "Gold").gameObject, ActiveOnGold = true },
			new RoomProps.Prop { Object = Label(props.transform, "Platinum", "Platinum").gameObject, ActiveOnPlatinum = true },
		};
		for (int i = 1; i < props.Props.Length; i++)
		{
			props.Props[i].Object.SetActive(false);
		}

		loc.unpurchasedBuyItems = Btn(go.transform, "Buy", loc.OnPurchaseCell);
		loc.unpurchasedView = loc.unpurchasedBuyItems.gameObject;
		loc.unpurchasedCostLabel = new[] { Label(loc.unpurchasedView.transform, "Cost") };

		var owned = Node(go.transform, "Owned", false);
		loc.purchasedView = owned;
		loc.purchasedCountLabel = Label(owned.transform, "Count");
		loc.purchasedValueLabel = Label(owned.transform, "Profit");
		loc.timerLabel = Label(owned.transform, "Timer");
		loc.timerSliders = new[] { Add<Image>(owned.transform, "Bar") };
		loc.expSlider = Add<Image>(owned.transform, "XP");
		var stars = Node(owned.transform, "Stars");
		loc.stars = new GameObject[3];
		for (int i = 0; i < loc.stars.Length; i++)
		{
			loc.stars[i] = Label(stars.transform, "Star" + (i + 1), "*").gameObject;
			Node(loc.stars[i].transform, "PipUpgradeVFXLocator");
		}
		loc.starEffectTemplate = Node(m_prefabs, "StarEffect");
		loc.speedIncreaseObject = Label(owned.transform, "SpeedUp", "Speed x2!").gameObject;
		loc.speedIncreaseObject.SetActive(false);
		loc.purchasedBuyMoreItems = Btn(owned.transform, "More", loc.OnPurchaseMore);
		loc.purchasedPriceLabel = new[] { Label(loc.purchasedBuyMoreItems.transform, "Price") };
		loc.effectLocator = Node(go.transform, "Fx");
		room.EnvironmentOverlay = Node(go.transform, "Overlay").transform;
		go.AddComponent<RoomCullIfOffscreen>().Nodes = new[] { room.Locator.gameObject };

		var info = Add<RoomInfoPopupLocator>(go.transform, "Info");
		info.Controller = loc;
		info.PopupTemplate = RoomInfoTemplate();
		info.gameObject.AddComponent<Button>().onClick.AddPersistentListener(info.ShowPopup);
		Btn(go.transform, "InfoHide", info.HidePopup);
		return room;
	}

	GameObject RoomInfoTemplate()
	{
		var popup = Add<RoomInfoPopup>(m_prefabs, "RoomInfo");
		popup.Animation = popup.gameObject.AddComponent<Animation>();
		popup.Animation.AddClip(AnimClip("forcetouch_box_exit", 0.2f), "forcetouch_box_exit");
		popup.SpeedModifier = Label(popup.transform, "Speed");
		popup.ProfitMultiplier = Label(popup.transform, "Profit");
		return popup.gameObject;
	}

	/// <summary>
	/// A room effect: the RoomPurchaseEffect and its animator on a child of the template's root.
	/// The first purchase's effect unlocks the room and is destroyed; a level-up effect levels the
	/// room up (through a second layer when the rarity changes) and goes back to the pool.
	/// </summary>
	GameObject RoomEffect(string name, bool unlock)
	{
		var root = Node(m_prefabs, name);
		var fx = Node(root.transform, "Effect");
		fx.AddComponent<RoomPurchaseEffect>();
		Label(fx.transform, "Text", unlock ? "Unlocked!" : "+1");
		var c = new RuntimeAnimatorController { name = name };
		var setup = c.AddState("setup", 1f, loop: true);
		var play = c.AddState(unlock ? "unlock" : "upgrade", 0.6f);
		if (unlock)
		{
			play.clip.AddEvent(new AnimationEvent { time = 0.2f, functionName = "OnUnlockEvent" });
			play.clip.AddEvent(new AnimationEvent { time = 0.5f, functionName = "OnDestroyEvent" });
		}
		else
		{
			play.clip.AddEvent(new AnimationEvent { time = 0.2f, functionName = "OnUpgradeEvent" });
			play.clip.AddEvent(new AnimationEvent { time = 0.5f, functionName = "OnFinishEvent" });
		}
		c.AddTransition(setup, play, "tap");
		c.AddTransition(play, setup);
		var raritySetup = c.AddState("setup", 1f, loop: true, layer: 1);
		var rarity = c.AddState("rarity", 0.6f, layer: 1);
		rarity.clip.AddEvent(new AnimationEvent { time = 0.2f, functionName = "OnRarityChangeEvent" });
		rarity.clip.AddEvent(new AnimationEvent { time = 0.5f, functionName = "OnFinishEvent" });
		c.AddTransition(raritySetup, rarity, "upgrade_rarity");
		c.AddTransition(rarity, raritySetup);
		fx.AddComponent<Animator>().runtimeAnimatorController = c;
		return root;
	}

	static RuntimeAnimatorController RoomController()
	{
		var c = new RuntimeAnimatorController { name = "RoomUI" };
		var idle = c.AddState("idle", 1f, loop: true);
		var upgrade = c.AddState("upgrade_rarity", 0.5f);
		var pip = c.AddState("upgrade_pip", 0.3f);
		c.AddTransition(null, upgrade, "UpgradeRarity");
		c.AddTransition(null, pip, "UpgradePip");
		c.AddTransition(upgrade, idle);
		c.AddTransition(pip, idle);
		return c;
	}
}
