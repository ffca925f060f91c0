using MelriLor.Core;
using UnityEngine;

public abstract class SingletonInstance<T> : MonoBehaviour where T : SingletonInstance<T>
{
    // Returns the instance of this singleton.
    public static T Instance { get; private set; }
	
	protected virtual void Awake()
	{
		// Only run if you are not destroyed
		if(Instance == null)
		{
			Instance = this as T;
		}
		else
		{
            //  Fatal error, should not have multiple instances!
            Log.Error("An instance of " + typeof(T) + " already exists");
		}
	}
}
