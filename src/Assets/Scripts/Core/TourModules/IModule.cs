using System;

namespace Core.TourModules
{
    /// <summary>
    /// Интерфейс для модулей TourObject-а.
    /// </summary>
    public interface IModule : IDisposable
    {
        /// <summary>
        /// Bind receives the composition so a module can look up other modules.
        /// </summary>
        void Bind(ITourComposition composition);
    }
}
