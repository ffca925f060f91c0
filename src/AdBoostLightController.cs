/*
 * Animates the wheel's decorative lights. During a spin, FixedUpdate moves four lit positions in
 * the lights ring back one slot every lightMoveSpeed seconds, wrapping to the end of the list.
 * During a reward show, the corner groups and the globe blink every 0.2 seconds. Both modes share
 * lightMoveTimer, and ResetLights turns everything off, restores the starting indices and stops
 * both modes.
 */
using UnityEngine;
using System.Collections.Generic;

public class AdBoostLightController : MonoBehaviour
{

	public GameObject glowGlobe;
	public GameObject glowArrow;
	public List<GameObject> lights;

	public List<GameObject> upperLeftLights;
	public List<GameObject> lowerLeftLights;

	public List<GameObject> upperRightLights;
	public List<GameObject> lowerRightLights;

	bool spinLightShowStarted=false;
	bool rewardLightShowStarted=false;

	/// <summary>
	/// The four lit positions start at indices 3, 8, 12 and 17, so lights needs at least 18 entries
	/// for StartSpinLights to read them.
	/// </summary>
	int firstLightIndex=3;
	int secondLightIndex=8;
	int thirdLightIndex=12;
	int fourthLightIndex=17;

	/// <summary>
	/// Seconds between spin steps; the reward blink uses a fixed 0.2 instead.
	/// </summary>
	float lightMoveSpeed= 0.1f;
	float lightMoveTimer=0f;

	// Use this for initialization
	void Start ()
	{
		SetLightsOff();
	}
	
	void FixedUpdate ()
	{
		if(spinLightShowStarted)
		{
			// Inside FixedUpdate, Time.deltaTime returns the fixed timestep, so the timer advances
			// by that amount on each physics tick.
			lightMoveTimer+=Time.deltaTime;
			if(lightMoveTimer>=lightMoveSpeed)
			{
				MoveLights();
				lightMoveTimer=0f;
			}
		}

		if(rewardLightShowStarted)
		{
			// Both modes add to the same timer and zero it when they fire, so if both flags are
			// set, each mode's step resets the other's progress.
			lightMoveTimer+=Time.deltaTime;
			if(lightMoveTimer>=0.2f)
			{
				UpdateRewardLightShow();
				lightMoveTimer=0f;
			}
		}
	}

	void SetLightsOff()
	{
		if(glowGlobe!=null)
		{
			glowGlobe.SetActive(false);
		}
		
		if(glowArrow!=null)
		{
			glowArrow.SetActive(false);
		}
		
		if(lights!=null)
		{
			// Each list is skipped when null, but a null entry inside a list would throw.
			for(int i=0; i<lights.Count; i++)
			{
				lights[i].SetActive(false);
			}
		}
		
		if(upperLeftLights!=null)
		{
			for(int i=0; i<upperLeftLights.Count; i++)
			{
				upperLeftLights[i].SetActive(false);
			}
		}
		
		if(upperRightLights!=null)
		{
			for(int i=0; i<upperRightLights.Count; i++)
			{
				upperRightLights[i].SetActive(false);
			}
		}
		
		if(lowerLeftLights!=null)
		{
			for(int i=0; i<lowerLeftLights.Count; i++)
			{
				lowerLeftLights[i].SetActive(false);
			}
		}
		
		if(lowerRightLights!=null)
		{
			for(int i=0; i<lowerRightLights.Count; i++)
			{
				lowerRightLights[i].SetActive(false);
			}
		}
	}

	public void ResetLights()
	{
		SetLightsOff();

		firstLightIndex=3;
		secondLightIndex=8;
		thirdLightIndex=12;
		fourthLightIndex=17;

		spinLightShowStarted=false;
		rewardLightShowStarted=false;
	}

