// Stand-in for UniTask: written for this project from its callers; not the library's code.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    /// <summary>
    /// Only Update exists here, and every timing argument below is ignored because all waits poll
    /// on EngineHost.FrameUpdate; UniTask's enum lists many player-loop phases and runs the wait in
    /// the one chosen.
    /// </summary>
    public enum PlayerLoopTiming { Update }

    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder))]
    public readonly struct UniTask
    {
        readonly Task task;
        public UniTask(Task task) { this.task = task; }

        public static UniTask CompletedTask => default;
        public TaskAwaiter GetAwaiter() => AsTask().GetAwaiter();
        public Task AsTask() => task ?? Task.CompletedTask;
        public void Forget() => Observe(task);

        internal static void Observe(Task t)
        {
            t?.ContinueWith(x =>
            {
                if (x.Exception == null) return;
                foreach (Exception e in x.Exception.InnerExceptions)
                    if (!(e is OperationCanceledException)) Debug.LogException(e);
            }, CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
        }

        public static UniTask Delay(int millisecondsDelay, bool ignoreTimeScale = false,
            PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
            => Delay(TimeSpan.FromMilliseconds(millisecondsDelay), ignoreTimeScale, delayTiming, cancellationToken);

        public static UniTask Delay(TimeSpan delayTimeSpan, bool ignoreTimeScale = false,
            PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
        {
            Func<float> now = ignoreTimeScale ? () => Time.unscaledTime : () => Time.time;
            float end = now() + (float)delayTimeSpan.TotalSeconds;
            return FrameWaits.Add(() => now() >= end, cancellationToken);
        }

        public static UniTask WaitUntil(Func<bool> predicate, PlayerLoopTiming timing = PlayerLoopTiming.Update,
            CancellationToken cancellationToken = default)
            => FrameWaits.Add(predicate, cancellationToken);

        public static SwitchToMainThreadAwaitable SwitchToMainThread() => default;
    }

    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder<>))]
    public readonly struct UniTask<T>
    {
        readonly Task<T> task;
        public UniTask(Task<T> task) { this.task = task; }

        public TaskAwaiter<T> GetAwaiter() => AsTask().GetAwaiter();
        public Task<T> AsTask() => task ?? Task.FromResult(default(T));
        public void Forget() => UniTask.Observe(task);
    }

    public readonly struct SwitchToMainThreadAwaitable
    {
        public Awaiter GetAwaiter() => default;

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            /// <summary>
            /// Counts as on the main thread only when the current SynchronizationContext is
            /// EngineHost.MainContext, and resumes by posting to that context; UniTask compares
            /// thread ids and resumes through its player loop.
            /// </summary>
            public bool IsCompleted => SynchronizationContext.Current == EngineHost.MainContext;
            public void GetResult() { }
            public void OnCompleted(Action continuation) => EngineHost.MainContext.Post(s => ((Action)s)(), continuation);
            public void UnsafeOnCompleted(Action continuation) => OnCompleted(continuation);
        }
    }

    // Waits checked once per frame in EngineHost.FrameUpdate (game time), dropped on EngineHost.ResetHooks.
    static class FrameWaits
    {
        sealed class Wait
        {
            public Func<bool> done;
            public TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
            public CancellationTokenRegistration reg;
        }

        static readonly List<Wait> pending = new List<Wait>();

        public static UniTask Add(Func<bool> done, CancellationToken token)
        {
            if (token.IsCancellationRequested) return new UniTask(Task.FromCanceled(token));
            var w = new Wait { done = done };
            if (token.CanBeCanceled) w.reg = token.Register(() => w.tcs.TrySetCanceled(token));
            EngineHost.FrameUpdate -= Tick; EngineHost.FrameUpdate += Tick;
            EngineHost.ResetHooks -= Clear; EngineHost.ResetHooks += Clear;
            lock (pending) pending.Add(w);
            return new UniTask(w.tcs.Task);
        }

        static void Tick()
        {
            Wait[] copy;
            lock (pending) copy = pending.ToArray();
            foreach (Wait w in copy)
            {
                bool finished = w.tcs.Task.IsCompleted;
                if (!finished)
                {
                    try { finished = w.done(); }
                    catch (Exception e) { w.tcs.TrySetException(e); finished = true; }
                }
                if (!finished) continue;
                lock (pending) pending.Remove(w);
                w.reg.Dispose();
                w.tcs.TrySetResult(true);
            }
        }

        static void Clear()
        {
            lock (pending)
            {
                foreach (Wait w in pending) w.reg.Dispose();
                pending.Clear();
            }
        }
    }
}
