/*
 * Exports the Navisworks model, or the current selection when its first item is visible, to a
 * packaged scene file chosen by the user. ExportModel checks the licence, asks for the target path
 * and sets the unit scale, then calls ExportScene. ExportScene walks the model tree, skips hidden
 * or clipped subtrees, and opens a writer group for each remaining item. It turns each new
 * geometry instance into a VMPart of indexed faces with shared materials, and writes batches of
 * parts to a temp folder as progress grows. After the writer saves the scene, WriteOutputFile
 * copies the package behind a random text header and the temp folder is deleted.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using VMModelContainer;
using NSEpicWriter;
using Autodesk.Navisworks.Api;
using Autodesk.Navisworks.Api.ComApi;
using Autodesk.Navisworks.Api.Interop.ComApi;
using Navisworks_MobileView;
using ProductSettings;
using ResourceNamespace;
using UnitConversion;
using VWChecker;
using Matrix3D = System.Windows.Media.Media3D.Matrix3D;
using Point3D = System.Windows.Media.Media3D.Point3D;

namespace NavisworksExporter
{
    internal class SceneExporter
    {
        /// <summary>
        /// Unit factor passed to every writer.write call. It stays 1.0 unless ExportModel finds a
        /// unit setting different from the looked-up one.
        /// </summary>
        double scale;
        /// <summary>
        /// Created afresh in each ExportScene call and rooted at the temp folder. Parts and the
        /// final SaveScene all go through it.
        /// </summary>
        EpicWriter writer;
        /// <summary>
        /// Instance hash codes already exported, each mapped to the dummy value 1. Entries are only
        /// added, so they last for the life of this exporter across repeated exports.
        /// </summary>
        Dictionary<long, int> exportedInstances;

        /// <summary>
        /// Static, so one generator is shared by every exporter and every output header.
        /// </summary>
        static Random rnd = new Random();

        public SceneExporter()
        {
            scale = 1.0;
            exportedInstances = new Dictionary<long, int>();
        }

        /// <summary>
        /// Fetches a resource by numeric id and casts it to string. The cast throws if the resource
        /// is not a string.
        /// </summary>
        private static string LookupString(int id)
        {
            return (string)ResourceLookup.YARVIOICl(id);
        }

        /// <summary>
        /// Aborts with false at the first failed step, in this order: the two licence checks, a
        /// document with no file name, a cancelled save dialog, then a failed ExportScene. The unit
        /// scale is set only after the dialog succeeds.
        /// </summary>
        public bool ExportModel()
        {
            if (!VWLicense.License().checkProductLicense())
            {
                MessageBox.Show(LookupString(268), LookupString(384));
                return false;
            }
            if (!VWLicense.License().clo())
            {
                MessageBox.Show(LookupString(268), LookupString(384));
                return false;
            }

            SaveFileDialog dialog = new SaveFileDialog();
            dialog.Filter = LookupString(414);
            dialog.FilterIndex = 1;
            dialog.RestoreDirectory = true;

            // An unsaved document has no file name to seed the dialog, so the export stops here
            // before the dialog is shown.
            if (string.IsNullOrEmpty(Autodesk.Navisworks.Api.Application.ActiveDocument.FileName))
            {
                MessageBox.Show(LookupString(1846));
                return false;
            }
            dialog.FileName = Path.GetFileNameWithoutExtension(Path.GetFileName(Autodesk.Navisworks.Api.Application.ActiveDocument.FileName));

            if (dialog.ShowDialog() != DialogResult.OK)
                return false;

            CommonSettings settings = CommonSettings.getSettings;
            // The default scale of 1.0 applies when the unit setting equals the looked-up string.
            // Otherwise UnitConverter supplies the factor.
            if (settings.Unit != LookupString(1928))
            {
                UnitConverter converter = new UnitConverter();
                scale = converter.GetUnitScale();
            }

            if (!ExportScene(dialog.FileName))
                return false;
            return true;
        }

        /// <summary>
        /// Returns true only when the scene is saved, the package exists in the temp folder and the
        /// copy to fileName succeeds. Cancellation, a missing package, a failed copy, a failed save
        /// or any exception gives false.
        /// </summary>
        private bool ExportScene(string fileName)
        {
            string tempFolderName = LookupString(634);
            string tempPath = Path.Combine(Path.GetTempPath(), tempFolderName);
            // Clears files left in the shared temp folder so they cannot mix into this export.
            if (Directory.Exists(tempPath))
                Directory.Delete(tempPath, true);

            bool canceled = false;
            Progress progressBar = Autodesk.Navisworks.Api.Application.BeginProgress(LookupString(1508), LookupString(1962));
            CommonSettings setting = CommonSettings.getSettings;

            try
            {
                List<VMPart> parts = new List<VMPart>();
                List<VMMaterial> materials = new List<VMMaterial>();
                // The clip box comes from a copy of the active viewpoint and is only consulted
                // when the SectionBox setting is on.
                BoundingBox3D clipBox = Autodesk.Navisworks.Api.Application.ActiveDocument.ActiveView.CreateViewpointCopy().InternalClipPlanes.GetBox();
                BoundingBox3D modelBox = Autodesk.Navisworks.Api.Application.ActiveDocument.GetBoundingBox(false);
                // Detailing maps to a fraction of the model's bounding surface area. Example:
                // Detailing 10 gives detail 0.05, so parts whose boxes have less than 5% of that
                // area are dropped. Detailing 0 turns the size test off.
                double detail = setting.Detailing / 200f;
                double minArea = modelBox.SurfaceArea * detail;
                long counter = 1;

                uint nextFlushPercent = 1;
                ModelItemEnumerableCollection items = null;
                // The selection is used only when its first item is visible. Otherwise the whole
                // model tree is walked.
                if (Autodesk.Navisworks.Api.Application.ActiveDocument.CurrentSelection.SelectedItems.Count > 0 && Autodesk.Navisworks.Api.Application.ActiveDocument.CurrentSelection.SelectedItems[0].IsHidden == false)
                    items = Autodesk.Navisworks.Api.Application.ActiveDocument.CurrentSelection.SelectedItems.DescendantsAndSelf;
                else
                    items = Autodesk.Navisworks.Api.Application.ActiveDocument.Models.RootItemDescendantsAndSelf;
                // A manual enumerator lets the loop skip a subtree by advancing once per
                // descendant.
                IEnumerator<ModelItem> enumerator = items.GetEnumerator();

                // The count is taken by enumerating the collection a second time, and it bounds
                // index instead of MoveNext's result.
                long total = items.Count();
                ModelItem item = null;
                int skipCount = 0;

                writer = new EpicWriter(tempPath);

                for (int index = 0; index < total; index++)
                {
                    enumerator.MoveNext();
                    item = enumerator.Current;

                    // A hidden item's whole subtree is skipped. This assumes its descendants
                    // follow it directly in the enumeration. counter is advanced by the same
                    // amount so that progress stays in step.
                    if (item.IsHidden == true)
                    {
                        skipCount = item.Descendants.Count();
                        index += skipCount;
                        for (int skipped = 0; skipped < skipCount; skipped++)
                            enumerator.MoveNext();
                        counter += skipCount;
                        continue;
                    }

                    if (setting.SectionBox == true)
                    {
                        // If the clip box's Max corner is at the origin, the box is treated as
                        // unset and no clip culling happens.
                        if (clipBox.Max.X != 0 || clipBox.Max.Y != 0 || clipBox.Max.Z != 0)
                        {
                            if (!clipBox.Intersects(item.BoundingBox()))
                            {
                                skipCount = item.Descendants.Count();
                                index += skipCount;
                                for (int skipped = 0; skipped < skipCount; skipped++)
                                    enumerator.MoveNext();
                                counter += skipCount;
                                continue;
                            }
                        }
                    }

                    // The name is the display name, else the first child's name for an insert,
                    // else the class display name or class name. Spaces become underscores, and a
                    // looked-up default replaces a name that is still empty.
                    string itemName = "";
                    if (!string.IsNullOrEmpty(item.DisplayName))
                    {
                        itemName = item.DisplayName;
                    }
                    else if (item.IsInsert && item.Children.First != null)
                    {
                        itemName = item.Children.First.DisplayName;
                    }
                    else if (string.IsNullOrEmpty(item.DisplayName))
                    {
                        itemName = string.IsNullOrEmpty(item.ClassDisplayName) ? item.ClassName : item.ClassDisplayName;
                    }
                    itemName = itemName.Replace(' ', '_');
                    if (string.IsNullOrEmpty(itemName))
                    {
                        itemName = LookupString(2028);
                    }
                    // A group is opened for every visible, unclipped item, with or without
                    // geometry. Its depth is the number of ancestors.
                    writer.begingroup(itemName, item.Ancestors.Count(), item.HasGeometry);

                    // On cancel, progress is ended, the user is told, and the temp folder is
                    // removed on a best-effort basis before returning false.
                    if (progressBar.IsCanceled)
                    {
                        Autodesk.Navisworks.Api.Application.EndProgress();
                        canceled = true;
                        MessageBox.Show(LookupString(2040), LookupString(1828));
                        if (Directory.Exists(tempPath))
                            try { Directory.Delete(tempPath, true); }
                            catch { }
                        return false;
                    }

                    // Progress fraction. Example: counter 50 of total 200 gives 0.25. Update is
                    // only called while the value is at most 1.
                    double percent = (double)counter / (double)total;
                    if (percent <= 1)
                        progressBar.Update(percent);

                    counter++;

                    // Geometry shared by several instances is exported once. The hash is recorded
                    // before the size test below, so a too-small instance stays skipped wherever
                    // it recurs.
                    if (item.HasGeometry && !exportedInstances.ContainsKey(item.InstanceHashCode))
                    {
                        exportedInstances.Add(item.InstanceHashCode, 1);

                        if (detail != 0 && item.BoundingBox().SurfaceArea < minArea)
                            continue;

                        if (progressBar.IsCanceled)
                        {
                            Autodesk.Navisworks.Api.Application.EndProgress();
                            canceled = true;
                            MessageBox.Show(LookupString(2040), LookupString(1828));
                            if (Directory.Exists(tempPath))
                                try { Directory.Delete(tempPath, true); }
                                catch { }
                            return false;
                        }

                        // Switches to the COM API to reach the item's fragments, each carrying its
                        // own transform and appearance.
                        InwOaPath oPath = ComApiBridge.ToInwOaPath(item);
                        VMPart part = new VMPart(itemName);
                        foreach (InwOaFragment3 fragment in oPath.Fragments())
                        {
                            InwOaPath3 path = (InwOaPath3)fragment.path;
                            // The 16 matrix values are read at indices 1 to 16, that is from a
                            // one-based array. They fill Matrix3D in row order, M11 through M44.
                            Array matrixValues = (Array)fragment.GetLocalToWorldMatrix().Matrix;
                            Matrix3D matrix = new Matrix3D((double)matrixValues.GetValue(1), (double)matrixValues.GetValue(2), (double)matrixValues.GetValue(3), (double)matrixValues.GetValue(4), (double)matrixValues.GetValue(5), (double)matrixValues.GetValue(6), (double)matrixValues.GetValue(7), (double)matrixValues.GetValue(8), (double)matrixValues.GetValue(9), (double)matrixValues.GetValue(10), (double)matrixValues.GetValue(11), (double)matrixValues.GetValue(12), (double)matrixValues.GetValue(13), (double)matrixValues.GetValue(14), (double)matrixValues.GetValue(15), (double)matrixValues.GetValue(16));

                            // Indices 1 to 12 are read as four RGB triples (ambient, diffuse,
                            // specular, emissive), and index 14 as transparency. Every colour gets
                            // alpha = 1 − transparency, so 0.25 transparency gives alpha 0.75.
                            Array appearance = (Array)fragment.Appearance;

                            float transparency = (float)appearance.GetValue(14);
                            var ambientColor = new VMColor((float)appearance.GetValue(1), (float)appearance.GetValue(2), (float)appearance.GetValue(3), 1 - transparency);
                            var diffuseColor = new VMColor((float)appearance.GetValue(4), (float)appearance.GetValue(5), (float)appearance.GetValue(6), 1 - transparency);
                            var specularColor = new VMColor((float)appearance.GetValue(7), (float)appearance.GetValue(8), (float)appearance.GetValue(9), 1 - transparency);
                            var emissiveColor = new VMColor((float)appearance.GetValue(10), (float)appearance.GetValue(11), (float)appearance.GetValue(12), 1 - transparency);

                            VMMaterial material = new VMMaterial(diffuseColor, ambientColor, specularColor, emissiveColor);
                            // Materials are shared by VMMaterial equality, and face.materialIndex
                            // below points at the first equal entry in the list.
                            if (!materials.Contains(material))
                                materials.Add(material);
                            VMFace face = new VMFace();
                            FaceCollector collector = new FaceCollector();
                            // The collector receives the fragment's triangles as a flat vertex
                            // list with normals requested. An empty result still adds a face with
                            // no vertices.
                            fragment.GenerateSimplePrimitives(nwEVertexProperty.eNORMAL, collector);
                            if (collector.Facedata.vertices.Count != 0)
                            {
                                face.vertices.AddRange(collector.Facedata.vertices);
                                // Converts the flat triangle list into unique vertices plus
                                // one-based indices.
                                face = new VMFace(RebuildFace(face));
                            }
                            face.Transformation = matrix;
                            face.materialIndex = materials.IndexOf(material);
                            part.faceList.Add(face);
                            // When a part has several fragments, the last fragment's material is
                            // kept.
                            part.partMaterial = material;
                        }
                        if (part.faceList.Count > 0)
                        {
                            parts.Add(part);
                            // Vertices are baked into world space by each face's own
                            // Transformation. The matrix stays on the face.
                            foreach (VMFace face in part.faceList)
                            {
                                for (int vertexIndex = 0; vertexIndex < face.vertices.Count; vertexIndex++)
                                {
                                    Point3D p = face.vertices[vertexIndex];
                                    Matrix3D transform = face.Transformation;
                                    p = transform.Transform(p);
                                    face.vertices[vertexIndex] = p;
                                }
                            }
                            // A batch is flushed each time progress reaches another whole percent,
                            // starting at 1%. nextFlushPercent rises by one per flush, so a jump of
                            // several percent is caught up over later parts.
                            if (percent * 100 >= nextFlushPercent)
                            {
                                // Writes the batch with the unit scale, then starts a fresh list
                                // so parts already written are not written again.
                                writer.write(tempPath, parts, scale);
                                parts.Clear();
                                parts = new List<VMPart>();
                                nextFlushPercent++;
                            }
                        }
                    }
                }
                // Parts left after the last whole-percent flush are written here.
                if (parts.Count > 0)
                    writer.write(tempPath, parts, scale);
                // Packages everything written to the temp folder. Its result decides which message
                // follows.
                bool result = writer.SaveScene(tempPath);
                if (!canceled)
                {
                    Autodesk.Navisworks.Api.Application.EndProgress();
                    if (result)
                    {
                        // The packaged file is expected inside the temp folder under the folder
                        // name plus a suffix. If it is absent, the other prompt is shown instead
                        // of copying, and the export returns false.
                        string scenePath = Path.Combine(tempPath, tempFolderName + LookupString(756));
                        if (File.Exists(scenePath))
                        {
                            // The copy runs only when the package file exists.
                            bool copied = WriteOutputFile(scenePath, fileName);
                            if (copied)
                            {
                                if (MessageBox.Show(LookupString(768), LookupString(944),
                                               MessageBoxButtons.YesNo, MessageBoxIcon.Information) == DialogResult.Yes)
                                {
                                    // Opens the looked-up string through the shell if the user
                                    // answers Yes.
                                    Process.Start(LookupString(966));
                                }
                            }
                            else
                            {
                                MessageBox.Show(LookupString(1056));
                            }
                            // The temp folder is removed whether or not the copy succeeded. Only a
                            // successful copy reaches the success message.
                            if (Directory.Exists(tempPath))
                                Directory.Delete(tempPath, true);
                            if (!copied)
                                return false;
                        }
                        else
                        {
                            if (MessageBox.Show(LookupString(1162), LookupString(1268),
                                           MessageBoxButtons.YesNo, MessageBoxIcon.Information) == DialogResult.Yes)
                            {
                                Process.Start(LookupString(1316));
                            }
                            if (Directory.Exists(tempPath))
                                Directory.Delete(tempPath, true);
                            return false;
                        }
                        // Reached only after a successful copy. It confirms the export before
                        // returning true.
                        MessageBox.Show(LookupString(2078), LookupString(2144));
                        return true;
                    }
                    else
                    {
                        MessageBox.Show(LookupString(2178));
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception ends the export with its message and closes progress. The temp
                // folder is left in place here.
                MessageBox.Show(ex.Message);
                Autodesk.Navisworks.Api.Application.EndProgress();
                return false;
            }
            return false;
        }

        /// <summary>
        /// Writes a part as text records: its name, then for each face its material index and
        /// transformed vertices, then triangle index lines. Both writers are opened on looked-up
        /// paths and closed at the end, even when a section throws.
        /// </summary>
        private void exportPart(VMPart part)
        {
            int indexOffset = 0;
            CommonSettings setting = CommonSettings.getSettings;

            CultureInfo ci = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            // A cloned invariant culture whose decimal separator comes from the resources, so
            // number text does not depend on the machine locale.
            ci.NumberFormat.NumberDecimalSeparator = LookupString(1956);

            StreamWriter epicFile = new StreamWriter(LookupString(2340));
            StreamWriter secondFile = new StreamWriter(LookupString(2366));

            if (part.faceList.Count > 0)
            {
                try
                {
                    epicFile.Write(string.Concat(LookupString(2392), part.partName));
                    foreach (VMFace face in part.faceList)
                    {
                        epicFile.Write(string.Concat(LookupString(2402), face.materialIndex));
                        // A face with no vertices still writes its material record. The index pass
                        // skips it, so indexOffset is unchanged.
                        if (face.vertices.Count >= 1)
                        {
                            foreach (Point3D vertex in face.vertices)
                            {
                                Point3D v = vertex;
                                Matrix3D transform = face.Transformation;
                                v = transform.Transform(v);
                                // Each coordinate is scaled and then cast to float, so written
                                // values carry float precision.
                                v.X = (float)(v.X * scale);
                                v.Y = (float)(v.Y * scale);
                                v.Z = (float)(v.Z * scale);
                                // With Y_Z_Flip on, (x, y, z) is written as (x, z, −y). Example:
                                // (1, 2, 3) becomes (1, 3, −2).
                                if (setting.Y_Z_Flip == true)
                                {
                                    // Accuracy 5 writes full values. Any other value rounds to
                                    // that many decimal places.
                                    if (setting.Accuracy == 5)
                                        epicFile.Write(string.Concat(new string[] { LookupString(2440), v.X.ToString(ci), LookupString(1764), v.Z.ToString(ci), LookupString(1764), (-v.Y).ToString(ci) }));
                                    else
                                        epicFile.Write(string.Concat(new string[] { LookupString(2440), Math.Round(v.X, setting.Accuracy).ToString(ci), LookupString(1764), Math.Round(v.Z, setting.Accuracy).ToString(ci), LookupString(1764), Math.Round(-v.Y, setting.Accuracy).ToString(ci) }));
                                    continue;
                                }
                                if (setting.Accuracy == 5)
                                    epicFile.Write(string.Concat(new string[] { LookupString(2440), v.X.ToString(ci), LookupString(1764), v.Y.ToString(ci), LookupString(1764), v.Z.ToString(ci) }));
                                else
                                    epicFile.Write(string.Concat(new string[] { LookupString(2440), Math.Round(v.X, setting.Accuracy).ToString(ci), LookupString(1764), Math.Round(v.Y, setting.Accuracy).ToString(ci), LookupString(1764), Math.Round(v.Z, setting.Accuracy).ToString(ci) }));
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(LookupString(2450) + ex.Message + LookupString(2500), LookupString(2592));
                }

                try
                {
                    foreach (VMFace face in part.faceList)
                    {
                        if (face.vertices.Count < 1)
                            continue;

                        // Indices are read three at a time, giving one line per triangle.
                        for (int indexOfCurrentFace = 0; indexOfCurrentFace < face.indices.Count; indexOfCurrentFace += 3)
                        {
                            epicFile.Write(String.Format(ci, string.Concat(new object[] { LookupString(2628), face.indices[indexOfCurrentFace] + indexOffset, LookupString(1764), face.indices[indexOfCurrentFace + 1] + indexOffset, LookupString(1764), face.indices[indexOfCurrentFace + 2] + indexOffset }), new object[0]));
                        }

                        // Face indices are local to their face. Adding the vertex counts of
                        // earlier faces makes them address one combined vertex list. Example: if
                        // the first face has 4 vertices, index 1 of the second face is written as
                        // 5.
                        indexOffset = indexOffset + face.vertices.Count;
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(LookupString(2638) + ex.Message + LookupString(2500), LookupString(2592));
                }
            }

            epicFile.Close();
            secondFile.Close();
        }

        /// <summary>
        /// Exact float equality with no tolerance, so only corners that cast to the same floats
        /// count as one point.
        /// </summary>
        private static bool AreEqual(float3 first, float3 second)
        {
            return first.x == second.x && first.y == second.y && first.z == second.z;
        }

        /// <summary>
        /// Expects face.vertices as a flat triangle list whose count is a multiple of 3. Corners
        /// are cast to float, so doubles that round to the same float merge. Example: triangles
        /// (A,B,C),(C,B,D) give unique A,B,C,D as 0..3 and remap {3→2, 4→1, 5→3}. The output
        /// indices are then 1,2,3,3,2,4, one-based.
        /// </summary>
        public VMFace RebuildFace(VMFace face)
        {
            // The output keeps the input face's transform and material index and holds only unique
            // vertices and non-degenerate triangles.
            VMFace rebuilt = new VMFace();

            List<Point3D> rebuiltVertices = new List<Point3D>();
            List<tridata> triangles = new List<tridata>();
            List<float3> points = new List<float3>();

            rebuilt.Transformation = face.Transformation;
            rebuilt.materialIndex = face.materialIndex;

            int i, j, k;

            // Each group of three vertices becomes one triangle whose indices start as its own
            // positions in points.
            for (i = 0; i < face.vertices.Count; i += 3)
            {
                points.Add(new float3((float)face.vertices[i].X, (float)face.vertices[i].Y, (float)face.vertices[i].Z));
                points.Add(new float3((float)face.vertices[i + 1].X, (float)face.vertices[i + 1].Y, (float)face.vertices[i + 1].Z));
                points.Add(new float3((float)face.vertices[i + 2].X, (float)face.vertices[i + 2].Y, (float)face.vertices[i + 2].Z));
                tridata td = new tridata();
                td.Indices[0] = i;
                td.Indices[1] = i + 1;
                td.Indices[2] = i + 2;
                triangles.Add(td);
            }

            Dictionary<float3, int> uniquePoints = new Dictionary<float3, int>(new Float3Comparer());
            Dictionary<int, int> remap = new Dictionary<int, int>();

            k = 0;
            // The first time a point is seen it gets the next index k. A repeat is remapped to the
            // index of its first occurrence. A position is also remapped when earlier repeats make
            // it differ from k.
            for (i = 0; i < points.Count; i++)
            {
                if (uniquePoints.ContainsKey(points[i]))
                {
                    uniquePoints.TryGetValue(points[i], out j);
                    remap.Add(i, j);
                }
                else
                {
                    uniquePoints.Add(points[i], k);
                    if (i != k)
                        remap.Add(i, k);
                    k++;
                }
            }

            // Rewrites each triangle corner through remap. Positions not in remap already equal
            // their unique index.
            foreach (tridata td in triangles)
            {
                if (remap.ContainsKey(td.Indices[0]))
                {
                    remap.TryGetValue(td.Indices[0], out j);
                    td.Indices[0] = j;
                }
                if (remap.ContainsKey(td.Indices[1]))
                {
                    remap.TryGetValue(td.Indices[1], out j);
                    td.Indices[1] = j;
                }
                if (remap.ContainsKey(td.Indices[2]))
                {
                    remap.TryGetValue(td.Indices[2], out j);
                    td.Indices[2] = j;
                }
            }

            rebuilt.vertices = rebuiltVertices;
            // Output vertex positions must match the k values given in uniquePoints. Entries are
            // only ever added and never removed, and the indices assume enumeration follows that
            // insertion order.
            foreach (KeyValuePair<float3, int> kvp in uniquePoints)
            {
                rebuilt.vertices.Add(new Point3D(kvp.Key.x, kvp.Key.y, kvp.Key.z));
            }

            // Triangles with two corners merged into the same vertex are dropped. Indices are
            // written one-based.
            foreach (tridata td in triangles)
            {
                if (td.Indices[0] != td.Indices[1])
                {
                    if (td.Indices[1] != td.Indices[2])
                    {
                        if (td.Indices[2] != td.Indices[0])
                        {
                            rebuilt.indices.Add(td.Indices[0] + 1);
                            rebuilt.indices.Add(td.Indices[1] + 1);
                            rebuilt.indices.Add(td.Indices[2] + 1);
                        }
                    }
                }
            }
            return rebuilt;
        }

        /// <summary>
        /// Replaces each face in turn with its rebuilt form. Faces must hold flat triangle lists.
        /// </summary>
        public void RebuildFaces(ref VMPart part)
        {
            int i;
            for (i = 0; i < part.faceList.Count; i++)
            {
                part.faceList[i] = RebuildFace(part.faceList[i]);
            }
        }

        /// <summary>
        /// The output is 28 characters, each picked at random from a looked-up string and written
        /// as text, followed by the packaged bytes unchanged. Any exception, including one while
        /// reading the source, yields false.
        /// </summary>
        private bool WriteOutputFile(string sourcePath, string targetPath)
        {
            try
            {
                byte[] filebytearray = File.ReadAllBytes(sourcePath);
                string header = new string(Enumerable.Repeat(LookupString(1380), 28).Select(chars => chars[rnd.Next(chars.Length)]).ToArray());
                File.WriteAllText(targetPath, header);
                using (var fileStream = new FileStream(targetPath, FileMode.Append, FileAccess.Write, FileShare.None))
                using (var writer = new BinaryWriter(fileStream))
                    writer.Write(filebytearray);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Lets the rebuild dictionary match points by value. Hashing truncates the coordinate sum,
        /// so equal points always share a hash. Example: (0.4, 0.3, 0.2) sums to 0.9 and hashes to
        /// 0.
        /// </summary>
        public class Float3Comparer : IEqualityComparer<float3>
        {
            public bool Equals(float3 first, float3 second)
            {
                return AreEqual(first, second);
            }

            public int GetHashCode(float3 value)
            {
                return (int)(value.x + value.y + value.z);
            }
        }
    }
}
