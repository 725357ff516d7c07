/*
 * Holds a process-wide press lock shared by buttons, plus helpers that wrap actions and their
 * arguments as onClick listeners. Also defines SubTargetGraphic, a graphic with its own ColorBlock
 * that crossfades to the color of a given button state.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Util.UI
{
    public static class SelectableController
    {
        /// <summary>
        /// Click操作一回だけ発生を防ぐ
        /// </summary>
        public static bool IsPress
        {
            // Static and false by default; it keeps its value across scenes until something resets
            // it.
            get;
            set;
        }

        public static void AddListener(Button button, Action action)
        {
            // The arguments are captured when the listener is added, so later calls use those
            // values.
            button.onClick.AddListener(() => action());
        }

        public static void AddListener<T>(Button button, Action<T> action, T argument)
        {
            button.onClick.AddListener(() => action(argument));
        }

        public static void AddListener<T1,T2>(Button button, Action<T1,T2> action, T1 argument1 , T2 argument2)
        {
            button.onClick.AddListener(() => action(argument1,argument2));
        }

        public static void RemoveListenerAll(Button button)
        {
            // Removes only listeners added from script; listeners set in the Inspector remain.
            button.onClick.RemoveAllListeners();
        }
    }

    /// <summary>
    /// スクリプトから別のObjectを操作する
    /// </summary>
    [Serializable]
    public class SubTargetGraphic
    {
        /// <summary>
        /// While this is null, both tween methods do nothing.
        /// </summary>
        public Graphic TargetGraphic = null;
        public ColorBlock colors = ColorBlock.defaultColorBlock;

        public SubTargetGraphic()
        {

        }
        public SubTargetGraphic(Graphic targetGraphic , ColorBlock colors)
        {
            TargetGraphic = targetGraphic;
            this.colors = colors;
        }

        public void StartColorTween(Color targetColor, bool instant)
        {
            if (TargetGraphic != null)
            {
                // instant means a fade time of 0; otherwise the fade uses colors.fadeDuration,
                // ignores time scale and includes alpha.
                TargetGraphic.CrossFadeColor(targetColor, instant ? 0 : colors.fadeDuration, true, true);
            }
        }

        public void StartColorTween(SelectionState state, bool instant)
        {
            if (TargetGraphic != null)
            {
                switch (state)
                {
                    case SelectionState.Normal:
                        TargetGraphic.CrossFadeColor(colors.normalColor, instant ? 0 : colors.fadeDuration, true, true);
                        break;
                    case SelectionState.Highlighted:
                        TargetGraphic.CrossFadeColor(colors.highlightedColor, instant ? 0 : colors.fadeDuration, true, true);
                        break;
                    case SelectionState.Pressed:
                        TargetGraphic.CrossFadeColor(colors.pressedColor, instant ? 0 : colors.fadeDuration, true, true);
                        break;
                    case SelectionState.Disabled:
                        TargetGraphic.CrossFadeColor(colors.disabledColor, instant ? 0 : colors.fadeDuration, true, true);
                        break;
                }
            }
        }

        /// <summary>
        /// Order matters: CustomButton casts Selectable's state into this enum by numeric value.
        /// </summary>
        public enum SelectionState
        {
            Normal,
            Highlighted,
            Pressed,
            Disabled,
        }
    }
}
