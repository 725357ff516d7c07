// Stand-in for UniTask v1 (UniRx.Async): awaitable UniTask / UniTask<T> with async method builders; Delay, DelayFrame
// and WaitUntil run on the engine stand-in's frame loop (EngineHost.AddFrameCallback, virtual time).
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Threading;
using UnityEngine;

namespace UniRx.Async
{
    /// <summary>
    /// Only Update is declared here, while UniTask's PlayerLoopTiming also names the other
    /// player-loop stages such as Initialization, FixedUpdate and PostLateUpdate. Every timing
    /// argument in this stub is ignored: Delay, DelayFrame and WaitUntil all run in the
    /// frame-callback pass of EngineHost.RunFrame, whatever timing is passed.
    /// </summary>
    public enum PlayerLoopTiming { Update }

    // Completion state of a pending task; continuations run where it completes (in the frame loop).
    internal sealed class UniTaskSource<T>
    {
        bool done;
        T result;
        ExceptionDispatchInfo error;
        Action continuation;
        internal Action MoveNext;

        public bool IsCompleted => done;
        public void SetResult(T value) { if (!done) { result = value; Finish(); } }
        public void SetException(Exception e) { if (!done) { error = ExceptionDispatchInfo.Capture(e); Finish(); } }
        void Finish()
        {
            done = true;
            var c = continuation;
            continuation = null;
            c?.Invoke();
        }
        public void OnCompleted(Action c) { if (done) c(); else continuation += c; }
        public T GetResult() { error?.Throw(); return result; }

        internal static void Await<TAwaiter, TStateMachine>(ref UniTaskSource<T> source, ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            if (source == null) source = new UniTaskSource<T>();
            if (source.MoveNext == null)
            {
                IAsyncStateMachine box = stateMachine;
                source.MoveNext = box.MoveNext;
            }
            awaiter.OnCompleted(source.MoveNext);
        }
    }

    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder))]
    public readonly struct UniTask
    {
        readonly UniTaskSource<bool> source;
        internal UniTask(UniTaskSource<bool> source) { this.source = source; }

        public Awaiter GetAwaiter() => new Awaiter(source);

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            readonly UniTaskSource<bool> source;
            internal Awaiter(UniTaskSource<bool> source) { this.source = source; }
            public bool IsCompleted => source == null || source.IsCompleted;
            public void GetResult() { source?.GetResult(); }
            public void OnCompleted(Action continuation) { if (source == null) continuation(); else source.OnCompleted(continuation); }
            public void UnsafeOnCompleted(Action continuation) => OnCompleted(continuation);
        }

        /// <summary>
        /// ignoreTimeScale is ignored here, so the countdown always subtracts Time.deltaTime;
        /// UniTask counts unscaled time when it is true, so a delay taken while the time scale is
        /// lowered or zero lasts longer here, or never ends.
        /// </summary>
        public static UniTask Delay(int millisecondsDelay, bool ignoreTimeScale = false, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
        {
            float left = millisecondsDelay / 1000f;
            return EachFrame(cancellationToken, () => (left -= Time.deltaTime) <= 0);
        }

        public static UniTask DelayFrame(int delayFrameCount, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
        {
            int frames = 0;
            return EachFrame(cancellationToken, () => ++frames >= delayFrameCount);
        }

        public static UniTask WaitUntil(Func<bool> predicate, PlayerLoopTiming timing = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
            => EachFrame(cancellationToken, predicate);

        // Checks `isDone` once a frame until it is true (completes), throws (faults) or the token is cancelled.
        static UniTask EachFrame(CancellationToken token, Func<bool> isDone)
        {
            var source = new UniTaskSource<bool>();
            EngineHost.AddFrameCallback(() =>
            {
                bool end;
                try
                {
                    token.ThrowIfCancellationRequested();
                    end = isDone();
                }
                catch (Exception e)
                {
                    source.SetException(e);
                    return false;
                }
                if (end) source.SetResult(true);
                return !end;
            });
            return new UniTask(source);
        }
    }

    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder<>))]
    public readonly struct UniTask<T>
    {
        readonly UniTaskSource<T> source;
        readonly T value;
        internal UniTask(UniTaskSource<T> source) { this.source = source; value = default; }
        internal UniTask(T value) { source = null; this.value = value; }

        public Awaiter GetAwaiter() => new Awaiter(this);

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            readonly UniTask<T> task;
            internal Awaiter(UniTask<T> task) { this.task = task; }
            public bool IsCompleted => task.source == null || task.source.IsCompleted;
            public T GetResult() => task.source == null ? task.value : task.source.GetResult();
            public void OnCompleted(Action continuation) { if (task.source == null) continuation(); else task.source.OnCompleted(continuation); }
            public void UnsafeOnCompleted(Action continuation) => OnCompleted(continuation);
        }
    }

    public struct AsyncUniTaskMethodBuilder
    {
        UniTaskSource<bool> source;
        public static AsyncUniTaskMethodBuilder Create() => default;
        public UniTask Task => new UniTask(source);
        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => stateMachine.MoveNext();
        public void SetStateMachine(IAsyncStateMachine stateMachine) { }
        public void SetResult() => source?.SetResult(true);
        public void SetException(Exception exception) => (source ??= new UniTaskSource<bool>()).SetException(exception);
        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
            => UniTaskSource<bool>.Await(ref source, ref awaiter, ref stateMachine);
        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine
            => UniTaskSource<bool>.Await(ref source, ref awaiter, ref stateMachine);
    }

    public struct AsyncUniTaskMethodBuilder<T>
    {
        UniTaskSource<T> source;
        T result;
        public static AsyncUniTaskMethodBuilder<T> Create() => default;
        public UniTask<T> Task => source == null ? new UniTask<T>(result) : new UniTask<T>(source);
        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => stateMachine.MoveNext();
        public void SetStateMachine(IAsyncStateMachine stateMachine) { }
        public void SetResult(T value) { if (source == null) result = value; else source.SetResult(value); }
        public void SetException(Exception exception) => (source ??= new UniTaskSource<T>()).SetException(exception);
        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
            => UniTaskSource<T>.Await(ref source, ref awaiter, ref stateMachine);
        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine
            => UniTaskSource<T>.Await(ref source, ref awaiter, ref stateMachine);
    }

    public static class UniTaskExtensions
    {
        // Runs the task without awaiting it: a fault is logged, a cancellation is ignored.
        public static void Forget(this UniTask task)
        {
            var awaiter = task.GetAwaiter();
            awaiter.OnCompleted(() =>
            {
                try { awaiter.GetResult(); }
                catch (OperationCanceledException) { }
                catch (Exception e) { Debug.LogException(e); }
            });
        }
    }
}
