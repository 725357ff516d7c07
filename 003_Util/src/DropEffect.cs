/*
 * Animates one collected treasure flying from a spawn point to its Normal or Rare treasure icon in
 * two iTween phases, then credits its count to BattleController. Initialize sets both targets and
 * starts phase one, whose completion callback OnCompleteBefore starts phase two; OnComplete then
 * spawns a pop-in icon and destroys this object. The phases share StartPosition, TargetPosition,
 * TargetTime and a Stopwatch that is restarted between them.
 */
using System.Diagnostics;
using UnityEngine;
using UnityEngine.UI;
using Util.Singleton;

public class DropEffect : MonoBehaviour {
	public enum Pattern {
		Normal = 0,
		Rare = 1,
	}
	/// <summary>
	/// Also used as an index into TreasureImage, so its int value must be a valid index there.
	/// </summary>
	private Pattern _Type;
	private int _Count;
	private BattleController _BattleController;
	private Stopwatch Timer;
	private Vector3 StartPosition;
	private Vector3 TargetPosition;
	private float TargetTime;

	public void Initialize(Pattern type, int count, Vector3 position) {
		_Type = type;
		_Count = count;
		_BattleController = BattleController.Instance;
		Timer = Stopwatch.StartNew();
		StartPosition = position;
		// Phase one covers roughly the horizontal distance to EffectParent, jittered by up to 15%,
		// and only 30% of the vertical distance to the treasure icon.
		TargetPosition = new Vector3((BattleController.Instance.EffectParent.position.x - position.x) * Random.Range(0.85f, 1.15f) + position.x, 
		                             (BattleController.Instance.TreasureImage[(int)_Type].position.y - position.y) * 0.3f * Random.Range(0.85f, 1.15f) + position.y, 
		                             position.z);
		// Phase one lasts 0.6 s and phase two gets 1 - 0.6 = 0.4 s, so the flight totals the 1.0 s
		// of the ScaleTo below.
		TargetTime = 0.6f;
		GetComponent<Animator>().enabled = true;
		transform.SetParent(BattleController.Instance.TreasureImage[0].parent);
		transform.position = position;
		transform.localScale = new Vector3(0.3f, 0.3f, 1);
		transform.eulerAngles = new Vector3(0.0f, 0.0f, Random.Range(0.0f, 360.0f));
		switch (_Type) {
		case Pattern.Normal:
			break;
		case Pattern.Rare:
			GetComponent<Image>().color = Color.yellow;
			break;
		}
		iTween.RotateAdd(gameObject, iTween.Hash(
			"z", 360.0f,
			"time", 0.5f,
			"easeType", iTween.EaseType.linear,
			"loopType", iTween.LoopType.loop));
		iTween.ScaleTo(gameObject, Vector3.one, 1.0f);
		iTween.ValueTo(gameObject, iTween.Hash(
			"from", 0.0f,
			"to", 1.0f,
			"time", TargetTime,
			"easeType", iTween.EaseType.easeOutCubic,
			"onUpdateTarget", gameObject,
			"onUpdate", "OnUpdateBefore",
			"onCompleteTarget", gameObject,
			"onComplete", "OnCompleteBefore"));
	}
	private void OnUpdateBefore(float value) {
		transform.position = new Vector3((TargetPosition.x - StartPosition.x) * value + StartPosition.x, 
		                                 (TargetPosition.y - StartPosition.y) * Timer.ElapsedMilliseconds / TargetTime / 1000.0f + StartPosition.y, 
		                                 transform.position.z);
	}
	private void OnCompleteBefore() {
		StartPosition = transform.position;
		TargetPosition = BattleController.Instance.TreasureImage[(int)_Type].position;
		TargetTime = 1.0f - TargetTime;
		// Restarted so that phase two's y fraction counts from zero again.
		Timer.Restart();
		iTween.ValueTo(gameObject, iTween.Hash(
			"from", 0.0f,
			"to", 1.0f,
			"time", TargetTime,
			"easeType", iTween.EaseType.easeInCubic,
			"onUpdateTarget", gameObject,
			"onUpdate", "OnUpdateAfter",
			"onCompleteTarget", gameObject,
			"onComplete", "OnComplete"));
	}
	private void OnUpdateAfter(float value) {
		transform.position = new Vector3((TargetPosition.x - StartPosition.x) * value + StartPosition.x, 
		                                 (TargetPosition.y - StartPosition.y) * Timer.ElapsedMilliseconds / TargetTime / 1000.0f + StartPosition.y, 
		                                 transform.position.z);       
	}
	private void OnComplete() {
		// Unity's null check skips spawning and crediting once the controller is destroyed, but
		// this object is still destroyed below.
		if (_BattleController) {
			GameObject _GameObject = Instantiate(BattleController.Instance.DropEffectPrefab, BattleController.Instance.TreasureImage[(int)_Type]);
			_GameObject.transform.position = BattleController.Instance.TreasureImage[(int)_Type].position;
			if (_Type == Pattern.Normal) {
				_BattleController.TreasureNormalCount += _Count;
			} else {
				_BattleController.TreasureRareCount += _Count;
				_GameObject.GetComponent<Image>().color = Color.yellow;
			}
			// When the pop-in scale ends, the spawned icon is passed to BattleController's
			// DestroySend.
			iTween.ScaleFrom(_GameObject, iTween.Hash(
				"x", 0.0f,
				"y", 0.0f,
				"time", 0.3f,
				"easeType", iTween.EaseType.easeInSine, 
				"onCompleteTarget", _BattleController.gameObject, 
				"onComplete", "DestroySend", 
				"onCompleteParams", _GameObject));
		}
		Destroy(gameObject);
	}
}
