/// <summary>
/// Plain data holder carrying a single text value for one element.
/// </summary>
public class GathaElementData
{
    public string Text;
}
