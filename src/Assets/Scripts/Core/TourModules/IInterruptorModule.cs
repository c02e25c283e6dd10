using System.Threading;
using Core.TourBuilder;
using Cysharp.Threading.Tasks;

namespace Core.TourModules
{
    /// <summary>
    /// Регулярные прерывания начала перемещения между точками.
    /// Суть в том, что перед перемещением TourObject'a нужно стартовать анимацию.
    /// За это отвечают классы наследники. 
    /// </summary>
    public interface IInterruptorModule : IModule
    {
        /// <summary>
        /// Returns a task so the caller can await the animation for point before moving.
        /// </summary>
        UniTask GetInterruption(TourPoint point, CancellationToken cancellationToken);
    }
}
