/*
 * Splits a skill list into pages across a fixed set of buttons. Show stores the list and the
 * 1-based starting page, activates the window and draws it through SkillPageChange. The page
 * buttons call SkillPageChange with a step of -1 or +1.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SkillController : MonoBehaviour
{
    public List<ActData> Datas { get; private set; }
    public int SkillPageIndex { get; set; }

    [SerializeField]
    private SkillButton[] SkillButtons;
    [SerializeField]
    private Text SkillPage;
    [SerializeField]
    private Button SkillBack;
    [SerializeField]
    private Button SkillNext;

    public int Show(List<ActData> datas, int skillPageIndex = 1)
    {
        Datas = datas;
        SkillPageIndex = skillPageIndex;
        gameObject.SetActive(true);

        return SkillPageChange(0);
    }

    public void SkillPageChangeButton(int add)
    {
        SkillPageChange(add);
    }

    /// <summary>
    /// スキルページの切り替え
    /// </summary>
    public int SkillPageChange(int add)
    {
        // The page count rounds up: 7 skills on 3 buttons give 3 pages. An empty list gives 0
        // pages, and the page label is hidden at one page or fewer.
        int maxPage = Mathf.CeilToInt((float)Datas.Count / SkillButtons.Length);
        SkillPage.gameObject.SetActive(1 < maxPage);
        // A step that would leave the range 1 to maxPage is ignored, so the page stays where it
        // was.
        if ((0 < SkillPageIndex + add) && (SkillPageIndex + add <= maxPage))
        {
            SkillPageIndex += add;
        }
        SkillPage.text = string.Format("{0} / {1}", SkillPageIndex, maxPage);
        for (int i = 0; i < SkillButtons.Length; i++)
        {
            // Page 2 with 3 buttons reads entries 3, 4 and 5; buttons past the end of the list are
            // hidden.
            int dataIndex = (SkillPageIndex - 1) * SkillButtons.Length + i;
            if (dataIndex < Datas.Count)
            {
                SkillButtons[i].SetData(Datas[dataIndex]);
            }
            else
            {
                SkillButtons[i].gameObject.SetActive(false);
            }
        }
        SkillBack.interactable = 1 < SkillPageIndex;
        SkillNext.interactable = SkillPageIndex < maxPage;

        return SkillPageIndex;
    }
}
