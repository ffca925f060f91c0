using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The boost wheel: a gauge whose needle is spun and slows to a stop in one of the zones. A
/// zone's share of the dial is its chance; its value is the boost multiplier, one more on the
/// bought 4x wheel. The dial shows the normal, the bought 4x or the drone wheel.
/// </summary>
public class PressureGauge : MonoBehaviour
{
	public class Zone
	{
		public Zone(SpinWheelData data)
		{
			Data = data;
			Multiplier = data.GetRealValue();
		}

		public SpinWheelData Data { get; private set; }
		public int Multiplier { get; private set; }
	}

	[Tooltip("The dial's zones by needle angle (degrees, clockwise); together they cover the dial")]
	public List<SpinWheelData> Zones;
	[Tooltip("The needle's start speed (degrees per second) and spin time ranges")]
	public SpinWheelThresholds Thresholds;
	public RectTransform Needle;
	public Text[] ZoneLabels;
	public GameObject NormalWheel;
	public GameObject Bought4xWheel;
	public GameObject DroneWheel;
	public AdBoostLightController Lights;

	public Zone ChosenZone { get; private set; }

	private float m_angle;
	private float m_startAngle;
	private float m_startSpeed;
	private float m_spinTime;
	private float m_elapsed = -1f;

	public void SetWheelType()
	{
		bool drone = AdBoostManager.Instance.ExtraMultiplier > 1;
		bool bought = ClickerGameController.Instance.HasBought4xWheel;

		NormalWheel.SetActive(!drone && !bought);
		Bought4xWheel.SetActive(!drone && bought);
		DroneWheel.SetActive(drone);

		for (int i = 0; i < ZoneLabels.Length && i < Zones.Count; i++)
		{
			ZoneLabels[i].text = Zones[i].GetRealValue() + "x";
		}
	}

	/// <summary>
	/// Picks the zone at once: the needle's speed falls evenly to zero over the spin time, so it
	/// turns speed * time / 2 degrees. The animation only shows the needle getting there.
	/// </summary>
	public void StartAnimation()
	{
		m_startAngle = m_angle;
		m_startSpeed = Random.Range(Thresholds.minSpeed, Thresholds.maxSpeed);
		m_spinTime = Random.Range(Thresholds.minTime, Thresholds.maxTimer);
		float endAngle = Mathf.Repeat(m_startAngle + m_startSpeed * m_spinTime / 2f, 360f);

		ChosenZone = null;
		foreach (SpinWheelData zone in Zones)
		{
			if (zone.InZone(endAngle))
			{
				ChosenZone = new Zone(zone);
				break;
			}
		}

		m_elapsed = 0f;
		if (Lights != null)
		{
			Lights.StartSpinLights();
		}
	}

	void Update()
	{
		if (m_elapsed < 0f)
		{
			return;
		}

		m_elapsed = Mathf.Min(m_elapsed + Time.deltaTime, m_spinTime);
		float turned = m_spinTime > 0f ? m_startSpeed * (m_elapsed - m_elapsed * m_elapsed / (2f * m_spinTime)) : 0f;
		m_angle = Mathf.Repeat(m_startAngle + turned, 360f);
		Needle.localEulerAngles = new Vector3(0f, 0f, -m_angle);

		if (m_elapsed >= m_spinTime)
		{
			m_elapsed = -1f;
			OnSpinEnded();
		}
	}

	private void OnSpinEnded()
	{
		if (Lights != null)
		{
			Lights.StopSpinLights();
			Lights.ShowRewardLights(true);
		}

		if (ChosenZone != null && ChosenZone.Data.ShouldPlayGingle())
		{
			SoundManager.Instance.PlaySoundType(ClickerSound.wheelBigWin, 0.3f);
		}
	}
}
