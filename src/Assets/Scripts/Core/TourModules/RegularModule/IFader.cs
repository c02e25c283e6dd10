/*
 * Awaitable fades to black and back to clear.
 */
using Cysharp.Threading.Tasks;

namespace Core.TourModules.RegularModule
{
    public interface IFader
    {
        UniTask ToBlack();
        UniTask ToClear();
    }
}
