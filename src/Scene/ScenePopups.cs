using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static SceneKit;

/// <summary>
/// The popups, under the PopupManager. The popup singletons (message, drone, rate, permissions,
/// friend compare, inbox, yes/no dialog) sit on the active PopupManager object and point at
/// their popups, which start closed.
/// </summary>
public sealed partial class MainScene
{
	PopupManager m_popups;
	TutorialPopupController m_tutorialPopup;
	DCListController m_upgradeList;
	DCListController m_investorList;
	DCListController m_boostList;
	IAPStoreController m_iapStore;
	AdBoostController m_wheel;

	Popup NewPopup(string name, bool hideMain = true)
	{
		var popup = Node(m_popups.transform, name, false).AddComponent<Popup>();
		popup.HideMainScreen = hideMain;
		m_popups.Popups.Add(popup);
		return popup;
	}

	void BuildPopups(Transform game)
	{
		m_popups = Add<PopupManager>(game, "Popups");
		Transform root = m_popups.transform;
		root.gameObject.AddComponent<DoomsdayScreenPreloader>();

		BuildTutorialPopup();
		BuildDoomsday(NewPopup("Investors"));
		BuildWelcome(NewPopup("Welcome", false));
		BuildWheel(NewPopup("Wheel"));
		BuildStore(NewPopup("Store"));
		BuildUpgrades(NewPopup("Upgrades"));
		BuildSettings(NewPopup("Settings"));

		var message = root.gameObject.AddComponent<MessagePopup>();
		message.Popup = NewPopup("Message", false);
		Transform m = message.Popup.transform;
		message.TitleText = Label(m, "Title");
		message.MessageText = Label(m, "Text");
		message.YesButton = Btn(m, "Yes", message.OnYesPressed).gameObject;
		message.YesText = new[] { Label(message.YesButton.transform, "Label") };
		message.NoButton = Btn(m, "No", message.OnNoPressed).gameObject;
		message.NoText = new[] { Label(message.NoButton.transform, "Label") };

		var dialog = root.gameObject.AddComponent<PopupDialog>();
		dialog.dialogScreen = Node(root, "Dialog");
		Transform d = dialog.dialogScreen.transform;
		dialog.titleText = Label(d, "Title");
		dialog.messageText = Label(d, "Text");
		dialog.message2Text = Label(d, "Text2");
		dialog.girlImage = Add<Image>(d, "Girl").gameObject;
		dialog.yesNoButtons = Node(d, "YesNo");
		var yes = Btn(dialog.yesNoButtons.transform, "Yes", dialog.OnClickYes);
		dialog.yesButtonSound = yes.gameObject.AddComponent<ClickerButtonSound>();
		yes.onClick.AddPersistentListener(dialog.yesButtonSound.PlaySound);
		Btn(dialog.yesNoButtons.transform, "No", dialog.OnClickNo);
		dialog.OKButton = Btn(d, "OK", dialog.OnClickYes).gameObject;

		var drone = root.gameObject.AddComponent<IviPopup>();
		drone.Popup = NewPopup("Drone");
		drone.DroneCharacter = Add<Image>(drone.Popup.transform, "Character").gameObject;
		drone.DroneText = Label(drone.Popup.transform, "Text");
		Btn(drone.Popup.transform, "Watch", drone.WatchVideoClick);
		Btn(drone.Popup.transform, "Later", drone.OnLaterPressed);

		var rate = root.gameObject.AddComponent<RateGamePopup>();
		rate.Popup = NewPopup("Rate", false);
		Label(rate.Popup.transform, "Text", "Enjoying the game? Rate it!");
		Btn(rate.Popup.transform, "Rate", rate.DoRateGame);
		Btn(rate.Popup.transform, "Later", rate.OnLaterClicked);

		var permissions = root.gameObject.AddComponent<PermissionsPopup>();
		permissions.Popup = NewPopup("Permission", false);
		var permissionsText = Label(permissions.Popup.transform, "Text");
		LocalizationManager.Instance.onLocalizationLoaded += () => permissionsText.SetText("ExternalWriteStorage_Permissions_Popup_Text");
		Btn(permissions.Popup.transform, "Allow", permissions.OnAllowClicked);
		Btn(permissions.Popup.transform, "Deny", permissions.OnDenyClicked);

		var compare = root.gameObject.AddComponent<FriendComparePopup>();
		compare.Popup = NewPopup("Compare");
		compare.UserData = CompareColumn(compare.Popup.transform, "You");
		compare.FriendData = CompareColumn(compare.Popup.transform, "Friend");
		compare.TimerText = Label(compare.Popup.transform, "Timer");
		Btn(compare.Popup.transform, "Close", compare.Close);

		var inbox = root.gameObject.AddComponent<DCInboxPopup>();
		inbox.Popup = NewPopup("Inbox", false);
		Transform n = inbox.Popup.transform;
		inbox.TitleText = Label(n, "Title");
		inbox.MessageText = Label(n, "Text");
		inbox.DefaultTitleText = "A gift for you!";
		inbox.DefaultMessageText = "Here is something to help you along.";
		inbox.SoftCurrencyContainer = Node(n, "Cash");
		inbox.SoftCurrencyText = Label(inbox.SoftCurrencyContainer.transform, "Amount");
		inbox.PremiumCurrencyContainer = Node(n, "Gold");
		inbox.PremiumCurrencyText = Label(inbox.PremiumCurrencyContainer.transform, "Amount");
		inbox.MutantContainer = Node(n, "Mutants");
		inbox.MutantText = Label(inbox.MutantContainer.transform, "Amount");
		Btn(n, "Collect", inbox.Popup.ClosePopup);
	}

