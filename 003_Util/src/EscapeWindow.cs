/*
 * A choice window whose stamina-paying button is enabled only while saved stamina is at least
 * EscapeStamina (50), rechecked on enable and every frame.
 */
using UnityEngine;
using UnityEngine.UI;
using Util.Scenes;
using Util.Singleton;

public class EscapeWindow : ChoiceWindow
{
    [SerializeField] private Button PayStaminaButton = null;
    public const byte EscapeStamina = 50;

    private void OnEnable()
    {
        Update();
    }

    private void Update()
    {
        PayStaminaButton.interactable = EscapeStamina <= SaveData.Instance.Stamina;
    }
}
