/*
 * Lets modules be appended, inserted at an index or looked up by type, and exposes the real
 * spectator.
 */
using Core.TourModules;

namespace Core
{
    public interface ITourComposition
    {
        T AddModule<T>(T instance) where T : IModule;
        T InsertModule<T>(T instance, int index) where T : IModule;
        T GetModule<T>() where T : IModule;
        
        RealSpectator RealSpectator { get; }
    }
}
