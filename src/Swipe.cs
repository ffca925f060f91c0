/// <summary>
/// The direction of the last swipe SwipeManager read.
/// </summary>
public enum Swipe
{
	None,
	Left,
	Right,
}
