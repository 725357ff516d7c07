/*
 * Fires inspector-set UnityEvents in Awake and Start, and in Start schedules the frame- and
 * second-delayed events as coroutines on this component. The execution order of 999 runs its Awake
 * and Start after those of lower-order scripts.
 */
using Util.Coroutines;
using UnityEngine;
using UnityEngine.Events;

namespace Util
{
    [DefaultExecutionOrder(999)]
    public class UnityEventBehaviour : MonoBehaviour
    {
        [SerializeField]
        private UnityEvent AwakeEvent;
        [SerializeField]
        private UnityEvent StartEvent;

        [SerializeField]
        private FrameDelayUnityEvent[] FrameDelayEvents = new FrameDelayUnityEvent[0];

        [SerializeField]
        private SecondsDelayUnityEvent[] SecondsDelayEvents = new SecondsDelayUnityEvent[0];

        void Awake()
        {
            AwakeEvent.Invoke();
        }
        void Start()
        {
            StartEvent.Invoke();
            foreach (var delay in FrameDelayEvents)
            {
                // The lambda captures each iteration's own delay, so every coroutine invokes its
                // own event.
                StartCoroutine(CoroutineUtil.WaitForFrame(delay.Delay, () => delay.DelayEvent.Invoke()));
            }
            foreach (var delay in SecondsDelayEvents)
            {
                StartCoroutine(CoroutineUtil.WaitForSeconds(delay.Delay, () => delay.DelayEvent.Invoke()));
            }
        }
    }
}
