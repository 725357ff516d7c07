/*
 * Extends ComparisonStatus with a rank image whose sprite DisplayStatus picks from a growth value.
 */
using UnityEngine;
using UnityEngine.UI;
using Util.Singleton;

public class GrowthStatus : ComparisonStatus {
	[SerializeField]
	private Image Rank;
	public void ShowGrowth(int growth) {
		Rank.sprite = DisplayStatus.Instance.GetRankSprite(growth);
	}
}
