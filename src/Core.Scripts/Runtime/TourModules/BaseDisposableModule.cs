/*
 * Gives derived modules one CompositeDisposable for their subscriptions and one
 * CancellationTokenSource for their async work.
 */
using System;
using System.Threading;
using UniRx;

namespace Core.TourModules
{
    public abstract class BaseDisposableModule : IDisposable
    {
        protected readonly CompositeDisposable compositeDisposable;
        protected readonly CancellationTokenSource cancellationTokenSource;
        protected CancellationToken Token => cancellationTokenSource.Token;
        protected bool IsCancel => cancellationTokenSource.IsCancellationRequested;

        protected BaseDisposableModule()
        {
            compositeDisposable = new CompositeDisposable();
            cancellationTokenSource = new CancellationTokenSource();
        }

        /// <summary>
        /// Overrides should call this base method: it releases the subscriptions first and then
        /// cancels Token, which stops work that observes it.
        /// </summary>
        public virtual void Dispose()
        {
            compositeDisposable.Dispose();
            cancellationTokenSource.Cancel();
        }
    }
}
