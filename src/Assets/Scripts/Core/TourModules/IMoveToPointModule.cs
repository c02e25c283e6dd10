using Core.TourBuilder;
using Cysharp.Threading.Tasks;
using System.Threading;

namespace Core.TourModules
{
    /// <summary>
    /// Регулярные прерывания для перемещений между точками.
    /// Суть в том, что перемещение осуществляется с помощью события,
    /// а не с помощью вызова метода напрямую. 
    /// </summary>
    public interface IMoveToPointModule : IModule
    {
        /// <summary>
        /// Called with the target TourPoint. The token lets a handler stop when the move is
        /// cancelled.
        /// </summary>
        UniTask OnMoveToPoint(TourPoint point, CancellationToken cancellationToken = default);
        UniTask OnMoveToPointImmediately(TourPoint point, CancellationToken cancellationToken = default);
    }
}
