// Stand-in for the host's COM bridge (Autodesk.Navisworks.Api.ComApi and Interop.ComApi): paths,
// fragments and the primitive callback, with COM-style 1-based arrays.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Navisworks.Api.Interop.ComApi;

namespace Autodesk.Navisworks.Api.ComApi
{
    public static class ComApiBridge
    {
        private static readonly InwOpState10 state = new InwOpState10();

        public static InwOpState10 State
        {
            get { return state; }
        }

        public static InwOaPath ToInwOaPath(ModelItem item)
        {
            return new InwOaPath3(item);
        }
    }
}

namespace Autodesk.Navisworks.Api.Interop.ComApi
{
    [Flags]
    public enum nwEVertexProperty
    {
        eNORMAL = 1,
        eTEX_COORD = 2
    }

    public class InwOpState10
    {
    }

    public class InwOaPath
    {
        private readonly ModelItem item;

        internal InwOaPath(ModelItem item)
        {
            this.item = item;
        }

        /// <summary>The item's fragments, each an InwOaFragment3.</summary>
        public IEnumerable Fragments()
        {
            return item.fragments.ToList();
        }
    }

    public class InwOaPath3 : InwOaPath
    {
        internal InwOaPath3(ModelItem item) : base(item)
        {
        }
    }

    public class InwLTransform3f3
    {
        internal InwLTransform3f3(object matrix)
        {
            Matrix = matrix;
        }

        /// <summary>16 doubles, indexed 1 to 16.</summary>
        public object Matrix { get; }
    }

    public class InwSimpleVertex
    {
        internal InwSimpleVertex(float[] coordinates, float[] normal)
        {
            coord = OneBased(coordinates);
            this.normal = OneBased(normal);
        }

        /// <summary>x, y, z as floats, indexed 1 to 3.</summary>
        public object coord { get; }
        public object normal { get; }

        internal static Array OneBased<T>(T[] values)
        {
            Array array = Array.CreateInstance(typeof(T), new[] { values.Length }, new[] { 1 });
            for (int i = 0; i < values.Length; i++)
            {
                array.SetValue(values[i], i + 1);
            }
            return array;
        }
    }

    public interface InwSimplePrimitivesCB
    {
        void Line(InwSimpleVertex v1, InwSimpleVertex v2);
        void Point(InwSimpleVertex v1);
        void SnapPoint(InwSimpleVertex v1);
        void Triangle(InwSimpleVertex v1, InwSimpleVertex v2, InwSimpleVertex v3);
    }

    public class InwOaFragment3
    {
        private readonly ModelItem item;
        private readonly double[] triangles;
        private readonly double[] matrix;
        private readonly float[] appearance;

        internal InwOaFragment3(ModelItem item, double[] triangles, double[] matrix, float[] appearance)
        {
            this.item = item;
            this.triangles = triangles;
            this.matrix = matrix;
            this.appearance = appearance;
        }

        public InwOaPath path
        {
            get { return new InwOaPath3(item); }
        }

        /// <summary>Appearance values as floats, indexed from 1.</summary>
        public object Appearance
        {
            get { return InwSimpleVertex.OneBased(appearance); }
        }

        public InwLTransform3f3 GetLocalToWorldMatrix()
        {
            return new InwLTransform3f3(InwSimpleVertex.OneBased(matrix));
        }

        /// <summary>Hands each triangle to the callback, with its face normal at every corner.</summary>
        public void GenerateSimplePrimitives(nwEVertexProperty properties, InwSimplePrimitivesCB callback)
        {
            for (int t = 0; t + 8 < triangles.Length; t += 9)
            {
                float[][] corner = Enumerable.Range(0, 3).Select(c => new[] { (float)triangles[t + 3 * c], (float)triangles[t + 3 * c + 1], (float)triangles[t + 3 * c + 2] }).ToArray();
                float[] u = { corner[1][0] - corner[0][0], corner[1][1] - corner[0][1], corner[1][2] - corner[0][2] };
                float[] v = { corner[2][0] - corner[0][0], corner[2][1] - corner[0][1], corner[2][2] - corner[0][2] };
                float[] n = { u[1] * v[2] - u[2] * v[1], u[2] * v[0] - u[0] * v[2], u[0] * v[1] - u[1] * v[0] };
                float length = (float)Math.Sqrt(n[0] * n[0] + n[1] * n[1] + n[2] * n[2]);
                float[] normal = length == 0 ? n : n.Select(value => value / length).ToArray();
                callback.Triangle(new InwSimpleVertex(corner[0], normal), new InwSimpleVertex(corner[1], normal), new InwSimpleVertex(corner[2], normal));
            }
        }

        /// <summary>The fragment's corners in world coordinates (row vector times matrix).</summary>
        internal IEnumerable<double[]> WorldCorners()
        {
            for (int i = 0; i + 2 < triangles.Length; i += 3)
            {
                double x = triangles[i], y = triangles[i + 1], z = triangles[i + 2];
                yield return new[]
                {
                    x * matrix[0] + y * matrix[4] + z * matrix[8] + matrix[12],
                    x * matrix[1] + y * matrix[5] + z * matrix[9] + matrix[13],
                    x * matrix[2] + y * matrix[6] + z * matrix[10] + matrix[14]
                };
            }
        }
    }
}
