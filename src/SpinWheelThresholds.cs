/*
 * Serializable bounds for speed and time, with no logic of its own.
 */
using System;

[Serializable]
public class SpinWheelThresholds
{
  public float minSpeed;
  public float maxSpeed;
  public float minTime;
  public float maxTimer;
}
