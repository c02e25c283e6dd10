/*
 * Describes a running tour object: error and skip streams, module lookup, the point controller,
 * subjects through which callers push target positions, the current point and a processing flag.
 * IndirectPoint pairs a 2D position with a floor id, and TourObjectConstants holds transition
 * timings.
 */
using Core.TourBuilder;
using Core.TourModules;
using Core.Utils.ModelImport;
using System;
using UniRx;
using UnityEngine;

namespace Core
{
    public interface ITourObject : IDisposable
    {
        IObservable<Exception> ErrorObservable { get; }
        IObservable<TourPoint> SkipTransactionObservable { get; }

        T GetModule<T>() where T : IModule;
        bool TryGetModule<T>(out T val) where T : IModule;
        
        TourPointController PointController { get; }
        /// <summary>
        /// Takes a 2D position plus floor id instead of a 3D point.
        /// </summary>
        ISubject<IndirectPoint> RawPoint2D { get; }
        ISubject<Vector3> RawPoint { get; }
        ISubject<Vector3> RawPointImmediately { get; }
        ISubject<TourPoint> TourPointImmediately { get; }
        ISubject<Vector3> MoveTowards { get; }
        ISubject<TargetPoint> TargetPoint { get; }

        TourPoint CurrentTourPoint { get; }
        
        RealSpectator RealSpectator { get; }
        
        IObservable<bool> Processing { get; }
    }
    
    public struct IndirectPoint
    {
        public Vector2 position;
        public int floorId;
    }
    
    public static class TourObjectConstants
    {
        public const float TransactionDuration = 1.5f;
        /// <summary>
        /// 1.5 divided by 3 gives 0.5 seconds.
        /// </summary>
        public const float TeleportHalfDurationInSec = TransactionDuration / 3f;
    }
}
