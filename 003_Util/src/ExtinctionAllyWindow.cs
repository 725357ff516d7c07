/*
 * Choice window whose retry button is clickable only while saved stamina is at least RetryStamina
 * (50). It rechecks on enable and every frame.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
using UniRx.Async;
using Util.Coroutines;
using Util.Singleton;
using Util.Tasks;
using Util.UI.Buttons;

public class ExtinctionAllyWindow : ChoiceWindow
{
	public const byte RetryStamina = 50;
	[SerializeField]
	private Button RetryStaminaButton;

	void OnEnable()
	{
		this.Update();
	}

	void Update()
	{
		this.RetryStaminaButton.interactable = RetryStamina <= SaveData.Instance.Stamina;
	}
}
