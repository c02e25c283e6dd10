using Core.Utils;
using UnityEngine;

namespace Core
{
    // Точка зрения пользователя, на которой стоит камера приложения
    public class RealSpectator : MonoBehaviour
    {
        public void AttachMeTo(Transform spectator)
        {
            transform.Attach(spectator);
        }
    }
}
