/*
 * Gives Unity a serializable, non-generic DualArrayWrapper over Enemy and EnemyArray.
 */
using UnityEngine;
using Util.Arrays;

[System.Serializable]
public class DualEnemyArray : DualArrayWrapper<Enemy, EnemyArray>
{
}
