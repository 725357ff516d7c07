/*
 * One stage button on the map, deciding which entry of a stage to show and whether it can be
 * selected. A stage with one entry unlocks once every stage in its ReleaseCondition is cleared. A
 * stage with several entries uses the entry index stored in OpenStage. StageSelect then opens the
 * stage select window with the resulting id and index.
 */
using Util.Layout.Element;
using UnityEngine;
using UnityEngine.UI;
using Util.Scenes;
using Util.Singleton;

public class StageIndex : ElementBase<short>
{
    short StageId;
    int Index;
    [SerializeField]
    Text StageName = null;
    [SerializeField]
    Image IsClear = null;
    [SerializeField]
    Image IsNew = null;
    [SerializeField]
    Button _Button = null;

    public override void SetData(short data)
    {
        StageId = data;

        if ( 1 == AppData.Instance.StageDatas[StageId].Count )
        {
            Index = 0;

            var isReleased = true;

            // An empty ReleaseCondition leaves the stage released.
            foreach ( var releaseId in AppData.Instance.StageDatas[StageId][Index].ReleaseCondition )
            {
                if ( !SaveData.Instance.IsClearStage(releaseId) )
                {
                    isReleased = false;

                    break;
                }
            }

            if ( isReleased )
            {
                StageName.text = AppData.Instance.StageDatas[StageId][Index].Name;
                IsClear.enabled = SaveData.Instance.IsClearStage(StageId);
                IsNew.enabled = SaveData.Instance.NewStageInStage.Contains(StageId);

                _Button.interactable = true;
            }
            else
            {
                StageName.text = ConstValue.Unknow;
                IsClear.enabled = false;
                IsNew.enabled = false;

                _Button.interactable = false;
            }
        }
        else
        {
            if ( SaveData.Instance.OpenStage.ContainsKey(StageId) )
            {
                Index = SaveData.Instance.OpenStage[StageId];

                // An entry with no name is shown under entry 0's name and disabled. Its new flag
                // is cleared and saved so the badge does not stay.
                if ( string.IsNullOrEmpty(AppData.Instance.StageDatas[StageId][Index].Name) )
                {
                    StageName.text = AppData.Instance.StageDatas[StageId][0].Name;
                    IsClear.enabled = false;
                    IsNew.enabled = false;

                    if ( SaveData.Instance.NewStageInStage.Contains(StageId) )
                    {
                        SaveData.Instance.NewStageInStage.Remove(StageId);
                        SaveData.Instance.Save();
                    }

                    _Button.interactable = false;
                }
                else
                {
                    StageName.text = AppData.Instance.StageDatas[StageId][Index].Name;
                    IsClear.enabled = SaveData.Instance.IsClearStage(StageId);
                    IsNew.enabled = SaveData.Instance.NewStageInStage.Contains(StageId);

                    _Button.interactable = true;
                }
            }
            else
            {
                // A multi-entry stage with no OpenStage record stays hidden behind the
                // placeholder.
                StageName.text = ConstValue.Unknow;
                IsClear.enabled = false;
                IsNew.enabled = false;

                _Button.interactable = false;
            }
        }
    }

    public void StageSelect()
    {
        // Selecting clears the new badge on screen and in the save data together.
        if ( SaveData.Instance.NewStageInStage.Contains(StageId) )
        {
            IsNew.enabled = false;
            SaveData.Instance.NewStageInStage.Remove(StageId);
            SaveData.Instance.Save();
        }

        // The index passed on is the one set by the last SetData, which is 0 for single-entry
        // stages.
        MapController.Instance._StageSelectWindow.Initialize(StageId, Index);
    }
}