	static FriendComparePopup.DataCompare CompareColumn(Transform parent, string name)
	{
		Transform column = Node(parent, name).transform;
		return new FriendComparePopup.DataCompare
		{
			Name = Label(column, "Name"),
			lifeTimeEarnings = Label(column, "Earnings"),
			lifeTimeMutants = Label(column, "Mutants"),
			DoomsDay = Label(column, "Doomsday"),
			ProfileImage = Add<Image>(column, "Picture"),
		};
	}

	/// <summary>The tutorial popup lies above the others, outside the PopupManager's list.</summary>
	void BuildTutorialPopup()
	{
		var go = Node(m_popups.transform, "Tutorial", false);
		var popup = go.AddComponent<Popup>();
		popup.HideMainScreen = false;
		var tutorial = go.AddComponent<TutorialPopupController>();
		tutorial.Text = Label(go.transform, "Text");
		tutorial.ExpressionStates = new[]
		{
			Node(go.transform, "Normal"), Node(go.transform, "Manic", false), Node(go.transform, "Deadpan", false),
		};
		tutorial.EvolutionStates = new Image[0];
		tutorial.TapToContinueVisual = Label(go.transform, "Tap", "Tap to continue").gameObject;
		tutorial.TapToContinueVisual.SetActive(false);
		tutorial.TapToContinueButton = Btn(go.transform, "Continue", tutorial.OnTutorialButtonClicked).gameObject;
		tutorial.TapToContinueButton.SetActive(false);
		tutorial.TapToContinueDelay = 0.3f;
		m_tutorialPopup = tutorial;
	}

	void BuildWelcome(Popup popup)
	{
		var welcome = popup.gameObject.AddComponent<WelcomeBackController>();
		welcome.offlineTimeLabel = Label(popup.transform, "Offline");
		welcome.earnedAmountLabel = Label(popup.transform, "Earned");
		welcome.ContinueButton = Btn(popup.transform, "Continue", popup.ClosePopup);
		welcome.ContinueButton.gameObject.SetActive(false);
		m_ui.WelcomeBackObject = welcome;
	}

