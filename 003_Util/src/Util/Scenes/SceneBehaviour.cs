/*
 * Lets UI events such as button clicks drive SceneController with the scenes listed in Targets.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Util.Scenes
{
    /// <summary>
    /// ボタンなどのイベントを設定する用に
    /// </summary>
    public class SceneBehaviour : MonoBehaviour
    {
        [SerializeField]
        private Scene[] Targets;

        public void ChangeScene()
        {
            // Each target is passed in array order; what several calls in a row do is up to
            // SceneController.
            foreach (var scene in Targets)
            {
                SceneController.Instance.ChangeScene(scene);
            }
        }

        public void CloseScene()
        {
            foreach (var scene in Targets)
            {
                SceneController.Instance.CloseScene(scene);
            }
        }

        public void FadeChange()
        {
            foreach (var scene in Targets)
            {
                SceneController.Instance.FadeChangeScene(scene);
            }
        }
        public void FadeChangeToBefore()
        {
            // Uses SceneController's BeforeScene instead of Targets.
            SceneController.Instance.FadeChangeScene(SceneController.Instance.BeforeScene);
        }
    }
}
