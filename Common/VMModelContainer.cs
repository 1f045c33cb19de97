using System.Collections.Generic;
using System.Windows.Media.Media3D;

namespace VMModelContainer
{
    /// <summary>
    /// A colour with alpha. Equal values make equal colours.
    /// </summary>
    public class VMColor
    {
        public float r, g, b, a;

        public VMColor(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public override bool Equals(object obj)
        {
            VMColor other = obj as VMColor;
            return other != null && r == other.r && g == other.g && b == other.b && a == other.a;
        }

        public override int GetHashCode()
        {
            return r.GetHashCode() ^ (g.GetHashCode() * 3) ^ (b.GetHashCode() * 7) ^ (a.GetHashCode() * 11);
        }
    }

    /// <summary>
    /// The four colours of a material. Equal colours make equal materials, so the exporters can reuse
    /// an equal material through Contains and IndexOf.
    /// </summary>
    public class VMMaterial
    {
        public VMColor diffuse, ambient, specular, emissive;

        public VMMaterial(VMColor diffuse, VMColor ambient, VMColor specular, VMColor emissive)
        {
            this.diffuse = diffuse;
            this.ambient = ambient;
            this.specular = specular;
            this.emissive = emissive;
        }

        public override bool Equals(object obj)
        {
            VMMaterial other = obj as VMMaterial;
            return other != null && Equals(diffuse, other.diffuse) && Equals(ambient, other.ambient)
                && Equals(specular, other.specular) && Equals(emissive, other.emissive);
        }

        public override int GetHashCode()
        {
            return diffuse.GetHashCode() ^ (ambient.GetHashCode() * 3) ^ (specular.GetHashCode() * 7) ^ (emissive.GetHashCode() * 11);
        }
    }

    public class VMPartBase
    {
        /// <summary>Local-to-world transform; the identity until set.</summary>
        public Matrix3D Transformation { get; set; }
    }

    /// <summary>
    /// One fragment's geometry: a plain triangle list while it is collected, then shared vertices with
    /// 1-based indices once it is rebuilt.
    /// </summary>
    public class VMFace : VMPartBase
    {
        public List<Point3D> vertices = new List<Point3D>();
        public List<Point3D> normals = new List<Point3D>();
        public List<int> indices = new List<int>();
        public int materialIndex;

        public VMFace()
        {
        }

        public VMFace(VMFace other)
        {
            vertices = new List<Point3D>(other.vertices);
            normals = new List<Point3D>(other.normals);
            indices = new List<int>(other.indices);
            materialIndex = other.materialIndex;
            Transformation = other.Transformation;
        }
    }

    /// <summary>
    /// One exported item: its name, its faces, and the material of its last fragment.
    /// </summary>
    public class VMPart : VMPartBase
    {
        public string partName;
        public List<VMFace> faceList = new List<VMFace>();
        public VMMaterial partMaterial;

        public VMPart(string name)
        {
            partName = name;
        }
    }
}
