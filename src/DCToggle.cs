/*
 * Shows toggle states by switching whole GameObjects instead of tinting: normal, highlighted,
 * pressed and disabled each have off and on variants, and all but disabled also have
 * call-to-action variants. DoStateTransition first turns the variants off, then enables the one
 * that matches the selection state, isOn and CallToActionEnabled. Where a highlighted or
 * disabled-on variant is unassigned, it falls back to another variant. A listener added in Awake
 * redraws when the value changes. An optional ready animation is restarted or rewound to its first
 * frame by RefreshAnimationState, which runs on every transition and whenever ReadyEnabled
 * changes.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class DCToggle : Toggle
{
	public GameObject m_NormalOff;
	public GameObject m_HighlightedOff;
	public GameObject m_PressedOff;
	public GameObject m_DisabledOff;
	public GameObject m_NormalOn;
	public GameObject m_HighlightedOn;
	public GameObject m_PressedOn;
	public GameObject m_DisabledOn;
	
	public GameObject m_NormalOffCTA;
	public GameObject m_HighlightedOffCTA;
	public GameObject m_PressedOffCTA;
	public GameObject m_NormalOnCTA;
	public GameObject m_HighlightedOnCTA;
	public GameObject m_PressedOnCTA;
	
	public Animation m_readyAnimation;
	public GameObject[] m_readyOnlyObjects;
	
	/// <summary>
	/// Invoked after the base click handling, alongside onValueChanged.
	/// </summary>
	public Button.ButtonClickedEvent m_onClick;
	
	[SerializeField] private bool m_IsCTA;
	/// <summary>
	/// The last isOn seen by InternalUpdateOnOffState, so it redraws only on a real change.
	/// </summary>
	bool m_internalIsOn;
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
		get 
		{ 
			return m_IsReady; 
		}
		set
		{
			// Only a change in readiness touches the animation; setting the same value again does
			// nothing.
			if (m_readyAnimation != null &&
			    value != m_IsReady)
			{
				RefreshAnimationState(value);
			}
			
			m_IsReady = value;
		}
	}
	
	public void RefreshAnimationState(bool value)
	{
		bool wasActive = m_readyAnimation.gameObject.activeSelf;
		
		// Stop animations any which way on this game object, then make sure it is enabled,
		// then play the appropriate animation.
		m_readyAnimation.gameObject.SetActive(true);
		m_readyAnimation.enabled = false;
		m_readyAnimation.enabled = true;
		
		// Cancels a reset still pending from an earlier not-ready call, so it cannot stop an
		// animation that is about to restart.
		StopCoroutine("ResetAnimation");
		
		if (value == true)
		{
			// Animation has just become ready.
			if (m_readyAnimation[m_readyAnimation.clip.name].time == 0.0f)
			{
				// Restarts only when the clip is at time zero, so a transition in the middle of
				// playback does not restart it.
				m_readyAnimation.Stop();
				m_readyAnimation.Play();
			}
			
			// Restores the object's earlier active state; in the not-ready branch the coroutine
			// does this after its stop.
			m_readyAnimation.gameObject.SetActive(wasActive);
		}
		else
		{
			// Animation is no longer ready.
			StartCoroutine("ResetAnimation", wasActive);
		}
	}
	
	IEnumerator ResetAnimation(bool previouslyActive)
	{
		// Hide the accessories and put the animation on its first frame.
		if (m_readyOnlyObjects != null)
		{
			foreach (GameObject go in m_readyOnlyObjects)
			{
				go.SetActive(false);
			}
		}
		
		// Playing and then setting the time to zero puts the clip on its first frame before it is
		// stopped.
		m_readyAnimation.Play();
		m_readyAnimation[m_readyAnimation.clip.name].time = 0.0f;
		
		// Stop the animation the frame after that.
		if (interactable)
		{
			// When the toggle is not interactable, the stop happens in the same frame without
			// waiting.
			yield return new WaitForEndOfFrame();
		}
		
		m_readyAnimation.Stop();
		
		// Finally, turn off the game object if it wasn't initially active.
		m_readyAnimation.gameObject.SetActive(previouslyActive);
	}
	
	
	protected override void Awake()
	{
		base.Awake();
		// m_internalIsOn starts equal to isOn, so only a real change later triggers a redraw.
		onValueChanged.AddListener(InternalUpdateOnOffState);
		m_internalIsOn = isOn;
	}
	
	
	protected override void DoStateTransition( SelectionState state, bool instant )
	{
		// m_NormalOff is left out because it is set from normalOff after the switch.
		DisableGameObject(m_HighlightedOff, m_PressedOff, m_DisabledOff, m_NormalOn, m_HighlightedOn, m_PressedOn, m_DisabledOn,
		                  m_NormalOffCTA, m_HighlightedOffCTA, m_PressedOffCTA, m_NormalOnCTA, m_HighlightedOnCTA, m_PressedOnCTA);
		
		bool normalOff = false;
		
		switch (state)
		{
			case SelectionState.Disabled:
				// With no m_DisabledOn assigned, the off image also stands in for the disabled on
				// state.
				EnableGameObject(m_DisabledOff, !isOn || m_DisabledOn == null);
				EnableGameObject(m_DisabledOn, isOn);
				break;
			case SelectionState.Highlighted:
				normalOff = !isOn && !CallToActionEnabled && m_HighlightedOff == null;
				EnableGameObject(m_HighlightedOff, !isOn && !CallToActionEnabled && m_HighlightedOff != null);
				EnableGameObject(m_NormalOffCTA, !isOn && CallToActionEnabled && m_HighlightedOffCTA == null);
				EnableGameObject(m_HighlightedOffCTA, !isOn && CallToActionEnabled && m_HighlightedOffCTA != null);
				EnableGameObject(m_NormalOn, isOn && !CallToActionEnabled && m_HighlightedOn == null);
				EnableGameObject(m_HighlightedOn, isOn && !CallToActionEnabled && m_HighlightedOn != null);
				EnableGameObject(m_NormalOnCTA, isOn && CallToActionEnabled && m_HighlightedOnCTA == null);
				EnableGameObject(m_HighlightedOnCTA, isOn && CallToActionEnabled && m_HighlightedOnCTA != null);
				break;
			case SelectionState.Normal:
				normalOff = !isOn && !CallToActionEnabled;
				
				EnableGameObject(m_NormalOffCTA, !isOn && CallToActionEnabled);
				EnableGameObject(m_NormalOn, isOn && !CallToActionEnabled);
				EnableGameObject(m_NormalOnCTA, isOn && CallToActionEnabled);
				break;
			case SelectionState.Pressed:
				EnableGameObject(m_PressedOff, !isOn && !CallToActionEnabled);
				EnableGameObject(m_PressedOffCTA, !isOn && CallToActionEnabled);
				EnableGameObject(m_PressedOn, isOn && !CallToActionEnabled);
				EnableGameObject(m_PressedOnCTA, isOn && CallToActionEnabled);
				break;
		}
		
		if (m_NormalOff != null)
		{
			m_NormalOff.SetActive(normalOff);
		}
		
		if (m_readyAnimation != null)
		{
			RefreshAnimationState(m_IsReady);
		}
	}
	
	public override void OnPointerClick(UnityEngine.EventSystems.PointerEventData eventData) 
	{ 
		base.OnPointerClick(eventData); 
		
		if( m_onClick != null ) 
			m_onClick.Invoke(); 
	}
	
	
	private void DisableGameObject(params GameObject[] gos)
	{
		foreach (GameObject go in gos)
		{
			if (go != null)
			{
				go.SetActive(false);
			}
		}
	}
	
	private void EnableGameObject(GameObject go, bool enable)
	{
		// Only ever activates; deactivation is left to DisableGameObject at the start of each
		// transition.
		if (go != null && enable)
		{
			go.SetActive(true);
		}
	}
	
	
	void InternalUpdateOnOffState(bool isOn)
	{
		if (isOn != m_internalIsOn )
		{
			DoStateTransition(currentSelectionState, true);
		}
		m_internalIsOn = isOn;
	}
	
	
	public void SetIsOnStateSilently(bool on)
	{
		// Only persistent, Inspector-assigned listeners are muted; runtime listeners such as
		// InternalUpdateOnOffState still fire, so the visuals follow the new value.
		DisableEventListeners(onValueChanged);
		isOn = on;
		EnableEventListeners(onValueChanged);
	}
	
	
	static void DisableEventListeners(UnityEngine.Events.UnityEventBase unityEvent)
	{
		for (int i = 0; i < unityEvent.GetPersistentEventCount(); i++)
		{
			unityEvent.SetPersistentListenerState(i, UnityEngine.Events.UnityEventCallState.Off);
		}
	}
	
	static void EnableEventListeners(UnityEngine.Events.UnityEventBase unityEvent)
	{
		for (int i = 0; i < unityEvent.GetPersistentEventCount(); i++)
		{
			// Listeners are set back to RuntimeOnly whatever state they had before.
			unityEvent.SetPersistentListenerState(i, UnityEngine.Events.UnityEventCallState.RuntimeOnly);
		}
	}
}
