/*
 * Makes a set of buttons behave like tabs. Awake hooks every button's click to ChangeColor, which
 * paints the clicked button ActiveColor and all others InactiveColor. OnEnable resets the
 * highlight to the first button each time the group is enabled.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Util.UI.Buttons
{
    public class ButtonGroup : MonoBehaviour
    {
        [SerializeField]
        Button[] Targets;

        public Color ActiveColor;
        public Color InactiveColor;
        void Awake()
        {
            foreach (Button target in Targets)
            {
                // Each foreach iteration captures its own target, so every listener passes the
                // button that was actually clicked.
                target.onClick.AddListener(() => ChangeColor(target));
            }
        }

        void OnEnable()
        {
            for (int i = 0; i < Targets.Length; ++i)
            {
                // Index 0 is the default selection. Example: with three buttons, enabling the
                // group paints button 0 active and buttons 1 and 2 inactive.
                Targets[i].image.color = i == 0 ? ActiveColor : InactiveColor;
            }
        }

        public void ChangeColor(Button activeButton)
        {
            foreach (Button button in Targets)
            {
                // Compares by reference; a button outside Targets leaves every target inactive.
                button.image.color = (button == activeButton) ? ActiveColor : InactiveColor;
            }
        }
    }
}
