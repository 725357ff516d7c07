/*
 * Destroys its own GameObject as soon as it wakes.
 */
using UnityEngine;

public class DebugActivate : MonoBehaviour
{
    void Awake()
    {
        Destroy(gameObject);
    }
}
