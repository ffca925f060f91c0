/*
 * Registers the button with the UI controller while enabled and, on a back press, clicks it only
 * when it is active in the hierarchy, enabled and interactable.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class BackButtonController : MonoBehaviour
{
    public int Priority = 0;

    void OnEnable()
    {
        ClickerGameController.Instance._clickerUIController.AddBackButton(this);
    }
    void OnDisable()
    {
        ClickerGameController.Instance._clickerUIController.RemoveBackButton(this);
    }

    public void OnBackButtonPressed()
    {
        Button myButton = GetComponent<Button>();
        if (gameObject.activeInHierarchy && myButton.enabled && myButton.interactable)
        {
            myButton.onClick.Invoke();
        }
    }
}
