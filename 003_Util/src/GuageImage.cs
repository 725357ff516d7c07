/*
 * Reports the gauge's full length from its RectTransform: width for horizontal fill and height for
 * any other fill method.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// ゲージ
/// </summary>
public class GuageImage : MonoBehaviour
{
    [Tooltip("ゲージのImage")]
    public Image ValueImage;
    [Tooltip("ゲージ減少時の影のImage")]
    public Image DamegeShadow;
    [Tooltip("ゲージ回復時の影のImage")]
    public Image HealShadow;



    #region プロパティ


    private float?	valueLength;
    public float ValueLength
    {
        // Recomputes while the cache is empty or zero, so a zero size read before layout is not
        // kept.
        get =>
            (!valueLength.HasValue || 0 == valueLength.Value) ?
                (valueLength = (ValueImage.fillMethod == Image.FillMethod.Horizontal ?
                                ((RectTransform)transform).rect.width : ((RectTransform)transform).rect.height)).Value : valueLength.Value;
    }
    #endregion
}
