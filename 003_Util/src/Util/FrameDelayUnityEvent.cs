using System;
using UnityEngine.Events;

namespace Util
{
    /// <summary>
    /// Start から Delay フレーム後に呼ぶイベント
    /// </summary>
    [Serializable]
    public class FrameDelayUnityEvent
    {
        public int Delay;
        public UnityEvent DelayEvent = new UnityEvent();
    }
}
