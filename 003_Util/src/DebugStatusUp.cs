/*
 * Debug button handler that raises one chosen parameter for every filled party slot each time it
 * is clicked, then shows the click count and saves. The Up field picks the parameter: the six
 * weapon entries raise a mastery level, HP and WP rise by 10 and 2, and the six base stats rise by
 * 1, each passed through IntegerTypeUtil.AddSafety with a cap.
 */
using UnityEngine;
using UnityEngine.UI;
using Util.Debugs;
using Util.Integer;

public class DebugStatusUp : MonoBehaviour
{

    #region Member

    /// <summary>表示用テキスト</summary>
    public Text _Text;

    #endregion

    #region Field

    /// <summary>
    /// Set per button instance; OnClick switches on it to decide which value every party member
    /// gains.
    /// </summary>
    public ParamUp Up;

    /// <summary>
    /// Weapon entries start at 1 and their numeric values are used directly as MasteryLv indices,
    /// so Sword reads and writes MasteryLv[2] and index 0 is never touched here.
    /// </summary>
    public enum ParamUp
    {
        MartialArts = 1, Sword, Ax, Spear, Dagger, Bow,
        HP,
        WP,
        STR,
        DEX,
        AGI,
        VIT,
        WIL,
        LUC
    }

    /// <summary>ボタンを押した回数</summary>
    private int Count = 0;

    #endregion

    /// <summary>ボタンを押す</summary>
    public void OnClick()
    {
        // PartyMember builds a fresh array on each read and puts null in empty slots, which is why
        // the loop skips nulls.
        var partyMember = SaveData.Instance.PartyMember;

        foreach (var member in partyMember)
        {
            if (member == null)
            {
                continue;
            }

            switch (Up)
            {
                case ParamUp.MartialArts:
                case ParamUp.Sword:
                case ParamUp.Ax:
                case ParamUp.Spear:
                case ParamUp.Dagger:
                case ParamUp.Bow:
                    // MasteryLv is indexed by the enum value itself, 1 for MartialArts through 6
                    // for Bow, and AllyData.MaxMasteryLv is passed as the cap.
                    member.MasteryLv[(int)Up] = IntegerTypeUtil.AddSafety(member.MasteryLv[(int)Up], (byte)1, (byte)1, AllyData.MaxMasteryLv);
                    break;

                case ParamUp.HP:
                    // HP and WP are capped by shared AllyData limits, while the base stats below
                    // use each member's own Max value.
                    member.HP = IntegerTypeUtil.AddSafety(member.HP, 10, 1, AllyData.MaxHP);
                    break;

                case ParamUp.WP:
                    member.WP = IntegerTypeUtil.AddSafety(member.WP, (short)2, (short)1, AllyData.MaxWP);
                    break;

                case ParamUp.STR:
                    member.BaseSTR = IntegerTypeUtil.AddSafety(member.BaseSTR, (short)1, (short)1, member.MaxSTR);
                    break;

                case ParamUp.DEX:
                    member.BaseDEX = IntegerTypeUtil.AddSafety(member.BaseDEX, (short)1, (short)1, member.MaxDEX);
                    break;

                case ParamUp.AGI:
                    member.BaseAGI = IntegerTypeUtil.AddSafety(member.BaseAGI, (short)1, (short)1, member.MaxAGI);
                    break;

                case ParamUp.VIT:
                    member.BaseVIT = IntegerTypeUtil.AddSafety(member.BaseVIT, (short)1, (short)1, member.MaxVIT);
                    break;

                case ParamUp.WIL:
                    member.BaseWIL = IntegerTypeUtil.AddSafety(member.BaseWIL, (short)1, (short)1, member.MaxWIL);
                    break;

                case ParamUp.LUC:
                    member.BaseLUC = IntegerTypeUtil.AddSafety(member.BaseLUC, (short)1, (short)1, member.MaxLUC);
                    break;
            }
        }

        // Count rises once per click, not once per member, and lives only in memory.
        _Text.text = (++Count).ToString();
        // Saves even when no member was changed.
        SaveData.Instance.Save();
    }

}
