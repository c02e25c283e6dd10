using Cysharp.Threading.Tasks;
using System;
using System.Threading;

namespace Core.TourModules.DollhouseModule
{
    // Стратегия для реализации материала полигонов
    public interface IDollhouseMaterialStrategy : IDisposable
    {
        // Анимации появления/исчезания модели
        UniTask Tween01(CancellationToken cancellationToken);
        /// <summary>
        /// Tween01 and Tween10 take a token so a fade can be stopped midway.
        /// </summary>
        UniTask Tween10(CancellationToken cancellationToken);
        
        // Подгрузка ассетов для стратегии
        UniTask PullAssets(CancellationToken cancellationToken);
        // Очищение ассетов для стратегии
        void FreeAssets();

        // Включение отображения модели
        void EnableMaterial();
    }
}
