// Стенд UniRx: субъекты, ReactiveProperty, CompositeDisposable и операторы, переданные System.Reactive.
using System;
using System.Collections.Generic;

namespace UniRx
{
    public interface ISubject<T> : System.Reactive.Subjects.ISubject<T>
    {
    }

    public class Subject<T> : ISubject<T>
    {
        private readonly System.Reactive.Subjects.ISubject<T> inner;

        public Subject() : this(new System.Reactive.Subjects.Subject<T>())
        {
        }

        protected Subject(System.Reactive.Subjects.ISubject<T> inner)
        {
            this.inner = inner;
        }

        public void OnNext(T value) => inner.OnNext(value);
        public void OnError(Exception error) => inner.OnError(error);
        public void OnCompleted() => inner.OnCompleted();
        public IDisposable Subscribe(IObserver<T> observer) => inner.Subscribe(observer);
    }

    /// <summary>
    /// In UniRx, BehaviorSubject does not derive from Subject, so only in this stub can a
    /// BehaviorSubject be passed or cast where a Subject of the same type is expected.
    /// </summary>
    public sealed class BehaviorSubject<T> : Subject<T>
    {
        private readonly System.Reactive.Subjects.BehaviorSubject<T> behavior;

        public BehaviorSubject(T defaultValue) : this(new System.Reactive.Subjects.BehaviorSubject<T>(defaultValue))
        {
        }

        private BehaviorSubject(System.Reactive.Subjects.BehaviorSubject<T> behavior) : base(behavior)
        {
            this.behavior = behavior;
        }

        public T Value => behavior.Value;
    }

    public interface IReadOnlyReactiveProperty<out T> : IObservable<T>
    {
        T Value { get; }
    }

    // Отдаёт значение новому подписчику и каждое изменение
    public class ReactiveProperty<T> : IReadOnlyReactiveProperty<T>
    {
        private readonly System.Reactive.Subjects.BehaviorSubject<T> subject;

        public ReactiveProperty() : this(default)
        {
        }

        public ReactiveProperty(T initialValue)
        {
            subject = new System.Reactive.Subjects.BehaviorSubject<T>(initialValue);
        }

        public T Value
        {
            get => subject.Value;
            set
            {
                if (!EqualityComparer<T>.Default.Equals(subject.Value, value))
                {
                    subject.OnNext(value);
                }
            }
        }

        public IDisposable Subscribe(IObserver<T> observer) => subject.Subscribe(observer);
    }

    public sealed class CompositeDisposable : IDisposable
    {
        private readonly System.Reactive.Disposables.CompositeDisposable inner = new System.Reactive.Disposables.CompositeDisposable();

        public void Add(IDisposable item) => inner.Add(item);
        public void Dispose() => inner.Dispose();
    }

    public static class DisposableExtensions
    {
        public static T AddTo<T>(this T disposable, CompositeDisposable composite) where T : IDisposable
        {
            composite.Add(disposable);
            return disposable;
        }
    }

    public static class Observable
    {
        public static IObservable<T> Where<T>(this IObservable<T> source, Func<T, bool> predicate) =>
            System.Reactive.Linq.Observable.Where(source, predicate);

        public static IObservable<TResult> Select<T, TResult>(this IObservable<T> source, Func<T, TResult> selector) =>
            System.Reactive.Linq.Observable.Select(source, selector);

        public static IObservable<T> Do<T>(this IObservable<T> source, Action<T> onNext) =>
            System.Reactive.Linq.Observable.Do(source, onNext);
    }
}
