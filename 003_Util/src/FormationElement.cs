/*
 * Shows one formation in a list. When the save data owns the formation id, it shows the name and
 * enables the button; otherwise it shows the placeholder and disables the button. It also shows an
 * equipped marker when this is the selected formation.
 */
using Util.Layout.Element;
using UnityEngine;
using UnityEngine.UI;
using Util.Singleton;
using Util.Layout;

/// <summary>
/// フォーメーション表示
/// </summary>
public class FormationElement : ElementBase<FormationElementData>
{
    [SerializeField]
    Text Name = null;
    [SerializeField]
    Image IsEquip = null;
    [SerializeField]
    Button _Button = null;

    /// <summary>
    /// Kept so that Select can hand the bound data back to the controller.
    /// </summary>
    public FormationElementData ElementData { get; set; }

    public override void SetData(FormationElementData data)
    {
        ElementData = data;

        if ( SaveData.Instance.HaveFormation.Contains(data.Data.Id) )
        {
            Name.text = data.Data.Name;

            _Button.interactable = true;
        }
        else
        {
            Name.text = ConstValue.Unknow;

            _Button.interactable = false;
        }

        IsEquip.enabled = SaveData.Instance.SelectFormation == data.Data.Id;
    }

    public void Select()
    {
        FormationController.Instance.Select(ElementData);
    }
}
