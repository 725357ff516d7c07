/*
 * Shows one party slot. An empty slot shows blank images, hides the SP pips and clears the text. A
 * filled slot hides the blanks, lights as many pips as the member has SP and shows the member's
 * name.
 */
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class PartyIconParent : MonoBehaviour
{
    [SerializeField] private Image[] Branks = null;
    [SerializeField] private GameObject[] SPGuage = null;
    [SerializeField] private Text BattlePowerAndName = null;

    /// <summary>
    /// Searches the children on every access rather than caching the result.
    /// </summary>
    public StatusIcon _StatusIcon { get => GetComponentInChildren<StatusIcon>(); }

    public void SetData(AllyData data)
    {
        if(data == null)
        {
            foreach (var brank in Branks) 
            {
                brank.enabled = true;
            }
            for (int i = 0; i < SPGuage.Length; i++)
            {
                SPGuage[i].SetActive(false);
            }

            BattlePowerAndName.text = "";
        }
        else
        {
            foreach (var brank in Branks) 
            {
                brank.enabled = false;
            }
            for (int i = 0; i < SPGuage.Length; i++)
            {
                // The first data.SP pips are lit, so an SP of 2 activates pips 0 and 1 and hides
                // the rest.
                SPGuage[i].SetActive(i < data.SP);
            }

            BattlePowerAndName.text = data.Name;
        }
    }
}
