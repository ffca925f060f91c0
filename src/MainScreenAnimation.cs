/*
 * Slides the main screen off by Distance and back to its starting x. A hide counter makes nested
 * hides need the same number of shows. PlayExitAnimation raises the count and targets the
 * off-screen x; PlayEnterAnimation lowers it and returns the screen only when the count reaches
 * zero. Update eases x along Curve over MaxTime. When the slide ends, an exit deactivates Content,
 * while an enter has cleared that callback.
 */
using UnityEngine;
using System;

public class MainScreenAnimation : MonoBehaviour
{
    public AnimationCurve Curve;
    public float Distance;
    public float MaxTime;
    public GameObject Content;
    public Animation Animation;

    public string ExitAnimationName;
    public string EnterAnimationName;

    float StartPosition { get; set; }
    float EndPosition { get; set; }
    float ElapsedTime { get; set; }
    Action OnAnimationComplete { get; set; }

    int m_HideCount;
    /// <summary>
    /// Home x, captured in Awake.
    /// </summary>
    float m_OnScreenPosition;

    void Awake()
    {
        ElapsedTime = -1f;
        m_OnScreenPosition = transform.localPosition.x;
        m_HideCount = 0;
    }

    void Update()
    {
        if (ElapsedTime >= 0f)
        {
            ElapsedTime += Time.deltaTime;

            var position = Mathf.Clamp(ElapsedTime / MaxTime, 0f, 1f);
            var curve = Curve.Evaluate(position);

            var localPosition = transform.localPosition;
            localPosition.x = Mathf.Lerp(StartPosition, EndPosition, curve);
            transform.localPosition = localPosition;

            if (ElapsedTime >= MaxTime)
            {
                ElapsedTime = -1f;
                if (OnAnimationComplete != null)
                {
                    OnAnimationComplete();
                }
            }
        }
    }

    public void PlayEnterAnimation()
    {
        // Floored at zero, so an unmatched enter still plays and does not bank a later exit.
        if (m_HideCount > 0)
        {
            m_HideCount--;
        }

        if (m_HideCount == 0)
        {
            // Starting from the current x lets an enter reverse a half-finished exit.
            StartPosition = transform.localPosition.x;
            EndPosition = m_OnScreenPosition;

            // A running slide keeps its elapsed time, so the new target is reached when the
            // original MaxTime runs out, not after a full MaxTime.
            if (ElapsedTime < 0f)
            {
                ElapsedTime = 0f;
            }

            Content.SetActive(true);
            // Cleared so a pending exit callback cannot hide Content after an enter.
            OnAnimationComplete = null;
            if (Animation != null && !string.IsNullOrEmpty(EnterAnimationName))
            {
                Animation.Play(EnterAnimationName);
            }
        }
    }

    public void PlayExitAnimation()
    {
        m_HideCount++;
        if (m_HideCount > 0)
        {
            StartPosition = transform.localPosition.x;
            EndPosition = m_OnScreenPosition + Distance;

            if (ElapsedTime < 0f)
            {
                ElapsedTime = 0f;
            }

            Content.SetActive(true);
            // Content is hidden only once the slide has finished.
            OnAnimationComplete = () => Content.SetActive(false);
            if (Animation != null && !string.IsNullOrEmpty(ExitAnimationName))
            {
                Animation.Play(ExitAnimationName);
            }
        }
    }
}
