/*
 * Singleton loading overlay. FadeOut fires the animator trigger, Destroy closes the loading scene,
 * and OnClose is invoked when the object is destroyed.
 */
using UnityEngine;
using Util.Scenes;
using Util.Singleton;
using Util.Sounds;

public class NowLoadingWindow : SingletonMonoBehaviour<NowLoadingWindow>
{
    [SerializeField] private Animator Anime;

    public System.Action OnClose;

    private SE[] Targets;
    private float BeforeVolume;
    public void FadeOut() => Anime.SetTrigger("FadeOut");

    public void Destroy() => SceneController.Instance.CloseScene(Scene._NowLoading);

    protected override void DestroyEvent()
    {
        OnClose?.Invoke();
        base.DestroyEvent();
    }
}
