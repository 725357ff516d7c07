/*
 * Fills a list element with the face, name and flavor text from DictionaryData. The button works
 * only for open entries, and a click shows the stored stand sprite through
 * DictionaryElementController.
 */
using UnityEngine;
using UnityEngine.UI;
using Util.Layout.Element;

public class DictionaryElement : ElementBase<DictionaryData>
{
	[SerializeField] private Image Face = null;
	[SerializeField] private Text Name = null, Flavor = null;
	[SerializeField] private Button _Button;
	private Sprite Stand;

	public override void SetData(DictionaryData data)
	{
		Face.sprite = data.Face;
		Name.text = data.Name;
		Flavor.text = data.Flaver;
		

		Stand = data.Stand;
		_Button.interactable = data.IsOpen;
	}

	public void OnClick()
	{
		DictionaryElementController.Instance.ShowBigStand(Stand);
	}
}
