/*
 * Fills a comparison popup with the local player's lifetime figures, read from game singletons,
 * and a friend's figures, read from the friend record, and then opens it. ShowPopup stores the
 * next-gold time, fills both sides, and opens the popup. While the popup object is active, Update
 * rewrites the countdown every frame.
 */
using System;
using MelriLor.Core;
using UnityEngine;
using UnityEngine.UI;

public class FriendComparePopup : SingletonInstance<FriendComparePopup>
{
	[Serializable]
	public struct DataCompare
	{
		public Text lifeTimeEarnings;
		public Text lifeTimeMutants;
		public Text Name;
		public Text DoomsDay;
		public Image ProfileImage;
	}

	public Popup Popup;
	public DataCompare UserData;
	public DataCompare FriendData;
	public Text TimerText;
	/// <summary>
	/// Set by ShowPopup and read only by Update. It is compared with DateTime.Now, so the caller
	/// must pass a local time.
	/// </summary>
	private DateTime NextGoldTime;
	
	protected override void Awake()
	{
		base.Awake();
	}

	public void ShowPopup(OddballSocialManager.FacebookFriend friend, OddballSocialManager.FacebookFriend you, DateTime nextGoldTime)
	{
		NextGoldTime = nextGoldTime;
		SetupCompareData(friend, you);
		Popup.OpenPopup();
	}

	private void SetupCompareData(OddballSocialManager.FacebookFriend friend, OddballSocialManager.FacebookFriend user)
	{
		UserData.lifeTimeEarnings.text = ClickerHelpers.PrettyPrintDouble(ClickerGameController.Instance.LifeTimeEarnings, 2, false);
		// The shown number is resets plus one, so a player with 0 resets reads "Doomsday #1". The
		// English pattern is the fallback when the key has no translation.
		UserData.DoomsDay.text = string.Format(LocalizationManager.Instance.GetLocalizedText("Social_Doomsdays", "Doomsday #{0}"), (ClickerGameController.Instance.LifeTimeResets + 1).ToString("N0"));
		UserData.Name.text = user.username;
		// Mutants use the zero-stripping printer with 0 decimals, while earnings above use the
		// plain printer with 2 decimals.
		UserData.lifeTimeMutants.text = ClickerHelpers.PrettyPrintDoubleStripZeroes(InvestorManager.Instance.LifeTimeInvestorsEarned, 0, true);

		FriendData.lifeTimeEarnings.text = ClickerHelpers.PrettyPrintDouble(friend.lifetimeEarnings, 2, false);
		FriendData.DoomsDay.text = string.Format(LocalizationManager.Instance.GetLocalizedText("Social_Doomsdays", "Doomsday #{0}"), (friend.doomsday + 1).ToString("N0"));
		FriendData.Name.text = friend.username;
		FriendData.lifeTimeMutants.text = ClickerHelpers.PrettyPrintDoubleStripZeroes(friend.mutants, 0, true);

		// A new sprite with a bottom-left pivot is built on every show. A friend without an icon
		// shows the image's own sprite, not the previous friend's.
		if (user.icon != null)
		{
			var sprite = Sprite.Create(user.icon, new Rect(0f, 0f, user.icon.width, user.icon.height), Vector2.zero);
			UserData.ProfileImage.overrideSprite = sprite;
		}

		if (friend.icon != null)
		{
			var sprite = Sprite.Create(friend.icon, new Rect(0f, 0f, friend.icon.width, friend.icon.height), Vector2.zero);
			FriendData.ProfileImage.overrideSprite = sprite;
			// Only the friend image is marked dirty to force a redraw after its sprite changes.
			FriendData.ProfileImage.SetAllDirty();
		}
		else
		{
			FriendData.ProfileImage.overrideSprite = null;
		}
	}

	public void Close()
	{
		Popup.ClosePopup();
	}

	void Update()
	{
		if (Popup.gameObject.activeSelf)
		{
			if (TimerText != null)
			{
				// Remaining seconds are clamped at zero, so once NextGoldTime has passed the timer
				// shows zero instead of a negative time.
				var ts = NextGoldTime.Subtract(System.DateTime.Now).TotalSeconds;
				ts = ts > 0 ? ts : 0;
				TimerText.text = ClickerHelpers.DoubleToTime(ts);
			}
		}
	}
}
