/*
 * Declares, inside a SingletonInstance-derived class, a plain container grouping one background,
 * one foreground and an overlay array.
 */
using UnityEngine;

public class EnvironmentVisualsPool : SingletonInstance<EnvironmentVisualsPool>
{
	public class EnvironmentVisual
	{
		public GameObject Background { get; set; }
		public GameObject Foreground { get; set; }
		public GameObject[] Overlays { get; set; }
	}
}
