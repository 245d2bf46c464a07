/*
 * Holds a rotation as a normalized quaternion built from an axis and angle. It turns that
 * quaternion into a 3x3 rotation matrix to rotate vectors.
 */
using System;

namespace TALLENEX.Shared.Geometry
{
    /// <summary>
    /// A rotation as a unit quaternion (W, X, Y, Z).
    /// </summary>
    [Serializable]
    public struct Quaternion
    {
        readonly double mW, mX, mY, mZ;

        Quaternion(double w, double x, double y, double z)
        {
            mW = w;
            mX = x;
            mY = y;
            mZ = z;
        }

        internal static Quaternion Normalized(double w, Vector3 v)
        {
            double length = Math.Sqrt(w * w + v.LengthSquared());
            return new Quaternion(w / length, v.X / length, v.Y / length, v.Z / length);
        }

        internal static Quaternion FromAxisAngle(Vector3 unitAxis, double radians) =>
            Normalized(Math.Cos(radians / 2), unitAxis * Math.Sin(radians / 2));

        public Matrix3 GetRotationMatrix()
        {
            double w = mW, x = mX, y = mY, z = mZ;
            // The columns are the images of the X, Y and Z axes. For w = 0 and z = 1, the first
            // column is (-1,0,0), a half turn about Z.
            return Matrix3.AxesRotation(
                new Vector3(1 - 2 * (y * y + z * z), 2 * (x * y + w * z), 2 * (x * z - w * y)),
                new Vector3(2 * (x * y - w * z), 1 - 2 * (x * x + z * z), 2 * (y * z + w * x)),
                new Vector3(2 * (x * z + w * y), 2 * (y * z - w * x), 1 - 2 * (x * x + y * y)));
        }

        public static Vector3 operator *(Quaternion q, Vector3 v) => q.GetRotationMatrix() * v;
    }
}
