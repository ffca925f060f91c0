using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static SceneKit;
using U = TutorialManager.Unlockable;

/// <summary>
/// The HUD: cash, gold, the boost badge, the buy multiplier, the popup launchers (HUD toggles
/// in one group, so opening one closes the others) with their ready glows, home, the friend
/// tanks and the screen mask.
/// </summary>
public sealed partial class MainScene
{
	Transform m_gameRoot;
	Transform m_hudRoot;

	void BuildHud(Transform hud)
	{
		m_hudRoot = hud;
		m_ui.ScreenMask = Add<Image>(m_gameRoot, "Mask").gameObject;

		m_ui.CashText = Label(hud, "Cash");
		var gold = Add<GoldDisplay>(hud, "Gold");
		gold.GoldText = Label(gold.transform, "Amount");
		var flash = gold.gameObject.AddComponent<GoldEffect>();
		gold.GetComponent<Animation>().clip = AnimClip("gold_flash", 0.5f);
		flash.ParticleObjects = new[] { Node(gold.transform, "Sparkle", false) };
		Btn(gold.transform, "More", gold.gameObject.AddComponent<GoToIAPStore>().OnButtonClicked);

		var cloner = Label(hud, "Cloner");
		cloner.gameObject.AddComponent<MultiplierBoostIcon>().Format = "x{0:N0}";
		cloner.gameObject.AddComponent<Animation>().clip = AnimClip("cloner_pop", 0.5f);

		var multi = Add<BuyMultiplierButton>(hud, "Multi");
		multi.multibuyButton = multi.gameObject.AddComponent<DCButton>();
		multi.multibuyButton.onClick.AddPersistentListener(multi.OnClick);
		multi.MultiplierLabel = Label(multi.transform, "Label");
		m_ui.buyMultiplierButton = multi;

		var tip = Add<LoadingText>(hud, "Tip");
		tip.Text = tip.GetComponent<Text>();
		tip.MaxElapsedTime = 8f;

		var group = hud.gameObject.AddComponent<ToggleGroup>();
		group.allowSwitchOff = true;
		PopupLauncher Launcher<L>(string name, string popup, Button close) where L : PopupLauncher
		{
			var toggle = Add<DCToggle>(hud, name);
			var launcher = toggle.gameObject.AddComponent<L>();
			launcher.PopupName = popup;
			launcher.Button = toggle;
			toggle.onValueChanged.AddPersistentListener(launcher.ShowPopup);
			var sound = toggle.gameObject.AddComponent<ClickerButtonSound>();
			sound.sound = ClickerSound.selection;
			toggle.onValueChanged.AddPersistentListener(sound.PlaySoundWhenToggled);
			toggle.group = group;
			close.onClick.AddPersistentListener(() => toggle.isOn = false);
			return launcher;
		}
		var upgrades = Launcher<PopupLauncher>("Upgrades", "Upgrades", m_upgradesClose);
		var wheel = Launcher<AdBoostPopupLauncher>("Wheel", "Wheel", m_wheelClose);
		var mutants = Launcher<PopupLauncher>("Mutants", "Investors", m_doomsdayClose);
		var store = Launcher<PopupLauncher>("Store", "Store", m_storeClose);
		var settings = Launcher<PopupLauncher>("Settings", "Settings", m_settingsClose);
		m_ui.Buttons = new List<PopupLauncher> { upgrades, wheel, mutants, store, settings };
		m_ui.StoreLauncher = store;
		// The new player's doomsday opens while the HUD button is still locked: through a launcher of its own.
		m_ui.DoomsdayLauncher = m_popups.gameObject.AddComponent<PopupLauncher>();
		m_ui.DoomsdayLauncher.PopupName = "Investors";
		m_investorClaim.onClick.AddPersistentListener(() => InvestorManager.Instance.OnSellShares());

		upgrades.gameObject.AddComponent<HUDButtonReadyState>().ReadyType = HUDButtonReadyState.ReadyTypes.RoomUpgrades;
		wheel.gameObject.AddComponent<HUDButtonReadyState>().ReadyType = HUDButtonReadyState.ReadyTypes.AdBoost;
		wheel.gameObject.AddComponent<MultiplierButtonCTA>();
		mutants.gameObject.AddComponent<HUDButtonReadyState>().ReadyType = HUDButtonReadyState.ReadyTypes.Mutants;
		store.gameObject.AddComponent<HUDButtonReadyState>().ReadyType = HUDButtonReadyState.ReadyTypes.GoldBoosts;
		var banner = store.gameObject.AddComponent<ShopButtonBanner>();
		banner.Banner = Node(store.transform, "Sale", false);
		banner.Title = Label(banner.Banner.transform, "Title");

		var boost = Add<AdBoostMultiplier>(hud, "Boost");
		boost.CurrentMultiplierContainer = Node(boost.transform, "Active", false);
		boost.CurrentMultiplierText = Label(boost.CurrentMultiplierContainer.transform, "Multiplier");
		boost.RemainingTimeContainer = Node(boost.transform, "Time", false);
		boost.RemainingTimeText = Label(boost.RemainingTimeContainer.transform, "Left");
		boost.InactiveMultiplierContainer = Node(boost.transform, "Inactive");
		boost.IviContainer = Node(boost.transform, "Drone", false);
		boost.IviCurrentMultiplierText = Label(boost.IviContainer.transform, "Multiplier");
		boost.NormalAdToggle = (DCToggle)wheel.Button;
		boost.AdBoostController = m_wheel;

		var home = Add<HomeButton>(hud, "Home");
		home.gameObject.AddComponent<Button>().onClick.AddPersistentListener(home.OnHomePressed);

		var tanks = Add<TanksController>(hud, "Tanks");
		tanks.Tanks = new TanksController.Tank[5];
		for (int i = 0; i < tanks.Tanks.Length; i++)
		{
			var root = Node(tanks.transform, "Tank" + i, false);
			string id = i.ToString();
			Btn(root.transform, "Tap", () => FriendCapsuleManager.Instance.OnTankClicked(id));
			tanks.Tanks[i] = new TanksController.Tank
			{
				Root = root,
				Fill = Add<Image>(root.transform, "Fill"),
				FullState = Label(root.transform, "Full", "Full!").gameObject,
				Timer = Label(root.transform, "Timer"),
			};
		}

		m_ui.UnlockableButtons = new[]
		{
			Unlock(U.PressureGaugeScreen, wheel.gameObject), Unlock(U.UpgradesScreen, upgrades.gameObject),
			Unlock(U.DoomsdayScreen, mutants.gameObject), Unlock(U.ShopScreen, store.gameObject),
			Unlock(U.MultiBuyButton, multi.gameObject),
		};
	}

	static ClickerUIController.UnlockableButton Unlock(U unlockable, GameObject button)
	{
		return new ClickerUIController.UnlockableButton { Unlockable = unlockable, Button = button };
	}
}
