/*
 * Shows the coin cloner multiplier, e.g. 12345 with the default format gives a small x then
 * 12,345. It refreshes on enable and, once Start has subscribed, on each multiplier change,
 * restarting the Animation.
 */
using UnityEngine;
using UnityEngine.UI;

public class MultiplierBoostIcon : MonoBehaviour
{
    Text m_text;
    Animation m_animation;

    public string Format = "<size=56>x</size>{0:N0}";

    void Start()
    {
        m_text = GetComponent<Text>();
        m_animation = GetComponent<Animation>();

        ShopManager.Instance.onMultiplierChanged += OnMultiplierChanged;
    }

    void OnEnable()
    {
        // OnEnable can run before Start on first activation, so the Text is fetched here as well.
        if (m_text == null)
        {
            m_text = GetComponent<Text>();
        }

        m_text.text = string.Format(Format, ShopManager.Instance.CoinClonerMultiplier);
    }

    void OnMultiplierChanged()
    {
        m_text.text = string.Format(Format, ShopManager.Instance.CoinClonerMultiplier);
        m_animation.Stop();
        m_animation.Play();
    }
}
