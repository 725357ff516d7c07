/*
 * Wraps UniTask waits so that they advance on the Update player loop and stop when the given
 * source's token is cancelled.
 */
using System;
using System.Threading;

using UniRx.Async;

namespace Util.Tasks
{
    public static class UniTaskUtil
    {
        // 一定時間待つdelay
        public static async UniTask Delay(CancellationTokenSource cancelTokenSource, int ms = 1)
        {
            // A zero or negative ms returns at once, without waiting or checking for cancellation.
            if (0 < ms)
            {
                await UniTask.Delay(ms, delayTiming: PlayerLoopTiming.Update, cancellationToken: cancelTokenSource.Token);
            }
        }

        // ある条件になるまで待機
        public static async UniTask WaitUntil(Func<bool> isEnd, CancellationTokenSource cancelTokenSource)
        {
            await UniTask.WaitUntil(isEnd, PlayerLoopTiming.Update, cancelTokenSource.Token);
        }
    }
}
