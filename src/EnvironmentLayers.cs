using MelriLor.Core;
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Random = UnityEngine.Random;

/// <summary>
/// Add environment layers to this container at the desired order of depth
/// </summary>
public class EnvironmentLayers : MonoBehaviour
{
	public Transform Foreground;
	public Transform Background;
}
