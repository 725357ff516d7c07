/*
 * Holds one ally's stats, which are parsed from a CSV row, and works out its battle figures from
 * base values, equipped items and an optional formation. The list constructor fills each field
 * from the column that AllyDataColumn names. Equipment is looked up from save-data indexes on
 * first read and cached in _Weapon, _Armor and _Accessorys. Each stat getter adds base, weapon,
 * armor and accessory values, scales the total by the formation percent and keeps it at least 1.
 * Attack, Diffence, Weight and BattlePower are built on those getters.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Util;
using Util.Arrays;
using Util.Layout.Element;

[System.Serializable]
public class AllyData : UnitData
{
	/// <summary>
	/// Column positions within one CSV row. Unnumbered members count on from the one before, so
	/// FirstSword is 26, FirstBow 30, GrowthSword 32 and GrowthBow 36; the mastery parsing loops
	/// rely on these runs staying consecutive.
	/// </summary>
	public enum AllyDataColumn
	{
		Id = 0,
		AllyId = 1,
		Name = 2,

		TypeId = 3,
		HP = 4,
		WP = 5,
		SP = 6,

		STR = 7,
		DEX = 8,
		AGI = 9,
		VIT = 10,
		WIL = 11,
		LUC = 12,

		MaxSTR = 13,
		MaxDEX = 14,
		MaxAGI = 15,
		MaxVIT = 16,
		MaxWIL = 17,
		MaxLUC = 18,

		GrowthSTR = 19,
		GrowthDEX = 20,
		GrowthAGI = 21,
		GrowthVIT = 22,
		GrowthWIL = 23,
		GrowthLUC = 24,

		FirstMartialArts = 25,
		FirstSword,
		FirstAx,
		FirstSpear,
		FirstDagger,
		FirstBow,

		GrowthMartialArts = 31,
		GrowthSword,
		GrowthAx,
		GrowthSpear,
		GrowthDagger,
		GrowthBow,

		Gender = 37,
		Job = 38,
		Flaver = 39,

        GathaType = 40,

        ReleseStage = 41,
	}

    public short AllyId;
	public byte TypeId;

	/// <summary>
	/// These sprites are left out of serialization and must be assigned separately; Copy does not
	/// carry them over.
	/// </summary>
	[System.NonSerialized] public Sprite Face;

    [System.NonSerialized] public Sprite Down;

	public short WP;
	public byte SP;

	public const short MaxHP = 999;
	public const byte MaxWP = 250;
	public const byte MaxMastery = 99;

	public byte MaxSP;
	public byte MaxSTR;
	public byte MaxDEX;
	public byte MaxAGI;
	public byte MaxVIT;
	public byte MaxWIL;
	public byte MaxLUC;

	public short GrowthSTR;
	public short GrowthDEX;
	public short GrowthAGI;
	public short GrowthVIT;
	public short GrowthWIL;
	public short GrowthLUC;

	public bool Gender;
	public string Job;
	public string Flaver;

	/// <summary>
	/// Flag-style values: Both is 3, the bitwise union of Normal and Premium.
	/// </summary>
	public enum GathaType
	{
		Normal = 1,
        Premium = 2,
		Both = Normal | Premium,
	}

    public GathaType _GathaType;

    public short ReleaseStage;
	/// <summary>
	/// Both arrays are indexed by ConstValue.MasteryType value, with one entry per enum member.
	/// </summary>
	public byte[] MasteryLv;
	public byte[] GrowthMastery;

	public const byte MaxMasteryLv = 99;


#region ////////////////////////////////////////////////////装備関係
	/// <summary>
	/// These index the save data's owned-item lists. A negative value means the slot is empty, and
	/// it resolves to bare hands or to the naked armor data.
	/// </summary>
	public int WeaponIndex = -1;
	public int ArmorIndex = -1;
	public int[] AccessoryIndex = new int[]{-1,-1};
	/// <summary>
	/// These caches are filled on first read of Weapon, Armor and Accessorys. After an index
	/// changes, set the matching cache to null, or the old item keeps being returned.
	/// </summary>
	public WeaponData _Weapon;
	public ArmorData _Armor;
	public ArmorData[] _Accessorys;

	/// <summary>
	/// For example, base 10 plus weapon 3, armor 2 and accessory 1 gives 16; a formation STR of 120
	/// gives floor(16 × 120 / 100) = 19. The result never drops below 1.
	/// </summary>
	public override int STR
	{
		get
		{
			int value = BaseSTR;
			value += Weapon.STR + Armor.STR;
			foreach(var accessory in Accessorys) value += accessory.STR;

			//フォーメーションによる補正
			if(Formation != null) value = Mathf.FloorToInt(value * Formation.STR / 100f);

			return Mathf.Max(1, value);
		}
	}
	public override int DEX
	{
		get
		{
			int value = BaseDEX;
			value += Weapon.DEX + Armor.DEX;
			foreach(var accessory in Accessorys) value += accessory.DEX;

			//フォーメーションによる補正
			if(Formation != null) value = Mathf.FloorToInt(value * Formation.DEX / 100f);

			return Mathf.Max(1, value);
		}
	}
	public override int AGI
	{
		get
		{
			int value = BaseAGI;
			value += Weapon.AGI + Armor.AGI;
			foreach(var accessory in Accessorys) value += accessory.AGI;

			// Equipment weight is subtracted before the formation scale. For example, 20 minus
			// weight 5 gives 15, and an 80 percent formation then floors it to 12.
			value -= Weight;

			//フォーメーションによる補正
			if(Formation != null) value = Mathf.FloorToInt(value * Formation.AGI / 100f);

			return Mathf.Max(1, value);
		}
	}

    /// <summary>
    /// Works like AGI but without the weight penalty.
    /// </summary>
    public int DisplayAGI
    {
        get
        {
            int value = BaseAGI;
            value += Weapon.AGI + Armor.AGI;
            foreach (var accessory in Accessorys) value += accessory.AGI;

            //フォーメーションによる補正
            if (Formation != null) value = Mathf.FloorToInt(value * Formation.AGI / 100f);

            return Mathf.Max(1, value);
        }
    }

    public override int VIT
	{
		get
		{
			int value = BaseVIT;
			value += Weapon.VIT + Armor.VIT;
			foreach(var accessory in Accessorys) value += accessory.VIT;

			//フォーメーションによる補正
			if(Formation != null) value = Mathf.FloorToInt(value * Formation.VIT / 100f);

			return Mathf.Max(1, value);
		}
	}
	public override int WIL
	{
		get
		{
			int value = BaseWIL;
			value += Weapon.WIL + Armor.WIL;
			foreach(var accessory in Accessorys) value += accessory.WIL;

			//フォーメーションによる補正
			if(Formation != null) value = Mathf.FloorToInt(value * Formation.WIL / 100f);

			return Mathf.Max(1, value);
		}
	}
	public override int LUC
	{
		get
		{
			int value = BaseLUC;
			value += Weapon.LUC + Armor.LUC;
			foreach(var accessory in Accessorys) value += accessory.LUC;

			//フォーメーションによる補正
			if(Formation != null) value = Mathf.FloorToInt(value * Formation.LUC / 100f);

			return Mathf.Max(1, value);
		}
	}

	/// <summary>
	/// HP and WP growth reuse the VIT and WIL growth values.
	/// </summary>
	public short GrowthHP => GrowthVIT;

	public short GrowthWP => GrowthWIL;

	/// <summary>
	/// Reads the mastery entry for the equipped weapon's type, so with no weapon it reads the entry
	/// for BareHandsData's type.
	/// </summary>
	public byte WeaponMasteryLv => MasteryLv[(int)Weapon.WeaponType];
	public byte WeaponGrowthMasteryLv => GrowthMastery[(int)Weapon.WeaponType];


	public WeaponData Weapon
	{
		get
		{
			if(_Weapon == null)
			{
				// The .x of the owned-weapon entry is the index into AppData's weapon table.
				_Weapon = WeaponIndex < 0 ? WeaponData.BareHandsData : AppData.Instance.WeaponDatas[SaveData.Instance.HaveWeapon[WeaponIndex].x];
			}
			return _Weapon;
		}
	}

	public ArmorData Armor
	{
		get
		{
			if(_Armor == null)
			{
				_Armor = ArmorIndex < 0 ? ArmorData.NakedData : AppData.Instance.ArmorDatas[SaveData.Instance.HaveArmor[ArmorIndex].x];
			}
			return _Armor;
		}

	}
	public ArmorData[] Accessorys
	{
		get
		{
			if(_Accessorys == null)
			{
				// The array has one slot per AccessoryIndex entry. Empty slots get NakedData, so
				// the stat sums need no null checks.
				_Accessorys = new ArmorData[AccessoryIndex.Length];
				for(int i = 0; i < AccessoryIndex.Length; i++)
				{
					_Accessorys[i] = AccessoryIndex[i] < 0 ? ArmorData.NakedData : AppData.Instance.AccessoryDatas[SaveData.Instance.HaveAccessory[AccessoryIndex[i]].x];
				}
			}
			return _Accessorys;
		}
	}
	public FormationParameterData Formation { get; set; }

#endregion


	public AllyData()
	{
		// Every mastery type starts at level 1; the CSV constructor replaces this array.
		MasteryLv = new byte[System.Enum.GetValues(typeof(ConstValue.MasteryType)).Length];
		for(int i = 0; i < MasteryLv.Length; i++) MasteryLv[i] = 1;
	}

	/// <summary>
	/// Paths are built from AllyId, e.g. AllyId 12 gives Common/Sprites/Ally/Face/face_12.
	/// </summary>
	public string FacePath => _FacePath(AllyId);

	public static string _FacePath(short allyId) => $"Common/Sprites/Ally/Face/face_{allyId}";

	public string StandPath => $"Common/Sprites/Ally/Stand/stand_{AllyId}";

	public static string _StandPath(short allyId) => $"Common/Sprites/Ally/Stand/stand_{allyId}";

	public string DownPath => $"Common/Sprites/Ally/Down/down_{AllyId}";



	public const string AllyDataPath = "CSV/AllyBaseData";

	public AllyData(List<string> data) : this()
	{
		// A missing or non-numeric cell makes Parse throw, so a malformed row fails the whole
		// construction.
		Id = short.Parse(data[(int)AllyDataColumn.Id]);
		AllyId = short.Parse(data[(int)AllyDataColumn.AllyId]);

		Name = data[(int)AllyDataColumn.Name];

		TypeId = byte.Parse(data[(int)AllyDataColumn.TypeId]);
		HP = short.Parse(data[(int)AllyDataColumn.HP]);
		WP = short.Parse(data[(int)AllyDataColumn.WP]);
		SP = byte.Parse(data[(int)AllyDataColumn.SP]);
		// The row's SP is used as both the current and the maximum SP.
		MaxSP = SP;

		BaseSTR = byte.Parse(data[(int)AllyDataColumn.STR]);
		BaseDEX = byte.Parse(data[(int)AllyDataColumn.DEX]);
		BaseAGI = byte.Parse(data[(int)AllyDataColumn.AGI]);
		BaseVIT = byte.Parse(data[(int)AllyDataColumn.VIT]);
		BaseWIL = byte.Parse(data[(int)AllyDataColumn.WIL]);
		BaseLUC = byte.Parse(data[(int)AllyDataColumn.LUC]);

		MaxSTR = byte.Parse(data[(int)AllyDataColumn.MaxSTR]);
		MaxDEX = byte.Parse(data[(int)AllyDataColumn.MaxDEX]);
		MaxAGI = byte.Parse(data[(int)AllyDataColumn.MaxAGI]);
		MaxVIT = byte.Parse(data[(int)AllyDataColumn.MaxVIT]);
		MaxWIL = byte.Parse(data[(int)AllyDataColumn.MaxWIL]);
		MaxLUC = byte.Parse(data[(int)AllyDataColumn.MaxLUC]);

		GrowthSTR = short.Parse(data[(int)AllyDataColumn.GrowthSTR]);
		GrowthDEX = short.Parse(data[(int)AllyDataColumn.GrowthDEX]);
		GrowthAGI = short.Parse(data[(int)AllyDataColumn.GrowthAGI]);
		GrowthVIT = short.Parse(data[(int)AllyDataColumn.GrowthVIT]);
		GrowthWIL = short.Parse(data[(int)AllyDataColumn.GrowthWIL]);
		GrowthLUC = short.Parse(data[(int)AllyDataColumn.GrowthLUC]);

		// Entry 0 is never read from the row and stays 0. Entry i comes from column
		// FirstMartialArts + i - 1, so i = 1 reads column 25, and the growth loop reads from
		// column 31 the same way.
		MasteryLv = new byte[System.Enum.GetValues(typeof(ConstValue.MasteryType)).Length];
        for (int i = 1;i < MasteryLv.Length;i++)MasteryLv[i] = byte.Parse(data[(int)AllyDataColumn.FirstMartialArts + i - 1]);

		GrowthMastery = new byte[MasteryLv.Length];
        for (int i = 1;i < GrowthMastery.Length;i++)GrowthMastery[i] = byte.Parse(data[(int)AllyDataColumn.GrowthMartialArts + i - 1]);

		// Only the exact text "1" gives true; any other value gives false.
		Gender = data[(int)AllyDataColumn.Gender].Equals("1");
		Job = data[(int)AllyDataColumn.Job];
		Flaver = data[(int)AllyDataColumn.Flaver];

		// The number is cast without a range check, so 3 becomes Both.
		_GathaType = (GathaType)int.Parse(data[(int)AllyDataColumn.GathaType]);
        // An empty cell means release stage 0.
        ReleaseStage = string.IsNullOrEmpty(data[(int) AllyDataColumn.ReleseStage])
            ? (short) 0
            : short.Parse(data[(int) AllyDataColumn.ReleseStage]);
    }

	/// <summary>
	/// Copies the stored fields and duplicates the index and mastery arrays, so edits to the copy
	/// leave the original untouched. Equipment caches and Formation are not copied, so the copy
	/// resolves its items again from the indexes on first read.
	/// </summary>
	public AllyData Copy()
	{
		var copy = new AllyData()
		{
			Id = Id, AllyId = AllyId, Name = Name, TypeId = TypeId, HP = HP, WP = WP, SP = SP, MaxSP = MaxSP, BaseSTR = BaseSTR, BaseDEX = BaseDEX, BaseAGI = BaseAGI, BaseVIT = BaseVIT, BaseWIL = BaseWIL, BaseLUC = BaseLUC, MaxSTR = MaxSTR, MaxDEX = MaxDEX, MaxAGI = MaxAGI, MaxVIT = MaxVIT, MaxWIL = MaxWIL, MaxLUC = MaxLUC, GrowthSTR = GrowthSTR, GrowthDEX = GrowthDEX, GrowthAGI = GrowthAGI, GrowthVIT = GrowthVIT, GrowthWIL = GrowthWIL, GrowthLUC = GrowthLUC, Gender = Gender, Job = Job, Flaver = Flaver, _GathaType = _GathaType, ReleaseStage = ReleaseStage, WeaponIndex = WeaponIndex, ArmorIndex = ArmorIndex
		};
		AccessoryIndex.CopyTo(copy.AccessoryIndex, 0);
		MasteryLv.CopyTo(copy.MasteryLv = new byte[MasteryLv.Length], 0);
		GrowthMastery.CopyTo(copy.GrowthMastery = new byte[GrowthMastery.Length], 0);
        // A new list, so skill changes on the copy do not reach the original.
        copy.SkillList = new List<int>(SkillList);
		return copy;
	}

	/// <summary>
	/// The floored sum of (HP + WP)/5, the six effective stats, the mastery total / 6, weighted
	/// weapon and armor values, 0.8 × weight and Attack / 10, capped at 999.
	/// </summary>
	public override int BattlePower
	{
		get
		{
			float masteryLvSum = 0;
			foreach(var mas in MasteryLv) masteryLvSum += mas;
			float equipValue =  Weapon.Attack + Weapon.Hit + Weapon.Critical + Armor.Diffence * 1.5f + Armor.Dodge * 0.5f;

			foreach(var acc in Accessorys) equipValue += acc.Diffence * 1.5f + acc.Dodge * 0.5f;

			return Mathf.Min(999, Mathf.FloorToInt((HP + WP) / 5f + STR + AGI + DEX + VIT + WIL + LUC + masteryLvSum / 6f + equipValue + Weight * 0.8f + Attack / 10f));
		}
	}

	/// <summary>
	/// Integer arithmetic with the mastery level of the weapon type. For example, with STR 20, AGI
	/// 10, DEX 10 and mastery 5: martial arts gives (2400 + 200) × 5 / 10 / 100 = 13; bow or dagger
	/// with weapon attack 15 gives (20 + 10 + 30) × 5 / 10 / 2 = 15; any other weapon gives (20 +
	/// 15) × 5 / 10 = 17.
	/// </summary>
	public int Attack
	{
		get
		{
			switch(Weapon.WeaponType)
			{
				case ConstValue.MasteryType.MartialArts:
					return (STR * 120 + AGI * 20) * MasteryLv[(int)Weapon.WeaponType] / 10 / 100;

				case ConstValue.MasteryType.Bow:
				case ConstValue.MasteryType.Dagger:
					return (STR + DEX + Weapon.Attack * 2) * MasteryLv[(int)Weapon.WeaponType] / 10 / 2;

				default:
					return (STR + Weapon.Attack) * MasteryLv[(int)Weapon.WeaponType] / 10;
			}
		}
	}

	/// <summary>
	/// VIT counts one fifth before flooring; for example, VIT 23 with armor 10 gives 14.6, which
	/// floors to 14.
	/// </summary>
	public int Diffence
	{
		get
		{
			float value = VIT / 5f + Armor.Diffence;
			foreach(var acc in Accessorys) value += acc.Diffence;

			return Mathf.FloorToInt(value);
		}
	}

	public int EquipDodge
	{
		get
		{
			var dodge = Armor.Dodge;
			foreach(var acc in Accessorys) dodge += acc.Dodge;
			return dodge;
		}
	}

	/// <summary>
	/// The total of weapon, armor and every accessory; AGI subtracts it, and BattlePower adds 0.8
	/// times it.
	/// </summary>
	public int Weight
	{
		get
		{
			int weight = Weapon.Weight + Armor.Weight;
			foreach(var acc in Accessorys) weight += acc.Weight;
			return weight;
		}
	}
}
