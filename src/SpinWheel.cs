/*
 * Empty component marked obsolete, so the compiler points each use to PressureGauge.
 */
using System;
using UnityEngine;

[Obsolete ("Use PressureGauge instead")]
public class SpinWheel : MonoBehaviour
{
}
