/*
 * Fills a row of face buttons from a list of face entries and forwards the chosen entry to the
 * name input window. Buttons beyond the list's length hide their image, and entries beyond the
 * number of buttons are not shown.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Util.Layout.Element;

public class SelectUserFaceElement : ElementBase<List<SelectUserFaceData>>
{
    [SerializeField] private Button[] Faces = null;

    private List<SelectUserFaceData> Data;

    public override void SetData(List<SelectUserFaceData> data)
    {
        // The list is kept so that Submit can map a button index back to its entry.
        Data = data;
        for (int i = 0; i < Faces.Length; i++)
        {
            if(i < data.Count)
            {
                Faces[i].image.enabled = true;
                Faces[i].image.sprite = data[i].Face;
            }
            else
            {
                Faces[i].image.enabled = false;
            }
        }
    }

    /// <summary>
    /// Needs SetData to have run, with index below the stored list's count.
    /// </summary>
    public void Submit(int index)
    {
        InputUserNameWindow.Instance.SetFace(Data[index]);
    }
}
