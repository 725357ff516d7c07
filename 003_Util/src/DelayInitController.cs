/*
 * Activates each target GameObject in turn, waiting one frame before each activation.
 */
using System.Collections;
using UnityEngine;
using Util;

public class DelayInitController : MonoBehaviour
{
	[SerializeField] private GameObject[] Targets = null;

	private IEnumerator Start()
	{
		foreach(var target in Targets)
		{
			yield return null;
			target.SetActive(true);
		}
	}
}
