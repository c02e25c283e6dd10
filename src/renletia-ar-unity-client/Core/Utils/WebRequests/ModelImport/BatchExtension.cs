/*
 * Splits a sequence lazily into consecutive batches that all share one enumerator, so each batch
 * must be enumerated fully, once, before the next one is requested.
 */
using System.Collections.Generic;

namespace Core.Utils.ModelImport
{
    internal static class BatchExtension
    {
        public static IEnumerable<IEnumerable<T>> Batch<T>(this IEnumerable<T> source, int batchSize)
        {
            using (var enumerator = source.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    // The batch's first element is already Current, hence batchSize - 1 more; e.g.
                    // five items with size 2 give [1,2], [3,4], [5].
                    yield return YieldBatchElements(enumerator, batchSize - 1);
                }
            }
        }

        private static IEnumerable<T> YieldBatchElements<T>(IEnumerator<T> source, int batchSize)
        {
            yield return source.Current;
            for (var i = 0; i < batchSize && source.MoveNext(); i++)
            {
                yield return source.Current;
            }
        }
    }
}
