/// <summary>
/// Receives the end of a transition animation (from animation events or timers), so the
/// object can finish opening, reopening or closing.
/// </summary>
public interface ITransitionAnimationHandler
{
	void OnEnterAnimationComplete();
	void OnReopenAnimationComplete();
	void OnExitAnimationComplete();
}
