/*
 * A concrete [Serializable] subclass that fixes DualArrayWrapper to Stand and StandArray.
 */
using System;
using Util.Arrays;

[Serializable]
public class DualStandArray : DualArrayWrapper<Stand, StandArray>
{
}
