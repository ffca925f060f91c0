/*
 * Keeps an advertising video cached and retries after failures with a delay that grows per
 * attempt. Caching starts in Start and whenever the boost multiplier returns to 1. Regaining focus
 * also starts it, stopping any running routine first. m_caching keeps a second routine from
 * starting while one is pending. OnVideoReady either schedules the next try or resets the count
 * and raises OnVideoReadyEvent.
 */
using System;
using MelriLor.Advertising;
using MelriLor.Core;
using UnityEngine;

public class AdBoostVideoCacher : MelriLor.Core.Singleton<AdBoostVideoCacher>
{
    public static Action<bool> OnVideoReadyEvent;
    public static Action OnVideoAttemptsMaxxedEvent;

    private bool m_caching = false;
    private int m_attempts = 0;
    private int m_attemptsCutoff = 5;
    private float m_cooldownTime = 5;
    private Coroutine m_cachingRoutine;

    private void Start()
    {
        AdBoostManager.Instance.onMultiplierChanged += OnMultiplierChanged;
        CacheVideo();
    }

    private void OnApplicationFocus(bool focused)
    {
        if (focused && AdvertisingManager.Instance != null)
        {
            CacheVideo(true);
        }
    }

    private void OnMultiplierChanged()
    {
        if (AdBoostManager.Instance.CurrentMultiplier == 1)
        {
            CacheVideo();
        }
    }

    /// <summary>
    /// Without a reset, a call while caching is pending does nothing; a fresh start sets the
    /// attempt count back to 0.
    /// </summary>
    public void CacheVideo(bool resetRoutine = false)
    {
        if (resetRoutine)
        {
            if (m_cachingRoutine != null)
                StopCoroutine(m_cachingRoutine);

            m_caching = false;
        }

        if (!m_caching)
        {
            m_attempts = 0;
            m_caching = true;
            m_cachingRoutine = StartCoroutine(PreCacheVideo());
        }
    }

    private System.Collections.IEnumerator PreCacheVideo()
    {
        // Back off as we fail
        float cooldown = Mathf.Min(m_attempts, m_attemptsCutoff) * m_cooldownTime;
        Log.Debug("AdBoostVideoCacher::PreCacheVideo " + m_attempts + " " + cooldown);
        yield return new WaitForSeconds(cooldown);

        while (!Advertising.CanRequestVideos())
        {
            yield return new WaitForSeconds(5);
        }

        AdvertisingManager.Instance.CacheVideo(OnVideoReady);
    }

    private void OnVideoReady(bool ready)
    {
        Log.Debug("AdBoostVideoCacher::OnVideoReady " + ready);
        m_caching = !ready;

        if (!ready)
        {
            m_attempts++;

            // Fires once, on the fifth consecutive failure; retries continue afterwards at the
            // capped delay.
            if (m_attempts == m_attemptsCutoff && OnVideoAttemptsMaxxedEvent != null)
            {
                OnVideoAttemptsMaxxedEvent.Invoke();
            }

            m_cachingRoutine = StartCoroutine(PreCacheVideo());
        }
        else
        {
            m_attempts = 0;

            if (OnVideoReadyEvent != null)
            {
                OnVideoReadyEvent.Invoke(ready);
            }
        }
    }
}
