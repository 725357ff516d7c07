/*
 * Fills a list row by copying the element data's Text into its label.
 */
using Util.Layout.Element;

using UnityEngine;
using UnityEngine.UI;

public class GathaElement : ElementBase<GathaElementData>
{
    [SerializeField] private Text _Text = null;

    public override void SetData(GathaElementData data)
    {
        _Text.text = data.Text;
    }
}
