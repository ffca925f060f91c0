/*
 * Fills a popup's two text fields with a room's speed and profit multipliers using localized
 * format strings, and plays the exit clip on Hide.
 */
using MelriLor.Core;
using UnityEngine;
using UnityEngine.UI;

public class RoomInfoPopup : MonoBehaviour
{
	public Animation Animation;
	public Text SpeedModifier;
	public Text ProfitMultiplier;

	public void Show(LevelupObjectController controller)
	{
		var localization = LocalizationManager.Instance;

		var room = controller.GetComponent<Room>();
		var perk = OddballManager.Instance.PerksManager.GetRoomPerk(room);

		var speedFormat = localization.GetLocalizedText("Force_Popup_Data", "Profit Speed {0:N0}x");
		double speedMultiplier = LevelUpObjectManager.Instance.GetMultiplierForTypes(controller.ItemTopic, ClickerConstants.UpgradeType.Speed);

		// Each level above zero doubles the speed figure; e.g. a base of 3 at level 2 shows 3 × 2²
		// = 12x.
		if (controller.CurrentGameLevel.level > 0)
		{
			speedMultiplier *= Mathf.Pow(2f, controller.CurrentGameLevel.level);
		}

		SpeedModifier.text = string.Format(speedFormat, speedMultiplier);

		// The output text key is per room index, with a generic default format.
		var outputKey = string.Format("Force_Popup_Output_Data_Room{0}", controller.GetComponent<Room>().RoomIndex);
		var outputFormat = localization.GetLocalizedText(outputKey, "Room Output +{0:N0}%");
		double roomMultiplier = LevelUpObjectManager.Instance.GetMultiplierForTypes(controller.ItemTopic, ClickerConstants.UpgradeType.Profit);

		// A room perk adds its BonusUpgrade as a fraction; e.g. 200 with a BonusUpgrade of 0.5
		// becomes 200 × 1.5 = 300.
		if (perk != null)
		{
			roomMultiplier *= 1d + perk.BonusUpgrade;
		}

		ProfitMultiplier.text = string.Format(outputFormat, roomMultiplier);
	}

	public void Hide()
	{
		Animation.Play("forcetouch_box_exit");
	}
}
