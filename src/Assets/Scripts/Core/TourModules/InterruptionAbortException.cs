/*
 * Thrown from an interruption to abort a move; TourObject.MoveTo logs its inner or own message and
 * publishes the point as skipped.
 */
using System;

namespace Core.TourModules
{
    // Прерывание отменяет переход к точке
    public class InterruptionAbortException : Exception
    {
        public InterruptionAbortException(string message) : base(message)
        {
        }

        public InterruptionAbortException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
