/*
 * Per-ally battle status that switches between an HP gauge and HP text by scaling their parent
 * objects. On enable it moves the text container under the battle controller's shared status
 * parent, and the phase methods pick which container is visible.
 */
using UnityEngine;
using UnityEngine.UI;
using Util.Guage;
using Util.Singleton;
using Util.UI.Texts;

public class StandAllyStatus : MonoBehaviour
{


    /// <summary>Guage処理</summary>
    public LineGuage HPGuage;
    public LineGuage WPGuage;




    [SerializeField]
    private Text HPText;
    [SerializeField]
    private Text WPText;


    private void OnEnable()
    {
        // Runs on every enable; afterwards the text container sits under StatusParent instead of
        // this object, so it no longer follows this object's transform.
        HPText.transform.parent.SetParent(BattleController.Instance.StatusParent);
    }

    public void SetHPText(int value)
    {
        HPText.text = $"HP {CustomText.RichBlankFill(value, 3)}";
    }
    public void SetWPText(int value)
    {
        WPText.text = $"WP {CustomText.RichBlankFill(value, 3)}";
    }

    public void CommandPhase()
    {
        HPGuage.transform.parent.localScale = Vector3.zero;
        HPText.transform.parent.localScale = Vector3.one;
    }

    public void ValuePhase()
    {
        HPGuage.transform.parent.localScale = Vector3.one;
        HPText.transform.parent.localScale = Vector3.zero;
    }

    public void Dead()
    {
        // Hides both containers; only CommandPhase or ValuePhase shows one again.
        HPGuage.transform.parent.localScale = Vector3.zero;
        HPText.transform.parent.localScale = Vector3.zero;
    }
}
