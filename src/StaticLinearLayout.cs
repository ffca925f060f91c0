using UnityEngine;

/// <summary>
/// Lays its children out in one row, Spacing apart, in sibling order. ItemScrollAnimation
/// scrolls between them by the difference of their positions.
/// </summary>
public class StaticLinearLayout : MonoBehaviour
{
	public float Spacing;

	void Start()
	{
		for (int i = 0; i < transform.childCount; i++)
		{
			Transform child = transform.GetChild(i);
			Vector3 position = child.localPosition;
			position.x = i * Spacing;
			child.localPosition = position;
		}
	}
}