	void BuildWheel(Popup popup)
	{
		Transform w = popup.transform;
		m_wheel = popup.gameObject.AddComponent<AdBoostController>();
		m_wheel.Popup = popup;
		var gauge = Add<PressureGauge>(w, "Gauge");
		gauge.Zones = new List<SpinWheelData>
		{
			new SpinWheelData { minAngle = 0f, maxAngle = 120f, value = 2 },
			new SpinWheelData { minAngle = 120f, maxAngle = 210f, value = 3 },
			new SpinWheelData { minAngle = 210f, maxAngle = 300f, value = 2 },
			new SpinWheelData { minAngle = 300f, maxAngle = 360f, value = 4 },
		};
		gauge.Thresholds = new SpinWheelThresholds { minSpeed = 300f, maxSpeed = 900f, minTime = 2f, maxTimer = 4f };
		gauge.Needle = (RectTransform)Node(gauge.transform, "Needle").transform;
		gauge.NormalWheel = Node(gauge.transform, "Normal");
		gauge.Bought4xWheel = Node(gauge.transform, "Bought4x", false);
		gauge.DroneWheel = Node(gauge.transform, "Drone", false);
		gauge.ZoneLabels = new Text[gauge.Zones.Count];
		for (int i = 0; i < gauge.ZoneLabels.Length; i++)
		{
			gauge.ZoneLabels[i] = Label(gauge.NormalWheel.transform, "Zone" + i);
		}
		var lights = Add<AdBoostLightController>(gauge.transform, "Lights");
		lights.glowGlobe = Node(lights.transform, "Globe", false);
		lights.glowArrow = Node(lights.transform, "Arrow", false);
		lights.lights = new List<GameObject>();
		for (int i = 0; i < 20; i++)
		{
			lights.lights.Add(Node(lights.transform, "Light" + i, false));
		}
		lights.upperLeftLights = new List<GameObject> { Node(lights.transform, "UpperLeft", false) };
		lights.lowerLeftLights = new List<GameObject> { Node(lights.transform, "LowerLeft", false) };
		lights.upperRightLights = new List<GameObject> { Node(lights.transform, "UpperRight", false) };
		lights.lowerRightLights = new List<GameObject> { Node(lights.transform, "LowerRight", false) };
		gauge.Lights = lights;
		m_wheel.PressureGauge = gauge;

		var watch = Btn<DCButton>(w, "Watch", m_wheel.OnWatchAdClicked);
		m_wheel.WatchAdButton = watch;
		m_wheel.WatchAdText = Label(watch.transform, "Label");
		m_wheel.NoVideoText = Label(w, "Status");
		m_wheel.LoadingBar = Add<Image>(w, "Loading").gameObject;
		m_wheel.SpinButton = Btn(w, "Spin", m_wheel.OnSpinClicked);
		var wheelPost = m_wheel.SpinButton.gameObject.AddComponent<MusicTrigger>();
		wheelPost.Track = MusicTrackType.WheelPost;
		wheelPost.TriggerEvent = MusicTrigger.Trigger.OnButtonPressed;
		m_wheel.SpinButton.onClick.AddPersistentListener(wheelPost.ButtonPress);
		m_wheel.UpgradeButtonContainer = Node(w, "Upgrade");
		m_wheel.UpgradeButton = Btn<DCButton>(m_wheel.UpgradeButtonContainer.transform, "Buy4x", m_wheel.OnUpgradeClicked);
		m_wheelClose = Btn(w, "Close", m_wheel.OnCloseClicked);
		m_wheelClose.gameObject.AddComponent<BackButtonController>();
	}

	Button m_wheelClose;

	void BuildStore(Popup popup)
	{
		// The store wakes at load (its Awake closes it again), so it starts active.
		popup.gameObject.SetActive(true);
		Transform s = popup.transform;
		m_iapStore = popup.gameObject.AddComponent<IAPStoreController>();
		var tabs = Add<ToggleGroup>(s, "Tabs");
		var goldTab = Add<Toggle>(tabs.transform, "GoldTab");
		var boostTab = Add<Toggle>(tabs.transform, "BoostTab");
		goldTab.group = tabs;
		boostTab.group = tabs;
		m_iapStore.IAPStoreToggle = goldTab;
		m_iapStore.BoostsStoreToggle = boostTab;
		goldTab.onValueChanged.AddPersistentListener(m_iapStore.OnGoldTabClicked);

		var gold = Node(s, "Gold", false);
		goldTab.onValueChanged.AddPersistentListener(gold.SetActive);
		m_iapStore.Container = gold.transform;
		m_iapStore.Images = new List<IAPStoreController.IAPImage>();
		m_iapStore.TopStoreItem = GoldItem(gold.transform, "Top");
		m_iapStore.StoreItems = new List<IAPPurchaseObjectController>
		{
			GoldItem(gold.transform, "Item1"), GoldItem(gold.transform, "Item2"), GoldItem(gold.transform, "Item3"),
		};
		m_iapStore.RegularBanner = Label(gold.transform, "Banner", "Gold").gameObject;
		m_iapStore.SalesBanner = Node(gold.transform, "Sale", false);
		m_iapStore.SalesTitle = Label(m_iapStore.SalesBanner.transform, "Title");

		var boosts = Node(s, "Boosts");
		boostTab.onValueChanged.AddPersistentListener(boosts.SetActive);
		boostTab.isOn = true;
		var store = boosts.AddComponent<BoostStoreController>();
		store.IAPStoreToggle = goldTab;
		m_boostList = boosts.AddComponent<DCListController>();
		store.BoostItems = new List<BoostShopItem>
		{
			BoostItem(boosts.transform, "Multiplier3x", BoostShopItem.ItemType.CoinCloner),
			BoostItem(boosts.transform, "InvestorClaim", BoostShopItem.ItemType.MultiMutants),
			BoostItem(boosts.transform, "TimeWarp7", BoostShopItem.ItemType.DaySkip),
		};
		store.BoosterBoosterContainer = Node(boosts.transform, "Booster");
		store.BoostItems.Add(BoostItem(store.BoosterBoosterContainer.transform, "Wheel4x", BoostShopItem.ItemType.BoosterBooster));
		store.CoinClonerDescriptionText = store.BoostItems[0].DescriptionLabel;
		var purchaseEffect = Label(m_prefabs, "BoostPurchaseEffect", "Bought!").gameObject;
		store.BoostItems.ForEach(item => item.PurchaseEffectTemplate = purchaseEffect);

		var close = Btn(s, "Close", m_iapStore.OnCloseClicked);
		close.gameObject.AddComponent<BackButtonController>();
		m_storeClose = close;
	}

