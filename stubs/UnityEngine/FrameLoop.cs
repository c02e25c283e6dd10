// Стенд цикла кадров Unity. Это НЕ API Unity: пример и тесты вызывают FrameLoop.Step(deltaTime) раз за кадр.
// Поток, который вызывает Step, становится главным: продолжения await'ов выполняются на нём, внутри Step.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public static class FrameLoop
    {
        private static readonly LoopContext context = new LoopContext();
        private static readonly List<(float remaining, TaskCompletionSource<bool> source)> waits =
            new List<(float, TaskCompletionSource<bool>)>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();

        public static void Step(float deltaTime)
        {
            SynchronizationContext.SetSynchronizationContext(context);
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            context.Drain();

            foreach (var behaviour in behaviours.ToArray())
            {
                if (behaviour.isActiveAndEnabled && !behaviour.started)
                {
                    behaviour.started = true;
                    Call(behaviour, "Start");
                }
            }

            Run("Update");
            AudioSource.Advance(deltaTime);

            var due = new List<TaskCompletionSource<bool>>();
            for (var i = waits.Count - 1; i >= 0; i--)
            {
                var (remaining, source) = waits[i];
                remaining -= deltaTime;
                if (remaining <= 1e-6f || source.Task.IsCompleted)
                {
                    waits.RemoveAt(i);
                    due.Insert(0, source);
                }
                else
                {
                    waits[i] = (remaining, source);
                }
            }

            foreach (var source in due)
            {
                source.TrySetResult(true);
            }

            context.Drain();
            Run("LateUpdate");
            context.Drain();
        }

        // Ожидание симулированного времени: завершается в первом кадре, где прошло seconds (0 — следующий кадр)
        internal static Task Wait(float seconds, CancellationToken token)
        {
            var source = new TaskCompletionSource<bool>();
            if (token.CanBeCanceled)
            {
                token.Register(() => source.TrySetCanceled(token));
            }

            waits.Add((seconds, source));
            return source.Task;
        }

        private static void Run(string message)
        {
            foreach (var behaviour in behaviours.ToArray())
            {
                if (behaviour.isActiveAndEnabled && behaviour.started)
                {
                    Call(behaviour, message);
                }
            }
        }

        // Как в Unity: исключение в сообщении пишется в лог и не прерывает кадр
        internal static void Call(MonoBehaviour behaviour, string message)
        {
            for (var type = behaviour.GetType(); type != null && type != typeof(MonoBehaviour); type = type.BaseType)
            {
                var method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic |
                                                     BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (method == null)
                {
                    continue;
                }

                try
                {
                    // Unity runs an IEnumerator Start as a coroutine. Here the call only creates
                    // the iterator and drops it, so its body never runs.
                    method.Invoke(behaviour, null);
                }
                catch (TargetInvocationException e)
                {
                    Debug.LogException(e.InnerException);
                }

                return;
            }
        }

        private class LoopContext : SynchronizationContext
        {
            private readonly ConcurrentQueue<(SendOrPostCallback, object)> queue = new ConcurrentQueue<(SendOrPostCallback, object)>();

            public override void Post(SendOrPostCallback d, object state) => queue.Enqueue((d, state));

            public override void Send(SendOrPostCallback d, object state) => d(state);

            public void Drain()
            {
                while (queue.TryDequeue(out var item))
                {
                    try
                    {
                        item.Item1(item.Item2);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
    }

    public enum LogType
    {
        Error,
        Warning = 2,
        Log,
        Exception
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        internal static void Report(object message, LogType type)
        {
            Console.WriteLine($"[{type}] {message}");
            // Unlike Unity, listeners always get an empty stack trace. For LogException the
            // condition is the exception's full ToString.
            logMessageReceived?.Invoke(message?.ToString(), string.Empty, type);
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Application.Report(message, LogType.Log);
        public static void LogWarning(object message) => Application.Report(message, LogType.Warning);
        public static void LogError(object message) => Application.Report(message, LogType.Error);
        public static void LogException(Exception exception) => Application.Report(exception, LogType.Exception);
    }
}
