/*
 * Receives an animation event and forwards it to every IAnimListener component on the listed
 * GameObjects. The event's object reference is cast to an AnimationClip, which is null if the
 * reference is missing or is not a clip.
 */
using UnityEngine;
using System.Collections.Generic;

public class AnimationListener : MonoBehaviour {
	
	//--------------------------
	// Vars
	//--------------------------
	
	//..........................
	// Public
	//..........................
	
	public List<GameObject> objectsWithMethods;
	
	//--------------------------
	// Methods
	//--------------------------
	
	//..........................
	// Event Handlers
	//..........................
	
	//Called by an animation event when the animation has completed
	public void OnAnimationEnd(AnimationEvent sender) {
		// A null list or null entries are skipped, and one object may hold several listeners that
		// are each called.
		if (objectsWithMethods != null) {
			for (int i=0;i<objectsWithMethods.Count;i++) {
				if (objectsWithMethods[i] != null) {
					MonoBehaviour[] scripts = objectsWithMethods[i].GetComponents<MonoBehaviour>();
					if (scripts!=null && scripts.Length>0) {
						for (int j=0;j<scripts.Length;j++) {
							if (scripts[j] is IAnimListener) {
								((IAnimListener)scripts[j]).OnAnimationEnd(sender.objectReferenceParameter as AnimationClip);
								
							}
						}
					}
				}
			}
		}
	}
}
