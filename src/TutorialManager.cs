/*
 * Tracks which tutorials and unlockable screens are done, and decides when a tutorial starts.
 * Every frame, Update checks progress thresholds and calls StartTutorial. That call refuses while
 * another tutorial is current or the popup is showing; otherwise it launches the first matching
 * tutorial that is idle, incomplete and has its prerequisites complete. A coroutine then waits for
 * the welcome-back state and the permissions popup to clear. The Tutorial asset drives its parts
 * through ShowUI and reports back through OnTutorialStopped and OnTutorialWait. Progress is saved
 * as per-tutorial states plus the unlockables list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MelriLor.Core;
using UnityEngine;

public class TutorialManager : MonoBehaviour
{
	public enum Unlockable
	{
		None,
		PressureGaugeScreen,
		UpgradesScreen,
		DoomsdayScreen,
		ShopScreen,
		PresentsWithCoins,
		PresentsWithShares,
		PresentsWithGold,
		Enviroments,
		MultiBuyButton,
	}

	public List<Tutorial> Tutorials;
	public ClickerUIController ClickerUIController;
	public TutorialPopupController Popup;

	public Action<Tutorial> OnTutorialStarted;
	public Action<Tutorial> OnTutorialWaiting;
	public Action<Tutorial> OnTutorialEnded;

	/// <summary>
	/// Kept free of duplicates by Unlock and by the set-based merge in FromDictionary.
	/// </summary>
	private List<Unlockable> m_unlockables = new List<Unlockable>();

	private static TutorialManager _instance;

	public Tutorial CurrentTutorial { get; private set; }

	public static TutorialManager Instance
	{
		get
		{
			if (_instance == null)
			{
				// The scene search runs only while the cache compares equal to null, which
				// includes after the cached object has been destroyed.
				_instance = FindObjectOfType(typeof(TutorialManager)) as TutorialManager;
			}
			return _instance;
		}
	}

	public bool WelcomeBack { get; set; }

	public void Setup(List<object> gameData)
	{
		DebugCheckConfigs();
	}

	public Dictionary<string, object> ToDictionary()
	{
		var data = new Dictionary<string, object>();
		if (Tutorials != null)
		{
			var tutorials = new Dictionary<string, object>();
			for (var i = 0; i < Tutorials.Count; i++)
			{
				Tutorials [i].ToDictionary(tutorials);
			}
			data.Add("Tutorials", tutorials);
			// Unlockables are written only when Tutorials is non-null.
			data.Add("Unlockables", m_unlockables);
		}
		return data;
	}

	public void FromDictionary(Dictionary<string, object> data)
	{
		object temp = null;
		if (data.TryGetValue("Tutorials", out temp))
		{
			var tutorials = temp as Dictionary<string, object>;
			if (tutorials != null)
			{
				foreach (var kvp in tutorials)
				{
					// Saved entries whose ObjectID matches no tutorial are ignored.
					var tut = Tutorials.Find(item => kvp.Key == item.ObjectID);
					if (tut != null)
					{
						tut.FromDictionary(kvp.Value as Dictionary<string, object>);
					}
				}
			}
		}

		if (data.TryGetValue("Unlockables", out temp))
		{
			var loadedUnlockables = temp as List<object>;
			// Loaded names are merged into the current set, so duplicates collapse and names that
			// do not parse are skipped.
			var newUnlockables = new HashSet<Unlockable>(m_unlockables);
			if (loadedUnlockables != null)
			{
				for (var i = 0; i < loadedUnlockables.Count; i++)
				{
					Unlockable unlockable;
					if (ClickerHelpers.TryParseEnum(loadedUnlockables [i].ToString(), out unlockable))
					{
						newUnlockables.Add(unlockable);
					}
				}
			}
			m_unlockables = new List<Unlockable>(newUnlockables);
		}

		//FTUE fix - if they have gold but not the Shop Unlockable, make sure the UnlockShop Tutorial is complete (it was added later so old saves wouldn't have it)
		if (!m_unlockables.Contains(Unlockable.ShopScreen) && ClickerGameController.Instance.CurrentGoldTotal > 0)
		{
			var tut = Tutorials.Find(t =>
				t.Type == Tutorial.TutorialType.UnlockShop);
			if (tut != null)
			{
				tut.ForceComplete(this);
			}
		}

		DebugCheckConfigs();
		ClickerUIController.RefreshButtons();
	}

	private void Update()
	{
		// These checks repeat every frame. StartTutorial ignores tutorials already running or
		// complete, so conditions that stay true do nothing more. At 300 lifetime upgrades, both
		// Presents1 and UnlockDoomsday qualify, but only Presents1 starts this frame because it
		// sets CurrentTutorial first.
		if (ClickerGameController.Instance.CurrentCashTotal >= 20)
		{
			StartTutorial(Tutorial.TutorialType.UpgradeRoom1);
		}
		if (!IsComplete(Tutorial.TutorialType.UpgradeRoom2)
		    && LevelUpObjectManager.Instance.GetObjectControllerWithLevel(1) != null)
		{
			StartTutorial(Tutorial.TutorialType.UpgradeRoom2);
		}
		if (LevelUpObjectManager.Instance.GamesUnlocked >= 3)
		{
			StartTutorial(Tutorial.TutorialType.UnlockPressureGauge);
		}
		if (ClickerGameController.Instance.CurrentCashTotal >= 300000)
		{
			StartTutorial(Tutorial.TutorialType.UnlockUpgrades);
		}

		int numUpgrades = ClickerGameController.Instance.LifeTimeUpgrades;
		if (numUpgrades >= 220)
		{
			StartTutorial(Tutorial.TutorialType.Presents1);
		}
		if (numUpgrades >= 280)
		{
			StartTutorial(Tutorial.TutorialType.UnlockDoomsday);
		}
		if (numUpgrades >= 320)
		{
			StartTutorial(Tutorial.TutorialType.MultiBuyButton);
		}
		if (numUpgrades >= 380)
		{
			StartTutorial(Tutorial.TutorialType.UnlockEnvironment);
		}

		if (ClickerGameController.Instance.LifeTimeUpgrades >= 450)
		{
			StartTutorial(Tutorial.TutorialType.UnlockSpace);
		}

		if (ClickerGameController.Instance.ConnectedToFacebook)
		{
			StartTutorial(Tutorial.TutorialType.SpaceFacebook);
		}
	}

	public bool IsUnlocked(Unlockable unlockable)
	{
		for (int i = 0; i < m_unlockables.Count; ++i)
		{
			if (m_unlockables [i] == unlockable)
			{
				return true;
			}
		}
		return false;
	}

	public void Unlock(Unlockable unlockable)
	{
		if (unlockable == Unlockable.None)
		{
			return;
		}

		if (!IsUnlocked(unlockable))
		{
			m_unlockables.Add(unlockable);
		}
	}

	public bool StartTutorial(Tutorial.TutorialType type)
	{
		DebugCheckConfigs();

		// A showing popup blocks a new start even when no tutorial is current.
		if (CurrentTutorial != null || Popup.gameObject.activeSelf)
		{
			return false;
		}

		for (var i = 0; i < Tutorials.Count; ++i)
		{
			var tut = Tutorials [i];
			if (tut.Type == type && !tut.InProgress && !tut.Complete && tut.ArePrerequisitesComplete(this))
			{
				// Started by name so that StopTutorial can stop it with StopCoroutine by name.
				StartCoroutine("StartTutorialDelayed", tut);
				return true;
			}
		}

		return false;
	}

	private IEnumerator StartTutorialDelayed(Tutorial tutorial)
	{
		// This runs synchronously inside StartCoroutine, before the first yield, so any later
		// StartTutorial call is refused while this one waits.
		CurrentTutorial = tutorial;

		yield return new WaitWhile(() =>
			WelcomeBack);

		yield return new WaitWhile(() =>
			PermissionsPopup.Instance.Popup.gameObject.activeSelf);

		tutorial.StartTutorial(this);

		// The funnel step is the 1-based type index: CauseDoomsday reports 1.
		ClickerAnalytics.Instance.ReportNUFFunnel((int)tutorial.Type + 1);

		if (tutorial.Type == Tutorial.TutorialType.Presents1)
		{
			FairieManager.Instance.CreatePresentForNUF();
			var scroll = CasinoManager.Instance.casinoControllers [0].PurchasedContainer.GetComponentInChildren<SproingyScrollRect>();
			if (scroll != null)
			{
				// A value of 1 scrolls the first casino controller's purchased list to the top.
				scroll.verticalNormalizedPosition = 1.0f;
			}
		}

		ClickerGameController.Instance.SaveableActions++;
		ClickerGameController.Instance.SaveData(false);

		if (OnTutorialStarted != null)
		{
			OnTutorialStarted(tutorial);
		}
	}

	public void OnTutorialButtonClicked()
	{
		if (CurrentTutorial != null)
		{
			CurrentTutorial.OnTutorialButtonClicked();
		}
	}

	public void ShowUI(Tutorial.TutorialPart tutorialPart, Action onComplete)
	{
		StartCoroutine(ShowUICoroutine(tutorialPart, onComplete));
	}

	private IEnumerator ShowUICoroutine(Tutorial.TutorialPart tutorialPart, Action onComplete)
	{
		// A zero delay opens the popup at once. Otherwise input is blocked for the delay.
		if (tutorialPart != null && tutorialPart.AnimationDelay != 0)
		{
			ClickerGameController.Instance._clickerUIController.BlockInput();
			yield return new WaitForSeconds(tutorialPart.AnimationDelay);
			ClickerGameController.Instance._clickerUIController.UnblockInput();
		}
		Popup.ShowUI(tutorialPart, onComplete);
	}

	public void StopTutorial(Tutorial.TutorialType type)
	{
		// The InProgress check means a tutorial still waiting inside StartTutorialDelayed is not
		// stopped by this call.
		if (CurrentTutorial != null && CurrentTutorial.Type == type && CurrentTutorial.InProgress)
		{
			CurrentTutorial.StopTutorial();
			StopCoroutine("StartTutorialDelayed");
		}
	}

	public void OnTutorialStopped()
	{
		Tutorial oldTutorial = CurrentTutorial;
		// Cleared before the event is raised, so handlers see no current tutorial and
		// StartTutorial can accept a new one.
		CurrentTutorial = null;
		if (oldTutorial.Type == Tutorial.TutorialType.EnableNotifications)
		{
			TIRPCubedManager.Instance.RegisterForPushNotifications();
		}

		if (OnTutorialEnded != null)
		{
			OnTutorialEnded(oldTutorial);
		}

		ClickerGameController.Instance.SaveableActions++;
		ClickerGameController.Instance.SaveData(false);
	}

	public void OnTutorialWait()
	{
		if (CurrentTutorial != null)
		{
			if (OnTutorialWaiting != null)
			{
				OnTutorialWaiting(CurrentTutorial);
			}
		}
	}

	public bool IsComplete(Tutorial.TutorialType type)
	{
		// The first tutorial of that type decides the result, and an unknown type returns false.
		for (var i = 0; i < Tutorials.Count; ++i)
		{
			if (Tutorials [i].Type == type)
			{
				return Tutorials [i].Complete;
			}
		}
		return false;
	}

	public bool IsInProgress(Tutorial.TutorialType type)
	{
		// Returns true for the current tutorial even while it still waits in StartTutorialDelayed,
		// before its InProgress is set.
		if (CurrentTutorial != null && CurrentTutorial.Type == type)
		{
			return true;
		}
		for (var i = 0; i < Tutorials.Count; ++i)
		{
			if (Tutorials [i].Type == type)
			{
				return Tutorials [i].InProgress;
			}
		}
		return false;
	}

	#region DebugMethods

	private void DebugCheckConfigs()
	{
	}

	public void SkipTutorial()
	{
		for (var i = 0; i < Tutorials.Count; i++)
		{
			Tutorials [i].DebugComplete();
		}
		m_unlockables.Clear();
		// Adds every enum value, including None, which Unlock itself never stores.
		var values = Enum.GetValues(typeof(Unlockable));
		foreach (var value in values)
		{
			m_unlockables.Add((Unlockable)value);
		}
		ClickerGameController.Instance._clickerUIController.RefreshButtons();
	}

	public void DebugUnlockAll()
	{
		m_unlockables.Clear();
		var values = Enum.GetValues(typeof(Unlockable));
		foreach (var value in values)
		{   	
			m_unlockables.Add((Unlockable)value);
		}
		ClickerGameController.Instance._clickerUIController.RefreshButtons();
	}

	#endregion DebugMethods
}
