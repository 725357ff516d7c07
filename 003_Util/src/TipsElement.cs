/*
 * Shows one tip in a list. SetData locks a tip that needs a stage and is missing from OpenTips:
 * the button is disabled, the title is masked and there is no New mark. Other tips show their
 * number and title, plus the mark when listed in NewTips. SetText puts the tip text into a message
 * window and, on first view, clears the mark.
 */
using UnityEngine;
using UnityEngine.UI;

using Util.Layout.Element;

/// <summary>
/// Tips選択要素
/// </summary>
public class TipsElement : ElementBase<TipsData>
{
	[SerializeField]
	private Text Title;

	[SerializeField]
	private Image New;

	[SerializeField]
	private Button _Button;

	/// <summary>
	/// データ
	/// </summary>
	private TipsData Data;

	/// <summary>
	/// 表示するデータを設定する
	/// </summary>
	/// <param name="data">Tipsのデータ</param>
	public override void SetData(TipsData data)
	{	
		this.Data = data;
		// An OpenStage of 0 or less means the tip is always open, whatever OpenTips holds.
		if (0 < data.OpenStage && !SaveData.Instance.OpenTips.Contains(data.Id))
		{	this._Button.interactable = false;
			this.Title.text = "？？？？？？？？";
			this.New.enabled = false;
		}
		else
		{	this._Button.interactable = true;
			this.Title.text = $"Tips.{data.Id} {data.Title}";
			this.New.enabled = SaveData.Instance.NewTips.Contains(data.Id);
		}
	}

	/// <summary>
	/// メッセージウィンドウに表示
	/// </summary>
	/// <param name="window">メッセージウィンドウ</param>
	public void SetText(MessageWindow window)
	{	window.Message = this.Data.Value;
		// NewをtrueからFalseに
		if (this.New.enabled)
		{	this.New.enabled = false;
			// Removing the ID from NewTips and saving only while the mark is shown means repeat
			// clicks do not save again.
			SaveData.Instance.NewTips.Remove(this.Data.Id);
			SaveData.Instance.Save();
		}
	}
}
