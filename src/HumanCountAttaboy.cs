/*
 * Writes the number of humans awarded per room into the required Text each time it is enabled.
 * Exactly one uses the singular key; any other count, zero included, uses the plural key.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class HumanCountAttaboy : MonoBehaviour
{
    void OnEnable()
    {
        int humanCount = InvestorManager.Instance.humansAwardedPerRoom;

        string localizedKeyName;
        localizedKeyName = (humanCount == 1) ? "Human_Count_Single" : "Human_Count_Plural";
        string text = LocalizationManager.Instance.GetLocalizedText(localizedKeyName, "{0} Humans");

        var textComp = GetComponent<Text>();

        textComp.text = string.Format(text, humanCount);
    }
}
