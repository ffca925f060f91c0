/*
 * Opens the in-app purchase store when clicked, but only once the tutorial manager has unlocked
 * the shop screen.
 */
using UnityEngine;

public class GoToIAPStore : MonoBehaviour
{
    public void OnButtonClicked()
    {
        if (TutorialManager.Instance.IsUnlocked(TutorialManager.Unlockable.ShopScreen))
        {
            ClickerGameController.Instance._clickerUIController.OpenIAPStore();
        }
    }
}
