/*
 * Holds project-wide build and store settings in an asset loaded from Resources under the name
 * ProjectConfig, plus a list of further config assets that GetConfig searches by type.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace MelriLor.Core
{
    public class ProjectConfig : ScriptableObject
    {
        public string AppName;
        public string AppShortName;
        public string BuildNumber;
        public string BuildTime;
        public string BuildBundleIdentifier;
        public string BuildVersion;
        public string iTunesApplicationIdentifier;
        public string GooglePlayProjectIdentifier;
        public List<string> Languages;

        public List<ScriptableObject> Configs = new List<ScriptableObject>();

        private static ProjectConfig s_instance = null;

		/// <summary>
		/// Matches the exact runtime type only, so a subclass of the requested type is not found.
		/// The first match in list order wins, and null means none.
		/// </summary>
		public ScriptableObject GetConfig(Type type)
		{
			foreach(var item in Configs)
			{
				if (item.GetType() == type) 
				{
					return item;
				}
			}

			return null;
		}

        public T GetConfig<T>() where T : ScriptableObject
        {
            foreach (var item in Configs)
            {
                // The is test also accepts subclasses of T and skips null entries.
                if (item is T) 
				{
					return item as T;
				}
            }

            return null;
        }

        public static ProjectConfig Instance
        {
            get
            {
                // A failed load leaves the field null, so the next access tries loading again.
                if( s_instance == null )
                {
                    s_instance = Resources.Load("ProjectConfig") as ProjectConfig;
                }

                return s_instance;
            }
        }
    }
}
