/*
 * Empty MonoBehaviour subclass with no members of its own.
 */
using UnityEngine;

public class CYVINIXMonoBehaviour : MonoBehaviour
{
}
