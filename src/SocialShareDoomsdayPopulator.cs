/*
 * Fills the share-screen image layers and texts from two SocialShareData assets, then shows the
 * object. Clear hides it again.
 */
using UnityEngine;
using UnityEngine.UI;

public class SocialShareDoomsdayPopulator : MonoBehaviour
{
    public Text DoomsdayText = null;
    public Text MutantText = null;

    public Image Background = null;
    public Image ApocalypseBehind = null;
    public Image Environment = null;
    public Image Apocalypse = null;

    public void Populate( SocialShareData apocalypse, SocialShareData environment, 
                            string doomsdayText, string mutantText)
    {
        // The text fields are optional and null-checked, while all four images are required.
        if(DoomsdayText != null)
            DoomsdayText.text = doomsdayText;

        if (MutantText != null)
            MutantText.text = mutantText;

        // Three layers come from the apocalypse asset and only the environment layer comes from
        // the environment asset.
        Background.sprite = apocalypse.BackgroundLayer;
        Environment.sprite = environment.EnvironmentLayer;
        ApocalypseBehind.sprite = apocalypse.BehindApocalypseLayer;
        Apocalypse.sprite = apocalypse.ApocalypseLayer;

        // An image with no sprite is disabled so that it does not render as a blank rectangle.
        Background.enabled = Background.sprite != null;
        Environment.enabled = Environment.sprite != null;
        ApocalypseBehind.enabled = ApocalypseBehind.sprite != null;
        Apocalypse.enabled = Apocalypse.sprite != null;

        gameObject.SetActive(true);
    }

    public void Clear()
    {
        gameObject.SetActive(false);
        // Dropping the sprite references leaves nothing from a previous share on screen when the
        // populator is shown again.
        Background.sprite = null;
        Environment.sprite = null;
        ApocalypseBehind.sprite = null;
        Apocalypse.sprite = null;
    }
}
