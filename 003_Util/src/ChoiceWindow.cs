/*
 * Message window that passes a chosen answer index to the OnPress callback, if one is set.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ChoiceWindow : MessageWindow
{
	public Action<int> OnPress = null;
	public Text[] Texts = null;
	public virtual void Choise(int answer) { OnPress?.Invoke(answer); }
}
