/*
 * A drone present that the base class's per-frame UpdatePresent drives as a state machine over
 * IVIState. In Idle the drone wanders left and right between random anchors. Leaving flies it off
 * the left edge, Left removes it without animation, and Kill explodes it and moves on to Done.
 * PlayDroneFlyingSFX manages one looping flying-sound handle: it starts the sound on initialise
 * and enable, and stops it on disable, destroy, removal, explosion and when a video starts.
 * Tapping the drone keeps it idle and opens the IVI popup with this present.
 */
using UnityEngine;
using MelriLor;

public class IVIPresent : FairiePresent
{
	private static readonly float DroneFlyingVolume = 0.05f;

	public bool ShowSuperchargerText { get; set; }

	IVIState m_state;
	AudioSource DroneFlyingSFX { get;  set; }

	public void SetState(IVIState state)
	{
		m_state = state;
	}

	public override void Initialise(FairieManager manager, int sector, float aliveTime)
	{
		// The aliveTime argument is not used; the base receives float.MaxValue instead.
		base.Initialise(manager, sector, float.MaxValue);

		ClickerAnalytics.Instance.ReportCTAEvent(true, "Drone IVI", "IVI", "Premium");

		Animation.Play(WalkAnimation);
		PlayDroneFlyingSFX(true);
	}

	public override void UpdatePresent()
	{
		if (m_prizeEnabled)
		{
			m_currentTimer += Time.deltaTime;

			// The timer is checked only while Idle. When it switches the drone to Leaving, the
			// method returns, and this frame's movement is skipped.
			if (m_currentTimer >= AliveTime && m_state == IVIState.Idle)
			{
				m_state = IVIState.Leaving;
				return;
			}

			if (m_state == IVIState.Idle)
			{
				RectTransform rt = transform as RectTransform;
				if (rt != null)
				{
					// If target equals start the sign is 0, so the drone does not move and its
					// scale is set to 1.
					float direction = Mathf.Sign(m_targetAnchor - m_startAnchor);
					float desired = direction * Speed * Time.deltaTime;

					rt.anchorMin = rt.anchorMin.SetX(rt.anchorMin.x + desired);
					rt.anchorMax = rt.anchorMax.SetX(rt.anchorMax.x + desired);

					// A new leg starts once the distance travelled from the start is greater than
					// the leg's length. The next target is redrawn up to 20 times to get a leg at
					// least 2 × Speed long; with Speed 0.05 that is 0.1 anchor units. After 20
					// tries a shorter leg is accepted.
					if (Mathf.Abs(rt.anchorMin.x - m_startAnchor) > Mathf.Abs(m_targetAnchor - m_startAnchor))
					{
						m_startAnchor = rt.anchorMin.x;
						m_targetAnchor = Random.Range(MinAnchor, MaxAnchor);

						int attempts = 0;
						while (Mathf.Abs(m_targetAnchor - m_startAnchor) < 2.0f * Speed && attempts < 20)
						{
							attempts++;
							m_targetAnchor = Random.Range(MinAnchor, MaxAnchor);
						}
					}

					// Flips the drone horizontally so it faces its direction of travel.
					float xScale = direction == 0.0f ? 1.0f : direction;
					rt.localScale = rt.localScale.SetX(xScale);
				}
			}

			else if (m_state == IVIState.Leaving)
			{
				m_targetAnchor = MinAnchor * 2;

				RectTransform rt = transform as RectTransform;
				if (rt != null)
				{
					float desired = Speed * Time.deltaTime;

					rt.anchorMin = rt.anchorMin.SetX(rt.anchorMin.x - desired);
					rt.anchorMax = rt.anchorMax.SetX(rt.anchorMax.x - desired);

					rt.localScale = rt.localScale.SetX(-1.0f);

					// The drone counts as gone once its left anchor is past the negated double of
					// MinAnchor. With MinAnchor 0.1 that means below -0.2.
					if (rt.anchorMin.x < -MinAnchor * 2)
					{
						m_state = IVIState.Left;
					}
				}
			}
			else if (m_state == IVIState.Left)
			{
				KillNoAnimation();
				PlayDroneFlyingSFX(false);
			}

			else if (m_state == IVIState.Kill)
			{
				// Moving to Done means the explosion and its sound happen in a single frame only.
				Kill();
				m_state = IVIState.Done;

				PlayDroneFlyingSFX(false);
				SoundManager.Instance.PlaySoundType(ClickerSound.droneExplode, 0.2f, false, false);
			}

			if (DroneFlyingSFX != null)
			{
				RectTransform rt = transform as RectTransform;
				if (rt != null)
				{
					// Fades the loop near the left edge: volume = clamp(x / MinAnchor, 0, 1) ×
					// 0.05. With MinAnchor 0.1 and x 0.05 this gives 0.025, and any x at or below
					// 0 gives silence.
					if (rt.anchorMin.x < MinAnchor)
					{
						float diff = rt.anchorMin.x / MinAnchor;
						DroneFlyingSFX.volume = Mathf.Clamp(diff, 0.0f, 1.0f) * DroneFlyingVolume;
					}
				}
			}

			// An idle drone leaves as soon as no video ad is available.
			if (!SingletonInstance<AdvertisingManager>.Instance.VideoAvailable && m_state == IVIState.Idle)
			{
				m_state = IVIState.Leaving;
			}
		}
	}

