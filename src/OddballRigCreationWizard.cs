/*
 * A builder that collects option flags through chained Enable calls and then creates an Oddball
 * rig in Build. Build instantiates the rig prefab under the given locator and sets up the avatar,
 * then animation, audio, sprite ordering and UI scale as the flags request. Each Enable method
 * changes the struct and returns a copy of it, so chaining the calls keeps every flag. A default
 * instance has no flags, so it builds only the avatar and hides the audio button.
 */
using UnityEngine;

public struct OddballRigCreationWizard
{
    // --------------------------------------------------------
    // Internal Enumerations
    // --------------------------------------------------------

    [System.Flags]
    private enum Options
    {
        /// <summary>
        /// Each option is its own bit, so options combine with | and are tested with &amp;.
        /// </summary>
        None = 0x0,
        EnableAnimation = 0x1,
        EnableAudio = 0x2,
        EnableSpriteOffset = 0x4,
        EnableUIScaling = 0x8,

        EnableAll = EnableAnimation | EnableAudio | EnableSpriteOffset | EnableUIScaling,
    }

    // --------------------------------------------------------
    // Private Members
    // --------------------------------------------------------

    private Options m_builderOptions;

    /// <summary>
    /// Read only when animation is enabled.
    /// </summary>
    private Room m_room;

    /// <summary>
    /// Read only when sprite offset is enabled.
    /// </summary>
    private int m_spriteOffset;

    // --------------------------------------------------------
    // Public Methods
    // --------------------------------------------------------

    public OddballRigCreationWizard EnableAnimation(Room room)
    {
        m_builderOptions |= Options.EnableAnimation;
        m_room = room;

        return this;
    }

    public OddballRigCreationWizard EnableAudio()
    {
        m_builderOptions |= Options.EnableAudio;

        return this;
    }

    public OddballRigCreationWizard EnableSpriteOffset(int offset)
    {
        m_builderOptions |= Options.EnableSpriteOffset;
        m_spriteOffset = offset;

        return this;
    }

    public OddballRigCreationWizard EnableUIScaling()
    {
        m_builderOptions |= Options.EnableUIScaling;

        return this;
    }

    public GameObject Build(Transform locator, Character data)
    {
        // Load the prefab rig and add it to the hierarchy.
        GameObject prefab = Resources.Load<GameObject>(CharacterBuilder.OddballRigAsset);
        // SetParent with false keeps the prefab's local position, rotation and scale relative to
        // the locator.
        GameObject rig = Object.Instantiate(prefab);
        rig.transform.SetParent(locator, false);

        // Enable animation if applicable.
        if ((m_builderOptions & Options.EnableAnimation) == Options.EnableAnimation)
        {
            CharacterAnimation animation = rig.GetComponent<CharacterAnimation>();
            // When the character has no animation, the rig's existing default clip is played.
            if (data.Animation != null)
            {
                animation.DefaultClip = data.Animation;
            }
            animation.Initialise(m_room);
            animation.Play();
        }

        // Enable audio if applicable, otherwise hide the audio button.
        CharacterAudio audio = rig.GetComponent<CharacterAudio>();
        if ((m_builderOptions & Options.EnableAudio) == Options.EnableAudio)
        {
            audio.Character = data;
            // The audio button is shown and the volume set to 0.3 only when audio is enabled.
            audio.Volume = 0.3f;
            audio.Button.SetActive(true);
        }
        else
        {
            // Without the audio option, the button is still hidden, so the CharacterAudio
            // component must exist on the rig either way.
            audio.Button.SetActive(false);
        }
        
        // Create character avatar.
        CharacterBuilder builder = rig.GetComponent<CharacterBuilder>();
        // Unused nodes are culled for this character before the avatar is built in its Normal
        // evolution state.
        builder.CullUnusedNodes(data);
        builder.Build(data, CharacterEvolutionMappings.EvoState.Normal);

        // SpriteOffset sets the character sprite above or below UI sprites.
        if ((m_builderOptions & Options.EnableSpriteOffset) == Options.EnableSpriteOffset)
        {
            // Uses the locator's sibling index together with the stored offset.
            builder.SetSpriteOffsets(locator.GetSiblingIndex(), m_spriteOffset);
        }

        // UIScaling sets a UI defined scale on the character UI.
        if ((m_builderOptions & Options.EnableUIScaling) == Options.EnableUIScaling)
        {
            // Applies the character's UI scale factor uniformly on all three axes.
            rig.transform.localScale = new Vector3(data.UIScaleFactor, data.UIScaleFactor, data.UIScaleFactor);
        }

        return rig;
    }
}
