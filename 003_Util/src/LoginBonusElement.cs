using UnityEngine;

/// <summary>
/// ログインボーナスの要素
/// </summary>
public class LoginBonusElement : MonoBehaviour
{	/// <summary>
	/// ログインボーナス
	/// </summary>
	public LoginBonusData Data;

	/// <summary>
	/// データをセットする
	/// </summary>
	public void SetData(LoginBonusData data)
	{	this.Data = data;
		this.gameObject.name = $"Day_{data.Id}";
		// Ids start at 1, so the element for Id 3 goes to sibling index 2.
		base.transform.SetSiblingIndex(data.Id - 1);
	}
}
