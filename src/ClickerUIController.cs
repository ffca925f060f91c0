using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The HUD root. Its CanvasGroup takes input away while any caller holds a BlockInput (calls
/// pair with UnblockInput); it shows the cash, shows the HUD buttons the tutorials have
/// unlocked, opens the HUD popups, and sends the device Back key to the top back button.
/// </summary>
[RequireComponent(typeof(CanvasGroup))]
public class ClickerUIController : MonoBehaviour
{
	[Serializable]
	public class UnlockableButton
	{
		public TutorialManager.Unlockable Unlockable;
		public GameObject Button;
	}

	public Text CashText;
	[Tooltip("How fast the cash total catches up with what super-speed rooms have earned")]
	public float CashLerpSpeed = 8f;

	public BuyMultiplierButton buyMultiplierButton;
	public WelcomeBackController WelcomeBackObject;

	[Tooltip("The HUD popup launchers; index 1 is the boost wheel")]
	public List<PopupLauncher> Buttons;
	public UnlockableButton[] UnlockableButtons;
	public PopupLauncher StoreLauncher;
	public PopupLauncher DoomsdayLauncher;

	public GameObject ScreenMask;
	public MainScreenAnimation MainScreenAnimation;

	public bool HasSeenStats { get; set; }

	private CanvasGroup m_inputGroup;
	private int m_blockCount;
	private readonly List<BackButtonController> m_backButtons = new List<BackButtonController>();

	void Awake()
	{
		m_inputGroup = GetComponent<CanvasGroup>();
	}

	void Start()
	{
		TutorialManager.Instance.OnTutorialEnded += OnTutorialEnded;
		RefreshButtons();
	}

	void Update()
	{
		// Cash earned by super-speed rooms goes to the lerp total only; the total follows it here.
		ClickerGameController game = ClickerGameController.Instance;
		if (game.CurrentCashTotal < game.CurrentCashLerpTotal)
		{
			double gap = game.CurrentCashLerpTotal - game.CurrentCashTotal;
			game.CurrentCashTotal += gap * Mathf.Clamp01(Time.deltaTime * CashLerpSpeed);
		}

		if (CashText != null)
		{
			CashText.text = game.CurrentCashTotalString;
		}

		if (Input.GetKeyDown(KeyCode.Escape) && m_blockCount == 0)
		{
			BackButtonController top = null;
			foreach (BackButtonController button in m_backButtons)
			{
				if (top == null || button.Priority >= top.Priority)
				{
					top = button;
				}
			}
			if (top != null)
			{
				top.OnBackButtonPressed();
			}
		}
	}

	private void OnTutorialEnded(Tutorial tutorial)
	{
		RefreshButtons();
	}

	public void RefreshButtons()
	{
		TutorialManager tutorials = TutorialManager.Instance;
		foreach (UnlockableButton button in UnlockableButtons)
		{
			button.Button.SetActive(tutorials.IsUnlocked(button.Unlockable));
		}
	}

	public void ShowWelcomeBack()
	{
		WelcomeBackObject.Show();
	}

	public void Reset()
	{
		if (buyMultiplierButton != null)
		{
			buyMultiplierButton.ResetState();
		}
	}

	public void BlockInput()
	{
		m_blockCount++;
		m_inputGroup.interactable = false;
	}

	public void UnblockInput()
	{
		if (m_blockCount > 0)
		{
			m_blockCount--;
		}
		m_inputGroup.interactable = m_blockCount == 0;
	}

	public void OpenIAPStore()
	{
		OpenLauncher(StoreLauncher);
		ShopManager.Instance.iapController.SwitchToIAPStore();
	}

	public void OpenBoostsStore()
	{
		OpenLauncher(StoreLauncher);
		ShopManager.Instance.iapController.SwitchToBoostsStore();
	}

	public void OpenDoomsdayPopup()
	{
		OpenLauncher(DoomsdayLauncher);
	}

	/// <summary>
	/// Ticks the launcher's HUD toggle without its own listeners, so the toggle shows the
	/// popup as open, then opens the popup.
	/// </summary>
	private void OpenLauncher(PopupLauncher launcher)
	{
		if (launcher.Button != null)
		{
			launcher.Button.SetIsOnStateSilently(true);
		}
		launcher.OpenPopup();
	}

	public void AddBackButton(BackButtonController button)
	{
		if (!m_backButtons.Contains(button))
		{
			m_backButtons.Add(button);
		}
	}

	public void RemoveBackButton(BackButtonController button)
	{
		m_backButtons.Remove(button);
	}
}
