using System;

using UnityEngine;

using Util;
using Util.Arrays;

/// <summary>
/// 通常戦闘中の味方情報
/// </summary>
[Serializable]
public class DualStandAllyStatusArray : DualArrayWrapper<StandAllyStatus, StandAllyStatusArray> { }
