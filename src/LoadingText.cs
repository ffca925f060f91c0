/*
 * Cycles loading tips once localization has loaded. It shuffles tip numbers 1 to 15 and shows one.
 * Then every MaxElapsedTime seconds of unscaled time it shows the next, wrapping after the last.
 * The text is set to a key built from the tip number.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

[RequireComponent(typeof(Text))]
public class LoadingText : MonoBehaviour
{
    static readonly int MaxNumLoadingTips = 15;
    /// <summary>
    /// D2 pads to two digits, so tip 7 gives "Loading_Text_Fun_07".
    /// </summary>
    static readonly string LoadingTextFormat = "Loading_Text_Fun_{0:D2}";

    public Text Text;
    public float MaxElapsedTime;

    /// <summary>
    /// False until localization loads, so Update does nothing before the list exists.
    /// </summary>
    bool RandomEnabled { get; set; }
    List<int> RandomIndices { get; set; }
    int Index { get; set; }
    float ElapsedTime { get; set; }

    void Awake()
    {
        LocalizationManager.Instance.onLocalizationLoaded += OnLocalizationLoaded;
    }

    void OnDestroy()
    {
        LocalizationManager.Instance.onLocalizationLoaded -= OnLocalizationLoaded;
    }

    void OnLocalizationLoaded()
    {
        RandomEnabled = true;
        RandomIndices = new List<int>();
        for (int i = 1; i <= MaxNumLoadingTips; i++)
        {
            RandomIndices.Add(i);
        }
        RandomIndices.Shuffle();
        Index = 0;
        SetRandomLoadingText();
    }

    void Update()
    {
        if (RandomEnabled)
        {
            // Unscaled time keeps the rotation going when the time scale is zero.
            ElapsedTime += Time.unscaledDeltaTime;
            if (ElapsedTime > MaxElapsedTime)
            {
                SetRandomLoadingText();
                ElapsedTime = 0f;
            }
        }
    }

    void SetRandomLoadingText()
    {
        var key = string.Format(LoadingTextFormat, RandomIndices[Index]);
        Text.SetText(key);
        // Wraps to 0 after the last tip, so the same shuffled order repeats.
        Index = (Index + 1) % RandomIndices.Count;
    }
}