	public void StartSpinLights()
	{
		// Resetting first turns all lights off and restores the starting indices, so every spin
		// begins from the same four lights.
		ResetLights ();
		spinLightShowStarted=true;

		GameObject first=lights[firstLightIndex];
		GameObject second=lights[secondLightIndex];
		GameObject third=lights[thirdLightIndex];
		GameObject fourth=lights[fourthLightIndex];

		// Only the first two entries are null-checked before all four are switched on, and the
		// show is flagged as running even if this check fails.
		if(first!=null&&second!=null)
		{
			first.SetActive(true);
			second.SetActive(true);
			third.SetActive(true);
			fourth.SetActive(true);

			spinLightShowStarted=true;
		}

	}

	public void StopSpinLights()
	{
		ResetLights ();
	}

	public void MoveLights()
	{
		if(lights!=null)
		{
			GameObject first=lights[firstLightIndex];
			GameObject second=lights[secondLightIndex];
			GameObject third=lights[thirdLightIndex];
			GameObject fourth=lights[fourthLightIndex];
			
			if(first!=null&&second!=null)
			{
				first.SetActive(false);
				second.SetActive(false);
				third.SetActive(false);
				fourth.SetActive(false);
			}
			
			// Each position moves one slot backwards. With 20 lights, index 0 becomes -1 and is
			// wrapped to 19 below.
			firstLightIndex--;
			secondLightIndex--;
			thirdLightIndex--;
			fourthLightIndex--;
			
			if(firstLightIndex<0)
			{
				firstLightIndex=lights.Count-1;
			}
			if(secondLightIndex<0)
			{
				secondLightIndex=lights.Count-1;
			}
			if(thirdLightIndex<0)
			{
				thirdLightIndex=lights.Count-1;
			}
			if(fourthLightIndex<0)
			{
				fourthLightIndex=lights.Count-1;
			}
			
			// The lights are looked up again after wrapping, so the newly lit set is always within
			// range.
			first=lights[firstLightIndex];
			second=lights[secondLightIndex];
			third=lights[thirdLightIndex];
			fourth=lights[fourthLightIndex];
			
			if(first!=null&&second!=null)
			{
				first.SetActive(true);
				second.SetActive(true);
				third.SetActive(true);
				fourth.SetActive(true);
			}
		}

	}

	public void ShowRewardLights(bool show)
	{
		// The show is flagged as running whatever the value of show, which only controls the
		// arrow.
		rewardLightShowStarted=true;

		if(glowArrow!=null)
		{
			glowArrow.SetActive(show);
		}

		// Only the upper-left and lower-right groups are switched on here. If the other two groups
		// are off, as after ResetLights, each toggle then swaps which diagonal pair is lit.
		if(upperLeftLights!=null)
		{
			for(int i=0; i<upperLeftLights.Count; i++)
			{
				upperLeftLights[i].SetActive(true);
			}
		}
		
		if(lowerRightLights!=null)
		{
			for(int i=0; i<lowerRightLights.Count; i++)
			{
				lowerRightLights[i].SetActive(true);
			}
		}

		if(glowGlobe!=null)
		{
			glowGlobe.SetActive(true);
		}
	}

	void UpdateRewardLightShow()
	{
		if(upperLeftLights!=null)
		{
			for(int i=0; i<upperLeftLights.Count; i++)
			{
				// Each light flips its current state, so a group blinks on and off every 0.2
				// seconds.
				upperLeftLights[i].SetActive(!upperLeftLights[i].activeSelf);
			}
		}
		
		if(upperRightLights!=null)
		{
			for(int i=0; i<upperRightLights.Count; i++)
			{
				upperRightLights[i].SetActive(!upperRightLights[i].activeSelf);
			}
		}
		
		if(lowerLeftLights!=null)
		{
			for(int i=0; i<lowerLeftLights.Count; i++)
			{
				lowerLeftLights[i].SetActive(!lowerLeftLights[i].activeSelf);
			}
		}
		
		if(lowerRightLights!=null)
		{
			for(int i=0; i<lowerRightLights.Count; i++)
			{
				lowerRightLights[i].SetActive(!lowerRightLights[i].activeSelf);
			}
		}
		
		if(glowGlobe!=null)
		{
			// The globe blinks in step with the corner lights.
			glowGlobe.SetActive(!glowGlobe.activeSelf);
		}
	}

}
