using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using ProductSettings;
using VMModelContainer;
using Point3D = System.Windows.Media.Media3D.Point3D;

namespace NSEpicWriter
{
    /// <summary>
    /// Writes a scene into its folder as Wavefront OBJ (&lt;name&gt;.obj with its &lt;name&gt;.mtl, where
    /// name is the folder's name), then packs both into &lt;folder&gt;/&lt;name&gt;.EPICZIP. The vertices it
    /// receives are already in world coordinates.
    /// </summary>
    public class EpicWriter
    {
        private readonly string sceneFolder;
        private readonly string sceneName;
        private readonly List<VMMaterial> materials = new List<VMMaterial>();
        // OBJ indices count every vertex written before, across parts and calls.
        private int verticesWritten;

        public EpicWriter(string folder)
        {
            sceneFolder = folder;
            sceneName = Path.GetFileName(folder);
            Directory.CreateDirectory(folder);
            File.WriteAllText(ScenePath(folder, ".obj"), "mtllib " + sceneName + ".mtl\n");
        }

        /// <summary>Opens a group for an item, with its level in the tree and whether it holds geometry.</summary>
        public void begingroup(string name, int level, bool hasGeometry)
        {
            File.AppendAllText(ScenePath(sceneFolder, ".obj"), string.Format(CultureInfo.InvariantCulture,
                "# level {0}, geometry {1}\ng {2}\n", level, hasGeometry ? "yes" : "no", name));
        }

        /// <summary>
        /// Appends the parts: each an object with its material, the vertices scaled, narrowed to float,
        /// flipped to (x, z, -y) with Y_Z_Flip and rounded to Accuracy decimals (5 leaves them
        /// unrounded), then the faces with their 1-based indices offset past all earlier vertices.
        /// </summary>
        public void write(string folder, List<VMPart> parts, double scale)
        {
            CommonSettings settings = CommonSettings.getSettings;
            StringBuilder obj = new StringBuilder();
            foreach (VMPart part in parts)
            {
                if (!materials.Contains(part.partMaterial))
                {
                    materials.Add(part.partMaterial);
                }
                obj.Append("o ").Append(part.partName).Append('\n');
                obj.Append("usemtl material").Append(materials.IndexOf(part.partMaterial)).Append('\n');
                foreach (VMFace face in part.faceList)
                {
                    foreach (Point3D vertex in face.vertices)
                    {
                        double x = (float)(vertex.X * scale), y = (float)(vertex.Y * scale), z = (float)(vertex.Z * scale);
                        double[] written = settings.Y_Z_Flip ? new[] { x, z, -y } : new[] { x, y, z };
                        obj.Append("v ").Append(string.Join(" ", written.Select(value => Number(settings.Accuracy == 5 ? value : Math.Round(value, settings.Accuracy))))).Append('\n');
                    }
                }
                foreach (VMFace face in part.faceList)
                {
                    for (int i = 0; i + 2 < face.indices.Count; i += 3)
                    {
                        obj.Append("f ").Append(face.indices[i] + verticesWritten).Append(' ')
                            .Append(face.indices[i + 1] + verticesWritten).Append(' ')
                            .Append(face.indices[i + 2] + verticesWritten).Append('\n');
                    }
                    verticesWritten += face.vertices.Count;
                }
            }
            File.AppendAllText(ScenePath(folder, ".obj"), obj.ToString());
        }

        /// <summary>Writes the materials and packs the scene; false when writing fails.</summary>
        public bool SaveScene(string folder)
        {
            try
            {
                StringBuilder mtl = new StringBuilder();
                for (int i = 0; i < materials.Count; i++)
                {
                    VMMaterial m = materials[i];
                    mtl.Append("newmtl material").Append(i).Append('\n')
                        .Append("Ka ").Append(Colour(m.ambient)).Append('\n')
                        .Append("Kd ").Append(Colour(m.diffuse)).Append('\n')
                        .Append("Ks ").Append(Colour(m.specular)).Append('\n')
                        .Append("Ke ").Append(Colour(m.emissive)).Append('\n')
                        .Append("d ").Append(Number(m.diffuse.a)).Append('\n');
                }
                File.WriteAllText(ScenePath(folder, ".mtl"), mtl.ToString());
                string archive = ScenePath(folder, ".EPICZIP");
                File.Delete(archive);
                using (ZipArchive zip = ZipFile.Open(archive, ZipArchiveMode.Create))
                {
                    zip.CreateEntryFromFile(ScenePath(folder, ".obj"), sceneName + ".obj");
                    zip.CreateEntryFromFile(ScenePath(folder, ".mtl"), sceneName + ".mtl");
                }
                return true;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                return false;
            }
        }

        private string ScenePath(string folder, string extension)
        {
            return Path.Combine(folder, sceneName + extension);
        }

        private static string Colour(VMColor c)
        {
            return Number(c.r) + " " + Number(c.g) + " " + Number(c.b);
        }

        private static string Number(double value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }
    }
}
