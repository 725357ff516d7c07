using UnityEngine;

/// <summary>
/// アニメーションのスピードを変える
/// </summary>
public class ChangeAnimationSpeed : MonoBehaviour
{	/// <summary>
	/// アニメーション
	/// </summary>
	[SerializeField]
	private Animator Anime;

	/// <summary>
	/// スピード
	/// </summary>
	public float Speed { set { this.Anime.SetFloat("Speed", value); } }
}
