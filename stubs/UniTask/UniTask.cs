// Стенд UniTask (Cysharp.Threading.Tasks): UniTask поверх Task, задержки и Yield считают симулированное время цикла кадров.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

namespace Cysharp.Threading.Tasks
{
    public enum DelayType
    {
        DeltaTime
    }

    public enum PlayerLoopTiming
    {
        Update = 4
    }

    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder))]
    public readonly struct UniTask
    {
        private readonly Task task;

        public UniTask(Task task)
        {
            this.task = task;
        }

        public static UniTask CompletedTask => default;

        public Task AsTask() => task ?? Task.CompletedTask;

        /// <summary>
        /// Awaiting goes through an ordinary Task, so a UniTask here can be awaited any number of
        /// times, while a real UniTask may be awaited only once.
        /// </summary>
        public TaskAwaiter GetAwaiter() => AsTask().GetAwaiter();

        public static UniTask WhenAll(params UniTask[] tasks) => new UniTask(Task.WhenAll(tasks.Select(t => t.AsTask())));

        public static UniTask<T[]> WhenAll<T>(IEnumerable<UniTask<T>> tasks) =>
            new UniTask<T[]>(Task.WhenAll(tasks.Select(t => t.AsTask())));

        public static async UniTask<(T1, T2)> WhenAll<T1, T2>(UniTask<T1> task1, UniTask<T2> task2)
        {
            await Task.WhenAll(task1.AsTask(), task2.AsTask());
            return (await task1, await task2);
        }

        /// <summary>
        /// Only the seconds and the token reach FrameLoop.Wait, so ignoreTimeScale and delayTiming
        /// are ignored here; in UniTask, ignoreTimeScale set to true counts unscaled time.
        /// </summary>
        public static UniTask Delay(TimeSpan delayTimeSpan, bool ignoreTimeScale = false,
                                    PlayerLoopTiming delayTiming = PlayerLoopTiming.Update,
                                    CancellationToken cancellationToken = default) =>
            new UniTask(FrameLoop.Wait((float)delayTimeSpan.TotalSeconds, cancellationToken));

        public static UniTask Delay(TimeSpan delayTimeSpan, DelayType delayType,
                                    PlayerLoopTiming delayTiming = PlayerLoopTiming.Update,
                                    CancellationToken cancellationToken = default) =>
            new UniTask(FrameLoop.Wait((float)delayTimeSpan.TotalSeconds, cancellationToken));

        // До следующего кадра
        public static UniTask Yield(CancellationToken cancellationToken = default) =>
            new UniTask(FrameLoop.Wait(0f, cancellationToken));
    }

    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder<>))]
    public readonly struct UniTask<T>
    {
        private readonly Task<T> task;

        public UniTask(Task<T> task)
        {
            this.task = task;
        }

        public UniTask(T result)
        {
            task = Task.FromResult(result);
        }

        public Task<T> AsTask() => task ?? Task.FromResult(default(T));

        public TaskAwaiter<T> GetAwaiter() => AsTask().GetAwaiter();
    }

    public struct AsyncUniTaskMethodBuilder
    {
        private AsyncTaskMethodBuilder builder;

        public static AsyncUniTaskMethodBuilder Create() => new AsyncUniTaskMethodBuilder { builder = AsyncTaskMethodBuilder.Create() };

        public UniTask Task => new UniTask(builder.Task);

        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine =>
            builder.Start(ref stateMachine);

        public void SetStateMachine(IAsyncStateMachine stateMachine) => builder.SetStateMachine(stateMachine);

        public void SetResult() => builder.SetResult();

        public void SetException(Exception exception) => builder.SetException(exception);

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine =>
            builder.AwaitOnCompleted(ref awaiter, ref stateMachine);

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine =>
            builder.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
    }

    public struct AsyncUniTaskMethodBuilder<T>
    {
        private AsyncTaskMethodBuilder<T> builder;

        public static AsyncUniTaskMethodBuilder<T> Create() => new AsyncUniTaskMethodBuilder<T> { builder = AsyncTaskMethodBuilder<T>.Create() };

        public UniTask<T> Task => new UniTask<T>(builder.Task);

        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine =>
            builder.Start(ref stateMachine);

        public void SetStateMachine(IAsyncStateMachine stateMachine) => builder.SetStateMachine(stateMachine);

        public void SetResult(T result) => builder.SetResult(result);

        public void SetException(Exception exception) => builder.SetException(exception);

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine =>
            builder.AwaitOnCompleted(ref awaiter, ref stateMachine);

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine =>
            builder.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
    }

    public static class UnityAsyncExtensions
    {
        /// <summary>
        /// The result is the request even when isNetworkError or isHttpError is set, whereas
        /// UniTask 2 fails a request with an error by throwing UnityWebRequestException.
        /// </summary>
        public static UniTask<UnityWebRequest> ToUniTask(this UnityWebRequestAsyncOperation operation,
                                                         CancellationToken cancellationToken = default)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return new UniTask<UnityWebRequest>(Task.FromCanceled<UnityWebRequest>(cancellationToken));
            }

            if (operation.isDone)
            {
                return new UniTask<UnityWebRequest>(operation.webRequest);
            }

            var source = new TaskCompletionSource<UnityWebRequest>();
            // Cancelling only cancels the returned task and the request keeps running, while
            // UniTask aborts the UnityWebRequest on cancellation.
            cancellationToken.Register(() => source.TrySetCanceled(cancellationToken));
            operation.completed += _ => source.TrySetResult(operation.webRequest);
            return new UniTask<UnityWebRequest>(source.Task);
        }
    }
}
