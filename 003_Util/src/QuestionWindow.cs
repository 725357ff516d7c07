using UnityEngine;
using UnityEngine.UI;

using Util;
using Util.UI.Buttons;
using Util.Coroutines;

/// <summary>
/// はい/いいえWindowをは表示
/// </summary>
public class QuestionWindow : MessageWindow
{
	/// <summary>
	/// Yesボタンテキスト
	/// </summary>
	public string YesMessage
	{	get => this.Yes.text;
		set
		{	if(!this.YesMessage.Equals(value))
			{	// テキストを設定
				// The layout groups are marked for rebuild a frame later, after the new text has
				// been applied.
				this.Yes.text = value;
				// 設定が終わり次第レイアウト更新
				this.StartCoroutine
				(	CoroutineUtil.WaitForEndOfFrame // 1frame後
					(	1, () =>
						{	foreach (var i in this.LayoutGroups) // 1frame後におかしくならないため
								LayoutRebuilder.MarkLayoutForRebuild(i);
						}
					)
				);
			}
		}
	}
	/// <summary>
	/// Noボタンテキスト
	/// </summary>
	public string NoMessage
	{	get => this.No.text;
		set
		{	if(!this.NoMessage.Equals(value))
			{	// テキストを設定
				this.No.text = value;
				// 設定が終わり次第レイアウト更新
				this.StartCoroutine
				(	CoroutineUtil.WaitForEndOfFrame // 1frame後
					(	1, () =>
						{	foreach (var i in this.LayoutGroups) // 1frame後におかしくならないため
								LayoutRebuilder.MarkLayoutForRebuild(i);
						}
					)
				);
			}
		}
	}
	/// <summary>
	/// YesTextの親Button
	/// </summary>
	public CustomButton YesButton => this.Yes.transform.parent.GetComponent<CustomButton>();
	/// <summary>
	/// NoTextの親Button
	/// </summary>
	public CustomButton NoButton => this.No.transform.parent.GetComponent<CustomButton>();

	/// <summary>
	/// YesのText(YesMessage)
	/// </summary>
	public Text Yes;
	/// <summary>
	/// NoのText(NoMessage)
	/// </summary>
	public Text No;

	/// <summary>
	/// 解答した際に呼ばれるアクション
	/// </summary>
	public System.Action<bool> OnPress;

	public virtual void Answer(bool answer)
	{	// アクション呼び出し
		// With no handler the answer is ignored. The handler is not cleared, so a reused window
		// keeps it unless it is replaced.
		this.OnPress?.Invoke(answer);
	}
}
