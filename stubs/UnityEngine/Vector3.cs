// Stand-in for Unity's Vector3 (Unity is the host engine and is not rebuilt here): only the
// members that VLMagneticEngine calls, doing the real vector math.
using System;

namespace UnityEngine
{
    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero
        {
            get { return new Vector3(0, 0, 0); }
        }
        public static Vector3 positiveInfinity
        {
            get { return new Vector3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity); }
        }

        public float sqrMagnitude
        {
            get { return x * x + y * y + z * z; }
        }
        public float magnitude
        {
            get { return (float)Math.Sqrt(sqrMagnitude); }
        }
        /// <summary>
        /// Unit vector in the same direction; a near-zero vector gives zero.
        /// </summary>
        public Vector3 normalized
        {
            get
            {
                float length = magnitude;
                return length > 1e-6f ? this / length : zero;
            }
        }

        public static Vector3 operator +(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        }
        public static Vector3 operator -(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        }
        public static Vector3 operator *(Vector3 a, float d)
        {
            return new Vector3(a.x * d, a.y * d, a.z * d);
        }
        public static Vector3 operator *(float d, Vector3 a)
        {
            return a * d;
        }
        public static Vector3 operator /(Vector3 a, float d)
        {
            return new Vector3(a.x / d, a.y / d, a.z / d);
        }

        public static float Distance(Vector3 a, Vector3 b)
        {
            return (a - b).magnitude;
        }
        public static float Dot(Vector3 a, Vector3 b)
        {
            return a.x * b.x + a.y * b.y + a.z * b.z;
        }
        public static Vector3 Cross(Vector3 a, Vector3 b)
        {
            return new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        }
        /// <summary>
        /// Unsigned angle in degrees; 0 when either vector is zero.
        /// </summary>
        public static float Angle(Vector3 from, Vector3 to)
        {
            double lengths = Math.Sqrt((double)from.sqrMagnitude * to.sqrMagnitude);
            if (lengths < 1e-30)
                return 0;
            double cos = Math.Max(-1, Math.Min(1, Dot(from, to) / lengths));
            return (float)(Math.Acos(cos) * 180 / Math.PI);
        }
        public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
        {
            return a + (b - a) * Mathf.Clamp01(t);
        }
        /// <summary>
        /// Turns a's direction towards b's through t of the angle between them and interpolates the
        /// length, so points between two equal radii lie on their arc.
        /// </summary>
        public static Vector3 Slerp(Vector3 a, Vector3 b, float t)
        {
            t = Mathf.Clamp01(t);
            float length = Mathf.Lerp(a.magnitude, b.magnitude, t);
            double angle = Angle(a, b) * Mathf.Deg2Rad;
            if (angle < 1e-6)
                return Lerp(a, b, t).normalized * length;
            float sin = (float)Math.Sin(angle);
            Vector3 dir = a.normalized * ((float)Math.Sin((1 - t) * angle) / sin) + b.normalized * ((float)Math.Sin(t * angle) / sin);
            return dir * length;
        }

        public override string ToString()
        {
            return string.Format("({0:G4}, {1:G4}, {2:G4})", x, y, z);
        }
    }
}
