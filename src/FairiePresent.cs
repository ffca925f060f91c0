/*
 * FairieManager creates each present and calls Initialise, then Update drives UpdatePresent every
 * frame. A tap reaches OnTapPrize, which has the manager award the prize and then calls Kill.
 * Timeout and StopFairieMode go through KillNoAnimation instead. Every removal path calls
 * Manager.OnPresentRemoved before the object is destroyed, which keeps the manager's list and
 * drone slot current.
 */
using UnityEngine;

/// <summary>
/// A tappable present that FairieManager spawns at its sector's locator. It wanders between
/// random anchors in [MinAnchor, MaxAnchor] at Speed (anchor units per second), and vanishes
/// when its AliveTime runs out. A tap gives its Prize.
/// </summary>
public class FairiePresent : MonoBehaviour
{
	public Animation Animation;
	public string WalkAnimation;
	public string KillAnimation;
	public float Speed = 0.1f;
	public float MinAnchor = 0.1f;
	public float MaxAnchor = 0.9f;
	public Transform ParticlesLocator;

	protected bool m_prizeEnabled;
	protected float m_currentTimer;
	protected float m_startAnchor;
	protected float m_targetAnchor;

	public FairieManager Manager { get; private set; }
	public int SectorIndex { get; private set; }
	public float AliveTime { get; private set; }
	public ClickerConstants.Prize Prize { get; set; }

	void Update()
	{
		UpdatePresent();
	}

	public virtual void Initialise(FairieManager manager, int sector, float aliveTime)
	{
		Manager = manager;
		SectorIndex = sector;
		AliveTime = aliveTime;

		// SectorIndex must be set before this, since GetLocator reads it; passing false keeps the
		// local layout so the present sits at the locator.
		transform.SetParent(GetLocator(), false);

		RectTransform rt = transform as RectTransform;
		// Only a RectTransform wanders; any other transform keeps its place and only times out.
		m_startAnchor = rt != null ? rt.anchorMin.x : 0f;
		m_targetAnchor = Random.Range(MinAnchor, MaxAnchor);
		m_currentTimer = 0f;
		m_prizeEnabled = true;
	}

	public virtual void UpdatePresent()
	{
		if (!m_prizeEnabled)
		{
			return;
		}

		m_currentTimer += Time.deltaTime;
		// A present given float.MaxValue as AliveTime never reaches this.
		if (m_currentTimer >= AliveTime)
		{
			KillNoAnimation();
			return;
		}

		RectTransform rt = transform as RectTransform;
		if (rt != null)
		{
			// The step has a fixed size per frame toward the target. For example, from 0.2 toward
			// 0.5 at Speed 0.1 the leg takes about 3 seconds, and shifting both anchors keeps the
			// width.
			float step = Mathf.Sign(m_targetAnchor - m_startAnchor) * Speed * Time.deltaTime;
			rt.anchorMin = new Vector2(rt.anchorMin.x + step, rt.anchorMin.y);
			rt.anchorMax = new Vector2(rt.anchorMax.x + step, rt.anchorMax.y);

			// An overshoot of up to one step is accepted; the next leg starts from where the
			// present actually is.
			if (Mathf.Abs(rt.anchorMin.x - m_startAnchor) >= Mathf.Abs(m_targetAnchor - m_startAnchor))
			{
				m_startAnchor = rt.anchorMin.x;
				m_targetAnchor = Random.Range(MinAnchor, MaxAnchor);
			}
		}
	}

	public virtual void OnTapPrize()
	{
		if (m_prizeEnabled)
		{
			Manager.AwardPrize(this);
			Kill();
		}
	}

	protected virtual Transform GetLocator()
	{
		return SingletonInstance<SectorManager>.Instance.Sectors[SectorIndex].PresentLocator;
	}

	public void KillNoAnimation()
	{
		// Clearing this first stops both movement and any later tap from awarding the prize a
		// second time.
		m_prizeEnabled = false;
		Manager.OnPresentRemoved(this);
		Destroy(gameObject);
	}

	/// <summary>
	/// Plays KillAnimation, if there is one, before the present goes.
	/// </summary>
	public void Kill()
	{
		// While the kill animation plays, the present stays visible but can no longer pay out.
		m_prizeEnabled = false;
		Manager.OnPresentRemoved(this);

		AnimationClip clip = Animation != null && !string.IsNullOrEmpty(KillAnimation) ? Animation.GetClip(KillAnimation) : null;
		if (clip != null)
		{
			Animation.Play(KillAnimation);
			Destroy(gameObject, clip.length);
		}
		else
		{
			Destroy(gameObject);
		}
	}
}
