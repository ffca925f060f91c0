/*
 * Describes one tutorial as an asset: its text parts, its prerequisites, how it ends and which
 * screens it unlocks, together with runtime progress flags. The manager calls StartTutorial, and
 * each button click advances CurrentPart. After the last part, ViewAllText stops at once. Custom
 * closes the popup and tells the manager it is waiting, leaving the stop to other code. Only
 * Complete is saved, keyed by ObjectID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelriLor.Core;
using UnityEngine;

[AssetCreator]
public class Tutorial : ScriptableObject, ISerializationCallbackReceiver
{
	public enum TutorialType
	{
		CauseDoomsday,
		DoomsdayIntro,
		FirstRoom,
		UpgradeRoom1,
		UpgradeRoom2,
		UnlockPressureGauge,
		UsePressureGauge,
		EnableNotifications,
		UnlockUpgrades,
		Presents1,
		Presents2,
		UnlockDoomsday,
		UseDoomsday,
		UnlockShop,
		UnlockEnvironment,
		Sale,
		NotEnoughHumans,
		MultiBuyButton,
		ShowRateGame,
		DismissRateGame,
		UnlockSpace,
		GoToSpace,
		SpaceRoomie,
		SpaceFacebook,
	}

	public enum CompletionType
	{
		ViewAllText,
		Custom,
	}

	public enum ExpressionType
	{
		Normal,
		Manic,
		Deadpan,
	}

	[Serializable]
	public class TutorialPart
	{
		public string TextKey;
		public float AnimationDelay;
		public ExpressionType FacialExpression;
	}

	public string ObjectID;
	public TutorialType Type;
	public List<Tutorial> PreRequisites;
	public List<TutorialPart> Parts;
	public CompletionType CompletionTrigger;
	public TutorialManager.Unlockable[] Unlockables;

	public bool Complete { get; private set; }

	public bool InProgress { get; private set; }

	public TutorialManager Manager { get; private set; }

	public int CurrentPart { get; private set; }

	public void OnBeforeSerialize()
	{ }

	public void OnAfterDeserialize()
	{
		// Clears progress held on the in-memory asset whenever Unity deserializes it, so a fresh
		// load starts idle.
		InProgress = false;
		Complete = false;
	}

	public void ToDictionary(Dictionary<string, object> data)
	{
		var myData = new Dictionary<string, object>();
		myData.Add("Complete", Complete);
		// Dictionary.Add throws if two tutorials share an ObjectID.
		data.Add(ObjectID, myData);
	}

	public void FromDictionary(Dictionary<string, object> data)
	{
		object temp = null;
		if (data.TryGetValue("Complete", out temp))
		{
			Complete = Convert.ToBoolean(temp);
		}
	}

	public void StartTutorial(TutorialManager manager)
	{
		Manager = manager;
		CurrentPart = 0;
		InProgress = true;
		Complete = false;

		// Parts needs at least one entry, because an empty list throws here.
		Manager.ShowUI(Parts [CurrentPart], null);
	}

	public void OnTutorialButtonClicked()
	{
		CurrentPart++;
		if (CurrentPart >= Parts.Count)
		{
			switch (CompletionTrigger)
			{
			case CompletionType.ViewAllText:
				{
					StopTutorial();
				}
				break;
			case CompletionType.Custom:
				{
					// A null part closes the popup, and the popup controller runs this callback
					// when its exit animation ends.
					Manager.ShowUI(null, () => {
						Manager.OnTutorialWait();
					});
				}
				break;
			}
		}
		else
		{
			Manager.ShowUI(Parts [CurrentPart], null);
		}
	}

	public void StopTutorial()
	{
		Complete = true;
		InProgress = false;

		// Closing the UI and unlocking come before OnTutorialStopped, which clears the manager's
		// CurrentTutorial and saves.
		Manager.ShowUI(null, null);

		if (Unlockables != null)
		{
			for (var i = 0; i < Unlockables.Length; i++)
			{
				Manager.Unlock(Unlockables [i]);
			}
		}

		Manager.OnTutorialStopped();
	}

	/// <summary>
	/// Marks the tutorial done and grants its unlockables without touching the UI, raising events
	/// or changing CurrentTutorial. The manager's load path uses this.
	/// </summary>
	public void ForceComplete(TutorialManager manager)
	{
		Complete = true;
		InProgress = false;

		if (Unlockables != null)
		{
			for (var i = 0; i < Unlockables.Length; i++)
			{
				manager.Unlock(Unlockables [i]);
			}
		}
	}

	public bool ArePrerequisitesComplete(TutorialManager manager)
	{
		// Each prerequisite is checked by type through the manager, not through the asset's own
		// flags. A null list throws.
		for (int i = 0; i < PreRequisites.Count; ++i)
		{
			var prerequisite = PreRequisites [i];
			if (!manager.IsComplete(prerequisite.Type))
			{
				return false;
			}
		}
		return true;
	}

	public void DebugComplete()
	{
	}

}
