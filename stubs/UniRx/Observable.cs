// Stands in for UniRx (Observable.EveryUpdate, Where, Subscribe): EveryUpdate pushes once per
// frame from a hidden DontDestroyOnLoad runner object whose Update the frame loop calls, as
// UniRx's MainThreadDispatcher does; subscriptions end with Dispose or with the runner.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UniRx
{
    public static class Observable
    {
        public static IObservable<long> EveryUpdate()
        {
            return new EveryUpdateObservable();
        }

        public static IObservable<T> Where<T>(this IObservable<T> source, Func<T, bool> predicate)
        {
            return new WhereObservable<T>(source, predicate);
        }

        sealed class EveryUpdateObservable : IObservable<long>
        {
            public IDisposable Subscribe(IObserver<long> observer)
            {
                return UpdateRunner.Add(observer);
            }
        }

        sealed class WhereObservable<T> : IObservable<T>
        {
            readonly IObservable<T> source;
            readonly Func<T, bool> predicate;

            public WhereObservable(IObservable<T> source, Func<T, bool> predicate)
            {
                this.source = source;
                this.predicate = predicate;
            }

            public IDisposable Subscribe(IObserver<T> observer)
            {
                // An exception thrown by the predicate leaves this stub's OnNext and goes up to
                // the caller, while UniRx's Where catches it, passes it to the observer's OnError
                // and ends the subscription.
                return source.Subscribe(new ActionObserver<T>(x => { if (predicate(x)) observer.OnNext(x); }, observer.OnError, observer.OnCompleted));
            }
        }
    }

    public static class ObservableExtensions
    {
        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext)
        {
            return source.Subscribe(new ActionObserver<T>(onNext, e => throw e, () => { }));
        }
    }

    sealed class ActionObserver<T> : IObserver<T>
    {
        readonly Action<T> next;
        readonly Action<Exception> error;
        readonly Action completed;

        public ActionObserver(Action<T> next, Action<Exception> error, Action completed)
        {
            this.next = next;
            this.error = error;
            this.completed = completed;
        }

        public void OnNext(T value) => next(value);
        public void OnError(Exception e) => error(e);
        public void OnCompleted() => completed();
    }

    sealed class UpdateRunner : MonoBehaviour
    {
        static UpdateRunner current;
        readonly List<Subscription> subscriptions = new List<Subscription>();

        sealed class Subscription : IDisposable
        {
            public IObserver<long> Observer;
            public long Frame;
            public UpdateRunner Runner;

            public void Dispose()
            {
                Runner.subscriptions.Remove(this);
            }
        }

        internal static IDisposable Add(IObserver<long> observer)
        {
            if (current == null)
            {
                var go = new GameObject("UniRx.UpdateRunner");
                DontDestroyOnLoad(go);
                current = go.AddComponent<UpdateRunner>();
            }
            var s = new Subscription { Observer = observer, Runner = current };
            current.subscriptions.Add(s);
            return s;
        }

        void Update()
        {
            foreach (var s in subscriptions.ToArray())
            {
                if (subscriptions.Contains(s))
                    s.Observer.OnNext(s.Frame++);
            }
        }
    }
}
