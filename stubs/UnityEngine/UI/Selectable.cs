// Stand-in for Unity's UnityEngine.UI Selectable, ColorBlock, Button, Toggle, Slider and InputField: pointer handlers
// move the selection state (Disabled while not interactable) and run the colour-tint transition on the target graphic;
// clicks and submits invoke the events when active and interactable. There is no selection (no EventSystem input).
using System;
using System.Collections;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [Serializable]
    public struct ColorBlock
    {
        [SerializeField] private Color m_NormalColor, m_HighlightedColor, m_PressedColor, m_SelectedColor, m_DisabledColor;
        [SerializeField] private float m_ColorMultiplier, m_FadeDuration;

        public Color normalColor { get => m_NormalColor; set => m_NormalColor = value; }
        public Color highlightedColor { get => m_HighlightedColor; set => m_HighlightedColor = value; }
        public Color pressedColor { get => m_PressedColor; set => m_PressedColor = value; }
        public Color selectedColor { get => m_SelectedColor; set => m_SelectedColor = value; }
        public Color disabledColor { get => m_DisabledColor; set => m_DisabledColor = value; }
        public float colorMultiplier { get => m_ColorMultiplier; set => m_ColorMultiplier = value; }
        public float fadeDuration { get => m_FadeDuration; set => m_FadeDuration = value; }

        public static ColorBlock defaultColorBlock => new ColorBlock
        {
            normalColor = new Color32(255, 255, 255, 255),
            highlightedColor = new Color32(245, 245, 245, 255),
            pressedColor = new Color32(200, 200, 200, 255),
            selectedColor = new Color32(245, 245, 245, 255),
            disabledColor = new Color32(200, 200, 200, 128),
            colorMultiplier = 1f,
            fadeDuration = 0.1f,
        };
    }

    public class Selectable : UIBehaviour
    {
        public enum Transition { None, ColorTint, SpriteSwap, Animation }
        protected enum SelectionState { Normal, Highlighted, Pressed, Disabled }

        [SerializeField] private Transition m_Transition = Transition.ColorTint;
        [SerializeField] private ColorBlock m_Colors = ColorBlock.defaultColorBlock;
        [SerializeField] private Graphic m_TargetGraphic;
        [SerializeField] private bool m_Interactable = true;
        private bool isPointerInside, isPointerDown;

        public Transition transition { get => m_Transition; set { m_Transition = value; OnSetProperty(); } }
        public ColorBlock colors { get => m_Colors; set { m_Colors = value; OnSetProperty(); } }
        public Graphic targetGraphic { get => m_TargetGraphic; set { m_TargetGraphic = value; OnSetProperty(); } }
        public Image image { get => m_TargetGraphic as Image; set => targetGraphic = value; }
        public bool interactable
        {
            get => m_Interactable;
            set { if (m_Interactable == value) { return; } m_Interactable = value; OnSetProperty(); }
        }

        public virtual bool IsInteractable() => m_Interactable;

        protected SelectionState currentSelectionState =>
            !IsInteractable() ? SelectionState.Disabled
            : isPointerDown ? SelectionState.Pressed
            : isPointerInside ? SelectionState.Highlighted
            : SelectionState.Normal;

        private void OnSetProperty() => DoStateTransition(currentSelectionState, false);

        protected override void Awake()
        {
            if (m_TargetGraphic == null) { m_TargetGraphic = GetComponent<Graphic>(); }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            isPointerDown = false;
            DoStateTransition(currentSelectionState, true);
        }

        protected override void OnDisable()
        {
            InstantClearState();
            base.OnDisable();
        }

        protected virtual void InstantClearState()
        {
            isPointerInside = false;
            isPointerDown = false;
            if (m_Transition == Transition.ColorTint) { StartColorTween(Color.white, true); }
        }

        protected virtual void DoStateTransition(SelectionState state, bool instant)
        {
            // SpriteSwap and Animation transitions do nothing here; Unity swaps the target image's
            // sprite or sets a trigger on the Animator for them.
            if (!gameObject.activeInHierarchy || m_Transition != Transition.ColorTint) { return; }
            Color color = state == SelectionState.Highlighted ? m_Colors.highlightedColor
                : state == SelectionState.Pressed ? m_Colors.pressedColor
                : state == SelectionState.Disabled ? m_Colors.disabledColor
                : m_Colors.normalColor;
            StartColorTween(color * m_Colors.colorMultiplier, instant);
        }

        private void StartColorTween(Color color, bool instant)
        {
            if (m_TargetGraphic != null) { m_TargetGraphic.CrossFadeColor(color, instant ? 0f : m_Colors.fadeDuration, true, true); }
        }

        protected bool IsPressed() => IsActive() && isPointerInside && isPointerDown;

        private void EvaluateAndTransition()
        {
            if (IsActive() && IsInteractable()) { DoStateTransition(currentSelectionState, false); }
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) { return; }
            isPointerDown = true;
            EvaluateAndTransition();
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) { return; }
            isPointerDown = false;
            EvaluateAndTransition();
        }

        public virtual void OnPointerEnter(PointerEventData eventData)
        {
            isPointerInside = true;
            EvaluateAndTransition();
        }

        public virtual void OnPointerExit(PointerEventData eventData)
        {
            isPointerInside = false;
            EvaluateAndTransition();
        }
    }

    public class Button : Selectable
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }

        private void Press()
        {
            if (IsActive() && IsInteractable()) { m_OnClick.Invoke(); }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left) { Press(); }
        }

        public virtual void OnSubmit(BaseEventData eventData)
        {
            Press();
            // The button shows as pressed for one fade, then returns to its state (unscaled time).
            if (!IsActive() || !IsInteractable()) { return; }
            DoStateTransition(SelectionState.Pressed, false);
            StartCoroutine(OnFinishSubmit());
        }

        private IEnumerator OnFinishSubmit()
        {
            for (float elapsed = 0f; elapsed < colors.fadeDuration; elapsed += Time.unscaledDeltaTime) { yield return null; }
            DoStateTransition(currentSelectionState, false);
        }
    }

    public class Toggle : Selectable
    {
        /// <summary>
        /// Unlike Unity's, this event class is not [Serializable], so the Serial field rules leave
        /// onValueChanged out of JSON and of copies made through them.
        /// </summary>
        public class ToggleEvent : UnityEvent<bool> { }

        public ToggleEvent onValueChanged = new ToggleEvent();
        [SerializeField] private bool m_IsOn;

        public bool isOn
        {
            get => m_IsOn;
            set { if (m_IsOn == value) { return; } m_IsOn = value; onValueChanged.Invoke(value); }
        }

        private void InternalToggle()
        {
            if (IsActive() && IsInteractable()) { isOn = !isOn; }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left) { InternalToggle(); }
        }

        public virtual void OnSubmit(BaseEventData eventData) => InternalToggle();
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }

        [SerializeField] private float m_MaxValue = 1f;
        [SerializeField] private float m_Value;
        /// <summary>
        /// onValueChanged is a property here, so it is never serialized or copied by the Serial
        /// rules; Unity keeps the event in a serialized field.
        /// </summary>
        public SliderEvent onValueChanged { get; set; } = new SliderEvent();

        public float maxValue { get => m_MaxValue; set { m_MaxValue = value; this.value = m_Value; } }
        public virtual float value
        {
            get => m_Value;
            set
            {
                // The lower bound is always 0 here; Unity clamps between minValue and maxValue and
                // rounds the value when wholeNumbers is set.
                float clamped = Mathf.Clamp(value, 0f, m_MaxValue);
                if (m_Value == clamped) { return; }
                m_Value = clamped;
                onValueChanged.Invoke(clamped);
            }
        }
    }

    public class InputField : Selectable
    {
        [SerializeField] private string m_Text = "";
        [SerializeField] private int m_CharacterLimit;

        public int characterLimit { get => m_CharacterLimit; set { m_CharacterLimit = value; text = m_Text; } }
        public string text
        {
            get => m_Text;
            set
            {
                value = value ?? "";
                // Setting the text only truncates it to the limit here and raises no event;
                // Unity's InputField also invokes onValueChanged when the text changes.
                m_Text = 0 < m_CharacterLimit && m_CharacterLimit < value.Length ? value.Substring(0, m_CharacterLimit) : value;
            }
        }
    }
}
