using UnityEngine.UI;

/// <summary>
/// The bouncy scroll view of the room lists; setting verticalNormalizedPosition to 1 scrolls to the top.
/// </summary>
public class SproingyScrollRect : ScrollRect
{
}
