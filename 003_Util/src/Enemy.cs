/*
 * Battle unit for enemies. Load runs Unit.Load and, when that succeeds, sets up the HP gauge and
 * collects skills from the act table. It also shows the stand sprite sized to its texture and, two
 * frames later, moves the status display under the battle controller's status parent. The cost
 * checks always return true, and combat stats are read from NowUnitData. Damage that kills the
 * enemy hides its gauge and spawns drop effects.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Util.Coroutines;
using Util.Singleton;
using static ConstValue;

/// <summary>敵を表示する処理</summary>
public class Enemy : Unit
{
	/// <summary>名前表示</summary>
	public Text EnemyName;
	/// <summary>所属</summary>
	public override TeamType Team => TeamType.Enemy;

	public override bool Load(UnitData data, Dictionary<int, ActData> actDatas, NowUnitData nowData)
	{
		if (base.Load(data, actDatas, nowData))
		{
			this._HPGuage.Init(this.NowData.HP, this.Data.HP);

			for (var i = 0; i < this.Data.SkillList.Count; i++)
			{
				// Every skill id in SkillList must be a key in actDatas, or this lookup throws
				// KeyNotFoundException.
				this.SkillDatas.Add(actDatas[this.Data.SkillList[i]]);
			}

			this.StandAnime.gameObject.SetActive(true);
			this.EnemyName.text = data.Name;

			this.StandAnime._Image.sprite = data.Stand;
			this.StandAnime.Team = this.Team;

			((RectTransform)this.transform).sizeDelta = new Vector2(data.Stand.texture.width, data.Stand.texture.height);
			// An enemy already dead when loaded shows its dead pose at once and hides its gauge.
			if (this.IsDead)
			{
				this.StandAnime.Dead(false);
				this._HPGuage.gameObject.SetActive(false);
			}

			// Reparenting waits two end-of-frame steps through CoroutineUtil before running.
			StartCoroutine(CoroutineUtil.WaitForEndOfFrame(2,() => this.StatusParent.transform.SetParent(BattleController.Instance.StatusParent)));
			return true;
		}
		return false;
	}

	protected override void SetNowData(NowUnitData nowData)
	{
		// Without a saved state, current stats start as a copy of the base data. Otherwise the
		// given object itself is used.
		this.NowData = nowData == null ? new NowUnitData(this.Data) : nowData;
	}

	public override bool PaymentCost(short cost)
	{
		// Enemies pay nothing, and none of the three cost methods deducts anything.
		return true;
	}

	public override bool PaymentCostSimulate(short cost)
	{
		return true;
	}

	public override bool IsPaymentCost(short cost)
	{
		return true;
	}

	public override void Damage(DamageResult result, System.Action onComplete)
	{
		// The death check is added after the caller's handler, so it runs once base damage
		// processing invokes the combined callback.
		onComplete +=() =>
			{
				if (this.IsDead)
				{
					this._HPGuage.gameObject.SetActive(false);
					this.Drop();
				}
			};
		base.Damage(result, onComplete);
	}

	/// <summary>ターゲットを変更する</summary>
	/// <param name="index"></param>
	public void SetTarget(int index)
	{
    // Target changes are ignored unless the first command panel is active.
    if(BattleController.Instance.CommandParent[0].gameObject.activeSelf)
    {
      CommandController.Instance.ChangeTarget(index);
    }
	}

	/// <summary>ターゲットのカーソルを表示するかどうか</summary>
	/// <param name="enabled"></param>
	public void DisplayCursol(bool enabled, MasteryType mastery = MasteryType.Enemy)
	{
		if (enabled)
		{
			this.StandAnime.TargetCursol.enabled = true;

      float magnification; Color32 color;
      // The resist at the mastery index sets the cursor. Below 100 it scales to 0.66 with a purple
      // tint, above 100 it scales to 1.5 with a yellow tint, and exactly 100 gives scale 1 and
      // white. Data must be an EnemyData.
      if (((EnemyData)Data).Resist[(int)mastery] < 100)
      {
        magnification = 0.66f;
        color = new Color32(174, 119, 232, 255);
      }
      else if (100 < ((EnemyData)Data).Resist[(int)mastery])
      {
        magnification = 1.5f;
        color = new Color32(246, 221, 112, 255);
      }
      else
      {
        magnification = 1f;
        color = Color.white;
      }
			this.StandAnime.TargetCursol.transform.localScale = new Vector3(magnification, magnification, 1);
      this.StandAnime.TargetCursol.color = color;
		}
		else
		{
			this.StandAnime.TargetCursol.enabled = false;
		}
	}

	//===敵(モンスター)として使用しているフィールド===

	/// <summary>戦闘力</summary>
	public override int BattlePower => Mathf.FloorToInt(this.Data.HP * 0.1f + this.NowData.STR * 0.7f + this.NowData.DEX + this.NowData.AGI + this.NowData.VIT + this.NowData.WIL + this.NowData.LUC);

	/// <summary>攻撃力</summary>
	public override int Attack => NowData.STR;
	/// <summary>防御力</summary>
	public override float Diffence => NowData.VIT;

	/// <summary>必中</summary>
	public override int Hit => NowData.DEX + (NowData.LUC / 5);


	/// <summary>クリティカル</summary>
	public override int Critical => Mathf.FloorToInt(NowData.DEX + NowData.WIL * 0.3f + NowData.LUC * 0.2f);
	public override float CriticalBonus => 0;

	//===使用しないフィールド===
	/// <summary>装備武器補正 0</summary>
	public override int EquipAndFormationDodge => 0;
	/// <summary>装備防具命中補正 0</summary>
	public override int EquipHit => 0;
	/// <summary>通常獲得ポイント</summary>
	public int DropNormal { get; set; }
	/// <summary>レア獲得ポイント</summary>
	public int DropRare { get; set; }

	/// <summary>ドロップするエフェクトを作成する</summary>
	private void Drop()
	{
		// Spawns one effect per positive count at the enemy's position. Zero or negative counts
		// spawn nothing.
		if (0 < DropNormal)
			Instantiate(BattleController.Instance.DropEffectPrefab).GetComponent<DropEffect>().Initialize(DropEffect.Pattern.Normal, this.DropNormal, this.transform.position);

		if (0 < DropRare)
			Instantiate(BattleController.Instance.DropEffectPrefab).GetComponent<DropEffect>().Initialize(DropEffect.Pattern.Rare, this.DropRare, this.transform.position);
	}
}
