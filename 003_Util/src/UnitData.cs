/*
 * The abstract base for unit data: serialized id, name, HP, skills and base stats, plus effective
 * stats and battle power that subclasses compute, as AllyData does from equipment and formation.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public abstract class UnitData
{
	public short Id;

	public string Name;

	[System.NonSerialized] public Sprite Stand;

	public int HP;
	public List<int> SkillList = new List<int>();
	public const int MaxParam = 99;

	public short BaseSTR;
	public short BaseDEX;
	public short BaseAGI;
	public short BaseVIT;
	public short BaseWIL;
	public short BaseLUC;

	public abstract int STR { get; }
	public abstract int DEX { get; }
	public abstract int AGI { get; }
	public abstract int VIT { get; }
	public abstract int WIL { get; }
	public abstract int LUC { get; }

	public abstract int BattlePower { get; }
}
