/*
 * Keeps the tour's shadow set, the shadow ids available at the current point and the currently
 * chosen shadow, and publishes each through subjects. ChangeShadow replaces the set and resets the
 * choice to the default; the ClickShadow overloads choose a shadow directly or by changing one
 * multi-menu key. CurrentShadow lazily yields candidate ids in fallback order, publishing each
 * candidate just before it is yielded, so a consumer that stops early leaves the last accepted
 * shadow published.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Utils.TourMetaDataDeserializing;
using UniRx;
using static Core.Utils.TourMetaDataDeserializing.JsonTourMetaData;

namespace Core.TourModules.ShadowModule
{
    public class ShadowController : IShadowController
    {
        /// <summary>
        /// BehaviorSubjects start with null and replay their latest value to new subscribers.
        /// </summary>
        private readonly BehaviorSubject<ShadowInfo> shadowsSubject = new BehaviorSubject<ShadowInfo>(null);
        private readonly BehaviorSubject<string[]> availableShadowsSubject = new BehaviorSubject<string[]>(null);
        /// <summary>
        /// A plain Subject: only subscribers present at the time see a forced choice.
        /// </summary>
        private readonly Subject<(string id, Shadow shadow)> compelledCurrentShadowSubject = new Subject<(string id, Shadow shadow)>();
        private (string id, Shadow shadow) currentShadow = (Shadow.DefaultId, Shadow.DefaultShadow);

        /// <summary>
        /// The current choice is reset to the new set's default entry, or to the built-in default
        /// if the set has none, and then published.
        /// </summary>
        public void ChangeShadow(ShadowInfo shadow)
        {
            shadowsSubject.OnNext(shadow);
            currentShadow = GetDefault();
            compelledCurrentShadowSubject.OnNext(currentShadow);
        }

        public void ChangeAvailableShadows(string[] shadows)
        {
            availableShadowsSubject.OnNext(shadows);
        }

        public IObservable<ShadowInfo> ShadowsAsObservable() => shadowsSubject;
        public IObservable<string[]> AvailableShadowsAsObservable() => availableShadowsSubject;
        public IObservable<(string id, Shadow shadow)> CompelledCurrentShadowAsObservable() => compelledCurrentShadowSubject;

        public void ClickShadow(string id, Shadow shadow)
        {
            currentShadow = (id, shadow);
            compelledCurrentShadowSubject.OnNext(currentShadow);
        }

        /// <summary>
        /// Copies the current shadow's multi-menu combination, sets the key to the new value and
        /// switches to the first shadow found whose combination matches. Nothing changes if the
        /// current shadow has no combination or no shadow matches. Example: current {color: red,
        /// size: big} with ("color", "blue") looks for {color: blue, size: big}.
        /// </summary>
        public void ClickShadow(string keyMultimenu, string valueMultimenu)
        {
            // Checks only that every entry of x appears in y with the same value; extra keys in y
            // are ignored, so a candidate {a: 1} matches the combination {a: 1, b: 2}.
            bool IsSame(Dictionary<string, string> x, Dictionary<string, string> y)
            {
                if(x == null || y == null) return false;
                foreach (var m in x)
                {
                    if (!y.ContainsKey(m.Key) || y[m.Key] != m.Value) 
                        return false;
                }

                return true;
            }

            // Не совпала комбинация мультименю
            if(currentShadow.shadow.multichoice == null || currentShadow.shadow.multichoice.Count == 0) return;
            // A copy, so the current shadow's own dictionary is not changed.
            var combination = new Dictionary<string, string>(currentShadow.shadow.multichoice);
            // Добавим очередное мультименю
            if (!combination.ContainsKey(keyMultimenu))
            {
                combination.Add(keyMultimenu, valueMultimenu);
            }
            else
            {
                combination[keyMultimenu] = valueMultimenu;
            }
            
            if(shadowsSubject.Value == null || shadowsSubject.Value.shadows == null) return;
            foreach (var (key, value) in shadowsSubject.Value.shadows)
            {
                if (IsSame(value.multichoice, combination))
                {
                    ClickShadow(key, value);
                    return;
                }
            }
        }
        

        // Отдаем текущую тень или, если текущая выходит за доступные, пытаемся отправить ту, у которой различий меньше всего
        // Потом идет дефолтная, первая из айви, и в конце нули, так как на все ретурны и вызовы назначения тени в слоты завязана последовательность, которая ретернит
        // последний очередной слот "плохой" тенью
        // В идеале бы игнорить все что "после" дефолтной в цикле вне контроллера, но исходим из гипотезы, что все странные ситуации, которые могут испортить тень на слоте,
        // обрабатываются тремя ретурнами (дефолт из списка доступных, наиболее близкая и в последнюю очередь дефолт который относительно последовательности окажется ноликом)
        public IEnumerable<string> CurrentShadow()
        {
            // && binds tighter than ||: yields the current id when it is the default or is in a
            // non-null available list.
            if (currentShadow.id == Shadow.DefaultId || availableShadowsSubject.Value != null && availableShadowsSubject.Value.Contains(currentShadow.id))
            {
                compelledCurrentShadowSubject.OnNext(currentShadow);
                yield return currentShadow.id;
            }

            var defaultShadow = GetDefault();
            // Without combinations on both shadows, an available list or a shadow set, no
            // closeness ranking is possible, so the default is offered next.
            if (currentShadow.shadow.multichoice == null || currentShadow.shadow.multichoice.Count == 0
                || defaultShadow.shadow.multichoice == null || defaultShadow.shadow.multichoice.Count == 0
                || availableShadowsSubject.Value == null || availableShadowsSubject.Value.Length == 0
                || shadowsSubject.Value == null || shadowsSubject.Value.shadows == null)
            {
                compelledCurrentShadowSubject.OnNext(defaultShadow);
                yield return Shadow.DefaultId;
            }
            else
            {
                // Keeps available ids in their listed order, skipping ids missing from the shadow
                // set.
                var available = new List<(string id, Shadow shadow)>();
                foreach (var availableId in availableShadowsSubject.Value)
                {
                    if (shadowsSubject.Value.shadows.TryGetValue(availableId, out var availableShadow))
                    {
                        available.Add((availableId, availableShadow));
                    }
                }

                var comparator = new SortShadow(currentShadow.shadow);
                // Fewest differences first; List.Sort is not stable, so ids with equal counts may
                // change order.
                available.Sort(comparator);
                for (int i = 0; i < available.Count; i++)
                {
                    compelledCurrentShadowSubject.OnNext(available[i]);
                    yield return available[i].id;
                }
            }
            // The default always ends the sequence, so the default id can be yielded up to three
            // times.
            compelledCurrentShadowSubject.OnNext(defaultShadow);
            yield return Shadow.DefaultId;
        }

        /// <summary>
        /// Prefers the set's entry under Shadow.DefaultId and otherwise falls back to
        /// Shadow.DefaultShadow.
        /// </summary>
        private (string id, Shadow shadow) GetDefault()
        {
            return shadowsSubject.Value != null && shadowsSubject.Value.shadows != null && shadowsSubject.Value.shadows.ContainsKey(Shadow.DefaultId)
                ? (Shadow.DefaultId, shadowsSubject.Value.shadows[Shadow.DefaultId])
                : (Shadow.DefaultId, Shadow.DefaultShadow);
        }

        private class SortShadow :IComparer<(string id, Shadow shadow)>
        {
            private readonly Shadow reference;

            public SortShadow(Shadow reference)
            {
                this.reference = reference;
            }

            /// <summary>
            /// Counts the reference's entries that the shadow lacks or holds with another value.
            /// Example: reference {a: 1, b: 2} against {a: 1, b: 3} gives 1, and against a null
            /// combination gives 2. An empty reference gives 0 for every shadow.
            /// </summary>
            private int Differences(Shadow shadow)
            {
                // Совсем мимо
                if (reference.multichoice == null || reference.multichoice.Count == 0) return 0;
                var diff = 0;
                foreach (var rm in reference.multichoice)
                {
                    if (shadow.multichoice == null || !shadow.multichoice.ContainsKey(rm.Key) || shadow.multichoice[rm.Key] != rm.Value)
                        diff++;
                }
                return diff;
            }

            /// <summary>
            /// Orders ascending by difference count, so closer matches come first.
            /// </summary>
            public int Compare((string id, Shadow shadow) x, (string id, Shadow shadow) y)
            {
                int xFactor = Differences(x.shadow);
                int yFactor = Differences(y.shadow);
                if (xFactor > yFactor) return 1;
                if (xFactor < yFactor) return -1;
                return 0;
            }
        }
    }
}
