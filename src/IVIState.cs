/// <summary>
/// The drone's states: wandering, flying off to the left, off screen (removed silently),
/// exploding with its particles, and finished.
/// </summary>
public enum IVIState
{
	Idle,
	Leaving,
	Left,
	Kill,
	Done,
}
