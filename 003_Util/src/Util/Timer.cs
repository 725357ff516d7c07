/*
 * Counts fixed-length intervals from a start time, taking the current time from the caller or from
 * DateTime.Now. CheckElapd consumes at most one interval per call, and ResetCount consumes every
 * whole interval passed. Both move LastTime by whole intervals, so the remainder carries over.
 * While paused, nothing counts and the interval cannot change.
 */
using System;

namespace Util
{
    public class Timer
    {
        public Timer(DateTime startTime, float elapMilliseconds)
        {
            StartTime = startTime;
            LastTime = startTime;
            ElapMilliseconds = elapMilliseconds;
            Count = 0;
        }

        public bool CheckElapd(DateTime? nowTime = null)
        {
            if (!pauseTime.HasValue && ElapMilliseconds <= ((nowTime ?? DateTime.Now) - LastTime).TotalMilliseconds)
            {
                ++Count;
                // Advancing one interval rather than to the current time keeps lag. With 100 ms
                // intervals and 250 ms elapsed, two calls return true and a third returns false.
                LastTime = LastTime.AddMilliseconds(ElapMilliseconds);
                return true;
            }
            return false;
        }

        public void Pause(DateTime? nowTime = null)
        {
            if (!pauseTime.HasValue)
            {
                pauseTime = nowTime ?? DateTime.Now;
            }
        }

        public void Restart(DateTime? nowTime = null)
        {
            if (pauseTime.HasValue)
            {
                // Shifting LastTime by the pause length keeps the paused span out of the count.
                LastTime += (nowTime ?? DateTime.Now) - pauseTime.Value;
                pauseTime = null;
            }
        }

        public long ResetCount(DateTime? nowTime = null)
        {
            if(pauseTime.HasValue)
            {
                return 0;
            }

            // The cast truncates, so 350 ms at a 100 ms interval gives 3, moves LastTime 300 ms
            // and leaves 50 ms.
            long count = (long)(((nowTime ?? DateTime.Now) - LastTime).TotalMilliseconds / ElapMilliseconds);
            Count += count;
            LastTime = LastTime.AddMilliseconds(count * ElapMilliseconds);
            return count;
        }

        public void Reset(DateTime startTime)
        {
            StartTime = startTime;
            LastTime = startTime;
            Count = 0;
            pauseTime = null;
        }

        public void ChangeElap(float elapMilliseconds)
        {
            if(!pauseTime.HasValue)
            {
                ElapMilliseconds = elapMilliseconds;
            }
        }

        public DateTime StartTime { get; private set; }
        public float ElapMilliseconds { get; private set; }
        public long Count { get; private set; }
        public DateTime LastTime { get; private set; }
        /// <summary>
        /// This is null while running. Repeated Pause calls keep the earliest time.
        /// </summary>
        private DateTime? pauseTime = null;
    }
}
