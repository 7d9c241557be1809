// Plain stand-in for the SolidWorks host (not SolidWorks itself): math objects doing the real
// vector and transform arithmetic. A transform maps p to Scale * (R p) + T.
using System;

namespace SolidWorks.Interop.sldworks
{
    /// <summary>
    /// Points, vectors and transforms here do their arithmetic on three-element arrays through V.
    /// V.Of copies the input and pads a two-element array with z = 0, and ArrayData hands out
    /// clones. MathTransform.Then applies next after this transform. Inverse transposes R, so it
    /// only undoes transforms whose R is a rotation. MathUtility builds a transform from the
    /// 16-value array or from an axis and an angle.
    /// </summary>
    internal static class V
    {
        internal static double[] Add(double[] a, double[] b) => new[] { a[0] + b[0], a[1] + b[1], a[2] + b[2] };
        internal static double[] Sub(double[] a, double[] b) => new[] { a[0] - b[0], a[1] - b[1], a[2] - b[2] };
        internal static double[] Mul(double[] a, double k) => new[] { a[0] * k, a[1] * k, a[2] * k };
        internal static double Dot(double[] a, double[] b) => a[0] * b[0] + a[1] * b[1] + a[2] * b[2];
        internal static double[] Cross(double[] a, double[] b) => new[] { a[1] * b[2] - a[2] * b[1], a[2] * b[0] - a[0] * b[2], a[0] * b[1] - a[1] * b[0] };
        internal static double Len(double[] a) => Math.Sqrt(Dot(a, a));
        internal static double[] Unit(double[] a) { var l = Len(a); return l == 0 ? new double[3] : Mul(a, 1 / l); }
        internal static double[] Of(double[] a) => new[] { a[0], a[1], a.Length > 2 ? a[2] : 0 };
        /// <summary>Any unit vector perpendicular to n.</summary>
        internal static double[] Perp(double[] n) => Unit(Math.Abs(n[0]) < 0.9 ? Cross(n, new double[] { 1, 0, 0 }) : Cross(n, new double[] { 0, 1, 0 }));
        internal static string S(double[] a) => "(" + ModelDoc2.F(a[0]) + ", " + ModelDoc2.F(a[1]) + ", " + ModelDoc2.F(a[2]) + ")";
    }

    public interface IMathPoint
    {
        double[] ArrayData { get; }
        MathPoint MultiplyTransform(MathTransform transform);
        MathPoint Scale(double factor);
    }

    public class MathPoint : IMathPoint
    {
        private readonly double[] data;
        internal MathPoint(double[] data) { this.data = V.Of(data); }
        public double[] ArrayData => (double[])data.Clone();
        public MathPoint MultiplyTransform(MathTransform transform) => new MathPoint(transform.Apply(data));
        public MathPoint Scale(double factor) => new MathPoint(V.Mul(data, factor));
    }

    public class MathVector
    {
        private readonly double[] data;
        internal MathVector(double[] data) { this.data = V.Of(data); }
        public double[] ArrayData => (double[])data.Clone();
        public MathVector Cross(MathVector other) => new MathVector(V.Cross(data, other.data));
        public double Dot(MathVector other) => V.Dot(data, other.data);
        public object Subtract(MathVector other) => new MathVector(V.Sub(data, other.data));
        public double GetLength() => V.Len(data);
    }

    public class MathTransform
    {
        internal readonly double[] R; // row-major 3x3
        internal readonly double[] T;
        internal readonly double S;
        internal MathTransform(double[] r, double[] t, double s) { R = r; T = t; S = s; }
        internal static MathTransform Identity => new MathTransform(new double[] { 1, 0, 0, 0, 1, 0, 0, 0, 1 }, new double[3], 1);

        internal double[] Rotate(double[] p) => new[]
        {
            R[0] * p[0] + R[1] * p[1] + R[2] * p[2],
            R[3] * p[0] + R[4] * p[1] + R[5] * p[2],
            R[6] * p[0] + R[7] * p[1] + R[8] * p[2],
        };
        internal double[] Apply(double[] p) => V.Add(V.Mul(Rotate(p), S), T);

        /// <summary>This transform followed by next.</summary>
        internal MathTransform Then(MathTransform next)
        {
            var r = new double[9];
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                    for (int k = 0; k < 3; k++)
                        r[i * 3 + j] += next.R[i * 3 + k] * R[k * 3 + j];
            return new MathTransform(r, next.Apply(T), S * next.S);
        }

        public MathTransform Inverse()
        {
            var rt = new[] { R[0], R[3], R[6], R[1], R[4], R[7], R[2], R[5], R[8] };
            var inv = new MathTransform(rt, new double[3], 1 / S);
            return new MathTransform(rt, V.Mul(inv.Rotate(T), -1 / S), 1 / S);
        }
    }

    public class MathUtility
    {
        public MathPoint CreatePoint(double[] data) => new MathPoint(data);
        public MathVector CreateVector(double[] data) => new MathVector(data);

        /// <summary>An array of 16 values (rotation, translation, scale) or an empty one, the identity.</summary>
        public object CreateTransform(double[] data)
        {
            if (data == null || data.Length < 13)
                return MathTransform.Identity;
            return new MathTransform(new[] { data[0], data[3], data[6], data[1], data[4], data[7], data[2], data[5], data[8] },
                new[] { data[9], data[10], data[11] }, data[12]);
        }

        /// <summary>Rotation by angle (radians, right-handed) about the axis through center.</summary>
        public object CreateTransformRotateAxis(MathPoint center, MathVector axis, double angle)
        {
            var k = V.Unit(axis.ArrayData);
            double c = Math.Cos(angle), s = Math.Sin(angle), t = 1 - c;
            var r = new[]
            {
                t * k[0] * k[0] + c, t * k[0] * k[1] - s * k[2], t * k[0] * k[2] + s * k[1],
                t * k[0] * k[1] + s * k[2], t * k[1] * k[1] + c, t * k[1] * k[2] - s * k[0],
                t * k[0] * k[2] - s * k[1], t * k[1] * k[2] + s * k[0], t * k[2] * k[2] + c,
            };
            var rot = new MathTransform(r, new double[3], 1);
            var o = center.ArrayData;
            return new MathTransform(r, V.Sub(o, rot.Rotate(o)), 1);
        }
    }
}
