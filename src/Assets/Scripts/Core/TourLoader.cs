/*
 * Loads a tour when Unity first calls Start. It fetches and deserializes the meta from metaUrl,
 * creates the asset, details and environment providers from it, and has TourBuilder.Build assemble
 * the tour, adding optional modules through the Compose callback. The result is left in Tour; if
 * any step throws, the exception is left in Error, which a host can poll. The three controllers
 * are created with the component, so they can be reached before loading finishes.
 */
using System;
using Core.DefaultBehaviours;
using Core.TourBuilder;
using Core.TourModules.ActionModule;
using Core.TourModules.AudioModule;
using Core.TourModules.BinocularModule;
using Core.TourModules.DollhouseModule;
using Core.TourModules.ModelModule;
using Core.TourModules.OverlayModule;
using Core.TourModules.RegularModule;
using Core.TourModules.ShadowModule;
using Core.Utils.TourMetaDataDeserializing;
using UnityEngine;

namespace Core
{
    // Старт тура: читает мету, создаёт провайдеры и контроллеры, собирает тур с модулями
    public class TourLoader : MonoBehaviour
    {
        // Ближе - плавный переход, дальше - через затемнение
        private const float TeleportationDistance = 5f;

        /// <summary>
        /// Must parse as an absolute URI. A bad value throws inside Start and ends up in Error.
        /// </summary>
        public string metaUrl;
        public string language = "en";
        /// <summary>
        /// Passed to both the regular and the binocular asset providers.
        /// </summary>
        public int resolution = 1024;
        public float dollhouseFieldOfView = 60f;
        /// <summary>
        /// The binocular module is added only when the meta asks for it and both eye transforms are
        /// set.
        /// </summary>
        public Transform leftEye;
        public Transform rightEye;
        public string leftEyeLayer = "LeftEye";
        public string rightEyeLayer = "RightEye";

        // Контроллеры живут с компонентом: UI подписывается на них до Start
        public ShadowController ShadowController { get; } = new ShadowController();
        public OverlayController OverlayController { get; } = new OverlayController();
        public ActionController ActionController { get; } = new ActionController();

        public ITourObject Tour { get; private set; }
        public Exception Error { get; private set; }

        /// <summary>
        /// async void means no caller awaits it, so this try block is the only place where load
        /// failures are caught.
        /// </summary>
        private async void Start()
        {
            try
            {
                var metaUri = new Uri(metaUrl);
                // The callback maps a floor id to a label, for example 2 to "Floor 2".
                TourMetaData meta = TourMetaDataDeserializer.Execute(await StringAccessor.Get(metaUri, default),
                    language, floorId => $"Floor {floorId}", metaUri);
                var accessor = new DefaultAssetAccessor();
                var assets = new DefaultTourAssetsProvider(meta, accessor, accessor, resolution, ShadowController);
                var env = new DefaultTourEnviroment(transform);

                // The tour starts at the meta's start point id and rotation, given as a skybox
                // point.
                Tour = await TourBuilder.TourBuilder.Build(new DefaultTourDetailsProvider(meta), assets, env,
                    composition => Compose(composition, meta, accessor, assets, env), default,
                    new SkyboxPoint(meta.StartTourPointId, meta.StartTourPointRotation));
            }
            catch (Exception e)
            {
                Error = e;
                Debug.LogError($"Тур не загружен: {e}");
            }
        }

        /// <summary>
        /// Runs as the Build callback. The shadow module is placed first and the others are
        /// appended in this order. TourObject binds modules and awaits interruptors in that list
        /// order.
        /// </summary>
        private void Compose(ITourComposition composition, TourMetaData meta, DefaultAssetAccessor accessor,
                             ITourAssetsProvider assets, ITourEnvironment env)
        {
            // Тени точки должны быть выставлены до того, как RegularModule запросит текстуры
            composition.InsertModule(new ShadowModule(meta.Shadow, ShadowController), 0);

            if (meta.Audio != null)
            {
                composition.AddModule(new AudioModule(meta.Audio, new DefaultAudioModuleAssetsProvider(accessor)));
            }

            if (meta.HasDollhouse)
            {
                // Reads ModelModule's mesh boundaries, so a ModelModule must already be in the
                // composition; GetModule gives null otherwise.
                composition.AddModule(new DollhouseModule(dollhouseFieldOfView,
                    composition.GetModule<ModelModule>().MeshBoundaries,
                    new DefaultDollhouseModuleAssetsProvider(accessor, accessor, meta), env));
            }

            if (meta.HasBinocular && leftEye != null && rightEye != null)
            {
                composition.AddModule(new TrueBinocularModule(leftEye, rightEye, env, leftEyeLayer, rightEyeLayer,
                    new DefaultBinocularTourAssetsProvider(meta, accessor, resolution, ShadowController), assets));
            }

            composition.AddModule(new OverlayModule(meta.Overlays, OverlayController));
            composition.AddModule(new ActionModule(meta.Actions, ActionController));

            // Expects a RegularModule in the composition. Every move gets the same duration
            // whatever its distance.
            var regularModule = composition.GetModule<RegularModule>();
            regularModule.MoveDurationFromDistanceInSec = _ => TourObjectConstants.TransactionDuration;
            regularModule.TeleportationDistance = TeleportationDistance;
        }
    }
}
