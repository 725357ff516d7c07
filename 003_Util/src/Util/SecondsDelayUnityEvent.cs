using System;
using UnityEngine.Events;

namespace Util
{
    /// <summary>
    /// Start から Delay 秒後に呼ぶイベント
    /// </summary>
    [Serializable]
    public class SecondsDelayUnityEvent
    {
        public float Delay;
        public UnityEvent DelayEvent = new UnityEvent();
    }
}
