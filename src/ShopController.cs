using UnityEngine;

/// <summary>
/// Handles the event delegation of shop functions (like opening the IAP store),
/// extends the basic item list controller to work with shop elements
/// </summary>
public class ShopController : ItemListController
{
    /// <summary>
    /// Refreshes the gold balance once at start, then every frame after the base list update.
    /// </summary>
    public override void Start()
    {
        base.Start();
        updateCurrentGoldBalance();
    }

    public override void Update()
    {
        base.Update();
        updateCurrentGoldBalance();
    }

    /// <summary>
    /// Always opens the IAP store through the game controller's UI controller.
    /// </summary>
    public void OnGetMoreGold(GameObject sender)
    {
        ClickerGameController.Instance._clickerUIController.OpenIAPStore();
    }

	private void updateCurrentGoldBalance()
    {
    }
}
