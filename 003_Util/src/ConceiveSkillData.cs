using System.Collections.Generic;

/// <summary>
/// ギフト抽出率データ
/// </summary>
public struct ConceiveSkillData
{	/// <summary>
	/// CSVのパス
	/// </summary>
	public const string CSVPath = "CSV/ConceiveSkill";

	/// <summary>
	/// 列定義
	/// </summary>
	public enum ConceiveSkillColumn : int
	{	/// <summary>
		/// 戦力閾値
		/// </summary>
		BattlePowerThreshold = 0,
		/// <summary>
		/// ギフト1抽出率
		/// </summary>
		Skill_1,
		/// <summary>
		/// ギフト2抽出率
		/// </summary>
		Skill_2,
		/// <summary>
		/// ギフト3抽出率
		/// </summary>
		Skill_3,
		/// <summary>
		/// ギフト4抽出率
		/// </summary>
		Skill_4,
		/// <summary>
		/// ギフト5抽出率
		/// </summary>
		Skill_5,
		/// <summary>
		/// ギフト6抽出率
		/// </summary>
		Skill_6,
		/// <summary>
		/// ギフト7抽出率
		/// </summary>
		Skill_7,
		/// <summary>
		/// ギフト8抽出率
		/// </summary>
		Skill_8,
		/// <summary>
		/// ギフト9抽出率
		/// </summary>
		Skill_9,
		/// <summary>
		/// ギフト10抽出率
		/// </summary>
		Skill_10,
		/// <summary>
		/// ギフト11抽出率
		/// </summary>
		Skill_11,
		/// <summary>
		/// ギフト12抽出率
		/// </summary>
		Skill_12,
		/// <summary>
		/// ギフト13抽出率
		/// </summary>
		Skill_13,
		/// <summary>
		/// ギフト14抽出率
		/// </summary>
		Skill_14,
		/// <summary>
		/// ギフト15抽出率
		/// </summary>
		Skill_15,
		/// <summary>
		/// ギフト16抽出率
		/// </summary>
		Skill_16,
		/// <summary>
		/// ギフト17抽出率
		/// </summary>
		Skill_17,
		/// <summary>
		/// ギフト18抽出率
		/// </summary>
		Skill_18,
	}

	/// <summary>
	/// 戦力閾値
	/// </summary>
	public readonly int BattlePowerThreshold;
	/// <summary>
	/// パラメータ連想配列
	/// </summary>
	public readonly Dictionary<int, float> Probability;

	/// <summary>
	/// データを定義する
	/// </summary>
	/// <param name="row">行データ</param>
	public ConceiveSkillData(List<string> row)
	{	this.BattlePowerThreshold = int.Parse(row[(int)ConceiveSkillColumn.BattlePowerThreshold]);
		// Blank cells add no key, so a missing key means no entry for that gift, not a rate of
		// zero.
		this.Probability = new Dictionary<int, float>();
		// Columns 1-18 become keys 0-17, so Skill_1 in column 1 is key 0 and Skill_18 in column 18
		// is key 17. The row needs 19 columns or indexing throws.
		for(int i = (int)ConceiveSkillColumn.Skill_1; i <= (int)ConceiveSkillColumn.Skill_18; i++)
		{	if(!string.IsNullOrEmpty(row[i]))
				this.Probability.Add(i - (int)ConceiveSkillColumn.Skill_1, float.Parse(row[i], System.Globalization.CultureInfo.InvariantCulture));
		}
	}
}
