/// <summary>
/// Serializable holder for a unit's current HP and six stats. Each constructor copies every field
/// from a UnitData or another NowUnitData, so changing the copy leaves the source unchanged.
/// </summary>
[System.Serializable]
public class NowUnitData
{
	/// <summary>HP</summary>
	public int HP;
	/// <summary>力</summary>
	public int STR;
	/// <summary>器用さ</summary>
	public int DEX;
	/// <summary>素早さ</summary>
	public int AGI;
	/// <summary>強さ</summary>
	public int VIT;
	/// <summary>賢さ</summary>
	public int WIL;
	/// <summary>運</summary>
	public int LUC;

	public NowUnitData() { }

	public NowUnitData(UnitData data)
	{
		this.HP = data.HP;
		this.STR = data.STR;
		this.DEX = data.DEX;
		this.AGI = data.AGI;
		this.VIT = data.VIT;
		this.WIL = data.WIL;
		this.LUC = data.LUC;
	}

	public NowUnitData(NowUnitData data)
	{
		this.HP = data.HP;
		this.STR = data.STR;
		this.DEX = data.DEX;
		this.AGI = data.AGI;
		this.VIT = data.VIT;
		this.WIL = data.WIL;
		this.LUC = data.LUC;
	}
}
