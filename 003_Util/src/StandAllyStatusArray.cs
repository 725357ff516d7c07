using System;
using Util.Arrays;

/// <summary>
/// Marked Serializable so Unity can store fields of this type.
/// </summary>
[Serializable]
public class StandAllyStatusArray : ArrayWrapper<StandAllyStatus>
{
}
