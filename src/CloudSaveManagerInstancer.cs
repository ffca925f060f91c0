using UnityEngine;

/// <summary>
/// Creates the platform's CloudSaveManager on this object and initialises it.
/// </summary>
public class CloudSaveManagerInstancer : MonoBehaviour
{
	void Awake()
	{
		CloudSaveManager manager = gameObject.AddComponent<CloudSaveManager_Android>();
		manager.Initialise(this);
	}
}
