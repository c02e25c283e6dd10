// Стенд Unity: Quaternion (повороты в левой системе, углы Эйлера в порядке Unity: Z, затем X, затем Y).
using System.Globalization;

namespace UnityEngine
{
    public struct Quaternion
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public Quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Quaternion identity => new Quaternion(0f, 0f, 0f, 1f);

        public Quaternion normalized
        {
            get
            {
                float m = Mathf.Sqrt(Dot(this, this));
                return m < 1e-5f ? identity : new Quaternion(x / m, y / m, z / m, w / m);
            }
        }

        public static float Dot(Quaternion a, Quaternion b) => a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;

        public static Quaternion Inverse(Quaternion q)
        {
            float n = Dot(q, q);
            return new Quaternion(-q.x / n, -q.y / n, -q.z / n, q.w / n);
        }

        public static Quaternion AngleAxis(float angle, Vector3 axis)
        {
            axis = axis.normalized;
            if (axis.sqrMagnitude == 0f)
            {
                return identity;
            }

            float half = angle * Mathf.Deg2Rad * 0.5f;
            float s = Mathf.Sin(half);
            return new Quaternion(axis.x * s, axis.y * s, axis.z * s, Mathf.Cos(half));
        }

        // Поворот на z вокруг Z, затем на x вокруг X, затем на y вокруг Y
        public static Quaternion Euler(float x, float y, float z) =>
            AngleAxis(y, Vector3.up) * AngleAxis(x, Vector3.right) * AngleAxis(z, Vector3.forward);

        public static Quaternion Euler(Vector3 euler) => Euler(euler.x, euler.y, euler.z);

        // Обратное к Euler: углы из матрицы поворота Ry * Rx * Rz, каждый в [0, 360)
        public Vector3 eulerAngles
        {
            // This stub only has a getter, while Unity's eulerAngles can also be set to rotate by
            // Euler angles.
            get
            {
                float s = 2f / Dot(this, this);
                float r00 = 1f - s * (y * y + z * z), r02 = s * (x * z + w * y), r10 = s * (x * y + w * z);
                float r11 = 1f - s * (x * x + z * z), r12 = s * (y * z - w * x), r20 = s * (x * z - w * y);
                float r22 = 1f - s * (x * x + y * y);
                float cosX = Mathf.Sqrt(r10 * r10 + r11 * r11);
                if (cosX > 1e-4f)
                {
                    return new Vector3(ToDegrees(Mathf.Atan2(-r12, cosX)), ToDegrees(Mathf.Atan2(r02, r22)),
                        ToDegrees(Mathf.Atan2(r10, r11)));
                }

                // Взгляд строго вверх или вниз: поворот вокруг Z переносится на Y
                return new Vector3(r12 < 0f ? 90f : 270f, ToDegrees(Mathf.Atan2(-r20, r00)), 0f);
            }
        }

        private static float ToDegrees(float radians)
        {
            float d = radians * Mathf.Rad2Deg % 360f;
            if (d <= 0f)
            {
                d += 360f;
            }

            return d >= 360f ? d - 360f : d;
        }

        // Поворот, при котором ось Z смотрит вдоль forward, а ось Y как можно ближе к up
        public static Quaternion LookRotation(Vector3 forward) => LookRotation(forward, Vector3.up);

        public static Quaternion LookRotation(Vector3 forward, Vector3 up)
        {
            Vector3 f = forward.normalized;
            if (f.sqrMagnitude == 0f)
            {
                return identity;
            }

            Vector3 r = Vector3.Cross(up, f).normalized;
            if (r.sqrMagnitude == 0f)
            {
                // forward параллелен up: ось X берётся из мировой оси X
                r = Vector3.Cross(f, Vector3.Cross(Vector3.right, f)).normalized;
            }

            Vector3 u = Vector3.Cross(f, r);
            float trace = r.x + u.y + f.z;
            if (trace > 0f)
            {
                float s = Mathf.Sqrt(trace + 1f) * 2f;
                return new Quaternion((u.z - f.y) / s, (f.x - r.z) / s, (r.y - u.x) / s, s * 0.25f);
            }

            if (r.x > u.y && r.x > f.z)
            {
                float s = Mathf.Sqrt(1f + r.x - u.y - f.z) * 2f;
                return new Quaternion(s * 0.25f, (u.x + r.y) / s, (f.x + r.z) / s, (u.z - f.y) / s);
            }

            if (u.y > f.z)
            {
                float s = Mathf.Sqrt(1f + u.y - r.x - f.z) * 2f;
                return new Quaternion((u.x + r.y) / s, s * 0.25f, (f.y + u.z) / s, (f.x - r.z) / s);
            }

            float t = Mathf.Sqrt(1f + f.z - r.x - u.y) * 2f;
            return new Quaternion((f.x + r.z) / t, (f.y + u.z) / t, t * 0.25f, (r.y - u.x) / t);
        }

        // Сферическая интерполяция по кратчайшей дуге, t в [0, 1]
        public static Quaternion Slerp(Quaternion a, Quaternion b, float t)
        {
            t = Mathf.Clamp01(t);
            float d = Dot(a, b);
            if (d < 0f)
            {
                b = new Quaternion(-b.x, -b.y, -b.z, -b.w);
                d = -d;
            }

            float wa = 1f - t, wb = t;
            if (d < 0.9995f)
            {
                float angle = Mathf.Acos(d), sin = Mathf.Sin(angle);
                wa = Mathf.Sin(wa * angle) / sin;
                wb = Mathf.Sin(wb * angle) / sin;
            }

            return new Quaternion(a.x * wa + b.x * wb, a.y * wa + b.y * wb, a.z * wa + b.z * wb, a.w * wa + b.w * wb)
                .normalized;
        }

        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
            a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

        // q v q⁻¹ для единичного q: v + 2w(q×v) + 2q×(q×v)
        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            var u = new Vector3(q.x, q.y, q.z);
            Vector3 t = 2f * Vector3.Cross(u, v);
            return v + q.w * t + Vector3.Cross(u, t);
        }

        // Равенство с допуском через скалярное произведение, как в Unity
        public static bool operator ==(Quaternion a, Quaternion b) => Dot(a, b) > 0.999999f;
        public static bool operator !=(Quaternion a, Quaternion b) => !(a == b);

        public override bool Equals(object other) =>
            other is Quaternion q && x == q.x && y == q.y && z == q.z && w == q.w;

        public override int GetHashCode() => (x, y, z, w).GetHashCode();

        public override string ToString() =>
            string.Format(CultureInfo.InvariantCulture, "({0:F5}, {1:F5}, {2:F5}, {3:F5})", x, y, z, w);
    }
}
