// Stand-in for the Unity engine: the UI components (state only; a Selectable counts the CanvasGroups above it).
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Empty in this stub, unlike Unity, which registers the graphic for a rebuild in the canvas
    /// update; here nothing is redrawn.
    /// </summary>
    public abstract class Graphic : UIBehaviour
    {
        public virtual Color color { get; set; } = Color.white;
        public Canvas canvas => GetComponentInParent<Canvas>();
        public virtual void SetMaterialDirty() { }
        public virtual void SetVerticesDirty() { }
        public virtual void SetAllDirty() { SetMaterialDirty(); SetVerticesDirty(); }
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Text : MaskableGraphic
    {
        public virtual string text { get; set; } = "";
    }

    public class Image : MaskableGraphic
    {
        Sprite m_OverrideSprite;
        float m_FillAmount = 1f;
        public Sprite sprite { get; set; }
        public Sprite overrideSprite { get => m_OverrideSprite != null ? m_OverrideSprite : sprite; set => m_OverrideSprite = value; }
        public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }
    }

    public class RawImage : MaskableGraphic
    {
        public Rect uvRect { get; set; } = new Rect(0f, 0f, 1f, 1f);
    }

    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        protected enum SelectionState { Normal, Highlighted, Pressed, Disabled }

        bool m_Interactable = true;
        bool m_Pressed;

        public bool interactable
        {
            get => m_Interactable;
            set
            {
                if (m_Interactable == value) return;
                m_Interactable = value;
                DoStateTransition(currentSelectionState, false);
            }
        }

        // The engine's rule: its own flag, and every CanvasGroup above it lets it interact.
        public virtual bool IsInteractable() => m_Interactable && CanvasGroup.Allow(transform, g => g.interactable);

        protected SelectionState currentSelectionState =>
            !IsInteractable() ? SelectionState.Disabled : m_Pressed ? SelectionState.Pressed : SelectionState.Normal;

        /// <summary>
        /// Empty in this stub, unlike Unity, which applies the color tint, sprite swap or animation
        /// for the state; here a state change shows nothing.
        /// </summary>
        protected virtual void DoStateTransition(SelectionState state, bool instant) { }

        protected override void OnEnable() => DoStateTransition(currentSelectionState, true);

        protected override void OnDisable()
        {
            m_Pressed = false;
            DoStateTransition(currentSelectionState, true);
        }

        /// <summary>
        /// Any pointer button presses here, unlike Unity, which reacts only to the left button and
        /// also makes the object the selected one.
        /// </summary>
        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (!IsActive() || !IsInteractable()) return;
            m_Pressed = true;
            DoStateTransition(currentSelectionState, false);
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
            m_Pressed = false;
            DoStateTransition(currentSelectionState, false);
        }

        public virtual void OnDeselect(BaseEventData eventData) => DoStateTransition(currentSelectionState, false);
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        /// <summary>
        /// Any pointer button clicks here, unlike Unity, which invokes onClick only for the left
        /// button.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (!IsActive() || !IsInteractable()) return;
            onClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }

        bool m_IsOn;
        ToggleGroup m_Group;

        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();

        public ToggleGroup group
        {
            get => m_Group;
            set => SetToggleGroup(value, true);
        }

        public bool isOn { get => m_IsOn; set => Set(value); }

        protected override void OnEnable()
        {
            base.OnEnable();
            SetToggleGroup(m_Group, false);
        }

        protected override void OnDisable()
        {
            SetToggleGroup(null, false);
            base.OnDisable();
        }

        void SetToggleGroup(ToggleGroup newGroup, bool setMemberValue)
        {
            var old = m_Group;
            if (m_Group != null) m_Group.UnregisterToggle(this);
            if (setMemberValue) m_Group = newGroup;
            if (newGroup != null && IsActive()) newGroup.RegisterToggle(this);
            if (newGroup != null && newGroup != old && isOn && IsActive()) newGroup.NotifyToggleOn(this);
        }

        void Set(bool value)
        {
            if (m_IsOn == value) return;
            m_IsOn = value;
            if (m_Group != null && IsActive() && (m_IsOn || (!m_Group.AnyTogglesOn() && !m_Group.allowSwitchOff)))
            {
                m_IsOn = true;
                m_Group.NotifyToggleOn(this);
            }
            onValueChanged.Invoke(m_IsOn);
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (!IsActive() || !IsInteractable()) return;
            isOn = !isOn;
        }
    }

    public class ToggleGroup : UIBehaviour
    {
        readonly List<Toggle> m_Toggles = new List<Toggle>();
        public bool allowSwitchOff { get; set; }

        internal void RegisterToggle(Toggle toggle)
        {
            if (!m_Toggles.Contains(toggle)) m_Toggles.Add(toggle);
        }

        internal void UnregisterToggle(Toggle toggle) => m_Toggles.Remove(toggle);

        public void NotifyToggleOn(Toggle toggle)
        {
            if (toggle == null || !m_Toggles.Contains(toggle))
                throw new ArgumentException(string.Format("Toggle {0} is not part of ToggleGroup {1}", toggle, this));
            foreach (var t in m_Toggles.ToArray())
                if (t != toggle) t.isOn = false;
        }

        public bool AnyTogglesOn() => m_Toggles.Exists(t => t.isOn);

        public void SetAllTogglesOff()
        {
            bool old = allowSwitchOff;
            allowSwitchOff = true;
            foreach (var t in m_Toggles.ToArray()) t.isOn = false;
            allowSwitchOff = old;
        }
    }

    // No layout runs here: the position is kept as set.
    public class ScrollRect : UIBehaviour
    {
        public RectTransform content { get; set; }
        public float verticalNormalizedPosition { get; set; } = 1f;
    }
}
