/*
 * Describes a tour viewpoint: pose, id, directly reachable neighbour ids, floor, title and shadow
 * names, plus optional audio settings by key.
 */
using System.Collections.Generic;
using Core.Utils.TourMetaDataDeserializing;
using UnityEngine;

namespace Core.TourBuilder
{
    public struct TourPoint
    {
        public readonly Quaternion Rotation;
        public readonly Vector3 Position;
        public readonly int Id;
        /// <summary>
        /// Ids of points reachable directly from this one; TourPointController uses them to limit
        /// candidates to neighbours.
        /// </summary>
        public readonly int[] Passways;
        public readonly int Floor;
        public readonly string Title;
        public readonly string[] Shadows;

        /// <summary>
        /// The only writable field; it is null when omitted, and HasAudio treats null the same as
        /// an empty dictionary.
        /// </summary>
        public Dictionary<string, TourAudioOptions?> AudioOptions;
        public bool HasAudio => !(AudioOptions is null) && AudioOptions.Count > 0;


        public TourPoint(Quaternion rot, Vector3 pos, int id, int[] passways, int floor, string title, string[] shadows,
             Dictionary<string, TourAudioOptions?> audioOptions = default)
        {
            Rotation = rot;
            Position = pos;
            Id = id;
            Passways = passways;
            Floor = floor;
            Title = title;
            Shadows = shadows;
            AudioOptions = audioOptions;
        }

        public override string ToString()
        {
            return $"TourPoint{{ Id = {Id}, Position = {Position}, Rotation = {Rotation}, Floor = {Floor} }}";
        }
    }
}
