/*
 * A serializable ArrayWrapper of Stand with no members of its own.
 */
using UnityEngine;
using Util.Arrays;

[System.Serializable]
public class StandArray : ArrayWrapper<Stand> { }
