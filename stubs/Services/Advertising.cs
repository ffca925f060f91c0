// Stands in for the maker's advertising library (MelriLor.Advertising) over a rewarded-video ad network:
// caching makes a video available after a short delay; showing it plays for a few seconds and grants the reward.
using System;
using System.Collections;
using UnityEngine;

namespace MelriLor.Advertising
{
	public static class Advertising
	{
		/// <summary>Videos can be requested once the ad layer (AdvertisingManager) is up.</summary>
		public static bool CanRequestVideos()
		{
			return AdvertisingManager.Instance != null;
		}
	}
}

public class AdvertisingManager : SingletonInstance<AdvertisingManager>
{
	const float CacheSeconds = 2f;
	const float VideoSeconds = 3f;

	public bool VideoAvailable { get; private set; }

	public void CacheVideo(Action<bool> onReady)
	{
		if (VideoAvailable)
		{
			onReady(true);
			return;
		}
		StartCoroutine(Cache(onReady));
	}

	IEnumerator Cache(Action<bool> onReady)
	{
		yield return new WaitForSeconds(CacheSeconds);
		VideoAvailable = true;
		Debug.Log("[Ads] rewarded video cached");
		onReady(true);
	}

	public void ShowVideo(Action<bool> onDone)
	{
		if (!VideoAvailable)
		{
			Debug.Log("[Ads] no video to show");
			onDone(false);
			return;
		}
		VideoAvailable = false;
		StartCoroutine(Play(onDone));
	}

	IEnumerator Play(Action<bool> onDone)
	{
		Debug.Log("[Ads] playing rewarded video");
		yield return new WaitForSeconds(VideoSeconds);
		Debug.Log("[Ads] video watched to the end: reward granted");
		onDone(true);
	}
}
