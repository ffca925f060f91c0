/*
 * Attribute attaching a name/value pair to a field or property, and several of them may sit on one
 * member.
 */
using System;

namespace MelriLor.Core.Settings
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true) ]
    public class ConfigValueMetaData : Attribute
    {
        public string Name;
        public string Value;
        
        public ConfigValueMetaData( string name, string value )
        {
            Name = name;
            Value = value;
        }
    }

}
