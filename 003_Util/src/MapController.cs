/*
 * Drives the map scene. Start runs an initialization task that waits for the start sounds, loads
 * stage, formation and equip data in order, restores the static scale and scroll position,
 * initializes every area, then fades in and plays map BGM. Messages queued in LogStack are shown
 * one at a time: each message window's DestroyEvent calls DisplayMessage again. Once the queue is
 * empty, the login bonus gets a turn, and then a party check. ChangeMapScale cycles three zoom
 * states.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Util.Layout.Element;
using Util.Scenes;
using Util.Singleton;
using Util.Sounds;
using Util.Tasks;
using Util.UI;

public class MapController : SingletonMonoBehaviour<MapController>
{
    /// <summary>
    /// Static, so messages queued from other scenes wait here until the map shows them; Dispose
    /// empties it.
    /// </summary>
    public static readonly Queue<string> LogStack = new Queue<string>();
    /// <summary>地点一覧</summary>
    public List<Area> Areas;
    [SerializeField] private ScrollRect Map = null;
    [SerializeField] private RectTransform Canvas = null;
    /// <summary>
    /// Static like MapScaleState, so the scroll position and zoom level outlive this component and
    /// are restored when the map loads again.
    /// </summary>
    private static Vector2 MapPos;
    private static int MapScaleState;
    [SerializeField] private AreaSelectWindow _AreaSelectWindow = null;
    public StageSelectWindow _StageSelectWindow;
    [SerializeField] private LoginBonusController _LoginBonusController = null;
    [SerializeField] private Image MapScaleButton = null;
    [SerializeField] private Sprite[] MapScaleSprite = null;
    [SerializeField] private Transform RandomLink = null;
    [SerializeField] private GameObject GotoTips = null;
    [SerializeField] private GameObject TutorialWindow = null;

    private void Start()
    {
        var cancel = new System.Threading.CancellationTokenSource();
        // The data loads are awaited one after another, so later steps run only once all map data
        // is ready.
        TaskController.Instance.TaskRun((int)ConstValue.TaskKey.MapInitialize, cancel, async () =>
        {
            // 全データ読み込みを待つ
            await UniTaskUtil.WaitUntil(() =>
                    SoundManager.Instance.IsCompleteLoadStartBGM &&
                    SoundManager.Instance.IsCompleteLoadStartSE,
                cancel);
            await AppData.Instance.LoadStageDatas(cancel);
            await AppData.Instance.LoadFormationDatas(cancel);
            await AppData.Instance.LoadEquipDatas(cancel);
            // Scale is applied before the saved position is restored, since a ScrollRect's
            // normalized position depends on the content size.
            ChangeMapScale(MapScaleState);
            Map.normalizedPosition = MapPos;
            foreach (var area in Areas)
            {
                area.Initialize();
            }
            // The int overload of Random.Range excludes its upper bound, so it picks exactly one
            // existing child to activate.
            RandomLink.GetChild(Random.Range(0, RandomLink.childCount)).gameObject.SetActive(true);
            // If NewTips is null, the lifted comparison 0 < null is false, so the tips button
            // stays hidden.
            GotoTips.SetActive(0 < SaveData.Instance.NewTips?.Count);
            if (SceneController.Instance.BeforeScene == Scene._Opening)
            {
                TutorialWindow.SetActive(true);
            }
            else
            {
                TutorialWindow = null;
                DisplayMessage();
            }
            // メモリの開放
            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();
            System.GC.Collect();
            NowLoadingWindow.Instance.FadeOut();
            SoundManager.Instance.PlayBGM(BGM.Map1, false);
        });
    }

    public void AreaSelect(short areaId, string name)
    {
        _AreaSelectWindow.Initialize(areaId, name);
        SaveMapPos();
    }

    public void SaveMapPos()
    {
        MapPos = Map.normalizedPosition;
    }

    /// <summary>
    /// Each call shows at most one queued message and hooks itself to that window's destruction, so
    /// messages appear in order. With the queue empty, a shown login bonus ends the chain.
    /// Otherwise, if no PartyIndex entry is 0 or more, a prompt is shown and closing it changes to
    /// the _Status scene.
    /// </summary>
    public void DisplayMessage()
    {
        if (0 < LogStack.Count)
        {
            var messageWindow = WindowManager.Instance
                .CreateWindow(WindowManager.Window.Message).GetComponent<MessageWindow>();
            messageWindow.Message = LogStack.Dequeue();
            messageWindow.DestroyEvent += DisplayMessage;
        }
        else if (_LoginBonusController.Show())
        {
            return;
        }
        else
        {
            foreach (var index in SaveData.Instance.PartyIndex)
            {
                if (0 <= index)
                {
                    return;
                }
            }
            var message = WindowManager.Instance
                .CreateWindow(WindowManager.Window.Message).GetComponent<MessageWindow>();
            message.Message = "パーティーを編成してください(仮)";
            message.DestroyEvent += () =>
            {
                SelectableController.IsPress = true;
                SceneController.Instance.FadeChangeScene(Scene._Status);
            };
        }
    }

    /// <summary>
    /// Shows an ad-hoc message first; closing it resumes the queued-message chain.
    /// </summary>
    public void DisplayMessage(string message)
    {
        var messageWindow = WindowManager.Instance
            .CreateWindow(WindowManager.Window.Message).GetComponent<MessageWindow>();
        messageWindow.Message = message;
        messageWindow.DestroyEvent += DisplayMessage;
    }

    /// <summary>
    /// Cycles 0→1→2→0, then scales the scroll position by the ratio of new to old zoom. Example
    /// with a canvas height of 2000 (state 2 zoom 0.5): 1→2 multiplies by 0.5/0.66 ≈ 0.76, 2→0 by
    /// 2, and 0→1 by 0.66.
    /// </summary>
    public void ChangeMapScale()
    {
        if (MapScaleState == 2)
        {
            MapScaleState = 0;
        }
        else
        {
            MapScaleState++;
        }
        ChangeMapScale(MapScaleState);
        switch (MapScaleState)
        {
            case 0:
                Map.normalizedPosition *= 1f / (Canvas.sizeDelta.y / 4000f);
                break;
            case 1:
                Map.normalizedPosition *= .66f;
                break;
            case 2:
                Map.normalizedPosition *= (Canvas.sizeDelta.y / 4000f) / .66f;
                break;
        }
    }

    /// <summary>
    /// The sprite is picked by the argument and needs three entries in MapScaleSprite. The content
    /// scale follows MapScaleState: 1, 0.66, or canvas height / 4000.
    /// </summary>
    private void ChangeMapScale(int mapScaleState)
    {
        MapScaleButton.sprite = MapScaleSprite[mapScaleState];
        switch (MapScaleState)
        {
            case 0:
                Map.content.localScale = Vector3.one;
                break;
            case 1:
                Map.content.localScale = new Vector3(.66f, .66f, 1f);
                break;
            case 2:
                Map.content.localScale = new Vector3(Canvas.sizeDelta.y / 4000f, Canvas.sizeDelta.y / 4000f, 1f);
                break;
        }
    }

    /// <summary>
    /// Empties the static message queue, which otherwise survives scene changes.
    /// </summary>
    public static void Dispose()
    {
        LogStack.Clear();
    }
}
