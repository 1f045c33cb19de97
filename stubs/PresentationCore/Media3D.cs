// Stand-in for WPF's System.Windows.Media.Media3D (PresentationCore), which Mono does not have:
// only the Point3D and Matrix3D members that the plug-in parts call.
namespace System.Windows.Media.Media3D
{
    public struct Point3D
    {
        public Point3D(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
    }

    /// <summary>
    /// A 4x4 matrix for row vectors: a point is multiplied from the left, so the translation sits in
    /// the fourth row (OffsetX, OffsetY, OffsetZ).
    /// </summary>
    public struct Matrix3D
    {
        private readonly double[] m;

        public Matrix3D(double m11, double m12, double m13, double m14,
                        double m21, double m22, double m23, double m24,
                        double m31, double m32, double m33, double m34,
                        double offsetX, double offsetY, double offsetZ, double m44)
        {
            m = new[] { m11, m12, m13, m14, m21, m22, m23, m24, m31, m32, m33, m34, offsetX, offsetY, offsetZ, m44 };
        }

        public Point3D Transform(Point3D point)
        {
            // A default (never constructed) matrix is the identity, as in WPF.
            if (m == null)
            {
                return point;
            }
            double x = point.X * m[0] + point.Y * m[4] + point.Z * m[8] + m[12];
            double y = point.X * m[1] + point.Y * m[5] + point.Z * m[9] + m[13];
            double z = point.X * m[2] + point.Y * m[6] + point.Z * m[10] + m[14];
            double w = point.X * m[3] + point.Y * m[7] + point.Z * m[11] + m[15];
            if (w != 1.0 && w != 0.0)
            {
                x /= w;
                y /= w;
                z /= w;
            }
            return new Point3D(x, y, z);
        }
    }
}
