/*
 * Singleton that creates window prefabs under its own transform and reports whether any of them is
 * showing.
 */
using Util.Singleton;
using UnityEngine;

public class WindowManager : SingletonMonoBehaviour<WindowManager>
{
    [SerializeField]
    GameObject[] Prefabs = null;

    Transform Parent => transform;
 
    public GameObject CreateWindow(Window target)
    {
        // Prefabs is indexed by the Window enum value, so its order must match: Message 0,
        // Question 1, StaminaHeal 2, NowLoading 3. The anchored position is reset to center the
        // window in the parent.
        var window = Instantiate(Prefabs[(int)target], Vector3.zero, Quaternion.identity, Parent);
        ((RectTransform)window.transform).anchoredPosition = Vector2.zero;

        return window;
    }

    public bool IsDisplayWindow
    {
        get
        {
            foreach(Transform child in Parent)
            {
                // A child scaled to zero counts as hidden even while it is active.
                if(child.gameObject.activeInHierarchy && child.transform.lossyScale != Vector3.zero)
                {
                    return true;
                }
            }

            return false;
        }
    }

    /// <summary>
    /// ウィンドウ
    /// </summary>
    public enum Window
    {
        /// <summary>
        /// メッセージ
        /// </summary>
        Message,

        /// <summary>
        /// 選択
        /// </summary>
        Question,

        /// <summary>
        /// スタミナ回復
        /// </summary>
        StaminaHeal,

        /// <summary>
        /// ロード
        /// </summary>
        NowLoading
    }
}
