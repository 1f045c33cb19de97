/*
 * Exports the visible Navisworks model, or the current selection, to a file on disk. ExportScene
 * checks the license, asks for an output path and resolves a unit scale. CollectGeometry then
 * walks the model items and turns each fragment's primitives into welded, world-space faces with a
 * material. It hands batches of those parts to an EpicWriter that works in a temporary folder.
 * Once the writer saves the scene, WriteOutputFile copies the result to the chosen path behind a
 * 28-character random header. The unitScale and exportedInstances fields are shared by these
 * steps, so ExportScene sets the scale before any geometry is collected.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Media.Media3D;
using Autodesk.Navisworks.Api;
using Autodesk.Navisworks.Api.ComApi;
using ExportSettings;
using NSEpicWriter;
using ProductSettings;
using VMModelContainer;
using VWChecker;
using ComApi = Autodesk.Navisworks.Api.Interop.ComApi;
using Point3D = System.Windows.Media.Media3D.Point3D;
using float3 = Navisworks_MobileView.float3;
using tridata = Navisworks_MobileView.tridata;

namespace MobileViewExport
{
    /// <summary>
    /// Holds export state for one run: the unit scale, the writer and the instance keys already
    /// written. The instance set is never cleared, so reusing an exporter skips instances that an
    /// earlier run wrote.
    /// </summary>
    internal class SceneExporter
    {
        /// <summary>
        /// Multiplier handed to the writer and applied to coordinates; it stays 1.0 unless
        /// ExportScene resolves another scale.
        /// </summary>
        private double unitScale;
        /// <summary>
        /// Created fresh inside CollectGeometry for each run, pointed at the temporary folder.
        /// </summary>
        private EpicWriter writer;
        /// <summary>
        /// Keys are ModelItem.InstanceHashCode values and the stored value is always 1; only key
        /// presence matters. A second item with the same hash is not exported again.
        /// </summary>
        private Dictionary<long, int> exportedInstances;
        /// <summary>
        /// One shared generator for all instances, used only to build the random header in
        /// WriteOutputFile.
        /// </summary>
        private static Random random;

        static SceneExporter()
        {
            random = new Random();
        }

        public SceneExporter()
        {
            unitScale = 1.0;
            exportedInstances = new Dictionary<long, int>();
        }

        /// <summary>
        /// Returns false when either license check fails, when the document has never been saved,
        /// when the dialog is dismissed, or when collection fails. It returns true only when
        /// CollectGeometry reports success.
        /// </summary>
        public bool ExportScene()
        {
            SaveFileDialog saveFileDialog;
            UnitScaleCalculator scaleCalculator;
            // Both license checks must pass, and each failure shows the same message before the
            // method stops.
            if (!VWLicense.License().checkProductLicense())
            {
                MessageBox.Show(LookupText(268), LookupText(384));
                return false;
            }
            if (!VWLicense.License().clo())
            {
                MessageBox.Show(LookupText(268), LookupText(384));
                return false;
            }
            saveFileDialog = new SaveFileDialog();
            saveFileDialog.Filter = LookupText(414);
            saveFileDialog.FilterIndex = 1;
            saveFileDialog.RestoreDirectory = true;
            // The default output name comes from the document's file name, so an unsaved document
            // with no file name ends the export here.
            if (string.IsNullOrEmpty(Autodesk.Navisworks.Api.Application.ActiveDocument.FileName))
            {
                MessageBox.Show(LookupText(1846));
                return false;
            }
            saveFileDialog.FileName = Path.GetFileNameWithoutExtension(Path.GetFileName(Autodesk.Navisworks.Api.Application.ActiveDocument.FileName));
            if (saveFileDialog.ShowDialog() != DialogResult.OK)
            {
                return false;
            }
            // The scale is resolved only when the configured unit differs from the looked-up unit
            // text. Otherwise unitScale keeps its constructor value of 1.0.
            if (CommonSettings.getSettings.Unit != LookupText(1928))
            {
                scaleCalculator = new UnitScaleCalculator();
                unitScale = scaleCalculator.ResolveUnitScale();
            }
            if (!CollectGeometry(saveFileDialog.FileName))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds the export in a temporary folder, then copies the saved result to outputPath.
        /// Progress is reported through the Navisworks progress bar. Cancelling, a failed save, a
        /// missing result file or any exception returns false; true means the copy succeeded.
        /// </summary>
        private bool CollectGeometry(string outputPath)
        {
            string folderName;
            string tempFolder;
            bool canceled;
            Progress progress;
            // Any earlier temporary folder of the same name is removed first, so stale parts never
            // mix into this export.
            folderName = LookupText(634);
            tempFolder = Path.Combine(Path.GetTempPath(), folderName);
            if (Directory.Exists(tempFolder))
            {
                Directory.Delete(tempFolder, true);
            }
            canceled = false;
            progress = Autodesk.Navisworks.Api.Application.BeginProgress(LookupText(1508), LookupText(1962));
            try
            {
                List<VMPart> partList = new List<VMPart>();
                List<VMMaterial> materialList = new List<VMMaterial>();
                // A clip box whose Max is all zeros is treated below as "no section box", which
                // turns off the clipping test.
                BoundingBox3D clipBox = Autodesk.Navisworks.Api.Application.ActiveDocument.ActiveView.CreateViewpointCopy().InternalClipPlanes.GetBox();
                BoundingBox3D modelBox = Autodesk.Navisworks.Api.Application.ActiveDocument.GetBoundingBox(false);
                // Detailing is divided by 200, and items whose bounding-box area falls under that
                // share of the model's area are skipped. For example, Detailing 10 gives 0.05, so
                // with a model area of 1000 any item under 50 is dropped. A factor of 0 turns the
                // filter off.
                double detailFactor = CommonSettings.getSettings.Detailing / 200f;
                double minimumArea = modelBox.SurfaceArea * detailFactor;
                // Starts at 1 so the first progress update is already above zero; skipped
                // descendants are added in bulk.
                long processed = 1L;
                double fraction;
                // The next whole percentage at which buffered parts are flushed to the writer.
                uint nextFlush = 1u;
                ModelItemEnumerableCollection items;
                // A non-hidden selection limits the export to the selected items and their
                // descendants; otherwise every item of every model is walked.
                if (Autodesk.Navisworks.Api.Application.ActiveDocument.CurrentSelection.SelectedItems.Count > 0 && !Autodesk.Navisworks.Api.Application.ActiveDocument.CurrentSelection.SelectedItems[0].IsHidden)
                {
                    items = Autodesk.Navisworks.Api.Application.ActiveDocument.CurrentSelection.SelectedItems.DescendantsAndSelf;
                }
                else
                {
                    items = Autodesk.Navisworks.Api.Application.ActiveDocument.Models.RootItemDescendantsAndSelf;
                }
                // The enumerator is advanced by hand so whole subtrees can be skipped by moving it
                // forward. Because of that, i and the enumerator must always advance by the same
                // count.
                IEnumerator<ModelItem> enumerator = items.GetEnumerator();
                long itemCount = Enumerable.Count<ModelItem>(items);
                ModelItem item = null;
                int skipCount = 0;
                bool saved = false;
                writer = new EpicWriter(tempFolder);
                for (int i = 0; i < itemCount; i++)
                {
                    enumerator.MoveNext();
                    item = enumerator.Current;
                    string groupName;
                    if (item.IsHidden)
                    {
                        // Skipping assumes an item's descendants come right after it in the
                        // enumeration. Moving past them keeps i and the enumerator in step and
                        // drops the whole hidden subtree.
                        skipCount = Enumerable.Count<ModelItem>(item.Descendants);
                        i += skipCount;
                        for (int j = 0; j < skipCount; j++)
                        {
                            enumerator.MoveNext();
                        }
                        processed += skipCount;
                    }
                    else
                    {
                        // With section-box export on and a non-empty clip box, an item outside the
                        // box is skipped together with its descendants, in the same way as a
                        // hidden item.
                        if (CommonSettings.getSettings.SectionBox && (clipBox.Max.X != 0.0 || clipBox.Max.Y != 0.0 || clipBox.Max.Z != 0.0) && !clipBox.Intersects(item.BoundingBox()))
                        {
                            skipCount = Enumerable.Count<ModelItem>(item.Descendants);
                            i += skipCount;
                            for (int j = 0; j < skipCount; j++)
                            {
                                enumerator.MoveNext();
                            }
                            processed += skipCount;
                            continue;
                        }
                        // The group name falls back in order: display name, then the first child's
                        // name for an insert, then the class display name, then the class name.
                        // Spaces become underscores, and a looked-up default is used if the result
                        // is still empty.
                        groupName = "";
                        if (!string.IsNullOrEmpty(item.DisplayName))
                        {
                            groupName = item.DisplayName;
                        }
                        else if (item.IsInsert && item.Children.First != null)
                        {
                            groupName = item.Children.First.DisplayName;
                        }
                        else if (string.IsNullOrEmpty(item.DisplayName))
                        {
                            groupName = string.IsNullOrEmpty(item.ClassDisplayName) ? item.ClassName : item.ClassDisplayName;
                        }
                        groupName = groupName.Replace(' ', '_');
                        if (string.IsNullOrEmpty(groupName))
                        {
                            groupName = LookupText(2028);
                        }
                        // A group is opened for every visible item, including items without
                        // geometry. The ancestor count gives its depth.
                        writer.begingroup(groupName, Enumerable.Count<ModelItem>(item.Ancestors), item.HasGeometry);
                        // On cancel the progress bar is closed and the temporary folder is
                        // deleted, ignoring any delete errors, before returning false.
                        if (progress.IsCanceled)
                        {
                            Autodesk.Navisworks.Api.Application.EndProgress();
                            canceled = true;
                            MessageBox.Show(LookupText(2040), LookupText(1828));
                            if (Directory.Exists(tempFolder))
                            {
                                try
                                {
                                    Directory.Delete(tempFolder, true);
                                }
                                catch
                                {
                                }
                            }
                            return false;
                        }
                        // The fraction can go above 1 because skips add to processed, so updates
                        // above 1 are left out.
                        fraction = (double)processed / (double)itemCount;
                        if (fraction <= 1.0)
                        {
                            progress.Update(fraction);
                        }
                        processed++;
                        // The instance key is recorded before the size filter runs, so an instance
                        // rejected as too small is also never exported later.
                        if (item.HasGeometry && !exportedInstances.ContainsKey(item.InstanceHashCode))
                        {
                            exportedInstances.Add(item.InstanceHashCode, 1);
                            if (detailFactor == 0.0 || !(item.BoundingBox().SurfaceArea < minimumArea))
                            {
                                if (progress.IsCanceled)
                                {
                                    Autodesk.Navisworks.Api.Application.EndProgress();
                                    canceled = true;
                                    MessageBox.Show(LookupText(2040), LookupText(1828));
                                    if (Directory.Exists(tempFolder))
                                    {
                                        try
                                        {
                                            Directory.Delete(tempFolder, true);
                                        }
                                        catch
                                        {
                                        }
                                    }
                                    return false;
                                }
                                // Each COM fragment of the item becomes one face of the part,
                                // carrying that fragment's own local-to-world matrix and material.
                                ComApi.InwOaPath itemPath = ComApiBridge.ToInwOaPath(item);
                                VMPart part = new VMPart(groupName);
                                IEnumerator fragments = itemPath.Fragments().GetEnumerator();
                                try
                                {
                                    while (fragments.MoveNext())
                                    {
                                        ComApi.InwOaFragment3 fragment = (ComApi.InwOaFragment3)fragments.Current;
                                        // The COM matrix array is read at indices 1 to 16, so it
                                        // is one-based. Its sixteen values fill the Matrix3D in
                                        // constructor order.
                                        Array matrixValues = (Array)fragment.GetLocalToWorldMatrix().Matrix;
                                        Matrix3D transformation = new Matrix3D((double)matrixValues.GetValue(1), (double)matrixValues.GetValue(2), (double)matrixValues.GetValue(3), (double)matrixValues.GetValue(4), (double)matrixValues.GetValue(5), (double)matrixValues.GetValue(6), (double)matrixValues.GetValue(7), (double)matrixValues.GetValue(8), (double)matrixValues.GetValue(9), (double)matrixValues.GetValue(10), (double)matrixValues.GetValue(11), (double)matrixValues.GetValue(12), (double)matrixValues.GetValue(13), (double)matrixValues.GetValue(14), (double)matrixValues.GetValue(15), (double)matrixValues.GetValue(16));
                                        Array appearance = (Array)fragment.Appearance;
                                        // Values 1–3, 4–6, 7–9 and 10–12 give the four colours.
                                        // Each alpha is 1 minus value 14; for example, 0.25
                                        // becomes 0.75.
                                        VMColor diffuse = new VMColor((float)appearance.GetValue(1), (float)appearance.GetValue(2), (float)appearance.GetValue(3), 1f - (float)appearance.GetValue(14));
                                        VMColor emission = new VMColor((float)appearance.GetValue(4), (float)appearance.GetValue(5), (float)appearance.GetValue(6), 1f - (float)appearance.GetValue(14));
                                        VMColor specular = new VMColor((float)appearance.GetValue(7), (float)appearance.GetValue(8), (float)appearance.GetValue(9), 1f - (float)appearance.GetValue(14));
                                        VMColor ambient = new VMColor((float)appearance.GetValue(10), (float)appearance.GetValue(11), (float)appearance.GetValue(12), 1f - (float)appearance.GetValue(14));
                                        VMMaterial material = new VMMaterial(emission, diffuse, specular, ambient);
                                        // Equal materials are stored once, and each face records
                                        // the position of the matching entry as its material
                                        // index.
                                        if (!materialList.Contains(material))
                                        {
                                            materialList.Add(material);
                                        }
                                        VMFace face = new VMFace();
                                        MeshFaceCollector collector = new MeshFaceCollector();
                                        // The collector receives the fragment's triangles as a
                                        // flat list of three vertices per triangle, which is the
                                        // layout WeldFace reads.
                                        fragment.GenerateSimplePrimitives(ComApi.nwEVertexProperty.eNORMAL | ComApi.nwEVertexProperty.eTEX_COORD, collector);
                                        if (collector.Facedata.vertices.Count != 0)
                                        {
                                            face.vertices.AddRange(collector.Facedata.vertices);
                                            // Welding merges identical positions and builds
                                            // 1-based triangle indices. A fragment with no
                                            // vertices keeps an empty face but is still added to
                                            // the part.
                                            face = new VMFace(WeldFace(face));
                                        }
                                        // The transformation and material index are set after
                                        // welding, so these values are the ones kept on the face.
                                        face.Transformation = transformation;
                                        face.materialIndex = materialList.IndexOf(material);
                                        part.faceList.Add(face);
                                        // The part keeps the material of its last fragment.
                                        part.partMaterial = material;
                                    }
                                }
                                finally
                                {
                                    // A COM enumerator may not implement IDisposable, so disposal
                                    // happens only when it does.
                                    IDisposable disposable = fragments as IDisposable;
                                    if (disposable != null)
                                    {
                                        disposable.Dispose();
                                    }
                                }
                                if (part.faceList.Count > 0)
                                {
                                    partList.Add(part);
                                    // Vertices are transformed in place into world space here,
                                    // before the parts go to the writer.
                                    foreach (VMFace face in part.faceList)
                                    {
                                        for (int k = 0; k < face.vertices.Count; k++)
                                        {
                                            Point3D vertex = face.vertices[k];
                                            Matrix3D faceTransformation = face.Transformation;
                                            vertex = faceTransformation.Transform(vertex);
                                            face.vertices[k] = vertex;
                                        }
                                    }
                                    // At most one flush happens per exported part, at the next
                                    // whole percent. For example, at fraction 0.034 the value 3.4
                                    // is at least 1, so the buffer is written and the threshold
                                    // moves to 2.
                                    if (fraction * 100.0 >= nextFlush)
                                    {
                                        writer.write(tempFolder, partList, unitScale);
                                        partList.Clear();
                                        partList = new List<VMPart>();
                                        nextFlush++;
                                    }
                                }
                            }
                        }
                    }
                }
                // Parts still buffered after the last flush are written before the scene is saved.
                if (partList.Count > 0)
                {
                    writer.write(tempFolder, partList, unitScale);
                }
                saved = writer.SaveScene(tempFolder);
                if (!canceled)
                {
                    Autodesk.Navisworks.Api.Application.EndProgress();
                    if (saved)
                    {
                        // The writer's result file is named after the temporary folder name plus a
                        // looked-up suffix. If it exists, it is copied to the chosen path.
                        string exportedFile = Path.Combine(tempFolder, folderName + LookupText(756));
                        if (File.Exists(exportedFile))
                        {
                            bool written = WriteOutputFile(exportedFile, outputPath);
                            if (written)
                            {
                                if (MessageBox.Show(LookupText(768), LookupText(944), MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk) == DialogResult.Yes)
                                {
                                    Process.Start(LookupText(966));
                                }
                            }
                            else
                            {
                                MessageBox.Show(LookupText(1056));
                            }
                            // The temporary folder is removed whether the copy worked or not.
                            if (Directory.Exists(tempFolder))
                            {
                                Directory.Delete(tempFolder, true);
                            }
                            if (!written)
                            {
                                return false;
                            }
                        }
                        else
                        {
                            // A missing result file leads to an offer to open a looked-up target,
                            // then cleanup, then false.
                            if (MessageBox.Show(LookupText(1162), LookupText(1268), MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk) == DialogResult.Yes)
                            {
                                Process.Start(LookupText(1316));
                            }
                            if (Directory.Exists(tempFolder))
                            {
                                Directory.Delete(tempFolder, true);
                            }
                            return false;
                        }
                        MessageBox.Show(LookupText(2078), LookupText(2144));
                        return true;
                    }
                    MessageBox.Show(LookupText(2178));
                    return false;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                Autodesk.Navisworks.Api.Application.EndProgress();
                return false;
            }
            return false;
        }

        /// <summary>
        /// Writes one part's positions, then its triangles. Coordinates are transformed by the face
        /// matrix and scaled by unitScale. With Y_Z_Flip on, each point is written as (x, z, -y).
        /// An Accuracy of 5 writes full values; any other value rounds to that many decimals, so
        /// 1.23456 at accuracy 2 becomes 1.23.
        /// </summary>
        private void WritePartObj(VMPart part)
        {
            int vertexOffset = 0;
            // A cloned invariant culture lets the decimal separator be set without changing the
            // shared instance.
            CultureInfo culture = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            culture.NumberFormat.NumberDecimalSeparator = LookupText(1956);
            StreamWriter geometryWriter = new StreamWriter(LookupText(2340));
            StreamWriter materialWriter = new StreamWriter(LookupText(2366));
            // An error in the first block shows a message, and the second block still runs.
            if (part.faceList.Count > 0)
            {
                try
                {
                    geometryWriter.Write(LookupText(2392) + part.partName);
                    foreach (VMFace face in part.faceList)
                    {
                        geometryWriter.Write(string.Concat(LookupText(2402), face.materialIndex));
                        if (face.vertices.Count >= 1)
                        {
                            foreach (Point3D vertex in face.vertices)
                            {
                                Point3D point = vertex;
                                Matrix3D transformation = face.Transformation;
                                point = transformation.Transform(point);
                                point.X = (float)(point.X * unitScale);
                                point.Y = (float)(point.Y * unitScale);
                                point.Z = (float)(point.Z * unitScale);
                                int accuracy = CommonSettings.getSettings.Accuracy;
                                if (CommonSettings.getSettings.Y_Z_Flip)
                                {
                                    if (accuracy != 5)
                                    {
                                        geometryWriter.Write(string.Concat(new string[] { LookupText(2440), Math.Round(point.X, accuracy).ToString(culture), LookupText(1764), Math.Round(point.Z, accuracy).ToString(culture), LookupText(1764), Math.Round(-point.Y, accuracy).ToString(culture) }));
                                    }
                                    else
                                    {
                                        geometryWriter.Write(string.Concat(new string[] { LookupText(2440), point.X.ToString(culture), LookupText(1764), point.Z.ToString(culture), LookupText(1764), (-point.Y).ToString(culture) }));
                                    }
                                }
                                else
                                {
                                    if (accuracy != 5)
                                    {
                                        geometryWriter.Write(string.Concat(new string[] { LookupText(2440), Math.Round(point.X, accuracy).ToString(culture), LookupText(1764), Math.Round(point.Y, accuracy).ToString(culture), LookupText(1764), Math.Round(point.Z, accuracy).ToString(culture) }));
                                    }
                                    else
                                    {
                                        geometryWriter.Write(string.Concat(new string[] { LookupText(2440), point.X.ToString(culture), LookupText(1764), point.Y.ToString(culture), LookupText(1764), point.Z.ToString(culture) }));
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(string.Concat(LookupText(2450), ex.Message, LookupText(2500)), LookupText(2592));
                }
                try
                {
                    foreach (VMFace face in part.faceList)
                    {
                        if (face.vertices.Count < 1)
                        {
                            continue;
                        }
                        // Indices are read in threes, so each face's index count is expected to be
                        // a multiple of three.
                        for (int index = 0; index < face.indices.Count; index += 3)
                        {
                            // The 1-based indices of each face are shifted by the vertices of the
                            // faces before it. After a face with 4 vertices, the next face's index
                            // 1 is written as 5.
                            geometryWriter.Write(string.Format(culture, string.Concat(new object[] { LookupText(2628), face.indices[index] + vertexOffset, LookupText(1764), face.indices[index + 1] + vertexOffset, LookupText(1764), face.indices[index + 2] + vertexOffset })));
                        }
                        // Faces with no vertices add nothing to the offset, which matches their
                        // skipping in the position block.
                        vertexOffset += face.vertices.Count;
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(string.Concat(LookupText(2638), ex.Message, LookupText(2500)), LookupText(2592));
                }
            }
            geometryWriter.Close();
            materialWriter.Close();
        }

        /// <summary>
        /// Exact float comparison: points weld only when all three components are bit-for-bit equal
        /// floats.
        /// </summary>
        private static bool Float3Equals(float3 first, float3 second)
        {
            return first.x == second.x && first.y == second.y && first.z == second.z;
        }

        /// <summary>
        /// Expects the source vertices as whole triangles, so the count must be a multiple of
        /// three. Positions are narrowed to float before comparison. Each distinct point gets the
        /// next index in first-seen order, and each triangle's corners are remapped to those
        /// indices. Triangles whose corners collapse to the same point are dropped. The indices
        /// come out 1-based.
        /// </summary>
        public VMFace WeldFace(VMFace source)
        {
            VMFace welded = new VMFace();
            List<Point3D> weldedVertices = new List<Point3D>();
            List<tridata> triangles = new List<tridata>();
            List<float3> points = new List<float3>();
            welded.Transformation = source.Transformation;
            welded.materialIndex = source.materialIndex;
            // Each group of three source vertices becomes one triangle whose indices point at its
            // own three positions in the flat point list.
            for (int i = 0; i < source.vertices.Count; i += 3)
            {
                points.Add(new float3((float)source.vertices[i].X, (float)source.vertices[i].Y, (float)source.vertices[i].Z));
                points.Add(new float3((float)source.vertices[i + 1].X, (float)source.vertices[i + 1].Y, (float)source.vertices[i + 1].Z));
                points.Add(new float3((float)source.vertices[i + 2].X, (float)source.vertices[i + 2].Y, (float)source.vertices[i + 2].Z));
                tridata triangle = new tridata();
                triangle.Indices[0] = i;
                triangle.Indices[1] = i + 1;
                triangle.Indices[2] = i + 2;
                triangles.Add(triangle);
            }
            Dictionary<float3, int> uniquePoints = new Dictionary<float3, int>(new Float3Comparer());
            Dictionary<int, int> remap = new Dictionary<int, int>();
            int nextIndex = 0;
            // For example, points A,B,C,C,B,D give A→0, B→1, C→2, then entries 3→2, 4→1 and 5→3,
            // so the triangles become (0,1,2) and (2,1,3).
            for (int j = 0; j < points.Count; j++)
            {
                if (uniquePoints.ContainsKey(points[j]))
                {
                    int existingIndex;
                    uniquePoints.TryGetValue(points[j], out existingIndex);
                    remap.Add(j, existingIndex);
                }
                else
                {
                    uniquePoints.Add(points[j], nextIndex);
                    // An entry whose new index equals its position needs no remap, so it is left
                    // out of the map.
                    if (j != nextIndex)
                    {
                        remap.Add(j, nextIndex);
                    }
                    nextIndex++;
                }
            }
            foreach (tridata triangle in triangles)
            {
                int mapped;
                if (remap.ContainsKey(triangle.Indices[0]))
                {
                    remap.TryGetValue(triangle.Indices[0], out mapped);
                    triangle.Indices[0] = mapped;
                }
                if (remap.ContainsKey(triangle.Indices[1]))
                {
                    remap.TryGetValue(triangle.Indices[1], out mapped);
                    triangle.Indices[1] = mapped;
                }
                if (remap.ContainsKey(triangle.Indices[2]))
                {
                    remap.TryGetValue(triangle.Indices[2], out mapped);
                    triangle.Indices[2] = mapped;
                }
            }
            welded.vertices = weldedVertices;
            // The welded vertex list is filled from uniquePoints, whose values are the indices the
            // triangles now use.
            foreach (KeyValuePair<float3, int> entry in uniquePoints)
            {
                welded.vertices.Add(new Point3D((double)entry.Key.x, (double)entry.Key.y, (double)entry.Key.z));
            }
            foreach (tridata triangle in triangles)
            {
                // A triangle with two equal corners has no area after welding, so it is skipped.
                if (triangle.Indices[0] == triangle.Indices[1] || triangle.Indices[1] == triangle.Indices[2] || triangle.Indices[2] == triangle.Indices[0])
                {
                    continue;
                }
                // Adding 1 makes the indices 1-based. In the A,B,C,C,B,D example the output is
                // 1,2,3,3,2,4.
                welded.indices.Add(triangle.Indices[0] + 1);
                welded.indices.Add(triangle.Indices[1] + 1);
                welded.indices.Add(triangle.Indices[2] + 1);
            }
            return welded;
        }

        /// <summary>
        /// Replaces each face of the part with its welded form, in place and in order.
        /// </summary>
        public void WeldPartFaces(ref VMPart part)
        {
            for (int i = 0; i < part.faceList.Count; i++)
            {
                VMFace welded = WeldFace(part.faceList[i]);
                part.faceList[i] = welded;
            }
        }

        /// <summary>
        /// Writes a 28-character header whose characters are picked at random from one looked-up
        /// string. The source bytes are then appended unchanged. Any failure returns false, and the
        /// target may keep whatever was written before the error.
        /// </summary>
        private bool WriteOutputFile(string sourcePath, string targetPath)
        {
            try
            {
                byte[] bytes = File.ReadAllBytes(sourcePath);
                string header = new string(Enumerable.Repeat(LookupText(1380), 28).Select(chars => chars[random.Next(chars.Length)]).ToArray());
                // WriteAllText creates or overwrites the target, so the later append starts just
                // after the header.
                File.WriteAllText(targetPath, header);
                using (FileStream output = new FileStream(targetPath, FileMode.Append, FileAccess.Write, FileShare.None))
                {
                    using (BinaryWriter binaryWriter = new BinaryWriter(output))
                    {
                        binaryWriter.Write(bytes);
                    }
                }
                return true;
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Every message, caption, filter and file-name part in this class is fetched by numeric id
        /// through this method.
        /// </summary>
        private static string LookupText(int id)
        {
            return (string)ResourceStrings.StringResources.YBmAtAYaW(id);
        }

        /// <summary>
        /// Pairs exact component equality with a hash for the welding dictionary in WeldFace.
        /// </summary>
        public class Float3Comparer : IEqualityComparer<float3>
        {
            public bool Equals(float3 first, float3 second)
            {
                return Float3Equals(first, second);
            }

            /// <summary>
            /// Sums the components and truncates to int, so equal points always hash alike. For
            /// example, (1.2, 2.5, 0.4) sums to 4.1 and hashes to 4.
            /// </summary>
            public int GetHashCode(float3 point)
            {
                return (int)(point.x + point.y + point.z);
            }
        }
    }
}
