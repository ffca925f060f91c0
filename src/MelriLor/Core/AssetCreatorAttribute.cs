using System;

namespace MelriLor.Core
{
    /// <summary>
    /// Marks a ScriptableObject type that the editor tools offer to create as an asset.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class AssetCreatorAttribute : Attribute
    {
    }
}
