namespace Core.Utils
{
    // Правая система тура -> левая Unity: зеркало по оси X
    public static class ToUnitySpaceConverter
    {
        public static UnityEngine.Vector3 Vector3(float x, float y, float z) => new UnityEngine.Vector3(-x, y, z);

        public static UnityEngine.Quaternion Quaternion(float x, float y, float z, float w) => new UnityEngine.Quaternion(x, -y, -z, w);
    }
}
