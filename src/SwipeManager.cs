/*
 * Turns horizontal swipes, made with the first touch or with a mouse drag, into calls that shift
 * casinoSelector left or right. Update runs both detectors each frame. The detectors share the
 * press position fields, and each measures the distance from press to release against
 * minSwipeLength and ignores mostly vertical moves.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class SwipeManager : MonoBehaviour 
{
	public CasinoUISelector casinoSelector;

	public float minSwipeLength = 50f;
	Vector2 firstPressPos;
	Vector2 secondPressPos;
	Vector2 currentSwipe;

	/// <summary>
	/// This class only ever sets it to None.
	/// </summary>
	public static Swipe swipeDirection;

	#region Singleton

	private static SwipeManager _instance;

	public static SwipeManager Instance {
		get {
			if (_instance == null) {
				_instance = FindObjectOfType<SwipeManager> ();
			}

			return _instance;
		}
	}
	#endregion
		
	void Update () 
	{
		DetectSwipe ();
		DetectButtonSwipe ();
	}

	public void DetectSwipe () {
		if(Input.touches.Length > 0)
		{
			// Only the first touch is tracked, so extra fingers are ignored.
			Touch t = Input.GetTouch(0);
			if(t.phase == TouchPhase.Began) {
				firstPressPos = new Vector2(t.position.x, t.position.y);
			}

			if(t.phase == TouchPhase.Ended) {
				secondPressPos = new Vector2 (t.position.x, t.position.y);
				currentSwipe = new Vector3 (secondPressPos.x - firstPressPos.x, secondPressPos.y - firstPressPos.y);

				// make sure it was a legit swipe, not a tap
				if (currentSwipe.magnitude < minSwipeLength) {
					swipeDirection = Swipe.None;
					return;
				}

				currentSwipe.Normalize ();

				if (secondPressPos != firstPressPos) {
						
					// Example: a press at (100, 200) and a release at (40, 210) give a length of
					// about 60.8, which passes the default 50. Since |x| beats |y| and x is
					// negative, ShiftLeft is called.
					if (Mathf.Abs(currentSwipe.x) > Mathf.Abs(currentSwipe.y)) {
						if (currentSwipe.x < 0) {
							casinoSelector.ShiftLeft ();
						} else {
							casinoSelector.ShiftRight ();
						}
					}
				}
			}
		} else {
			swipeDirection = Swipe.None;
		}
	}


	public void DetectButtonSwipe () {
		if (Input.GetMouseButtonDown (0)) {
			firstPressPos = new Vector2 (Input.mousePosition.x, Input.mousePosition.y);
		}

		if (Input.GetMouseButtonUp (0)) {
			secondPressPos = new Vector2 (Input.mousePosition.x, Input.mousePosition.y);
			currentSwipe = new Vector2 (secondPressPos.x - firstPressPos.x, secondPressPos.y - firstPressPos.y);

			// make sure it was a legit swipe, not a tap
			if (currentSwipe.magnitude < minSwipeLength) {
				swipeDirection = Swipe.None;
				return;
			}

			currentSwipe.Normalize ();

			if (secondPressPos != firstPressPos) {

				if (Mathf.Abs (currentSwipe.x) > Mathf.Abs (currentSwipe.y)) {
					if (currentSwipe.x < 0) {
						casinoSelector.ShiftLeft ();
					} else {
						casinoSelector.ShiftRight ();
					}
				}
			} else {
				swipeDirection = Swipe.None;
			}
		}
	}
}
