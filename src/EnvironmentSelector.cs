/*
 * Builds a sector's environment visuals from per-sector templates: one background, a foreground at
 * each foreground locator, and a per-room overlay prefab that keeps only this sector's variant.
 * Initialise runs from Start or can be called directly. It clears earlier overlays, works out the
 * sector index, spawns overlays and replaces the old layers, so calling it again rebuilds rather
 * than duplicates. OnDestroy, also reachable through Destroy, removes everything it spawned.
 */
using System;
using UnityEngine;

public class EnvironmentSelector : MonoBehaviour
{
	[Serializable]
	public class EnvironmentLayers
	{
		public GameObject Background;
		public GameObject Foreground;
	}

	public EnvironmentLayers[] Templates;
	public Sector RootNode;
	public Transform BackgroundLocator;
	public Transform[] ForegroundLocators;

	/// <summary>
	/// Indexed by room position; a null slot means that room gets no overlay.
	/// </summary>
	public GameObject[] OverlayTemplates = new GameObject[10];

	public GameObject Background { get; private set; }
	public GameObject[] Foregrounds { get; private set; }

	public System.Collections.Generic.List<EnvironmentOverlay> Overlays { get; private set; }

	bool Initialised { get; set; }

	void Awake()
	{
		Overlays = new System.Collections.Generic.List<EnvironmentOverlay>();
	}

	void Start()
	{
		Initialise();
	}

	void OnDestroy()
	{
		ClickerHelpers.DestroyObject(Background);

		if (Foregrounds != null)
		{
			for (int i = 0; i < Foregrounds.Length; ++i)
			{
				ClickerHelpers.DestroyObject(Foregrounds[i]);
			}
		}

		for (int i = 0; i < Overlays.Count; ++i)
		{
			if (Overlays[i] != null)
			{
				ClickerHelpers.DestroyObject(Overlays[i].gameObject);
			}
		}

		Overlays.Clear();
	}

	public void Initialise()
	{
		if (Templates != null && Templates.Length > 0)
		{
			// Template 0 is used when no RootNode is set.
			int index = 0;

			if (RootNode != null)
			{
				// if we're running in the editor we need to get the index based on the siblings because the app hasn't been initialised
				if (Application.isPlaying)
				{
					index = RootNode.SectorIndex;
				}
				else
				{
					index = RootNode.transform.GetSiblingIndex();
				}

				// Covers Initialise running before Awake has created the list.
				if (Overlays == null)
				{
					Overlays = new System.Collections.Generic.List<EnvironmentOverlay>();
				}

				for (int i = 0; i < Overlays.Count; ++i)
				{
					if (Overlays[i] != null)
					{
						Destroy(Overlays[i].gameObject);
					}
				}

				Overlays.Clear();

				var rooms = RootNode.Builder.Rooms;
				// Bounded by both counts; e.g. 4 rooms and 10 templates give at most 4 overlays,
				// and extra templates are ignored.
				for (int i = 0; i < rooms.Count && i < OverlayTemplates.Length; ++i)
				{
					if (OverlayTemplates[i] != null)
					{
						var overlayLocator = rooms[i].EnvironmentOverlay;
						var roomOverlay = Instantiate(OverlayTemplates[i]);
						roomOverlay.transform.SetParent(overlayLocator, false);

						var overlay = roomOverlay.GetComponent<EnvironmentOverlay>();
						Overlays.Add(overlay);
						// Each overlay keeps only its child for this sector index.
						overlay.Build(index);
					}
				}
			}

			// An index outside Templates leaves the existing layers as they are but still marks
			// the selector initialised.
			if (0 <= index && index < Templates.Length)
			{
				Background = InstantiateLayer(Background, Templates[index].Background, BackgroundLocator);

				// Reallocated only when the locator count changes; otherwise each old foreground
				// is passed to InstantiateLayer and replaced.
				if (Foregrounds == null || Foregrounds.Length != ForegroundLocators.Length)
				{
					Foregrounds = new GameObject[ForegroundLocators.Length];
				}

				for (int i = 0; i < ForegroundLocators.Length; ++i)
				{
					Foregrounds[i] = InstantiateLayer(Foregrounds[i], Templates[index].Foreground, ForegroundLocators[i]);
				}
			}

			Initialised = true;
		}
	}

	/// <summary>
	/// Destroys the current layer and returns a fresh copy parented at the locator with identity
	/// local transform; with no template or locator, nothing new is created.
	/// </summary>
	GameObject InstantiateLayer(GameObject current, GameObject template, Transform locator)
	{
		// clean up the old background
		ClickerHelpers.DestroyObject(current);

		if (template != null && locator != null)
		{
			current = Instantiate(template);
			// DontSave keeps the spawned copy out of saved scenes.
			current.hideFlags = HideFlags.DontSave;
			current.transform.SetParent(locator, false);

			current.transform.localPosition = Vector3.zero;
			current.transform.localRotation = Quaternion.identity;
			current.transform.localScale = Vector3.one;
		}

		return current;
	}

	/// <summary>
	/// Public entry that runs the same cleanup as OnDestroy without destroying this component.
	/// </summary>
	public void Destroy()
	{
		OnDestroy();
	}
}