	Button m_storeClose;

	static IAPPurchaseObjectController GoldItem(Transform parent, string name)
	{
		var item = Add<IAPPurchaseObjectController>(parent, name);
		item.AmountText = Label(item.transform, "Amount");
		item.PriceText = Label(item.transform, "Price");
		item.Icon = Add<Image>(item.transform, "Icon");
		item.HotDealBadge = Label(item.transform, "Hot", "Hot deal!").gameObject;
		Btn(item.transform, "Buy", item.OnBuyClicked);
		return item;
	}

	static BoostShopItem BoostItem(Transform parent, string name, BoostShopItem.ItemType type)
	{
		var item = Add<BoostShopItem>(parent, name);
		item.Name = name;
		item.Type = type;
		ListCell(item);
		Btn(item.transform, "Buy", item.Purchase);
		return item;
	}

	/// <summary>The labels of a list cell; its Buy button buys the row.</summary>
	static void ListCell(DCListObjectController cell)
	{
		cell.NameLabel = Label(cell.transform, "Name");
		cell.DescriptionLabel = Label(cell.transform, "Info");
		cell.CostLabels = new[] { Label(cell.transform, "Cost") };
		cell.Icon = Add<Image>(cell.transform, "Icon");
	}

	static DCListController CellList<T>(Transform parent, string name, int cells) where T : DCListObjectController
	{
		var list = Add<DCListController>(parent, name);
		for (int i = 0; i < cells; i++)
		{
			var cell = Add<T>(list.transform, "Cell" + i);
			ListCell(cell);
			cell.PurchaseButton = Btn(cell.transform, "Buy", cell.OnPurchaseCell);
		}
		return list;
	}

	void BuildUpgrades(Popup popup)
	{
		m_upgradeList = CellList<DCListObjectController>(popup.transform, "List", 15);
		Btn(popup.transform, "BuyAll", () => UpgradesManager.Instance.PurchaseAllAvailableUpgrades());
		m_upgradesClose = Btn(popup.transform, "Close");
		m_upgradesClose.gameObject.AddComponent<BackButtonController>();
	}

	Button m_upgradesClose;

	void BuildSettings(Popup popup)
	{
		Transform s = popup.transform;
		var about = popup.gameObject.AddComponent<AboutController>();
		about.SessionEarnings = Label(s, "Session");
		about.LifetimeEarnings = Label(s, "Lifetime");
		about.TotalInvestors = Label(s, "Mutants");
		about.TotalResets = Label(s, "Doomsdays");
		Add<PCubedIDDisplay>(s, "Id").TextFormat = "ID: {0}";
		Add<Toggle>(s, "Sound").gameObject.AddComponent<AudioToggle>().Audio = AudioToggle.AudioSelection.Sound;
		Add<Toggle>(s, "Music").gameObject.AddComponent<AudioToggle>().Audio = AudioToggle.AudioSelection.Music;
		Btn(s, "Rate", about.OnRateClicked);
		Btn(s, "Support", about.OnSupportClicked);
		Btn(s, "MoreGames", about.OnMoreGamesClicked);
		Btn(s, "Achievements", about.OnGooglePlayClicked);
		Btn(s, "SavedGames", about.OnGooglePlaySavedGamesClicked);
		Btn(s, "GameCenter", about.OnGameCenterClicked);
		Btn(s, "Reset", about.OnResetClicked);
		var debug = Node(m_gameRoot, "Debug", false);
		debug.AddComponent<TIRPCubedDemo>();
		Add<Toggle>(s, "Debug").onValueChanged.AddPersistentListener(debug.SetActive);
		m_settingsClose = Btn(s, "Close", about.OnCloseClicked);
		m_settingsClose.gameObject.AddComponent<BackButtonController>();
	}

	Button m_settingsClose;
}
