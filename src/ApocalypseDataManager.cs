/*
 * Keeps a pool of apocalypse definitions split between a loaded list and an unloaded list, sized
 * by MaxNumLoadedApocalypses. Awake puts every template in the unloaded list, and OnProfileLoaded
 * then fills the loaded list and loads each entry. While the DoomsdayIntro tutorial is unfinished,
 * the NUF entry goes in first. The GetNext and GetNUF methods hand out an entry and mark it InUse.
 * OnApocalypseComplete marks it UsedAwaitingUnload and starts an async load of a replacement; that
 * load's callback evicts one used entry and frees unused assets. Both lists and each entry's
 * CurrentState are the shared state these steps keep in step.
 */
using MelriLor.Core;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ApocalypseDataManager : MonoBehaviour
{
	[Serializable]
	public class ApocalypseData
	{
		/// <summary>
		/// Position in ApocalypseTemplates, set in Awake; GetNextApocalypse(int) looks entries up
		/// by that same position.
		/// </summary>
		public int Index { get; set; }

		public string Name;
		public ResourcesObject Template;
		public ResourcesObject ShareData;
		/// <summary>
		/// GetAvailableApocalypses offers this entry only once LifeTimeResets is at least this
		/// value; e.g. a value of 3 needs three lifetime resets.
		/// </summary>
		public int MinNumResetsRequired;

		/// <summary>
		/// Lifecycle marker: Unused when loaded and free, InUse while playing, UsedAwaitingUnload
		/// after completion until LoadNextApocalypse evicts it. It starts as Unused, the enum's
		/// first value.
		/// </summary>
		public LoadedState CurrentState { get; set; }

		public GameObject LoadedTemplate { get; private set; }

		public SocialShareData LoadedShareData { get; private set; }

		public void Load()
		{
			LoadedTemplate = Template.LoadAs<GameObject>();
			LoadedShareData = ShareData.LoadAs<SocialShareData>();
		}

		/// <summary>
		/// Loads the template and then the share data, one after the other, and only then reports
		/// this entry, so the callback sees both loaded objects set.
		/// </summary>
		public IEnumerator LoadAsync(Action<ApocalypseData> onLoaded)
		{
			yield return Template.LoadAsync<GameObject>();
			LoadedTemplate = Template.GetLoadedObject<GameObject>();

			yield return ShareData.LoadAsync<SocialShareData>();
			LoadedShareData = ShareData.GetLoadedObject<SocialShareData>();

			if (onLoaded != null)
			{
				onLoaded(this);
			}
		}

		/// <summary>
		/// Releases a resource only when its loaded reference is set, so a second call or a call on
		/// a never-loaded entry does not unload again.
		/// </summary>
		public void Unload()
		{
			if (LoadedTemplate != null)
			{
				LoadedTemplate = null;
				Template.Unload();
			}

			if (LoadedShareData != null)
			{
				LoadedShareData = null;
				ShareData.Unload();
			}
		}

		public enum LoadedState
		{
			Unused,
			InUse,
			UsedAwaitingUnload
		}
	}

	/// <summary>
	/// Filled on first access to Instance by a scene search, which is repeated on later accesses
	/// while none is found.
	/// </summary>
	static ApocalypseDataManager m_instance;

	public static ApocalypseDataManager Instance
	{
		get
		{
			if (m_instance == null)
			{
				m_instance = FindObjectOfType<ApocalypseDataManager>();
			}

			return m_instance;
		}
	}

	/// <summary>
	/// Order matters here: eviction scans from the front and takes the first matching entry.
	/// </summary>
	public List<ApocalypseData> LoadedDoomsdays { get; private set; }
	public List<ApocalypseData> UnloadedDoomsdays { get; private set; }

	[Tooltip("The specific apocalypse to play for the NUF")]
	public string NUFApocalypseName;

	[Tooltip("A list of apocalypses that will randomly play during the sequence")]
	public ApocalypseData[] ApocalypseTemplates;

	[Tooltip("How many apocalypses are loaded in memory")]
	public int MaxNumLoadedApocalypses;

	/// <summary>
	/// Must run before OnProfileLoaded or any GetNext call, since those use both lists created
	/// here.
	/// </summary>
	private void Awake()
	{
		LoadedDoomsdays = new List<ApocalypseData>();
		UnloadedDoomsdays = new List<ApocalypseData>();

		for (int i = 0; i < ApocalypseTemplates.Length; ++i)
		{
			ApocalypseTemplates[i].Index = i;
			UnloadedDoomsdays.Add(ApocalypseTemplates[i]);
		}
	}

	/// <summary>
	/// Does nothing once at capacity. E.g. with a cap of 3, an unfinished intro tutorial and five
	/// eligible entries, the NUF entry goes in first, then two eligible entries from the shuffled
	/// list, then all three load synchronously.
	/// </summary>
	public void OnProfileLoaded()
	{
		if (LoadedDoomsdays.Count < MaxNumLoadedApocalypses)
		{
			if (!TutorialManager.Instance.IsComplete(Tutorial.TutorialType.DoomsdayIntro))
			{
				var nufApocalypse = UnloadedDoomsdays.Find(d => d.Name == NUFApocalypseName);
				UnloadedDoomsdays.Remove(nufApocalypse);
				LoadedDoomsdays.Add(nufApocalypse);
			}

			var availableApocalypses = GetAvailableApocalypses();
			availableApocalypses.Shuffle();

			int numLoaded = 0;

			// Stops at the cap or when eligible entries run out, so fewer than the cap load if few
			// entries meet their reset requirement.
			while (LoadedDoomsdays.Count < MaxNumLoadedApocalypses && availableApocalypses.Count > 0)
			{
				var newApocalypse = availableApocalypses.RemoveLast();
				LoadedDoomsdays.Add(newApocalypse);
				++numLoaded;
			}

			UnloadedDoomsdays.RemoveRange(LoadedDoomsdays);

			// Covers every entry in the list, not only the ones added by this call.
			for (int i = 0; i < LoadedDoomsdays.Count; ++i)
			{
				LoadedDoomsdays[i].Load();
			}
		}
	}

	/// <summary>
	/// Filters the unloaded list by reset count into a new list, so callers can shuffle or take
	/// from it without changing UnloadedDoomsdays.
	/// </summary>
	private List<ApocalypseData> GetAvailableApocalypses()
	{
		var available = new List<ApocalypseData>();

		int numResets = ClickerGameController.Instance.LifeTimeResets;

		for (int i = 0; i < UnloadedDoomsdays.Count; ++i)
		{
			var doomsday = UnloadedDoomsdays[i];
			if (numResets >= doomsday.MinNumResetsRequired)
			{
				available.Add(doomsday);
			}
		}

		return available;
	}

	/// <summary>
	/// Loads the template at this position synchronously and moves it to the end of the loaded
	/// list. If that pushes the count over the cap, the first Unused entry from the front is
	/// unloaded and returned to the unloaded list. InUse and UsedAwaitingUnload entries are kept,
	/// so the list can stay over the cap.
	/// </summary>
	public ApocalypseData GetNextApocalypse(int index)
	{
		var doomsday = ApocalypseTemplates[index];

		doomsday.CurrentState = ApocalypseData.LoadedState.InUse;
		doomsday.Load();

		// Removing first keeps the entry from appearing twice and places it last, away from the
		// front where the eviction scan starts.
		if (LoadedDoomsdays.Contains(doomsday))
		{
			LoadedDoomsdays.Remove(doomsday);
		}

		LoadedDoomsdays.Add(doomsday);

		if (LoadedDoomsdays.Count > MaxNumLoadedApocalypses)
		{
			for (int i = 0; i < LoadedDoomsdays.Count; ++i)
			{
				var toUnload = LoadedDoomsdays[i];

				if (toUnload.CurrentState == ApocalypseData.LoadedState.Unused)
				{
					toUnload.Unload();
					UnloadedDoomsdays.Add(toUnload);
					LoadedDoomsdays.RemoveAt(i);
					break;
				}
			}
		}

		return doomsday;
	}

	/// <summary>
	/// Prefers a random Unused loaded entry; only when none is free does it reuse one that was
	/// already played and is awaiting unload.
	/// </summary>
	public ApocalypseData GetNextApocalypse()
	{
		var available = LoadedDoomsdays.FindAll(d => d.CurrentState == ApocalypseData.LoadedState.Unused);

		if (available.Count > 0)
		{
			var doomsday = available.GetRandom();
			doomsday.CurrentState = ApocalypseData.LoadedState.InUse;
			return doomsday;
		}

		// all of our loaded doomsdays have currently been played.  reuse one

		var old = LoadedDoomsdays.Find(d => d.CurrentState == ApocalypseData.LoadedState.UsedAwaitingUnload);
		old.CurrentState = ApocalypseData.LoadedState.InUse;
		return old;
	}

	/// <summary>
	/// Depends on OnProfileLoaded having put the NUF entry in the loaded list.
	/// </summary>
	public ApocalypseData GetNUFApocalypse()
	{
		var doomsday = LoadedDoomsdays.Find(d => d.Name == NUFApocalypseName);
		doomsday.CurrentState = ApocalypseData.LoadedState.InUse;
		return doomsday;
	}

	/// <summary>
	/// Completes only the first InUse entry found; any other InUse entries keep that state.
	/// </summary>
	public void OnApocalypseComplete()
	{
		var doomsday = LoadedDoomsdays.Find(d => d.CurrentState == ApocalypseData.LoadedState.InUse);

		if (doomsday != null)
		{
			doomsday.CurrentState = ApocalypseData.LoadedState.UsedAwaitingUnload;

			LoadNextApocalypse();
		}
	}

	/// <summary>
	/// Picks one eligible unloaded entry and loads it asynchronously. On arrival it becomes Unused
	/// and moves into the loaded list. The first UsedAwaitingUnload entry, such as the one
	/// OnApocalypseComplete just marked, is then reset, unloaded and sent back to the unloaded
	/// pool, so the loaded count stays the same.
	/// </summary>
	private void LoadNextApocalypse()
	{
		var available = GetAvailableApocalypses();

		if (available.Count > 0)
		{
			// randomise the remaining available ones, so we don't cycle through them in a predictable order
			available.Shuffle();

			// get the first on the list, which will be a random one
			var toLoad = available[0];

			Log.Debug("Loading next apocalypse: " + toLoad.Name);

			// The list changes wait in this callback until both resources have finished loading.
			StartCoroutine(toLoad.LoadAsync(d =>
			{
				d.CurrentState = ApocalypseData.LoadedState.Unused;

				LoadedDoomsdays.Add(d);
				UnloadedDoomsdays.Remove(d);

				// unload an old one if we've got too many loaded

				for (int i = 0; i < LoadedDoomsdays.Count; ++i)
				{
					var doomsday = LoadedDoomsdays[i];

					if (doomsday.CurrentState == ApocalypseData.LoadedState.UsedAwaitingUnload)
					{
						// Resetting to Unused lets the entry be handed out as fresh when it is
						// loaded again later.
						doomsday.CurrentState = ApocalypseData.LoadedState.Unused;
						doomsday.Unload();
						UnloadedDoomsdays.Add(doomsday);
						LoadedDoomsdays.RemoveAt(i);
						break;
					}
				}

				// Asks Unity to release unreferenced assets after Unload has dropped this entry's
				// references.
				StartCoroutine(UnloadUnusedssets());
			}));
		}
	}

	IEnumerator UnloadUnusedssets()
	{
		yield return Resources.UnloadUnusedAssets();
	}
}
