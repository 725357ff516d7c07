/// <summary>
/// Holds one equipment record whose fields are all readonly, set once through the protected
/// constructor used by subclasses. RarityAndName adds " ★n" after the name when rarity is above
/// zero, so rarity 3 gives "Name ★3" and rarity 0 gives the name alone.
/// </summary>
public abstract class EquipData
{
    public readonly short Id;
    public readonly string Name;
    public readonly byte Rarity;
    public readonly sbyte Weight;
    public readonly sbyte STR;
    public readonly sbyte DEX;
    public readonly sbyte AGI;
    public readonly sbyte VIT;
    public readonly sbyte WIL;
    public readonly sbyte LUC;
    public readonly string Comment;

    public string RarityAndName { get => $"{Name}{(Rarity > 0 ? $" ★{Rarity}" : "")}"; }

    protected EquipData(short id, string name, byte rarity, sbyte weight, sbyte str, sbyte dex, sbyte agi, sbyte vit, sbyte wil, sbyte luc, string comment)
    {
        Id = id;
        Name = name;
        Rarity = rarity;
        Weight = weight;
        STR = str;
        DEX = dex;
        AGI = agi;
        VIT = vit;
        WIL = wil;
        LUC = luc;
        Comment = comment;
    }
}
