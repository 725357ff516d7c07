/*
 * Fills one skill button with an ActData's name, target kind and cost, and styles it one way when
 * there is no BattleController and another way in battle. Outside battle, a skill the displayed
 * ally knows looks normal, one known only by another owned ally is dimmed but clickable, and an
 * unknown one is masked and disabled. In battle, colour and sound depend on whether the selected
 * unit can pay the cost. SubmitSkill and DisplayDescription both read the Data stored by SetData.
 */
using Util.Singleton;
using UnityEngine;
using UnityEngine.UI;
using Util.UI.Buttons;

using static ConstValue;


public class SkillButton : MonoBehaviour
{
    [SerializeField]
    private Text WazaName = default;

    [SerializeField]
    private Text Target = default;

    [SerializeField]
    private Text Cost = default;

    [SerializeField]
    private CustomButton _Button = default;

    private ActData Data;

    public void SetData(ActData actData)
    {
        gameObject.SetActive(true);

        Data = actData;

        // A missing BattleController is what marks the acquisition screen.
        if (BattleController.Instance == null)//取得画面
        {
            _Button.IsPlaySe = false;


            if (DisplayStatus.Instance.Data.SkillList.Contains(Data.Id))
            {
                _Button.targetGraphic.color = _Button.colors.normalColor;
                _Button.interactable = true;

                DisplayData();
            }
            else
            {
                // Stops at the first owned ally that knows the skill; if none does, the labels are
                // masked below.
                foreach (var ally in SaveData.Instance.HaveAllys)
                {
                    if (ally.SkillList.Contains(Data.Id))
                    {
                        _Button.targetGraphic.color = _Button.colors.disabledColor;
                        _Button.interactable = true;

                        DisplayData();
                        return;
                    }
                }

                WazaName.text = "";
                Target.text = "？？？？？";
                Cost.text = "";
                _Button.interactable = false;
            }
        }
        else
        {
            DisplayData();

            // In battle, interactable is left as it is; only the colour and whether the button
            // plays its sound depend on the cost check.
            if (CommandController.Instance.NowSelect.IsPaymentCost(Data.Cost))
            {
                _Button.targetGraphic.color = _Button.colors.normalColor;

                _Button.IsPlaySe = true;
            }
            else
            {
                _Button.targetGraphic.color = _Button.colors.disabledColor;

                _Button.IsPlaySe = false;
            }
        }
    }

    private void DisplayData()
    {
        WazaName.text = Data.Name;

        string target = "";
        // Any other target type leaves the kind label empty, so only the count text follows the
        // colon.
        switch (Data.Target)
        {
            case ActData.TargetType.EnemySingle:
                target = "単";
                break;
            case ActData.TargetType.EnemyRandom:
                target = "複";
                break;
            case ActData.TargetType.EnemyAll:
                target = "全";
                break;
        }
        Target.text = string.Format("{0} : {1}", target, Data.TargetCountText);

        Cost.text = string.Format("{0}", Data.Cost);
    }

    public void SubmitSkill()
    {
        // Sends the stored skill to CommandController; it depends on SetData having been called
        // first.
        CommandController.Instance.SelectCommand(Data, true);
    }

    public void DisplayDescription(SkillDescription target)
    {
        target.Show(Data);
    }
}
