/*
 * List cell for one story entry in the archive. OnClick stores the entry's index in the save data,
 * then opens its story in Both mode with _Archive passed as the scene argument.
 */
using UnityEngine;
using UnityEngine.UI;
using Util.Layout.Element;
using Util.Scenes;
using Util.Singleton;
using static ConstValue;

public class ArchiveIndex : ElementBase<ArchiveIndexData>
{
    private ArchiveIndexData Data;

    /// <summary>エリア名表示テキスト</summary>
    [SerializeField] private Text Title;

    /// <summary>タップボタン</summary>
    [SerializeField] private Button Btn;

    public override void SetData(ArchiveIndexData data)
    {
        Data = data;
        Title.text = data.Interactable ? data.Title : Unknow;
        Btn.interactable = data.Interactable;
    }

    public void OnClick()
    {
        SaveData.Instance.StageIndex = Data.Index;
        StoryController.OpenStory(Data.StageId, StoryController.StoryType.Both, Scene._Archive);
    }
}
