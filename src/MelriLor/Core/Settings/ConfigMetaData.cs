/*
 * Attribute giving a config a display name and a group, with default attribute usage rules.
 */
using System;

namespace MelriLor.Core.Settings
{
    public class ConfigMetaData : Attribute
    {
        public string Name;
        public string Group;
        
        public ConfigMetaData( string name, string group )
        {
            Name = name;
            Group = group;
        }
    }
}
