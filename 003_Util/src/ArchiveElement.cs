/*
 * List cell for an archive entry. SetData shows the title, or a placeholder with a locked button
 * for entries that are not interactable. OnClick opens the selection window, or, for an AreaId of
 * 0 or below, switches to the opening scene.
 */
using UnityEngine;
using UnityEngine.UI;
using Util.Layout.Element;
using Util.Scenes;
using Util.Singleton;
using Util.Sounds;
using static ConstValue;

public class ArchiveElement : ElementBase<ArchiveData>
{
    private ArchiveData Data;

    /// <summary>エリア名表示テキスト</summary>
    [SerializeField] private Text Title;

    /// <summary>タップボタン</summary>
    [SerializeField] private Button Btn;

    public override void SetData(ArchiveData data)
    {
        Data = data;
        Title.text = Data.Interactable ? Data.Title : Unknow;
        Btn.interactable = data.Interactable;
    }

    public void OnClick(SelectArchiveWindow window)
    {
        if (0 < Data.AreaId)
        {
            window.Initialize(Data);
        }
        else
        {
            // _Archive is stored as GotoScene before the fade to the opening scene starts.
            OpeningController.GotoScene = Scene._Archive;
            SceneController.Instance.FadeChangeScene(Scene._Opening);
        }
    }
}
