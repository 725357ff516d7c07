/*
 * Resets world rotation to identity at start and every frame.
 */
using UnityEngine;

/// <summary>HPゲージなどの回転を固定する</summary>
public class FreezeRotation : MonoBehaviour
{
	void Start()
	{
		Update();
	}

	void Update()
	{
		this.transform.rotation = Quaternion.identity;
	}
}
