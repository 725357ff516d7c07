/*
 * Shows a face and name in a cut-in and drives its Animator: State sets the "State" bool, and
 * StopCutIn clears it and jumps to Wait.
 */
using UnityEngine;
using UnityEngine.UI;

public class CutInElement : MonoBehaviour
{
	[SerializeField] private Image Face = null;
	[SerializeField] private Text Name = null;
	private Animator Anime;

	private void Awake()
	{
		Anime = GetComponent<Animator>();
	}

	public void SetData(Sprite face, string name)
	{
		Face.sprite = face;
		Name.text = name;
	}

	public bool State { set { Anime.SetBool("State", value); } }

	public void StopCutIn()
	{
		State = false;
		Anime.Play("Wait");
	}
}
