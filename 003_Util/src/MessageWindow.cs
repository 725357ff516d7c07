/*
 * Wraps a single Text. Setting Message changes it only when different and, one end-of-frame later,
 * marks every entry in LayoutGroups for rebuild. DestroyEvent fires from OnDestroy.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx.Async;
using UnityEngine.EventSystems;
using Util.Coroutines;

/// <summary>メッセージの表示を一つにする</summary>
public class MessageWindow : UnityEngine.MonoBehaviour
{
	/// <summary>表示するメッセージ</summary>
	[SerializeField]
	private Text text;

  /// <summary>サイズを更新したいGroup</summary>
  [SerializeField]
  [Tooltip("テキスト更新時にサイズを更新したいLayoutGroup")]
  protected RectTransform[] LayoutGroups;

  /// <summary>Windowが破棄されると呼ばれる</summary>
  public System.Action DestroyEvent;

  protected virtual void OnDestroy()
  {
    this.DestroyEvent?.Invoke();
  }



  public string Message
  {
		get
		{
			return this.text.text;
		}
		set
		{
			// Unchanged text skips both the assignment and the layout rebuild.
			if (!this.Message.Equals(value))
			{
				this.text.text = value;
        StartCoroutine(CoroutineUtil.WaitForEndOfFrame(1, () =>
        {
          foreach (var layout in this.LayoutGroups)
          {
            LayoutRebuilder.MarkLayoutForRebuild(layout);
          }
        }));
			}
		}
	}

  public TextAnchor Alignment { set => this.text.alignment = value; }
  public int FontSize { set => this.text.fontSize = value; }

  public float TextWidth
  {
    set
    {
      // Unconstrained fit stops the ContentSizeFitter from overriding the width set below. The
      // text must carry that component.
      this.text.GetComponent<ContentSizeFitter>().horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
      var delta = this.text.rectTransform.sizeDelta;
      delta.x = value;
      this.text.rectTransform.sizeDelta = delta;
    }
  }
}