	void OnEnable()
	{
		PlayDroneFlyingSFX(true);
	}

    void OnDisable()
    {
		PlayDroneFlyingSFX(false);
	}

	/// <summary>
	/// Starts a loop only while active in the hierarchy and only if no handle is held, so repeated
	/// calls do not stack loops. Stopping checks that SoundManager exists, zeroes the held source's
	/// volume and drops the handle, so a later start creates a fresh loop.
	/// </summary>
	void PlayDroneFlyingSFX(bool play)
	{
		if (play && gameObject.activeInHierarchy)
		{
			if (DroneFlyingSFX == null)
			{
				DroneFlyingSFX = SoundManager.Instance.PlaySoundType(ClickerSound.droneFlying, true, DroneFlyingVolume);
			}
		}
		else if (!play)
		{
			if (SoundManager.Instance != null)
			{
				SoundManager.Instance.StopSound(ClickerSound.droneFlying);
			}
			
			if (DroneFlyingSFX != null)
			{
				DroneFlyingSFX.volume = 0.0f;
			}
			DroneFlyingSFX = null;
		}
	}

	void OnDestroy()
	{
		PlayDroneFlyingSFX(false);
	}

	public void EnableDeathParticles()
	{
		// Without supercharger text, the particles get an empty description.
		string descriptionKey = string.Empty;

		if (ShowSuperchargerText)
		{
			descriptionKey = LocalizationManager.Instance.GetLocalizedText("Video_Drone_UltraMegaSuperCharger", "UltraMega SuperCharger!");
		}

		Manager.CreateParticles(ClickerConstants.Prize.Video, ParticlesLocator, SectorIndex, descriptionKey);
	}

	public override void OnTapPrize()
	{
		// A tap during Leaving sets the drone back to Idle, which cancels its exit while the popup
		// is open. Taps in any other state are ignored.
		if (m_state == IVIState.Idle || m_state == IVIState.Leaving)
		{
			m_state = IVIState.Idle;

			SingletonInstance<IviPopup>.Instance.SetIviPresent(this);
			SingletonInstance<IviPopup>.Instance.ShowIviPopup();
		}
	}

	protected override Transform GetLocator()
	{
		return SingletonInstance<SectorManager>.Instance.Sectors[SectorIndex].IviLocator;
	}

	public void OnVideoWatchStart()
	{
		PlayDroneFlyingSFX(false);
	}
}
