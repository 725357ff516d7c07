/*
 * Plays the opening scroll. It starts the opening BGM, fades the loading window, and after
 * CoroutineUtil's end-of-frame wait slides the text rect upward with iTween. When the slide ends
 * it changes to GotoScene. A long press sets Time.timeScale to 4 to speed the scroll up.
 */
using UnityEngine;
using Util.UI;
using UnityEngine.UI;
using Util.Coroutines;
using Util.Scenes;
using Util.Sounds;

public class OpeningController : MonoBehaviour {
	[SerializeField]
	protected RectTransform Rect;
	[SerializeField]
	protected Text ScrollText;
	public static Scene GotoScene = Scene._Map;

	protected virtual void Start() {
		SoundManager.Instance.PlayBGM(BGM.op);
		NowLoadingWindow.Instance.FadeOut();
		StartCoroutine(CoroutineUtil.WaitForEndOfFrame(1, () => StartMove()));
	}
	protected void StartMove() {
		iTween.ValueTo(this.gameObject, iTween.Hash(
			"from", 0.0f,
			"to", 1.0f,
			"time", (Rect.rect.height / 100),
			"delay", 1.0f,
			"easeType", iTween.EaseType.linear,
			"onUpdateTarget", this.gameObject,
			"onUpdate", "UpdateSlide",
			"onCompleteTarget", this.gameObject,
			"onComplete", "EndSlide"));
	}
	protected void UpdateSlide(float value) {
		Rect.anchorMin = new Vector2(Rect.anchorMin.x, value);
		Rect.anchorMax = new Vector2(Rect.anchorMax.x, value);
		// Anchors go from 0 to 1 while the pivot goes from 1 to 0, so the rect starts just below
		// the parent and ends just above it.
		Rect.pivot = new Vector2(Rect.pivot.x, 1.0f - value);
    }
	protected virtual void EndSlide() {
        SelectableController.IsPress = true;
		// Reset here so the next scene does not inherit a speed-up if the press is still held.
		Time.timeScale = 1;
		SceneController.Instance.FadeChangeScene(GotoScene, BGM.op);	
	}
	public void OnLongPressStart() {
		Time.timeScale = 4;
	}
	public void OnLongPressEnd() {
		Time.timeScale = 1;
	}
}
