/*
 * Asynchronously fetches a value of type T from a URI, with optional cancellation.
 */
using Cysharp.Threading.Tasks;
using System;
using System.Threading;

namespace Core.DefaultBehaviours
{
    public interface IAccessor<T>
    {
        UniTask<T> Get(Uri uri, CancellationToken cancellationToken = default);
    }
}
