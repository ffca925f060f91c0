using UnityEngine;

/// <summary>
/// Told by AnimationListener when an animation has played to its end.
/// </summary>
public interface IAnimListener
{
	void OnAnimationEnd(AnimationClip clip);
}
