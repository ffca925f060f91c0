/*
 * Keeps the ordered list of casino controllers and serves as a singleton that is found in the
 * scene. Setup gives the i-th controller the i-th game-data entry and the i-th sprite.
 * ToDictionary and FromDictionary save and restore each purchased flag by that same position, and
 * MaxCasinoPurchased records the highest purchased index seen. After a purchase, a controller
 * calls OnCasinoPurchase, which saves the game, updates the grid and buy multiplier, and reports
 * analytics and an achievement based on the controller's position.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class CasinoManager : MonoBehaviour
{
    public List<CasinoController> casinoControllers;
    public List<Sprite> casinoImages;
    /// <summary>
    /// These methods only ever raise this value by taking the maximum with a purchased index, so
    /// un-purchasing a casino or calling Reset does not lower it.
    /// </summary>
    public int MaxCasinoPurchased
    {
        get;
        private set;
    }
    private static CasinoManager _instance;
    public static CasinoManager Instance
    {
        get
        {
            if (_instance == null)
            {
                // The first access finds the object in the scene and caches it; if none exists the
                // getter returns null and searches again on the next call.
                _instance = FindObjectOfType<CasinoManager>();
            }
            return _instance;
        }
    }

    public void Setup(List<object> gameData)
    {
        if(gameData != null && casinoControllers != null)
        {
            // The loop counts controllers, not data, so gameData needs at least as many entries as
            // there are controllers; casinoImages needs the same wherever an EnvironmentImage is
            // set. An entry that is not a dictionary leaves that controller's casino unchanged.
            for (int i = 0; i < casinoControllers.Count; i++)
            {
                Dictionary<string, object> data = gameData[i] as Dictionary<string, object>;
                if(data != null)
                {
                    casinoControllers[i].Casino = new Casino(data);
                    if (casinoControllers[i].EnvironmentImage != null)
                    {
                        casinoControllers[i].EnvironmentImage.sprite = casinoImages[i];
                    }
                }
            }
        }
    }

    /// <summary>
    /// Reset this instance to default state
    /// </summary>
    public void Reset()
    {
        if (casinoControllers != null)
        {
            for (int i = 0; i < casinoControllers.Count; i++)
            {
                if (casinoControllers[i].Casino !=  null)
                {
                    // Index 0 keeps its purchased flag, so the first casino stays owned after a
                    // reset.
                    if (i > 0)
                    {
                        casinoControllers[i].Casino.IsPurchased = false;
                    }

                    SproingyScrollRect scroll = casinoControllers[i].GetComponentInChildren<SproingyScrollRect>(true);
                    if(scroll != null)
                    {
                        Debug.Log(scroll, scroll.content.gameObject);
                        // A vertical normalized position of 1 scrolls the view to its top.
                        scroll.verticalNormalizedPosition = 1;
                    }
                }
            }
        }  
    }

    public Dictionary<string, object> ToDictionary()
    {
        Dictionary<string, object> data = new Dictionary<string, object>();
        List<object> purchased = new List<object>();
        for (int i = 0; i < casinoControllers.Count; i++)
        {
            if (casinoControllers[i].Casino != null)
            {
                bool isPurchased = casinoControllers[i].Casino.IsPurchased;
                // Flags are stored as the strings "True" or "False", which FromDictionary converts
                // back with Convert.ToBoolean.
                purchased.Add(isPurchased.ToString());

                if(isPurchased)
                {
                    // Example: flags True, True, False, True give a result of 3.
                    MaxCasinoPurchased = Mathf.Max(MaxCasinoPurchased, i);
                }
            }
        }

        data.Add("Purchased", purchased);
        data.Add("MaxCasinoPurchased", MaxCasinoPurchased);
        return data;
    }

    public void FromDictionary(Dictionary<string, object> data)
    {
        object outData = null;
        if(data.TryGetValue("MaxCasinoPurchased", out outData))
        {
            // The saved value is restored first, and the loop below can only raise it.
            MaxCasinoPurchased = System.Convert.ToInt32(outData);
        }

        if (data.TryGetValue("Purchased", out outData))
        {
            var purchased = outData as List<object>;
            // The loop counts the saved list, so the list must not be longer than
            // casinoControllers, and Setup must already have given each controller its Casino.
            for (int i = 0; i < purchased.Count; i++)
            {
                if(casinoControllers != null && casinoControllers[i] != null)
                {
                    casinoControllers[i].Casino.IsPurchased = System.Convert.ToBoolean(purchased[i]);
                    if (casinoControllers[i].Casino.IsPurchased)
                    {
                        MaxCasinoPurchased = Mathf.Max(MaxCasinoPurchased, i);
                    }
                }
            }
        }
    }

    public void OnCasinoPurchase(CasinoController casinoController)
    {
        ClickerGameController gameController = ClickerGameController.Instance;

        // The purchase counts as a saveable action, and the game is saved immediately.
        gameController.SaveableActions ++;
        gameController.SaveData(false);

        Casino casino = casinoController.Casino;
        casinoController.UpdateGrid(false);
        Debug.Log("Purchasing: " + casino.CasinoName);
        gameController.ForceBuyMulitplierUpdate();
        if(casinoControllers != null)
        {
            int index = casinoControllers.IndexOf(casinoController);
            if(index >= 0)
            {
                // Casino numbers are reported 1-based, so position 0 is reported as 1.
                ClickerAnalytics.Instance.ReportCasinoPurchase(index + 1);
            }

            // The first casino earns no achievement. Elsewhere index 2 reports "Environment_2",
            // while on Android the casino's own Google Play ID replaces that generated ID.
            if(index > 0)
            {
                string achievementId = string.Format("Environment_{0}", index);
                if(Application.platform == RuntimePlatform.Android)
                {
                    achievementId = casino.GooglePlayAchievement;
                }
                gameController.ReportAchievement(achievementId, 100f);
            }
        }
    }
}
