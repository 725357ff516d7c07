/*
 * A uGUI Button extended with a shared one-press lock, an optional click sound, an Escape key
 * hook, extra graphics that follow its color tint, and long-press events. Clicks and submits pass
 * only while SelectableController.IsPress is clear and no long press has reached the threshold. A
 * press that passes may set that lock, plays the SE through SoundManager and then calls the base
 * handler. The listener added in Awake clears the lock after onClick runs. Update times how long
 * the button is held and raises the long-press start and end events.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using Util.Singleton;
using Util.Sounds;
using UnityEngine.Events;

namespace Util.UI.Buttons
{
    public class CustomButton : Button
    {
        /// <summary>
        /// 押下後に押せない状況を解除するか
        /// </summary>
        [Tooltip("押下後に押せない状況を解除するか")]
        public bool AfterPressOff = true;
        /// <summary>
        /// 押下後に押せない状況を解除するか
        /// </summary>
        [Tooltip("押下後に押せない状況を解除するか")]
        public bool IsPressSet = true;
        /// <summary>
        /// 押下時にSEを鳴らすかどうか
        /// </summary>
        [Tooltip("押下時にSEを鳴らすかどうか")]
        public bool IsPlaySe;
        /// <summary>
        /// Sound played on a press when IsPlaySe is set and SoundManager has it loaded.
        /// </summary>
        public SE Se;
        protected bool isAddedEvent;
        /// <summary>
        /// EscapeKeyに反応するかどうか
        /// </summary>
        [Tooltip("EscapeKeyに反応するかどうか")]
        public bool IsSetEscape = false;
        /// <summary>
        /// 色処理を適用するGraphicsたち
        /// </summary>
        public SubTargetGraphic[] SubTargetGraphics;

        /// <summary>
        /// 長押しと判定する時間のしきい値
        /// </summary>
        public float SwitchLongPressTime;

        /// <summary>
        /// 長押し経過時間
        /// </summary>
        protected float LongPressingTime;

        /// <summary>
        /// 長押し状態かどうか
        /// </summary>
        protected bool IsLongPressing;
        [Tooltip("長押し処理開始")]
        public UnityEvent onLongPressStart;
        [Tooltip("長押し処理終了")]
        public UnityEvent onLongPressEnd;

        protected override void Awake()
        {
            base.Awake();
            if (!(isAddedEvent) && AfterPressOff)
            {
                isAddedEvent = true;
                // Reached only when AfterPressOff is true, so the expression is always false and
                // the lock is cleared after every click. isAddedEvent keeps it from being added
                // twice.
                this.onClick.AddListener(() => SelectableController.IsPress = !AfterPressOff && SelectableController.IsPress);
            }
        }

        public override void OnPointerClick(PointerEventData eventData)
        {
            // When SwitchLongPressTime is 0, the long-press check is off. With a threshold of 1.5,
            // a hold whose accumulated time reaches 1.5 blocks the click.
            if (eventData.button == PointerEventData.InputButton.Left && enabled && interactable && !(SelectableController.IsPress) && (0 == SwitchLongPressTime || LongPressingTime < SwitchLongPressTime))
            {
                if (IsPressSet)
                {
                    // The lock is process-wide, so every other CustomButton ignores presses until
                    // it is cleared.
                    SelectableController.IsPress = true;
                }
                if (IsPlaySe && SoundManager.Instance.IsContainsSE(Se))
                {
                    // Passing restart replays the sound from the start on quick repeats. The
                    // IsContainsSE check avoids the exception PlaySE throws for an SE that is not
                    // loaded.
                    SoundManager.Instance.PlaySE(Se,false,0,true);
                }
                base.OnPointerClick(eventData);
            }
        }

        public override void OnSubmit(BaseEventData eventData)
        {
            // Same gate for submit input, without the left-button check.
            if (enabled && interactable && !(SelectableController.IsPress) && (0 == SwitchLongPressTime || LongPressingTime < SwitchLongPressTime))
            {
                if (IsPressSet)
                {
                    SelectableController.IsPress = true;
                }
                if (IsPlaySe && SoundManager.Instance.IsContainsSE(Se))
                {
                    SoundManager.Instance.PlaySE(Se,false,0, true);
                }
                base.OnSubmit(eventData);
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (IsSetEscape)
            {
                // Registered only while enabled, so a disabled button does not react to Escape.
                AndroidEscapeController.Instance.Add(KeyUpEscape);
            }
        }
        protected override void OnDisable()
        {
            base.OnDisable();
            if (IsSetEscape)
            {
                AndroidEscapeController.Instance.Remove(KeyUpEscape);
            }
        }

        private void KeyUpEscape()
        {
            Click();
        }

        protected override void InstantClearState()
        {
            base.InstantClearState();
            switch (transition)
            {
                case Transition.ColorTint :
                    // Extra graphics snap to white at once when the state is cleared.
                    if(SubTargetGraphics != null && 0 < SubTargetGraphics.Length)
                    {
                        foreach (var Target in SubTargetGraphics)
                        {
                            Target.StartColorTween(Color.white, true);
                        }
                    }
                    break;
            }
        }

        protected override void DoStateTransition(SelectionState state, bool instant)
        {
            base.DoStateTransition(state, instant);

            // The state is cast to SubTargetGraphic.SelectionState by numeric value. A value with
            // no matching case there leaves the graphics as they are.
            if (this.gameObject.activeInHierarchy)
            {
                switch (transition)
                {
                    case Transition.ColorTint:
                        if (SubTargetGraphics != null && 0 < SubTargetGraphics.Length)
                        {
                            foreach (var Target in SubTargetGraphics)
                            {
                                // instant is always true here, so extra graphics change without a
                                // fade whatever the base transition does.
                                Target.StartColorTween((SubTargetGraphic.SelectionState)state, true);
                            }
                        }
                        break;
                    default:
                        return;
                }
            }
        }

        public void Destroy(GameObject target)
        {
            UnityEngine.Object.Destroy(target);
        }

        public void Click()
        {
            // Clears the lock so the simulated left click passes, then restores the saved value.
            // If IsPress was true before the call, it is true again afterwards.
            bool isPress = SelectableController.IsPress;
            SelectableController.IsPress = false;
            OnPointerClick(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left });
            SelectableController.IsPress = isPress;
        }

        public void Click(bool isMuteSe)
        {
            if (isMuteSe)
            {
                // The sound is muted by switching IsPlaySe off for this one click and restoring it
                // afterwards.
                bool isPlaySe = IsPlaySe;
                IsPlaySe = false;

                Click();

                IsPlaySe = isPlaySe;
            }
            else
            {
                Click();
            }
        }

        public void AlignSubGraphiscsToMain()
        {
            foreach (var subGraphic in SubTargetGraphics)
            {
                // ColorBlock is a struct, so each extra graphic gets its own copy of the button's
                // colors.
                subGraphic.colors = colors;
            }
        }
        /// <summary>
        /// 長押し処理の処理関数
        /// </summary>
        protected void Update()
        {
            // Time builds up only while the button is interactable, the lock is clear and the
            // button is held. With a threshold of 1, start fires once in the first frame the total
            // reaches 1, and end fires in the first frame after release. A threshold of 0 makes
            // start fire on the first held frame.
            if (interactable && !(SelectableController.IsPress) && IsPressed())
            {
                LongPressingTime += Time.deltaTime;
                if (!(IsLongPressing) && SwitchLongPressTime <= LongPressingTime)
                {
                    onLongPressStart.Invoke();
                    IsLongPressing = true;
                }
            }
            else
            {
                LongPressingTime = 0;
                if (IsLongPressing)
                {
                    onLongPressEnd.Invoke();
                    IsLongPressing = false;
                }
            }
        }
    }
}
