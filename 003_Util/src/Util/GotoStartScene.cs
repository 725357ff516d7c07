/*
 * Redirects to the _Logo scene: on Initialize, when the active scene's build index is above 0, it
 * asks SceneController to change scenes, while Awake destroys this object.
 */
using UnityEngine.SceneManagement;

using Util.Scenes;
using Util.Singleton;

namespace Util {
    public class GotoStartScene : SingletonMonoBehaviour<GotoStartScene> {
        protected override void Awake() {
            Destroy(gameObject);
        }

        protected override void Initialize() {
            base.Initialize();

            if (0 < SceneManager.GetActiveScene().buildIndex) {
                SceneController.Instance.ChangeScene(Util.Scenes.Scene._Logo);
            }
        }
    }
}
