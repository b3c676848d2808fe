// Stand-in for UniTask: written for this project from its callers; not the library's code.
using System;
using System.Runtime.CompilerServices;

namespace Cysharp.Threading.Tasks
{
    public struct AsyncUniTaskMethodBuilder
    {
        /// <summary>
        /// Each async UniTask method here runs on a System.Threading.Tasks builder and yields a
        /// Task-backed UniTask, whereas UniTask's own builders complete through pooled promises
        /// without allocating a Task.
        /// </summary>
        AsyncTaskMethodBuilder b;
        public static AsyncUniTaskMethodBuilder Create() => new AsyncUniTaskMethodBuilder { b = AsyncTaskMethodBuilder.Create() };
        public UniTask Task => new UniTask(b.Task);
        public void Start<TSM>(ref TSM sm) where TSM : IAsyncStateMachine => b.Start(ref sm);
        public void SetStateMachine(IAsyncStateMachine sm) { }
        public void SetResult() => b.SetResult();
        public void SetException(Exception e) => b.SetException(e);
        public void AwaitOnCompleted<TA, TSM>(ref TA a, ref TSM sm) where TA : INotifyCompletion where TSM : IAsyncStateMachine
            => b.AwaitOnCompleted(ref a, ref sm);
        public void AwaitUnsafeOnCompleted<TA, TSM>(ref TA a, ref TSM sm) where TA : ICriticalNotifyCompletion where TSM : IAsyncStateMachine
            => b.AwaitUnsafeOnCompleted(ref a, ref sm);
    }

    public struct AsyncUniTaskMethodBuilder<T>
    {
        AsyncTaskMethodBuilder<T> b;
        public static AsyncUniTaskMethodBuilder<T> Create() => new AsyncUniTaskMethodBuilder<T> { b = AsyncTaskMethodBuilder<T>.Create() };
        public UniTask<T> Task => new UniTask<T>(b.Task);
        public void Start<TSM>(ref TSM sm) where TSM : IAsyncStateMachine => b.Start(ref sm);
        public void SetStateMachine(IAsyncStateMachine sm) { }
        public void SetResult(T result) => b.SetResult(result);
        public void SetException(Exception e) => b.SetException(e);
        public void AwaitOnCompleted<TA, TSM>(ref TA a, ref TSM sm) where TA : INotifyCompletion where TSM : IAsyncStateMachine
            => b.AwaitOnCompleted(ref a, ref sm);
        public void AwaitUnsafeOnCompleted<TA, TSM>(ref TA a, ref TSM sm) where TA : ICriticalNotifyCompletion where TSM : IAsyncStateMachine
            => b.AwaitUnsafeOnCompleted(ref a, ref sm);
    }
}
