/*
 * Logo-scene controller: startup fixes input and frame rate, waits one frame, enables the button,
 * requests _DelayInit and turns logging off.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Util.Scenes;
using Util.Singleton;

public class LogoController : MonoBehaviour
{
    [SerializeField] private Button Change = null;

    private IEnumerator Start()
    {
        Input.multiTouchEnabled = false;
        Application.targetFrameRate = 30;
        yield return null;
        Change.interactable = true;
        SceneController.Instance.AddSceneAsync(Scene._DelayInit);
        Debug.unityLogger.logEnabled = false;
    }

    public void ChangeScene()
    {
        // Clearing interactable on the first press means repeated taps request _Title only once.
        if (Change.interactable)
        {
            Change.interactable = false;
            SceneController.Instance.AddSceneAsync(Scene._Title, default, false, 400);
        }
    }
}
