/*
 * Drives a camera that orbits a sphere enclosing the model. MoveSmoothlyToDollhouse picks an orbit
 * point and tweens there, looking at the sphere's centre. Pan, RotateAroundOrigin and Zoom move
 * the transform directly and write the result back into OrbitPosition or RotationAnchor. This
 * keeps later moves and the return flight based on the current view. MoveSmoothlyToRegular tweens
 * to RegularPosition, levelling out the pitch of the orbit view on the way.
 */
using Core.TourBuilder.Spectators;
using UnityEngine;

namespace Core.TourModules.DollhouseModule
{
    public class SimpleDollhouseSpectator : BaseSpectator
    {
        /// <summary>
        /// Pan and zoom factors scale input amounts into world units, and the rotation factor
        /// scales them into degrees.
        /// </summary>
        private const float    PanFactor               = 0.01f;
        private const float    RotFactor               = 0.1f;
        private const float    ZoomFactor              = 0.4f;
        /// <summary>
        /// Zooming in stops once the camera is within 3 units of the anchor.
        /// </summary>
        private const float    ZoomNearLimit           = 3;
        /// <summary>
        /// The pitch band for up and down rotation runs from 20 to 60 degrees.
        /// </summary>
        private const float HighLimit = 60; 
        private const float LowLimit = 20; 
        private const float DefaultDollhouseAngle = 45; 
        
        public Vector3 SphereCenter { get; set; }
        public float SphereRadius { get; set; }
        public float FieldOfView { get; set; }

        private Vector3 RotationAnchor { get; set; }
        private Vector3 OrbitPosition { get; set; }
        public Vector3 RegularPosition { get; set; }

        private Quaternion OrbitRotation => Quaternion.LookRotation(RotationAnchor - OrbitPosition);
        public float TransactionDuration { private get; set; }
        
        private float ZoomValue => Vector3.Distance(
                OrbitPosition,
                RotationAnchor
        );
        public void Set(Vector3 position, Quaternion rotation)
        {
            transform.position = position;
            transform.rotation = rotation;
        }

        public Cysharp.Threading.Tasks.UniTask MoveSmoothlyToDollhouse()
        {
            RotationAnchor = SphereCenter;
            OrbitPosition = DollhouseCameraCalculator.GetDollhouseTargetPoint(
                    transform.position, transform.forward, FieldOfView, DefaultDollhouseAngle, SphereCenter, SphereRadius);
            return TransformSmoothlyTo(OrbitPosition, OrbitRotation, TransactionDuration);
        }
        
        public Cysharp.Threading.Tasks.UniTask MoveSmoothlyToRegular()
        {
            Vector3 rot = OrbitRotation.eulerAngles;
            // Only the pitch is dropped. For example, orbit angles (40, 90, 0) become (0, 90, 0):
            // a level view with the same heading.
            Quaternion rotation = Quaternion.Euler(0, rot.y, rot.z);
            return TransformSmoothlyTo(RegularPosition, rotation, TransactionDuration);
        }
        
        public void Pan(Vector2 amount)
        {
            // Forward is flattened onto the horizontal plane so panning never changes height. An
            // amount of (10, 0) gives a move of right times -0.1.
            Vector3 forward = Vector3.ProjectOnPlane(transform.forward, Vector3.up).normalized;
            Vector3 right = transform.right;
            
            Vector3 move = (forward * amount.y + right * amount.x) * -1 * PanFactor;
            
            Vector3 result = transform.position;
            result += move;
            transform.position = result;

            // The anchor moves by the same offset, so rotation afterwards orbits the panned
            // centre.
            RotationAnchor += move;
            OrbitPosition = result;
        }

        public void RotateAroundOrigin(Vector2 amount)
        {
            // Pitch inside 20 to 60 degrees is always allowed. Below 20, only an increase is
            // allowed, and above 60, only a decrease. For example, value 65 with delta -5 passes,
            // and with delta 5 it is refused.
            bool AllowUpDownRotation( float value,  float delta)
            {
                if (! (value > LowLimit && value < HighLimit))
                {
                    if (! (value < LowLimit && delta > 0))    
                    {
                        return value > HighLimit && delta < 0;
                    }
                }
                return true; 
            }
            
            
            // Yaw is a rotation around world up through the anchor and has no limit.
            transform.RotateAround(RotationAnchor, Vector3.up, amount.x * RotFactor);
            if(AllowUpDownRotation(transform.rotation.eulerAngles.x, amount.y * -1))
            {
                transform.RotateAround(RotationAnchor, transform.right, amount.y * -1 * RotFactor); 
            }

            OrbitPosition = transform.position;
        }

        public void Zoom(float amount)
        {
            // Positive amounts move forward along the camera's view. For example, at a distance of
            // 2.9 an amount of 1 is ignored, while -1 moves the camera 0.4 units back.
            if (ZoomValue <= ZoomNearLimit && amount > 0)
            {
                return;
            }
            transform.Translate(Vector3.forward * amount * ZoomFactor);

            
            OrbitPosition = transform.position;
        }
    }
}
