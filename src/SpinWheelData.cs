/*
 * Describes one angular zone of a spin wheel and the value it awards; a zone may wrap past 0
 * degrees.
 */
using UnityEngine;

[System.Serializable]
public class SpinWheelData
{
	public float minAngle;
	public float maxAngle;
	public int value;

	public bool InZone (float z) {
		// Wrapped zone, for example 330 to 30: a z of 350 or 10 lies inside it.
		if (minAngle > maxAngle) {
			return z >= minAngle || z <= maxAngle;
		} else {
			return z >= minAngle && z <= maxAngle;
		}
	}

	public float GetMiddleOfZone () {
		if (minAngle > maxAngle) {
			return 360f;
		}

		return (minAngle + maxAngle) / 2f;
	}

  public int GetRealValue() {
    int v = value;
    if(ClickerGameController.Instance.HasBought4xWheel) {
      v += 1;
    }
    return v;
  }

	public bool ShouldPlayGingle () {
		bool playGingle = false;
		// Both checks hold only when value is 4.
		if (ClickerGameController.Instance.HasBought4xWheel && value + 1 == 5) {
			playGingle = true;
		}
		if (!ClickerGameController.Instance.HasBought4xWheel && value == 4) {
			playGingle = true;
		}
		return playGingle;
	}
}
