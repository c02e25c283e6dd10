/*
 * Changes the selected shadow and the list of available shadow ids, exposes both as observables,
 * and accepts shadow clicks by id or by a multimenu key and value.
 */
using Core.Utils.TourMetaDataDeserializing;
using System;
using System.Collections.Generic;

using static Core.Utils.TourMetaDataDeserializing.JsonTourMetaData;

namespace Core.TourModules.ShadowModule
{
    public interface IShadowController
    {
        void ChangeShadow(ShadowInfo shadow);
        void ChangeAvailableShadows(string[] shadows);
        IObservable<ShadowInfo> ShadowsAsObservable();
        IObservable<string[]> AvailableShadowsAsObservable();
        IObservable<(string id, Shadow shadow)> CompelledCurrentShadowAsObservable();

        /// <summary>
        /// DefaultTourAssetsProvider tries these ids in order and moves to the next when textures
        /// for one fail to load.
        /// </summary>
        IEnumerable<string> CurrentShadow();

        void ClickShadow(string id, Shadow shadow);

        void ClickShadow(string keyMultimenu,
            string valueMultimenu);
    }
}
