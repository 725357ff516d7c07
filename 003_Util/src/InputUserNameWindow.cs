/*
 * Lets the player enter a name and choose a face before they are written to save data. Start fills
 * the field from the saved name, keeps the starting message plus a newline as DefaultText, and
 * sets the static Instance that the face list loader uses to call SetFace. CheckValue rebuilds
 * Message from DefaultText on each check and appends a red line when the value fails.
 * SubmitUserName saves the name, face and terms flag only when the check passes.
 */
using System.Text.RegularExpressions;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

using Util.UI;

/// <summary>
/// ユーザー名入力ウィンドウ
/// </summary>
public class InputUserNameWindow : MessageWindow
{	/// <summary>
	/// インスタンス
	/// </summary>
	public static InputUserNameWindow Instance;

	// インスペクター
	[SerializeField]
	private Image Face;
	[SerializeField]
	private InputField Input;
	[SerializeField]
	private Button SubmitButton;
	[SerializeField]
	private UnityEvent OnComplete;

	private string DefaultText; // 初期テキスト
	/// <summary>
	/// Stays 0 until SetFace runs; SubmitUserName saves whatever it holds.
	/// </summary>
	private short FaceId;

	private void Start()
	{	this.Input.text = SaveData.Instance.UserName; // ユーザー名を表示
		this.SubmitButton.interactable = true;
		// Every check starts from DefaultText, so error lines replace each other instead of
		// stacking.
		this.DefaultText = this.Message + "\n";
		this.Message = this.DefaultText;
		Instance = this;
	}

	/// <summary>
	/// 入力欄の値が正常かどうか調べる
	/// </summary>
	/// <returns>問題ない場合はtrue</returns>
	private bool CheckValue() => this.CheckValue(this.Input.text);
	/// <summary>
	/// 値が正常かどうか調べる
	/// </summary>
	/// <param name="value">確認する入力値</param>
	/// <returns>問題ない場合はtrue</returns>
	private bool CheckValue(string value)
	{	if (string.IsNullOrEmpty(value)) // 空白チェック
		{	this.Message = this.DefaultText + "<color=#ff0000>プレイヤー名を入力してください</color>";
			return false;
		}
		else if (this.Input.characterLimit < value.Length)
		{	this.Message = this.DefaultText;
			// A name over characterLimit fails with no error line, only the starting text.
			return false;
		}
		else if (Regex.IsMatch(value, @"[\uD800-\uDBFF]|[\uDC00-\uDFFF]|[<>＜＞]"))
		{	this.Message = this.DefaultText + "<color=#ff0000>入力できない文字が含まれています</color>";
			// Reached when the value holds any UTF-16 surrogate half, as characters outside the
			// Basic Multilingual Plane do, or an angle bracket in ASCII or full-width form.
			return false;
		}
		else
		{	this.Message = this.DefaultText; // 初期テキストを表示
			return true; // 問題なし
		}
	}

	/// <summary>
	/// 入力終了時
	/// </summary>
	public string EndEdit
	{	set => this.CheckValue(value);
	}

	/// <summary>
	/// 登録ボタン
	/// </summary>
	public void SubmitUserName()
	{	if (this.CheckValue(this.Input.text)) // 入力チェック後、Userに設定する
		{	SaveData.Instance.IsTermsOfService = true;
			SaveData.Instance.UserName = this.Input.text;
			SaveData.Instance.FaceId = this.FaceId;
			SaveData.Instance.Save();
			this.OnComplete.Invoke(); // 成功時通知
		}
		else
			SelectableController.IsPress = false; // ボタン状態をリセット
	}

	/// <summary>
	/// Clears Instance so the face loader stops finding this window once it is destroyed.
	/// </summary>
	protected override void OnDestroy()
	{	Instance = null;
		base.OnDestroy();
	}

	public void SetFace(SelectUserFaceData data)
	{	this.Face.sprite = data.Face;
		this.FaceId = data.Id;
	}
}
