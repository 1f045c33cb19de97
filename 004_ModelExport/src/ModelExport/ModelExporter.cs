/*
 * Exports the geometry of the active Navisworks document to a scene file for the mobile viewer.
 * PromptAndExport runs two license checks, asks for a target path, picks a unit scale and then
 * calls Export. Export walks the selected items, or all model items, in order. It skips hidden
 * items, items outside the section box, small items and instances already exported, and turns each
 * remaining item's fragments into VMPart faces that share VMMaterial entries. Faces come from
 * triangles gathered by FaceCollector, are compacted by DeduplicateFace, moved into world
 * coordinates and passed to EpicWriter in batches inside a temp folder. After the scene is saved,
 * WriteOutputFile copies it to the chosen path behind a random 28-character header.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Media.Media3D;

using Autodesk.Navisworks.Api;
using Autodesk.Navisworks.Api.ComApi;
using Autodesk.Navisworks.Api.Interop.ComApi;

using NSEpicWriter;
using Navisworks_MobileView;
using VMModelContainer;
using UnitConversion;
using ResourceStrings;

using Point3D = System.Windows.Media.Media3D.Point3D;

namespace ModelExport
{
    /// <summary>
    /// Holds per-exporter state: the unit scale, the current EpicWriter and the instance hashes
    /// already exported. All three persist across calls on the same object.
    /// </summary>
    internal class ModelExporter
    {
        /// <summary>
        /// Multiplier that EpicWriter.write and WritePartToObj apply to coordinates. It starts at 1
        /// and is changed only in PromptAndExport.
        /// </summary>
        private double f_UnitScale;

        /// <summary>
        /// Created anew at the start of each Export, pointed at the temp scene folder. It receives
        /// part batches and finally SaveScene.
        /// </summary>
        private EpicWriter f_EpicWriter;

        /// <summary>
        /// Keyed by ModelItem.InstanceHashCode, so each instance's geometry is emitted at most
        /// once. The value is always 1; only the key matters. The dictionary is never cleared.
        /// </summary>
        private Dictionary<long, int> f_ExportedInstances;

        /// <summary>
        /// One shared generator, so that repeated WriteOutputFile calls in quick succession do not
        /// reuse the same seed.
        /// </summary>
        private static Random s_Random;

        static ModelExporter()
        {
            s_Random = new Random();
        }

        public ModelExporter()
        {
            f_UnitScale = 1d;
            f_ExportedInstances = new Dictionary<long, int>();
        }

        /// <summary>
        /// Convert the active document to the mobile viewer
        /// </summary>
        /// <returns>if the file is exported successfully</returns>
        public bool PromptAndExport()
        {
            // Two separate license queries must both pass. Either failure shows the same resource
            // message and aborts before any dialog opens.
            if (!VWChecker.VWLicense.License().checkProductLicense())
            {
                MessageBox.Show(GetResourceString(268), GetResourceString(384));
                return false;
            }

            if (VWChecker.VWLicense.License().clo() == false)
            {
                MessageBox.Show(GetResourceString(268), GetResourceString(384));
                return false;
            }

            // Filter, filter index and restore-directory setting all come from resources or fixed
            // values. Only the default file name depends on the document.
            SaveFileDialog x_SaveFileDialog = new SaveFileDialog();

            x_SaveFileDialog.Filter = GetResourceString(414);
            x_SaveFileDialog.FilterIndex = 1;
            x_SaveFileDialog.RestoreDirectory = true;

            //Default name of the file. Get the document filename without any extension
            if (string.IsNullOrEmpty(Autodesk.Navisworks.Api.Application.ActiveDocument.FileName))
            {
                MessageBox.Show(GetResourceString(1846));
                return false;
            }

            // A document that has never been saved has an empty FileName. That case is rejected
            // above, so here the default name is always the saved document's base name.
            x_SaveFileDialog.FileName = Path.GetFileNameWithoutExtension(Path.GetFileName(Autodesk.Navisworks.Api.Application.ActiveDocument.FileName));

            if (!(x_SaveFileDialog.ShowDialog() == DialogResult.OK))
            {
                return false;
            }

            // The scale stays 1 when the unit setting matches the resource value. Otherwise
            // document units are converted to the settings unit.
            if (ProductSettings.CommonSettings.getSettings.Unit != GetResourceString(1928))
            {
                f_UnitScale = new UnitConverter().GetScaleFromSettings();
            }

            // Export receives the full path the user chose, including any extension the dialog
            // added.
            return Export(x_SaveFileDialog.FileName);
        }

        private bool Export(string r_Filepath)
        {
            // The temp folder and the generated scene file are both named from this resource
            // string. That is how the file is found again after SaveScene.
            string sceneName = GetResourceString(634);
            string xtempPath = Path.Combine(Path.GetTempPath(), sceneName);

            // Leftovers from an earlier run are removed first, so that SaveScene and the
            // File.Exists check below only see files from this export.
            if (Directory.Exists(xtempPath))
            {
                Directory.Delete(xtempPath, true);
            }

            Progress progressBar = Autodesk.Navisworks.Api.Application.BeginProgress(GetResourceString(1508), GetResourceString(1962));

            try
            {
                List<VMPart> L_VMParts = new List<VMPart>();
                List<VMMaterial> L_VMMaterials = new List<VMMaterial>();

                // The section box is taken from a copy of the current viewpoint's clip planes. A
                // box whose Max is all zero is later treated as no section box.
                BoundingBox3D l_sectionBoundigBox = Autodesk.Navisworks.Api.Application.ActiveDocument.ActiveView.CreateViewpointCopy().InternalClipPlanes.GetBox();
                BoundingBox3D l_DocumentBounds = Autodesk.Navisworks.Api.Application.ActiveDocument.GetBoundingBox(false);
                // Detailing is divided by 200. For example, Detailing 10 gives 0.05. With a
                // document bounding-box surface area of 1000, minimumArea is 50 and any item whose
                // box area is below 50 is dropped. Detailing 0 disables the filter.
                Double detailFactor = ProductSettings.CommonSettings.getSettings.Detailing / 200f;
                Double minimumArea = l_DocumentBounds.SurfaceArea * detailFactor;
                // Starts at 1, so the first reported fraction is already 1/itemCount rather than
                // 0.
                long processed = 1;
                uint nextFlushPercent = 1;

                ModelItemEnumerableCollection l_Items = null;

                // Only the first selected item's visibility is checked. If it is hidden, the whole
                // model is exported instead of the selection.
                if (Autodesk.Navisworks.Api.Application.ActiveDocument.CurrentSelection.SelectedItems.Count > 0 &&
                    !Autodesk.Navisworks.Api.Application.ActiveDocument.CurrentSelection.SelectedItems[0].IsHidden)
                {
                    l_Items = Autodesk.Navisworks.Api.Application.ActiveDocument.CurrentSelection.SelectedItems.DescendantsAndSelf;
                }
                else
                {
                    l_Items = Autodesk.Navisworks.Api.Application.ActiveDocument.Models.RootItemDescendantsAndSelf;
                }

                // The enumerator is advanced by hand instead of with foreach, so that a skipped
                // item's subtree can be jumped over by calling MoveNext once per descendant.
                IEnumerator<ModelItem> l_EnumeratedItems = l_Items.GetEnumerator();
                long itemCount = l_Items.Count();

                ModelItem item = null;

                int incrementTheIteratorFurther = 0;

                // Creating the writer here, after the temp folder was deleted, ties this export's
                // output to a fresh folder.
                f_EpicWriter = new EpicWriter(xtempPath);

                // The loop counter i counts enumerator positions, not loop passes. Skipping a
                // subtree adds its descendant count to i, so the loop still ends when the
                // enumerator has yielded itemCount items.
                for (int i = 0; i < itemCount; i++)
                {
                    l_EnumeratedItems.MoveNext();
                    item = l_EnumeratedItems.Current;

                    // The skip relies on the enumerator listing every descendant directly after
                    // its parent. For a hidden item with 5 descendants, i and processed each
                    // advance by 5 and MoveNext runs 5 times, so none of those descendants is
                    // visited.
                    if (item.IsHidden)
                    {
                        incrementTheIteratorFurther = item.Descendants.Count();
                        i += incrementTheIteratorFurther;

                        for (int k = 0; k < incrementTheIteratorFurther; k++)
                        {
                            l_EnumeratedItems.MoveNext();
                        }
                        processed += incrementTheIteratorFurther;
                        continue;
                    }

                    // The section-box test is skipped when the setting is off, or when the
                    // viewpoint has no clip box.
                    if (ProductSettings.CommonSettings.getSettings.SectionBox)
                    {
                        if (!((l_sectionBoundigBox.Max.X == 0) && (l_sectionBoundigBox.Max.Y == 0) && (l_sectionBoundigBox.Max.Z == 0)))
                        {
                            // An item whose bounding box misses the section box is skipped
                            // together with its whole subtree, in the same way as a hidden item.
                            if (!l_sectionBoundigBox.Intersects(item.BoundingBox()))
                            {
                                incrementTheIteratorFurther = item.Descendants.Count();
                                i += incrementTheIteratorFurther;

                                for (int k = 0; k < incrementTheIteratorFurther; k++)
                                {
                                    l_EnumeratedItems.MoveNext();
                                }
                                processed += incrementTheIteratorFurther;
                                continue;
                            }
                        }
                    }

                    // The name falls back in order: display name, then the first child's display
                    // name for inserts, then the class display name, then the class name, then a
                    // resource default. Spaces become underscores.
                    string groupName = "";
                    if (!string.IsNullOrEmpty(item.DisplayName))
                    {
                        groupName = item.DisplayName;
                    }
                    else if (item.IsInsert && item.Children.First != null)
                    {
                        groupName = item.Children.First.DisplayName;
                    }
                    else
                    {
                        groupName = (string.IsNullOrEmpty(item.ClassDisplayName) ? item.ClassName : item.ClassDisplayName);
                    }
                    groupName = groupName.Replace(' ', '_');
                    if (string.IsNullOrEmpty(groupName))
                    {
                        groupName = GetResourceString(2028);
                    }
                    // A group is opened for every visited item, including items without geometry.
                    // The ancestor count gives EpicWriter the nesting depth.
                    f_EpicWriter.begingroup(groupName, item.Ancestors.Count(), item.HasGeometry);

                    // Cancelling ends the progress bar first, then shows a message and removes the
                    // partial temp folder. A failed delete is ignored so that the method can still
                    // return false.
                    if (progressBar.IsCanceled)
                    {
                        Autodesk.Navisworks.Api.Application.EndProgress();
                        MessageBox.Show(GetResourceString(2040), GetResourceString(1828));
                        if (Directory.Exists(xtempPath))
                        {
                            try
                            {
                                Directory.Delete(xtempPath, true);
                            }
                            catch { }
                        }
                        return false;
                    }
                    // Progress fraction. With 400 items and processed at 100, fraction is 0.25.
                    // Skipped subtrees push processed forward, and fraction is capped at 1 before it
                    // is reported.
                    Double fraction = processed / (Double)itemCount;
                    if (fraction <= 1)
                    {
                        progressBar.Update(fraction);
                    }
                    processed++;
                    // Items without geometry still count toward progress and keep their group, but
                    // produce no part.
                    if (item.HasGeometry == false)
                        continue;
                    if (f_ExportedInstances.ContainsKey(item.InstanceHashCode))
                    {
                        continue;
                    }
                    // The hash is recorded before the size filter. A later occurrence of a small
                    // instance is therefore skipped by the hash check rather than the area check.
                    f_ExportedInstances.Add(item.InstanceHashCode, 1);
                    if (detailFactor != 0 && item.BoundingBox().SurfaceArea < minimumArea)
                    {
                        continue;
                    }

                    // A second cancel check, made just before the costly COM fragment work.
                    if (progressBar.IsCanceled)
                    {
                        Autodesk.Navisworks.Api.Application.EndProgress();
                        MessageBox.Show(GetResourceString(2040), GetResourceString(1828));
                        if (Directory.Exists(xtempPath))
                        {
                            try
                            {
                                Directory.Delete(xtempPath, true);
                            }
                            catch { }
                        }
                        return false;
                    }

                    // Bridges the managed item to its COM path. Each fragment of that path becomes
                    // one VMFace of the part.
                    var path = ComApiBridge.ToInwOaPath(item);
                    VMPart newPart = new VMPart(groupName);

                    foreach (InwOaFragment3 fragment in path.Fragments())
                    {
                        // Elements 1 through 16 of the COM matrix are read in order into the
                        // Matrix3D constructor, filling M11 to M44 row by row.
                        Array matrix = (Array)fragment.GetLocalToWorldMatrix().Matrix;
                        Matrix3D transformation = new Matrix3D(
                            (double)matrix.GetValue(1), (double)matrix.GetValue(2), (double)matrix.GetValue(3), (double)matrix.GetValue(4),
                            (double)matrix.GetValue(5), (double)matrix.GetValue(6), (double)matrix.GetValue(7), (double)matrix.GetValue(8),
                            (double)matrix.GetValue(9), (double)matrix.GetValue(10), (double)matrix.GetValue(11), (double)matrix.GetValue(12),
                            (double)matrix.GetValue(13), (double)matrix.GetValue(14), (double)matrix.GetValue(15), (double)matrix.GetValue(16));

                        Array appearance = (Array)fragment.Appearance;

                        // All four colors share the same alpha, 1 minus element 14 of the
                        // appearance array. An element value of 0.25 gives alpha 0.75.
                        VMColor ambient = new VMColor((float)appearance.GetValue(1), (float)appearance.GetValue(2), (float)appearance.GetValue(3), (1 - (float)appearance.GetValue(14)));
                        VMColor diffuse = new VMColor((float)appearance.GetValue(4), (float)appearance.GetValue(5), (float)appearance.GetValue(6), (1 - (float)appearance.GetValue(14)));
                        VMColor specular = new VMColor((float)appearance.GetValue(7), (float)appearance.GetValue(8), (float)appearance.GetValue(9), (1 - (float)appearance.GetValue(14)));
                        VMColor emmision = new VMColor((float)appearance.GetValue(10), (float)appearance.GetValue(11), (float)appearance.GetValue(12), (1 - (float)appearance.GetValue(14)));

                        VMMaterial partmaterial = new VMMaterial(diffuse, ambient, specular, emmision);
                        // Contains and IndexOf use whatever equality VMMaterial defines. A
                        // fragment whose colors match an earlier one reuses that material's index.
                        if (!L_VMMaterials.Contains(partmaterial))
                        {
                            L_VMMaterials.Add(partmaterial);
                        }

                        VMFace newFace = new VMFace();

                        var generator = new FaceCollector();
                        // FaceCollector receives the fragment's triangles with normals and texture
                        // coordinates requested. Only its collected vertex positions are used
                        // below.
                        fragment.GenerateSimplePrimitives(nwEVertexProperty.eNORMAL | nwEVertexProperty.eTEX_COORD, generator);

                        if (generator.Facedata.vertices.Count != 0)
                        {
                            newFace.vertices.AddRange(generator.Facedata.vertices);
                            // A fragment with no collected vertices keeps an empty face but still
                            // gets a transformation and material, and is still added to the part.
                            newFace = new VMFace(DeduplicateFace(newFace));
                        }

                        newFace.Transformation = transformation;
                        newFace.materialIndex = L_VMMaterials.IndexOf(partmaterial);

                        newPart.faceList.Add(newFace);
                        // The part's material ends up as the material of its last fragment.
                        newPart.partMaterial = partmaterial;
                    }

                    if (newPart.faceList.Count > 0)
                    {
                        L_VMParts.Add(newPart);

                        // Vertices are moved into world space in place, using each face's own
                        // fragment matrix. The data passed to EpicWriter is therefore already
                        // transformed.
                        foreach (VMFace eachFace in newPart.faceList)
                        {
                            for (int i_Vert = 0; i_Vert < eachFace.vertices.Count; i_Vert++)
                            {
                                Point3D eachPoint = eachFace.vertices[i_Vert];

                                Matrix3D vMatrix = eachFace.Transformation;
                                eachPoint = vMatrix.Transform(eachPoint);
                                eachFace.vertices[i_Vert] = eachPoint;
                            }
                        }

                        // Parts are written in batches, one each time fraction passes another
                        // whole percent. When nextFlushPercent is 1, the first flush happens once
                        // fraction reaches 0.01.
                        // The remaining parts are written after the loop.
                        if (fraction * 100 >= nextFlushPercent)
                        {
                            f_EpicWriter.write(xtempPath, L_VMParts, f_UnitScale);
                            L_VMParts.Clear();
                            // A new list is assigned after the clear, so the writer does not see
                            // the same list object the loop keeps filling.
                            L_VMParts = new List<VMPart>();
                            nextFlushPercent++;
                        }
                    }
                }

                // Parts collected since the last percent flush are written here. Otherwise they
                // would never reach the scene.
                if (L_VMParts.Count > 0)
                {
                    f_EpicWriter.write(xtempPath, L_VMParts, f_UnitScale);
                }

                // SaveScene finishes the scene in the temp folder. Its result decides between the
                // copy path and the generic failure message at the end.
                bool isSaved = f_EpicWriter.SaveScene(xtempPath);

                Autodesk.Navisworks.Api.Application.EndProgress();

                if (isSaved)
                {
                    // The saved scene file is expected at the temp folder, named from the scene
                    // name plus a resource extension.
                    string generatedfilepath = Path.Combine(xtempPath, sceneName + GetResourceString(756));
                    if (File.Exists(generatedfilepath))
                    {
                        // The temp folder is deleted whether or not the copy succeeded. Only a
                        // failed copy returns false.
                        bool status = WriteOutputFile(generatedfilepath, r_Filepath);
                        if (status)
                        {
                            if (MessageBox.Show(GetResourceString(768), GetResourceString(944),
                              MessageBoxButtons.YesNo, MessageBoxIcon.Information) == DialogResult.Yes)
                            {
                                System.Diagnostics.Process.Start(GetResourceString(966));
                            }
                        }
                        else
                        {
                            MessageBox.Show(GetResourceString(1056));
                        }

                        if (Directory.Exists(xtempPath))
                        {
                            Directory.Delete(xtempPath, true);
                        }
                        if (!status)
                        {
                            return false;
                        }
                    }
                    else
                    {
                        // SaveScene reported success but no file appeared. The user may open a
                        // resource link, the temp folder is removed, and the export counts as
                        // failed.
                        if (MessageBox.Show(GetResourceString(1162), GetResourceString(1268),
                           MessageBoxButtons.YesNo, MessageBoxIcon.Information) == DialogResult.Yes)
                        {
                            System.Diagnostics.Process.Start(GetResourceString(1316));
                        }

                        if (Directory.Exists(xtempPath))
                        {
                            Directory.Delete(xtempPath, true);
                        }
                        return false;
                    }

                    MessageBox.Show(GetResourceString(2078), GetResourceString(2144));

                    return true;
                }

                MessageBox.Show(GetResourceString(2178));
                return false;
            }
            catch (Exception pEx)
            {
                MessageBox.Show(pEx.Message);
                Autodesk.Navisworks.Api.Application.EndProgress();

                return false;
            }
        }

        /// <summary>
        /// Writes one part as text through two writers opened on fixed resource paths. Part name,
        /// per-face material index and vertices are written first, then triangles. Vertices are
        /// transformed, scaled by f_UnitScale and cast to float.
        /// </summary>
        private void WritePartToObj(VMPart r_Part)
        {
            int vertexOffset = 0;
            CultureInfo culture = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            // Invariant culture with a resource-defined decimal separator, so number text does not
            // follow the user's locale.
            culture.NumberFormat.NumberDecimalSeparator = GetResourceString(1956);
            StreamWriter objWriter = new StreamWriter(GetResourceString(2340));
            StreamWriter secondWriter = new StreamWriter(GetResourceString(2366));

            if (r_Part.faceList.Count > 0)
            {
                try
                {
                    objWriter.Write(GetResourceString(2392) + r_Part.partName);
                    foreach (VMFace face in r_Part.faceList)
                    {
                        objWriter.Write(GetResourceString(2402) + face.materialIndex);
                        if (face.vertices.Count >= 1)
                        {
                            foreach (Point3D vertex in face.vertices)
                            {
                                Point3D point = vertex;
                                Matrix3D transformation = face.Transformation;
                                point = transformation.Transform(point);
                                point.X = (float)(point.X * f_UnitScale);
                                point.Y = (float)(point.Y * f_UnitScale);
                                point.Z = (float)(point.Z * f_UnitScale);

                                int accuracy = ProductSettings.CommonSettings.getSettings.Accuracy;
                                string separator = GetResourceString(1764);

                                // With Y_Z_Flip on, each vertex is written as (x, z, -y). The
                                // point (1, 2, 3) becomes 1, 3, -2.
                                if (ProductSettings.CommonSettings.getSettings.Y_Z_Flip)
                                {
                                    // Accuracy 5 writes full precision. Any other value rounds to
                                    // that many decimal places, so accuracy 2 turns 1.23456 into
                                    // 1.23.
                                    if (accuracy != 5)
                                    {
                                        objWriter.Write(GetResourceString(2440) + Math.Round(point.X, accuracy).ToString(culture) + separator + Math.Round(point.Z, accuracy).ToString(culture) + separator + Math.Round(-point.Y, accuracy).ToString(culture));
                                    }
                                    else
                                    {
                                        objWriter.Write(GetResourceString(2440) + point.X.ToString(culture) + separator + point.Z.ToString(culture) + separator + (-point.Y).ToString(culture));
                                    }
                                }
                                else
                                {
                                    if (accuracy != 5)
                                    {
                                        objWriter.Write(GetResourceString(2440) + Math.Round(point.X, accuracy).ToString(culture) + separator + Math.Round(point.Y, accuracy).ToString(culture) + separator + Math.Round(point.Z, accuracy).ToString(culture));
                                    }
                                    else
                                    {
                                        objWriter.Write(GetResourceString(2440) + point.X.ToString(culture) + separator + point.Y.ToString(culture) + separator + point.Z.ToString(culture));
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(GetResourceString(2450) + ex.Message + GetResourceString(2500), GetResourceString(2592));
                }

                try
                {
                    // Faces without vertices are skipped here just as in the vertex loop, so the
                    // offsets stay in step with the vertices written.
                    foreach (VMFace face in r_Part.faceList)
                    {
                        if (face.vertices.Count < 1)
                        {
                            continue;
                        }

                        string separator = GetResourceString(1764);
                        // Indices are read three at a time as triangles. DeduplicateFace already
                        // made them 1-based.
                        for (int i = 0; i < face.indices.Count; i += 3)
                        {
                            objWriter.Write(string.Format(culture, GetResourceString(2628) + (face.indices[i] + vertexOffset) + separator + (face.indices[i + 1] + vertexOffset) + separator + (face.indices[i + 2] + vertexOffset)));
                        }

                        // Faces share one vertex list in the output. A first face with 4 vertices
                        // shifts the second face's index 1 to 5.
                        vertexOffset += face.vertices.Count;
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(GetResourceString(2638) + ex.Message + GetResourceString(2500), GetResourceString(2592));
                }
            }

            objWriter.Close();
            secondWriter.Close();
        }

        /// <summary>
        /// Exact float comparison, so points that differ by even one float step stay separate
        /// vertices.
        /// </summary>
        private static bool AreEqual(float3 first, float3 second)
        {
            return first.x == second.x && first.y == second.y && first.z == second.z;
        }

        /// <summary>
        /// Merges identical vertices of a face and drops degenerate triangles
        /// </summary>
        public VMFace DeduplicateFace(VMFace r_oldFace)
        {
            // Expects the vertex count to be a multiple of three, with each consecutive triple
            // being one triangle. Coordinates are narrowed to float before comparing, so doubles
            // that round to the same float merge.
            VMFace newFace = new VMFace();

            List<Point3D> vertslist = new List<Point3D>();
            List<tridata> trilist = new List<tridata>();
            List<float3> points = new List<float3>();

            newFace.Transformation = r_oldFace.Transformation;
            newFace.materialIndex = r_oldFace.materialIndex;

            for (int i = 0; i < r_oldFace.vertices.Count; i += 3)
            {
                points.Add(new float3((float)r_oldFace.vertices[i].X, (float)r_oldFace.vertices[i].Y, (float)r_oldFace.vertices[i].Z));
                points.Add(new float3((float)r_oldFace.vertices[i + 1].X, (float)r_oldFace.vertices[i + 1].Y, (float)r_oldFace.vertices[i + 1].Z));
                points.Add(new float3((float)r_oldFace.vertices[i + 2].X, (float)r_oldFace.vertices[i + 2].Y, (float)r_oldFace.vertices[i + 2].Z));

                tridata td = new tridata();

                td.Indices[0] = i;
                td.Indices[1] = i + 1;
                td.Indices[2] = i + 2;
                trilist.Add(td);
            }

            // Maps each distinct point to its new compact index. newindexes holds only the old
            // positions whose index changes.
            Dictionary<float3, int> vertdict = new Dictionary<float3, int>(new Float3Comparer());
            Dictionary<int, int> newindexes = new Dictionary<int, int>();

            int num = 0;
            // For points A, B, A, C: A gets 0 and B gets 1. Position 2 maps to 0, the index of the
            // first A. C gets 2, and because 3 is not 2, position 3 maps to 2. Positions 0 and 1
            // keep their indices and need no entry.
            for (int i = 0; i < points.Count; i++)
            {
                if (vertdict.ContainsKey(points[i]))
                {
                    int existingIndex;

                    vertdict.TryGetValue(points[i], out existingIndex);

                    newindexes.Add(i, existingIndex);

                    continue;
                }

                vertdict.Add(points[i], num);

                if (i != num)
                {
                    newindexes.Add(i, num);
                }

                num++;
            }

            // tridata is updated in place through the loop variable, so tridata must be a
            // reference type for these updates to be kept.
            foreach (tridata td in trilist)
            {
                int newval;
                if (newindexes.TryGetValue(td.Indices[0], out newval))
                {
                    td.Indices[0] = newval;
                }
                if (newindexes.TryGetValue(td.Indices[1], out newval))
                {
                    td.Indices[1] = newval;
                }
                if (newindexes.TryGetValue(td.Indices[2], out newval))
                {
                    td.Indices[2] = newval;
                }
            }

            newFace.vertices = vertslist;

            // The new vertex list is filled by enumerating vertdict. Each vertex's position must
            // match the compact index num assigned to it above.
            foreach (KeyValuePair<float3, int> entry in vertdict)
            {
                newFace.vertices.Add(new Point3D(entry.Key.x, entry.Key.y, entry.Key.z));
            }

            // After merging, a triangle with two equal corner indices has zero area and is
            // dropped. For example, a triangle A, B, A becomes 0, 1, 0 and is removed.
            foreach (tridata td in trilist)
            {
                // skip zero area triangles (degenerate)
                if (td.Indices[0] == td.Indices[1])
                {
                    continue;
                }
                if (td.Indices[1] == td.Indices[2])
                {
                    continue;
                }
                if (td.Indices[2] == td.Indices[0])
                {
                    continue;
                }

                // Indices are stored 1-based by adding 1. WritePartToObj writes them unchanged
                // apart from the face offset.
                newFace.indices.Add(td.Indices[0] + 1);
                newFace.indices.Add(td.Indices[1] + 1);
                newFace.indices.Add(td.Indices[2] + 1);
            }

            return newFace;
        }

        /// <summary>
        /// Replaces each face of the part with its deduplicated copy. Transformation and material
        /// index carry over; only vertices and indices change.
        /// </summary>
        public void DeduplicateFaces(ref VMPart r_Part)
        {
            for (int i = 0; i < r_Part.faceList.Count; i++)
            {
                VMFace newFace = DeduplicateFace(r_Part.faceList[i]);
                r_Part.faceList[i] = newFace;
            }
        }

        /// <summary>
        /// The target first receives a 28-character header, each character picked at random from
        /// one resource string. The source bytes are then appended unchanged. Any I/O failure
        /// returns false without a message.
        /// </summary>
        private bool WriteOutputFile(string r_SourcePath, string r_TargetPath)
        {
            try
            {
                byte[] content = File.ReadAllBytes(r_SourcePath);
                IEnumerable<string> repeated = Enumerable.Repeat(GetResourceString(1380), 28);
                string header = new string(repeated.Select(chars => chars[s_Random.Next(chars.Length)]).ToArray());
                // WriteAllText creates or truncates the target, so an existing file with the
                // chosen name is replaced rather than appended to.
                File.WriteAllText(r_TargetPath, header);
                using (FileStream stream = new FileStream(r_TargetPath, FileMode.Append, FileAccess.Write, FileShare.None))
                {
                    using (BinaryWriter writer = new BinaryWriter(stream))
                    {
                        writer.Write(content);
                    }
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Every message, path fragment and setting value used in this class comes through this
        /// lookup by numeric id.
        /// </summary>
        private static string GetResourceString(int id)
        {
            return (string)StringResources.DBKNqdxcu(id);
        }

        public class Float3Comparer : IEqualityComparer<float3>
        {
            public bool Equals(float3 first, float3 second)
            {
                return ModelExporter.AreEqual(first, second);
            }

            /// <summary>
            /// The sum of the coordinates is truncated to int, so equal points always share a hash.
            /// Many distinct points collide too, for example (0.2, 0.3, 0.4) and (0, 0, 0) both
            /// give 0, which costs lookup speed but not correctness.
            /// </summary>
            public int GetHashCode(float3 value)
            {
                return (int)(value.x + value.y + value.z);
            }
        }
    }
}
