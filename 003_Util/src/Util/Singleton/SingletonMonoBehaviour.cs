using UnityEngine;

namespace Util.Singleton
{
    /// <summary>
    /// シーンに1つだけ置くコンポーネント。Awakeで登録し、2つ目は破棄する。
    /// </summary>
    public class SingletonMonoBehaviour<T> : MonoBehaviour where T : MonoBehaviour
    {
        /// <summary> 登録中のインスタンス。Awake前や破棄後はnull </summary>
        public static T Instance { get; private set; }

        /// <summary> シーンを切り替えても残すか (シーン上で設定) </summary>
        [SerializeField]
        protected bool ShouldDontDestroy = false;

        protected virtual void Awake()
        {
            if (Instance != null && Instance != this)
            {
                // Destroys the whole GameObject, not just this component, and skips Initialize.
                Destroy(gameObject);
                return;
            }
            // A class that is not T gives null here.
            Instance = this as T;
            if (ShouldDontDestroy)
                DontDestroyOnLoad(gameObject);
            Initialize();
        }

        protected virtual void Initialize()
        {
        }

        private void OnDestroy()
        {
            // A duplicate destroyed in Awake must not clear the registered instance.
            if (Instance == this)
                DestroyEvent();
        }

        /// <summary> 登録中のインスタンスが破棄される時に呼ばれる </summary>
        protected virtual void DestroyEvent()
        {
            Instance = null;
        }
    }
}
