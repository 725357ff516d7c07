/*
 * Serializable concrete class over ArrayWrapper of Enemy, adding no members.
 */
using System;
using Util.Arrays;

[Serializable]
public class EnemyArray : ArrayWrapper<Enemy>
{
}
