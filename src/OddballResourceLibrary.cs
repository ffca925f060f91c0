using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Provides resources required for the creation of Oddballs at run time.
/// </summary>
public class OddballResourceLibrary : MonoBehaviour
{
    // --------------------------------------------------------
    // Public Exposed Members
    // --------------------------------------------------------

    public Character[] OddballDefinitions;

    public Sprite[] OddballSprites;

    // --------------------------------------------------------
    // Private Members
    // --------------------------------------------------------

    private Dictionary<string, Character> Definitions { get; set; }

    private Dictionary<string, Sprite> Sprites { get; set; }

    private void Awake()
    {
        Definitions = new Dictionary<string, Character>();
        for (int index = 0; index < OddballDefinitions.Length; index++)
        {
            if (OddballDefinitions[index].Definitions.Length > 0)
            {
                Definitions.Add(OddballDefinitions[index].Definitions[0].Name, OddballDefinitions[index]);
            }
        }

        Sprites = new Dictionary<string, Sprite>();
        for (int index = 0; index < OddballSprites.Length; index++)
        {
            if (OddballSprites[index] != null)
            {
                Sprites.Add(OddballSprites[index].name, OddballSprites[index]);
            }
        }
    }

    // --------------------------------------------------------
    // Public Methods
    // --------------------------------------------------------

    /// <summary>
    /// Returns the Character corresponding to the specified name.
    /// </summary>
    public Character GetDefinition(string name)
    {
        Character result = null;

        if (Definitions.TryGetValue(name, out result))
        {
            return result;
        }

        return null;
    }

    /// <summary>
    /// Returns the Sprite corresponding to the specified name.
    /// </summary>
    public Sprite GetSprite(string name)
    {
        Sprite result = null;

        if (Sprites.TryGetValue(name, out result))
        {
            return result;
        }

        return null;
    }
}
