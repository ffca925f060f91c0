/*
 * Replays the attached Animation from the start whenever the gold total is lower than it was in
 * the previous frame. The gold total is sampled every Update into m_previousGold. Disabling stops
 * the animation and deactivates every particle object.
 */
using UnityEngine;

[RequireComponent(typeof(Animation))]
public class GoldEffect : MonoBehaviour
{
    public GameObject[] ParticleObjects;

    private double m_previousGold;
    private Animation m_animation;

    void Start()
    {
        m_previousGold = ClickerGameController.Instance.CurrentGoldTotal;
        m_animation = GetComponent<Animation>();
    }

    void OnDisable()
    {
        if (m_animation != null)
        {
            m_animation.Stop();
        }

        foreach(GameObject item in ParticleObjects)
        {
            item.SetActive(false);
        }
    }

    void Update()
    {
        if (ClickerGameController.Instance.CurrentGoldTotal < m_previousGold)
        {
            m_animation.Stop();
            // Stopping first makes a drop during playback restart the animation from its
            // beginning.
            m_animation.Play();
        }

        m_previousGold = ClickerGameController.Instance.CurrentGoldTotal;
    }
}
