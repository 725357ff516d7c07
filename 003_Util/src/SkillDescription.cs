/*
 * Shows one ActData in six UI Text fields: target kind, target count, damage, hit and critical
 * multipliers, and cost.
 */
using UnityEngine;
using UnityEngine.UI;

public class SkillDescription : MonoBehaviour {
    [SerializeField] private Text Target;
    [SerializeField] private Text TargetCount;
    [SerializeField] private Text Damage;
    [SerializeField] private Text Hit;
    [SerializeField] private Text Critical;
    [SerializeField] private Text Cost;
    
    public void Show(ActData data) {
        // Target types other than these three leave Target's previous text in place.
        switch (data.Target) {
            case ActData.TargetType.EnemySingle:
                Target.text = "単体";
                break;
            case ActData.TargetType.EnemyRandom:
                Target.text = "複数";
                break;
            case ActData.TargetType.EnemyAll:
                Target.text = "全体";
                break;
        }

        TargetCount.text = data.TargetCountText;
        // Values are percentages, so 150 becomes 1.5 and shows as "×1.50"; the × is a literal
        // prefix in the format.
        Damage.text = (data.Damage / 100f).ToString("×0.00");
        Hit.text = (data.Hit / 100f).ToString("×0.00");
        Critical.text = (data.Critical / 100f).ToString("×0.00");
        Cost.text = data.Cost.ToString();
    }
}
