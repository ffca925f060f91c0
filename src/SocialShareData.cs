/*
 * Asset holding candidate share texts and the sprite layers composed into a shared screenshot.
 */
using UnityEngine;

public class SocialShareData : ScriptableObject
{
    public string[] SocialText = null;

    public Sprite BackgroundLayer = null;
    public Sprite BehindApocalypseLayer = null;
    public Sprite EnvironmentLayer = null;
    public Sprite ApocalypseLayer = null;

}
