/// <summary>
/// The direction of the last swipe SwipeManager read; it records only that there was none.
/// </summary>
public enum Swipe
{
	None,
}
