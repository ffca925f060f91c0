using UnityEngine;
using UnityEngine.UI;

public class DCButton : Button
{
	// This button is different from a normal Unity button in so far as
	// it has callToAction variants of each state, and it has a ready state
	// that plays a particular animation when it is awake
	public GameObject m_Normal;
	public GameObject m_Highlighted;
	public GameObject m_Pressed;
	public GameObject m_Disabled;
	
	public GameObject m_NormalCTA;
	public GameObject m_HighlightedCTA;
	public GameObject m_PressedCTA;
	//note: we don't need a disabled call to action
	
	public Animation m_readyAnimation;
	public GameObject[] m_readyOnlyObjects;

	[SerializeField]
	private bool m_IsCTA;
	
	bool m_IsReady;
	
	public bool CallToActionEnabled
	{
		get { return m_IsCTA; }
		set
		{
			m_IsCTA = value;
			DoStateTransition(currentSelectionState, true);
		}
	}
	
	public bool ReadyEnabled
	{
		get { return m_IsReady; }
		set
		{
			if (m_readyAnimation != null) {
				if (value == true && !m_IsReady)
				{
					// Animation has just become ready.
					// If the state transition doesn't stop the animation as well,
					// then this stops it.
					m_readyAnimation.Stop();
					m_readyAnimation.Play();
				}
				
				if (value == false && m_IsReady)
				{
					// Animation is no longer ready.
					
					// Reset the animation onto the first frame.
					// If the state transition doesn't stop the animation as well,
					// then this stops it.
					m_readyAnimation.clip.SampleAnimation(m_Normal, 0.0f);
					m_readyAnimation.Stop();
					
					// Hide the 'ready' accessories.
					if (m_readyOnlyObjects != null)
					{
						foreach (GameObject go in m_readyOnlyObjects)
						{
							go.SetActive(false);
						}
					}
				}
			}
			
			m_IsReady = value;
		}
	}
	
	
	protected override void DoStateTransition( SelectionState state, bool instant )
	{
		if (!interactable)
			state = SelectionState.Disabled;
		
		// Deactivate all of the selection game objects that are allowed deactivation by the state we're transitioning to.
		// Then simply activate the state game object client-side.
		switch (state)
		{
			case SelectionState.Disabled:
				EnableGameObject(m_Normal, false);
				EnableGameObject(m_Highlighted, false);
				EnableGameObject(m_Pressed, false);
				EnableGameObject(m_Disabled, true);
				
				EnableGameObject(m_NormalCTA, false);
				EnableGameObject(m_HighlightedCTA, false);
				EnableGameObject(m_PressedCTA, false);
				break;
			case SelectionState.Highlighted:
				EnableGameObject(m_Normal, !CallToActionEnabled && m_Highlighted == null);
				EnableGameObject(m_Highlighted, !CallToActionEnabled && m_Highlighted != null);
				EnableGameObject(m_Pressed, false);
				EnableGameObject(m_Disabled, false);
				
				EnableGameObject(m_NormalCTA, CallToActionEnabled && m_HighlightedCTA == null);
				EnableGameObject(m_HighlightedCTA, CallToActionEnabled && m_HighlightedCTA != null);
				EnableGameObject(m_PressedCTA, false);
				break;
			case SelectionState.Normal:
				EnableGameObject(m_Normal, !CallToActionEnabled);
				EnableGameObject(m_Highlighted, false);
				EnableGameObject(m_Pressed, false);
				EnableGameObject(m_Disabled, false);
				
				EnableGameObject(m_NormalCTA, CallToActionEnabled);
				EnableGameObject(m_HighlightedCTA, false);
				EnableGameObject(m_PressedCTA, false);
				break;
			case SelectionState.Pressed:
				EnableGameObject(m_Normal, false);
				EnableGameObject(m_Highlighted, false);
				EnableGameObject(m_Pressed, !CallToActionEnabled);
				EnableGameObject(m_Disabled, false);
				
				EnableGameObject(m_NormalCTA, false);
				EnableGameObject(m_HighlightedCTA, false);
				EnableGameObject(m_PressedCTA, CallToActionEnabled);
				break;
		}
		
		// Generically, we'll attempt to play the ready animation only when it needs to begin that.
		// If the player is hovering over this button at all, they will also see the generic highlight state anyway.
		if (m_readyAnimation != null &&
		    m_IsReady &&
		    !m_readyAnimation.isPlaying)
		{
			m_readyAnimation.Stop();
			m_readyAnimation.Play();
		}
	}
	
	
	private void EnableGameObject(GameObject go, bool enable)
	{
		if (go != null)
		{
			go.SetActive(enable);
		}
	}
}
