/*
 * Walks the active document's model tree and writes its visible, non-culled items as groups and
 * indexed triangle geometry into a temporary folder, then copies the saved scene into the chosen
 * file behind a random text header. ShowExportDialog runs two checks on objects from
 * CreateLicense, asks for the target file and may set the unit scale, then passes the path to
 * ExportScene. ExportScene opens one writer group per kept item and reads each new instance's
 * fragments into faces through BuildIndexedFace. It streams finished parts to the EpicWriter in
 * batches tied to the progress percentage and hands the result to WritePackage. The scale and the
 * instance cache are fields kept across runs on one instance, and most remaining members are
 * one-line static helpers over API calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Autodesk.Navisworks.Api;
using Autodesk.Navisworks.Api.ComApi;
using Autodesk.Navisworks.Api.Interop.ComApi;
using Navisworks_MobileView;
using VMModelContainer;
using ProductSettings;
using UnitConversion;
using Application = Autodesk.Navisworks.Api.Application;
using Point3D = System.Windows.Media.Media3D.Point3D;
using Matrix3D = System.Windows.Media.Media3D.Matrix3D;

namespace NavisworksExport
{
    /// <summary>
    /// Exports the geometry of the active document for the mobile viewer
    /// </summary>
    internal class SceneExporter
    {
        /// <summary>
        /// Scale factor passed to every EpicWriter.write call. It starts at 1.0 in the constructor
        /// and is replaced only when the unit setting differs from the resource text compared in
        /// ShowExportDialog, so a later run with a matching unit keeps the scale set by an earlier
        /// run on the same instance.
        /// </summary>
        private double objScale;
        /// <summary>
        /// A new writer is created for each ExportScene run over the freshly emptied temporary
        /// folder; it receives the group calls, the part batches and the final SaveScene.
        /// </summary>
        private NSEpicWriter.EpicWriter epicWriter;
        /// <summary>
        /// Keys are InstanceHashCode values already seen, widened from int; the stored value is
        /// always 1 and only presence matters. Created in the constructor and only added to in
        /// ExportScene, so it spans every export run on the same instance.
        /// </summary>
        private Dictionary<long, int> instanceCache;
        /// <summary>
        /// One generator for the whole type, created in the static constructor and used by
        /// WritePackage to pick header characters.
        /// </summary>
        private static Random random;

        /// <summary>
        /// Returns false without exporting when either check fails, when the active document has no
        /// file name, or when the save dialog is not confirmed; otherwise returns whatever
        /// ExportScene returns.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool ShowExportDialog()
        {
            SaveFileDialog dialog;
            UnitScaleConverter scaleConverter;
            // Each check gets its own fresh object from CreateLicense; both must pass, and a
            // failure in either shows the same message pair.
            if (!CheckProductLicense(CreateLicense()))
            {
                ShowMessage(GetText(268), GetText(384));
                return false;
            }
            if (!CheckLicenseState(CreateLicense()))
            {
                ShowMessage(GetText(268), GetText(384));
                return false;
            }
            // The dialog is set up before the file name test below, so a document without a file
            // name returns false without the dialog ever being shown.
            dialog = new SaveFileDialog();
            SetDialogFilter(dialog, GetText(414));
            SetFilterIndex(dialog, 1);
            SetRestoreDirectory(dialog, true);
            // The proposed output name is derived from the document's file name, so an empty name
            // stops the export here with an alert.
            if (IsEmptyText(GetDocumentFileName(GetActiveDocument())))
            {
                ShowAlert(GetText(1846));
                return false;
            }
            // Proposes the document's name without folder and extension: a document file named
            // tower.nwd proposes tower.
            SetDialogFileName(dialog, GetBaseFileName(GetFileNameOnly(GetDocumentFileName(GetActiveDocument()))));
            // Cancel or closing the dialog returns false with nothing written to disk.
            if (ShowDialogResult(dialog) != DialogResult.OK)
                return false;
            // The unit text is compared ordinally and case-sensitively with a resource text; only
            // when they differ is the scale recomputed, otherwise objScale keeps its current
            // value.
            if (IsDifferentText(GetUnit(GetCommonSettings()), GetText(1928)))
            {
                scaleConverter = new UnitScaleConverter();
                // The converter's result replaces objScale for this export and for later ones on
                // the same instance.
                objScale = GetScale(scaleConverter);
            }
            return ExportScene((string)GetDialogFileName(dialog));
        }

        /// <summary>
        /// Walks the chosen items and writes groups and geometry into a temp folder, then packages
        /// the saved scene into fileName. Returns false on cancel, on a failed save, when no package
        /// is written, or on any exception, whose message is shown as an alert.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ExportScene(string fileName)
        {
            string exportName;
            string tempFolder;
            bool result;
            Progress progress;
            Point3D vertexPoint;
            Matrix3D tmpMatrix;
            // The export name names the temporary folder and, with a suffix appended, the scene
            // file that is looked for there after SaveScene.
            exportName = (string)GetText(634);
            tempFolder = Path.Combine(Path.GetTempPath(), exportName);
            // Any leftover folder from an earlier run is removed with its contents, so the writer
            // starts from an empty folder and an old scene file cannot be picked up for packaging.
            if (Directory.Exists(tempFolder))
            {
                Directory.Delete(tempFolder, true);
            }
            // Every exit below ends this progress: both cancel branches, the end of the walk, and
            // the catch block.
            progress = (Progress)BeginProgress(GetText(1508), GetText(1962));
            try
            {
                Document activeDocument = (Document)GetActiveDocument();
                List<VMPart> partList = new List<VMPart>();
                List<VMMaterial> materialList = new List<VMMaterial>();
                // The clip box is read from a copy of the active view's viewpoint, so the live
                // view is not changed; it is consulted only when the section box setting is on.
                BoundingBox3D curBoundingBox = (BoundingBox3D)GetClipBox(GetClipPlanes(CreateViewpointCopy(GetActiveView(activeDocument))));
                BoundingBox3D modelBox = activeDocument.GetBoundingBox(false);
                // Detailing is an int divided by a float, so the ratio is fractional: Detailing 2
                // gives 0.01, and with a model box surface area of 5000 minimumArea is 50.
                // Detailing 0 makes detailFactor 0, which turns the size cull below off.
                double detailFactor = GetDetailing(GetCommonSettings()) / 200f;
                double minimumArea = modelBox.SurfaceArea * detailFactor;
                // num counts visited items from 1, including skipped descendants, and drives the
                // progress fraction; percentDone is the next whole percent at which pending parts
                // are flushed to the writer.
                long num = 1;
                uint percentDone = 1;
                ModelItemEnumerableCollection modelItems;
                // The selection is used only when it is non-empty and its first item is visible; a
                // selection whose first item is hidden falls back to the whole model.
                if ((activeDocument.CurrentSelection.SelectedItems.Count > 0) && !(activeDocument.CurrentSelection.SelectedItems[0].IsHidden))
                {
                    modelItems = activeDocument.CurrentSelection.SelectedItems.DescendantsAndSelf;
                }
                else
                {
                    // The whole-model walk covers each model's root item and all of its
                    // descendants.
                    modelItems = activeDocument.Models.RootItemDescendantsAndSelf;
                }
                // The enumerator is advanced by hand instead of with foreach, so a whole subtree
                // can be skipped by calling MoveNext once per descendant.
                IEnumerator modelEnum = modelItems.GetEnumerator();
                // Count() enumerates the collection once just to size the loop; the loop then
                // enumerates it again through modelEnum.
                long totalCount = modelItems.Count();
                ModelItem item = null;
                int childCount = 0;
                epicWriter = new NSEpicWriter.EpicWriter(tempFolder);
                // At the top of each pass i equals the number of items already taken from
                // modelEnum, and every skip adds to i exactly as many extra MoveNext calls as it
                // makes, so the loop ends when all totalCount items are used.
                for (int i = 0; i < totalCount; i++)
                {
                    modelEnum.MoveNext();
                    item = (ModelItem)modelEnum.Current;
                    // A hidden item is dropped with its whole subtree, which relies on the
                    // enumeration listing an item's descendants directly after it. A hidden item
                    // with 4 descendants advances the enumerator 4 more times and adds 4 to both i
                    // and num, and no group is written for any of them.
                    if (item.IsHidden)
                    {
                        childCount = item.Descendants.Count();
                        i += childCount;
                        for (int k = 0; k < childCount; k++)
                        {
                            modelEnum.MoveNext();
                        }
                        num = num + childCount;
                        continue;
                    }
                    //Sectionplane Culll
                    if (IsSectionBoxEnabled(GetCommonSettings()))
                    {
                        // A clip box whose Max is 0,0,0 is treated as no box, so nothing is culled
                        // against it even with the section box setting on.
                        if (curBoundingBox.Max.X != 0 ||
                            curBoundingBox.Max.Y != 0 ||
                            curBoundingBox.Max.Z != 0)
                        {
                            // An item whose bounding box misses the clip box is skipped together
                            // with its subtree, exactly as a hidden item is.
                            if (!curBoundingBox.Intersects(item.BoundingBox()))
                            {
                                childCount = item.Descendants.Count();
                                i += childCount;
                                for (int k = 0; k < childCount; k++)
                                {
                                    modelEnum.MoveNext();
                                }
                                num = num + childCount;
                                continue;
                            }
                        }
                    }

                    // Name fallback order: the display name, then the first child's display name
                    // for an insert, then the class display name, then the class name.
                    string name = "";
                    if (!string.IsNullOrEmpty(item.DisplayName))
                    {
                        name = item.DisplayName;
                    }
                    else if (item.IsInsert && item.Children.First != null)
                    {
                        name = item.Children.First.DisplayName;
                    }
                    else if (string.IsNullOrEmpty(item.DisplayName))
                    {
                        // The class display name is preferred; the class name is used only when
                        // that is empty.
                        name = string.IsNullOrEmpty(item.ClassDisplayName) ? item.ClassName : item.ClassDisplayName;
                    }
                    // Spaces become underscores, so Level 1 Wall becomes Level_1_Wall; other
                    // characters are kept as they are.
                    name = name.Replace(' ', '_');
                    // A name that is still empty gets a fixed resource text, so the writer never
                    // receives an empty group name.
                    if (string.IsNullOrEmpty(name))
                    {
                        name = (string)GetText(2028);
                    }

                    // A group is opened for every item that passes the hidden and clip tests,
                    // whether or not it has geometry, is below the size limit or repeats an
                    // instance, and before the cancel check; the level passed is the item's
                    // ancestor count.
                    epicWriter.begingroup(name, item.Ancestors.Count(), item.HasGeometry);
                    // Cancel is checked once per item here and again just before geometry is read.
                    // On cancel the progress ends before the message, and a failure to delete the
                    // temporary folder is ignored so the method still returns false.
                    if (progress.IsCanceled)
                    {
                        Autodesk.Navisworks.Api.Application.EndProgress();
                        ShowMessage(GetText(2040), GetText(1828));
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
                        result = false;
                        return result;
                    }

                    // Fraction of totalCount reached: with totalCount 400, an item at num 6 gives
                    // 0.015. Values above 1 are not passed to Update.
                    double val = (double)num / (double)totalCount;
                    if (val <= 1)
                        progress.Update(val);

                    // num is incremented after the progress update, so the fraction shown for an
                    // item does not yet count the item itself.
                    num++;

                    // Geometry is read only for the first item seen with a given InstanceHashCode;
                    // later items with the same code keep their group but add no part.
                    if (item.HasGeometry)
                    {
                        if (!instanceCache.ContainsKey(item.InstanceHashCode))
                        {
                            // The code is recorded before the size test, so an instance that is
                            // too small still blocks later items with the same code.
                            instanceCache.Add(item.InstanceHashCode, 1);
                            // Size cull: the item's bounding box surface area is compared with
                            // minimumArea; with minimumArea 50, an item whose box area is 30 adds
                            // no part.
                            if (detailFactor != 0 && item.BoundingBox().SurfaceArea < minimumArea)
                            {
                                // the current object is not important enough to be streamed
                            }
                            else
                            {
                                //pick up the vertices
                                if (progress.IsCanceled)
                                {
                                    // Same cancel handling as above, repeated just before the
                                    // fragment geometry is read.
                                    Autodesk.Navisworks.Api.Application.EndProgress();
                                    ShowMessage(GetText(2040), GetText(1828));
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
                                    result = false;
                                    return result;
                                }
                                // Geometry is read through the item's COM path; each fragment of
                                // the path adds exactly one face to currentPart.
                                InwOaPath oPath = (InwOaPath)ToComPath(item);
                                VMPart currentPart = new VMPart(name);
                                foreach (InwOaFragment3 fragment in oPath.Fragments())
                                {
                                    GetComState();

                                    //Order of matrix elements in C#
                                    //| m11 m12 m13 m14 |
                                    //| m21 m22 m23 m24 |
                                    //| m31 m32 m33 m34 |
                                    //| m41 m42 m43 m44 |
                                    Array cmatrix = (Array)fragment.GetLocalToWorldMatrix().Matrix;
                                    // The sixteen matrix values are read at indices 1 to 16 of the
                                    // array and fill the Matrix3D row by row in the order shown
                                    // above; Matrix3D keeps the translation in m41 to m43.
                                    Matrix3D mat = new Matrix3D(
                                        (double)GetArrayValue(cmatrix, 1), (double)GetArrayValue(cmatrix, 2), (double)GetArrayValue(cmatrix, 3), (double)GetArrayValue(cmatrix, 4),
                                        (double)GetArrayValue(cmatrix, 5), (double)GetArrayValue(cmatrix, 6), (double)GetArrayValue(cmatrix, 7), (double)GetArrayValue(cmatrix, 8),
                                        (double)GetArrayValue(cmatrix, 9), (double)GetArrayValue(cmatrix, 10), (double)GetArrayValue(cmatrix, 11), (double)GetArrayValue(cmatrix, 12),
                                        (double)GetArrayValue(cmatrix, 13), (double)GetArrayValue(cmatrix, 14), (double)GetArrayValue(cmatrix, 15), (double)GetArrayValue(cmatrix, 16)
                                        );
                                    //Pick up the appearance
                                    Array appearance = (Array)fragment.Appearance;
                                    // Appearance values are read in groups of three: 1 to 3
                                    // ambient, 4 to 6 diffuse, 7 to 9 specular, 10 to 12 emissive.
                                    // Every colour's alpha is one minus the value at index 14, so
                                    // 0.25 there gives alpha 0.75 on all four.
                                    VMColor ambientColor = new VMColor((float)GetArrayValue(appearance, 1), (float)GetArrayValue(appearance, 2), (float)GetArrayValue(appearance, 3), (1 - (float)GetArrayValue(appearance, 14)));
                                    VMColor diffuse = new VMColor((float)GetArrayValue(appearance, 4), (float)GetArrayValue(appearance, 5), (float)GetArrayValue(appearance, 6), (1 - (float)GetArrayValue(appearance, 14)));
                                    VMColor specular = new VMColor((float)GetArrayValue(appearance, 7), (float)GetArrayValue(appearance, 8), (float)GetArrayValue(appearance, 9), (1 - (float)GetArrayValue(appearance, 14)));
                                    VMColor emmisive = new VMColor((float)GetArrayValue(appearance, 10), (float)GetArrayValue(appearance, 11), (float)GetArrayValue(appearance, 12), (1 - (float)GetArrayValue(appearance, 14)));

                                    //Create material element with transparacy from appearance
                                    VMMaterial material = new VMMaterial(diffuse, ambientColor, specular, emmisive);
                                    // reuse an existing material instead of creating a new one
                                    if (!materialList.Contains(material))
                                    {
                                        // materialIndex is later taken with IndexOf, which uses
                                        // the same equality as Contains, so each face points at
                                        // the first stored material equal to its own and the list
                                        // never holds two equal materials.
                                        materialList.Add(material);
                                    }
                                    //Create new face for output
                                    VMFace currentFace = new VMFace();
                                    // The collector receives the fragment's primitives with
                                    // normals and texture coordinates requested; its face data is
                                    // read twice below.
                                    PrimitiveFaceCollector pdata = new PrimitiveFaceCollector();
                                    fragment.GenerateSimplePrimitives(nwEVertexProperty.eNORMAL | nwEVertexProperty.eTEX_COORD, pdata);
                                    // Vertices arrive as a flat triangle list, three per triangle,
                                    // and are rebuilt into shared vertices with one-based indices.
                                    // A fragment with no vertices still adds an empty face
                                    // carrying its matrix and material index.
                                    if (((VMFace)GetFaceData(pdata)).vertices.Count != 0)
                                    {
                                        //Process vertices
                                        currentFace.vertices.AddRange(((VMFace)GetFaceData(pdata)).vertices);
                                        // BuildIndexedFace copies the transformation of
                                        // currentFace, which is still the default here; the
                                        // fragment matrix is set on the rebuilt face on the next
                                        // step.
                                        currentFace = new VMFace(BuildIndexedFace(currentFace));
                                    }
                                    //Set matrix
                                    SetTransformation(currentFace, mat);
                                    // IndexOf cannot return -1 here, because this material or an
                                    // equal one was added to the list above.
                                    currentFace.materialIndex = materialList.IndexOf(material);
                                    //Add new face to the list of faces belonging to the current part
                                    currentPart.faceList.Add(currentFace);
                                    // Each fragment overwrites partMaterial, so a part ends up
                                    // with the material of its last fragment.
                                    currentPart.partMaterial = material;
                                }
                                //Process part
                                if (currentPart.faceList.Count > 0)
                                {
                                    // A part is kept when it has at least one face, which holds
                                    // whenever the item yielded any fragment, even one without
                                    // vertices.
                                    partList.Add(currentPart);
                                    //Transform vertices to world coordinates
                                    foreach (VMFace faceItem in currentPart.faceList)
                                    {
                                        for (int j = 0; j < faceItem.vertices.Count; j++)
                                        {
                                            // Vertices are moved to world space in place with
                                            // their face's own matrix: with a translation of 10
                                            // along X in m41, vertex (1,2,3) becomes (11,2,3). The
                                            // matrix stays set on the face afterwards.
                                            vertexPoint = faceItem.vertices[j];
                                            tmpMatrix = GetTransformation(faceItem);
                                            vertexPoint = tmpMatrix.Transform(vertexPoint);
                                            // The transformed point overwrites the original, so
                                            // the face no longer holds local coordinates.
                                            faceItem.vertices[j] = vertexPoint;
                                        }
                                    }

                                    // stream partwise to reduce memory pressure
                                    if (val * 100 >= percentDone)
                                    {
                                        // Every flush passes the same objScale, and the parts
                                        // handed over are already in world coordinates.
                                        epicWriter.write(tempFolder, partList, objScale);
                                        partList.Clear();
                                        partList = new List<VMPart>();
                                        percentDone++;
                                    }
                                }
                            }
                        }
                    }
                }
                //residual parts if any
                if (partList.Count > 0)
                    epicWriter.write(tempFolder, partList, objScale);

                // Parts left after the last flush are written just above; SaveScene then completes
                // the scene in the temporary folder, and its result decides whether packaging is
                // attempted.
                result = epicWriter.SaveScene(tempFolder);

                // Progress ends before any of the result dialogs below are shown.
                Autodesk.Navisworks.Api.Application.EndProgress();
                if (result)
                {
                    // The package source is the writer's output, named after the export name plus
                    // a resource suffix. If that file is missing, the user gets a yes/no prompt
                    // instead of a package, and the run returns false.
                    string scenePath = Path.Combine(tempFolder, (string)ConcatText(exportName, GetText(756)));
                    if (File.Exists(scenePath))
                    {
                        // A failed package write shows an alert and returns false, without the
                        // final message.
                        bool packaged = WritePackage(scenePath, fileName);
                        if (packaged)
                        {
                            // Answering Yes starts a resource path with Process.Start; No simply
                            // continues to the cleanup.
                            if (MessageBox.Show((string)GetText(768), (string)GetText(944), MessageBoxButtons.YesNo, MessageBoxIcon.Information) == DialogResult.Yes)
                            {
                                System.Diagnostics.Process.Start((string)GetText(966));
                            }
                        }
                        else
                        {
                            ShowAlert(GetText(1056));
                        }
                        // The temporary folder is removed whether or not packaging worked; an
                        // exception here is caught below and the method returns false.
                        if (Directory.Exists(tempFolder))
                            Directory.Delete(tempFolder, true);
                        if (!packaged)
                            return false;
                    }
                    else
                    {
                        if (MessageBox.Show((string)GetText(1162), (string)GetText(1268), MessageBoxButtons.YesNo, MessageBoxIcon.Information) == DialogResult.Yes)
                        {
                            System.Diagnostics.Process.Start((string)GetText(1316));
                        }
                        if (Directory.Exists(tempFolder))
                            Directory.Delete(tempFolder, true);
                        return false;
                    }
                    // Reached only after a successful package, so this message and the true result
                    // always go together.
                    MessageBox.Show((string)GetText(2078), (string)GetText(2144));
                    result = true;
                }
                else
                {
                    // A failed SaveScene shows an alert and returns false; the temporary folder
                    // stays until the next run removes it at the start.
                    ShowAlert(GetText(2178));
                    result = false;
                }
            }
            catch (Exception e)
            {
                // Any exception from the walk, the writer or the packaging is shown by its message
                // and ends the progress; the temporary folder is left for the next run to remove.
                ShowAlert(e.Message);
                Application.EndProgress();
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Exact comparison of the three components as floats after unboxing, with no tolerance, so
        /// 1.0f and 1.0000001f count as different vertices.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool Float3Equal(object first, object second)
        {
            if (((float3)first).x != ((float3)second).x) return false;
            if (((float3)first).y != ((float3)second).y) return false;
            if (((float3)first).z != ((float3)second).z) return false;
            return true;
        }

        /// <summary>
        /// Rebuilds a face with de-duplicated vertices and a one-based index list
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public VMFace BuildIndexedFace(VMFace face)
        {
            // An empty face yields an empty face with the same matrix and material index. The
            // vertex count must be a multiple of three, because each pass of the first loop reads
            // three vertices at once.
            VMFace tFace = new VMFace();
            List<Point3D> uniqueVertices = new List<Point3D>();
            List<tridata> tridataLst = new List<tridata>();
            List<float3> f3list = new List<float3>();

            SetTransformation(tFace, GetTransformation(face));
            tFace.materialIndex = face.materialIndex;

            for (int vertIdx = 0; vertIdx < face.vertices.Count; vertIdx += 3)
            {
                // Coordinates are narrowed from double to float, so two doubles that round to the
                // same float merge into one vertex.
                f3list.Add(new float3((float)face.vertices[vertIdx].X, (float)face.vertices[vertIdx].Y, (float)face.vertices[vertIdx].Z));
                f3list.Add(new float3((float)face.vertices[vertIdx + 1].X, (float)face.vertices[vertIdx + 1].Y, (float)face.vertices[vertIdx + 1].Z));
                f3list.Add(new float3((float)face.vertices[vertIdx + 2].X, (float)face.vertices[vertIdx + 2].Y, (float)face.vertices[vertIdx + 2].Z));
                // Each triangle record starts with its corners' positions in the flat list, so the
                // second triangle gets 3, 4 and 5.
                tridata newData = new tridata();
                newData.Indices[0] = vertIdx;
                newData.Indices[1] = vertIdx + 1;
                newData.Indices[2] = vertIdx + 2;
                tridataLst.Add(newData);
            }

            //process vertex list
            Dictionary<float3, int> vList = new Dictionary<float3, int>(new Float3EqualityComparer());
            // vList maps each distinct triple to its new index; indexedList maps a flat position
            // to a new index only where the two differ. For A B C A C D, A, B, C and D get 0, 1, 2
            // and 3, and indexedList holds 3 to 0, 4 to 2 and 5 to 3.
            Dictionary<int, int> indexedList = new Dictionary<int, int>();
            int index = 0;
            for (int k = 0; k < f3list.Count; k++)
            {
                if (!vList.ContainsKey(f3list[k]))
                {
                    vList.Add(f3list[k], index);
                    // A new triple's index equals its position only until the first duplicate;
                    // after that every later position gets an entry in indexedList.
                    if (k != index)
                    {
                        indexedList.Add(k, index);
                    }
                    index++;
                }
                else
                {
                    // A duplicate takes the index of its first occurrence.
                    int idx;
                    vList.TryGetValue(f3list[k], out idx);
                    indexedList.Add(k, idx);
                }
            }

            // remap indexed list vertex to unique index
            foreach (tridata d in tridataLst)
            {
                // Corners without an entry already hold the right index, since their position
                // equals their new index; in the example the second triangle 3, 4, 5 becomes 0, 2,
                // 3.
                if (indexedList.ContainsKey(d.Indices[0]))
                {
                    indexedList.TryGetValue(d.Indices[0], out int search);
                    d.Indices[0] = search;
                }
                if (indexedList.ContainsKey(d.Indices[1]))
                {
                    indexedList.TryGetValue(d.Indices[1], out int search);
                    d.Indices[1] = search;
                }
                if (indexedList.ContainsKey(d.Indices[2]))
                {
                    indexedList.TryGetValue(d.Indices[2], out int search);
                    d.Indices[2] = search;
                }
            }

            //fill new vertex list with the unique vertices
            tFace.vertices = uniqueVertices;
            // Each vertex's position in the new list must equal the index stored for it in vList,
            // so this relies on the dictionary yielding entries in the order they were added;
            // nothing is removed from it.
            foreach (KeyValuePair<float3, int> entry in vList)
            {
                // Vertices are stored back as doubles but keep their float-rounded values.
                tFace.vertices.Add(new Point3D((double)entry.Key.x, (double)entry.Key.y, (double)entry.Key.z));
            }

            //skip degenerated triangles
            foreach (tridata d in tridataLst)
            {
                // After merging, a triangle with two corners on the same vertex adds no indices:
                // corners A, B, A give 0, 1, 0 and are dropped, while their vertices stay in the
                // list.
                if (d.Indices[0] == d.Indices[1] ||
                d.Indices[1] == d.Indices[2] ||
                d.Indices[2] == d.Indices[0])
                    continue;
                // Indices are written one-based, so triangle 0, 2, 3 becomes 1, 3, 4.
                tFace.indices.Add(d.Indices[0] + 1);
                tFace.indices.Add(d.Indices[1] + 1);
                tFace.indices.Add(d.Indices[2] + 1);
            }

            return tFace;
        }
        /// <summary>
        /// Rebuilds every face of the part with de-duplicated, indexed vertices
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OptimizeFaces(ref VMPart part)
        {
            //Iterate face list
            for (int i = 0; i < part.faceList.Count; i++)
            {
                // Each face is replaced in place by its rebuilt copy; faces without vertices come
                // back empty with their matrix and material index kept.
                VMFace face = BuildIndexedFace(part.faceList[i]);
                part.faceList[i] = face;
            }
        }
        /// <summary>
        /// Writes a random header followed by the content of the source file to the target file
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool WritePackage(string sourcePath, string targetPath)
        {
            try
            {
                // The whole source file is read into memory before the target is touched, so a
                // missing or unreadable source fails before anything is written.
                byte[] bytes = File.ReadAllBytes(sourcePath);
                // The header is 28 characters, each drawn at random from a resource text with the
                // shared generator.
                string key = new string(Enumerable.Repeat((string)GetText(1380), 28).Select(chars => chars[random.Next(chars.Length)]).ToArray());
                // WriteAllText creates or overwrites the target with the header alone, as UTF-8
                // without a byte order mark; the append below adds the scene bytes right after it.
                File.WriteAllText(targetPath, key);

                // FileMode.Append starts writing at the end of the header, and FileShare.None
                // keeps other openers out while the bytes are written.
                using (var stream = new FileStream(targetPath, FileMode.Append, FileAccess.Write, FileShare.None))
                {
                    using (var writer = new BinaryWriter(stream))
                    {
                        writer.Write(bytes);
                    }
                }
            }
            catch
            {
                // Any exception from reading, writing the header or appending is reported only as
                // false, with no message.
                return false;
            }
            return true;
        }
        /// <summary>
        /// Construct method
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public SceneExporter()
        {
            // 1.0 is the scale kept when ShowExportDialog finds the unit unchanged.
            objScale = 1.0;
            instanceCache = new Dictionary<long, int>();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        static SceneExporter()
        {
            // Created once for the type, so consecutive WritePackage calls continue one sequence
            // rather than each seeding a new generator.
            random = new Random();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object CreateLicense()
        {
            // Returns a new object on each call; ShowExportDialog calls it once for each of its
            // two checks.
            return VWChecker.VWLicense.License();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool CheckProductLicense(object license)
        {
            return ((VWChecker.VWLicense)license).checkProductLicense();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetText(int id)
        {
            // Dialog texts, captions, the file filter and the export name used in this class come
            // from here by numeric id.
            return ResourceStrings.ResourceProvider.dBDc6DqXI(id);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static DialogResult ShowMessage(object text, object caption)
        {
            return MessageBox.Show((string)text, (string)caption);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool CheckLicenseState(object license)
        {
            // Run only after CheckProductLicense passes; a false result stops ShowExportDialog
            // with the same message.
            return ((VWChecker.VWLicense)license).clo();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetDialogFilter(object dialog, object filter)
        {
            ((FileDialog)dialog).Filter = (string)filter;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetFilterIndex(object dialog, int filterIndex)
        {
            ((FileDialog)dialog).FilterIndex = filterIndex;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetRestoreDirectory(object dialog, bool restore)
        {
            ((FileDialog)dialog).RestoreDirectory = restore;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetActiveDocument()
        {
            return Autodesk.Navisworks.Api.Application.ActiveDocument;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetDocumentFileName(object document)
        {
            return ((Document)document).FileName;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsEmptyText(object text)
        {
            return string.IsNullOrEmpty((string)text);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static DialogResult ShowAlert(object text)
        {
            return MessageBox.Show((string)text);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetFileNameOnly(object path)
        {
            return Path.GetFileName((string)path);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetBaseFileName(object path)
        {
            // Removes only the last extension: tower.v2.nwd gives tower.v2.
            return Path.GetFileNameWithoutExtension((string)path);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetDialogFileName(object dialog, object fileName)
        {
            ((FileDialog)dialog).FileName = (string)fileName;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static DialogResult ShowDialogResult(object dialog)
        {
            // Blocks until the dialog closes; only DialogResult.OK lets the export go on.
            return ((CommonDialog)dialog).ShowDialog();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetCommonSettings()
        {
            // ExportScene calls this on every item for the section box test, so that setting is
            // read once per item.
            return CommonSettings.getSettings;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetUnit(object settings)
        {
            return ((CommonSettings)settings).Unit;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsDifferentText(object first, object second)
        {
            // Ordinal, case-sensitive comparison: mm and MM count as different.
            return (string)first != (string)second;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static double GetScale(object converter)
        {
            return ((UnitScaleConverter)converter).ResolveSettingsUnitScale();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetDialogFileName(object dialog)
        {
            return ((FileDialog)dialog).FileName;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetTempFolder()
        {
            return Path.GetTempPath();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object CombinePath(object first, object second)
        {
            return Path.Combine((string)first, (string)second);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool DirectoryExists(object path)
        {
            return Directory.Exists((string)path);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void DeleteDirectory(object path, bool recursive)
        {
            // With recursive true the folder goes with all of its contents; with false it must
            // already be empty.
            Directory.Delete((string)path, recursive);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetInvariantCulture()
        {
            return System.Globalization.CultureInfo.InvariantCulture;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object CloneCulture(object culture)
        {
            // The invariant culture is read-only, while its clone is writable, so number format
            // changes need the clone.
            return ((System.Globalization.CultureInfo)culture).Clone();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetNumberFormat(object culture)
        {
            return ((System.Globalization.CultureInfo)culture).NumberFormat;
        }
        /// <summary>
        /// Setting the separator on a read-only format throws InvalidOperationException, so it
        /// needs the format of a cloned culture such as one from CloneCulture.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetDecimalSeparator(object numberFormat, object separator)
        {
            ((System.Globalization.NumberFormatInfo)numberFormat).NumberDecimalSeparator = (string)separator;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object BeginProgress(object title, object message)
        {
            return Autodesk.Navisworks.Api.Application.BeginProgress((string)title, (string)message);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetActiveView(object document)
        {
            return ((Document)document).ActiveView;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object CreateViewpointCopy(object view)
        {
            return ((Autodesk.Navisworks.Api.View)view).CreateViewpointCopy();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetClipPlanes(object viewpoint)
        {
            return ((Viewpoint)viewpoint).InternalClipPlanes;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetClipBox(object clipPlanes)
        {
            // Returns the box of the clip planes; ExportScene reads an all-zero Max as no box.
            return ((Autodesk.Navisworks.Api.Interop.LcOaClipPlaneSet)clipPlanes).GetBox();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetDocumentBoundingBox(object document, bool ignoreHidden)
        {
            return ((Document)document).GetBoundingBox(ignoreHidden);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetDetailing(object settings)
        {
            // ExportScene divides this by 200, so each step is half a percent of the model box
            // surface area: Detailing 10 culls items whose box area is below 5 percent.
            return ((CommonSettings)settings).Detailing;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static double GetSurfaceArea(object box)
        {
            return ((BoundingBox3D)box).SurfaceArea;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetCurrentSelection(object document)
        {
            return ((Document)document).CurrentSelection;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetSelectedItems(object selection)
        {
            return ((Autodesk.Navisworks.Api.DocumentParts.DocumentCurrentSelection)selection).SelectedItems;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetItemCount(object items)
        {
            return ((ModelItemCollection)items).Count;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetItemAt(object items, int index)
        {
            return ((ModelItemCollection)items)[index];
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsHidden(object item)
        {
            return ((ModelItem)item).IsHidden;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetDescendantsAndSelf(object items)
        {
            return ((ModelItemCollection)items).DescendantsAndSelf;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetModels(object document)
        {
            return ((Document)document).Models;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetRootItemDescendants(object models)
        {
            return ((Autodesk.Navisworks.Api.DocumentParts.DocumentModels)models).RootItemDescendantsAndSelf;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool AdvanceEnumerator(object enumerator)
        {
            return ((IEnumerator)enumerator).MoveNext();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetDescendants(object item)
        {
            return ((ModelItem)item).Descendants;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsSectionBoxEnabled(object settings)
        {
            return ((CommonSettings)settings).SectionBox;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetMax(object box)
        {
            return ((BoundingBox3D)box).Max;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static double GetX(object point)
        {
            return ((Autodesk.Navisworks.Api.Point3D)point).X;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static double GetY(object point)
        {
            return ((Autodesk.Navisworks.Api.Point3D)point).Y;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static double GetZ(object point)
        {
            return ((Autodesk.Navisworks.Api.Point3D)point).Z;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetItemBoundingBox(object item)
        {
            return ((ModelItem)item).BoundingBox();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool BoxesIntersect(object first, object second)
        {
            return ((BoundingBox3D)first).Intersects((BoundingBox3D)second);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetDisplayName(object item)
        {
            return ((ModelItem)item).DisplayName;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsInsertItem(object item)
        {
            return ((ModelItem)item).IsInsert;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetChildren(object item)
        {
            return ((ModelItem)item).Children;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetFirst(object items)
        {
            return ((ModelItemEnumerableCollection)items).First;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool HandlesDiffer(object first, object second)
        {
            return (NativeHandle)first != (NativeHandle)second;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetClassDisplayName(object item)
        {
            return ((ModelItem)item).ClassDisplayName;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetClassName(object item)
        {
            return ((ModelItem)item).ClassName;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object ReplaceChar(object text, char oldChar, char newChar)
        {
            return ((string)text).Replace(oldChar, newChar);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetAncestors(object item)
        {
            return ((ModelItem)item).Ancestors;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool HasGeometry(object item)
        {
            return ((ModelItem)item).HasGeometry;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void BeginGroup(object writer, object name, int level, bool hasGeometry)
        {
            ((NSEpicWriter.EpicWriter)writer).begingroup((string)name, level, hasGeometry);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsCanceled(object progress)
        {
            return ((Progress)progress).IsCanceled;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void EndProgress()
        {
            Autodesk.Navisworks.Api.Application.EndProgress();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void DeleteEmptyDirectory(object path)
        {
            // Non-recursive, so it throws if the folder still holds any entry.
            Directory.Delete((string)path);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool UpdateProgress(object progress, double fraction)
        {
            return ((Progress)progress).Update(fraction);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetInstanceHashCode(object item)
        {
            // The int widens to long as an instanceCache key; items with equal codes are treated
            // as repeats.
            return ((ModelItem)item).InstanceHashCode;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object ToComPath(object item)
        {
            // Bridges a model item to the COM path whose fragments supply the geometry read in
            // ExportScene.
            return ComApiBridge.ToInwOaPath((ModelItem)item);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetCurrent(object enumerator)
        {
            return ((IEnumerator)enumerator).Current;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetComState()
        {
            return ComApiBridge.State;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetArrayValue(object array, int index)
        {
            // Array.GetValue uses the array's real bounds, so index 1 is the first element of a
            // one-based array and the second of a zero-based one.
            return ((Array)array).GetValue(index);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetFaceData(object collector)
        {
            return ((PrimitiveFaceCollector)collector).Facedata;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetVertexCount(object vertices)
        {
            return ((List<Point3D>)vertices).Count;
        }
        /// <summary>
        /// The cast to VMPartBase lets both parts and faces be passed, as long as they derive from
        /// it; ExportScene and BuildIndexedFace pass faces.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetTransformation(object part, Matrix3D transformation)
        {
            ((VMPartBase)part).Transformation = transformation;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void DisposeObject(object disposable)
        {
            ((IDisposable)disposable).Dispose();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetFaceCount(object faces)
        {
            return ((List<VMFace>)faces).Count;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static Matrix3D GetTransformation(object part)
        {
            return ((VMPartBase)part).Transformation;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ClearParts(object parts)
        {
            ((List<VMPart>)parts).Clear();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetPartCount(object parts)
        {
            return ((List<VMPart>)parts).Count;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool SaveScene(object writer, object path)
        {
            return ((NSEpicWriter.EpicWriter)writer).SaveScene((string)path);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object ConcatText(object first, object second)
        {
            return string.Concat((string)first, (string)second);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool FileExists(object path)
        {
            return File.Exists((string)path);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static DialogResult ShowQuestion(object text, object caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return MessageBox.Show((string)text, (string)caption, buttons, icon);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object OpenPath(object path)
        {
            // Starts a process from a single string; the returned Process can be null when no new
            // process is started.
            return System.Diagnostics.Process.Start((string)path);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetExceptionMessage(object exception)
        {
            return ((Exception)exception).Message;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void WriteText(object writer, object text)
        {
            ((TextWriter)writer).Write((string)text);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object ConcatObjects(object first, object second)
        {
            // string.Concat(object, object) turns null into an empty string and calls ToString on
            // anything else.
            return string.Concat(first, second);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsYZFlipped(object settings)
        {
            return ((CommonSettings)settings).Y_Z_Flip;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetAccuracy(object settings)
        {
            return ((CommonSettings)settings).Accuracy;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object ConcatStrings(object parts)
        {
            return string.Concat((string[])parts);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static double RoundTo(double value, int digits)
        {
            // Math.Round rounds midpoints to even by default: RoundTo(2.5, 0) gives 2 and
            // RoundTo(3.5, 0) gives 4.
            return Math.Round(value, digits);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object ConcatThree(object first, object second, object third)
        {
            return string.Concat((string)first, (string)second, (string)third);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object ConcatObjectArray(object parts)
        {
            return string.Concat((object[])parts);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object FormatText(object provider, object format, object args)
        {
            // Formats with the given provider, so a culture with a changed decimal separator
            // decides how numbers appear in the text.
            return string.Format((IFormatProvider)provider, (string)format, (object[])args);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetIndexCount(object indices)
        {
            return ((List<int>)indices).Count;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void CloseWriter(object writer)
        {
            ((TextWriter)writer).Close();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetVertexListCount(object vertices)
        {
            return ((List<float3>)vertices).Count;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object ReadFileBytes(object path)
        {
            return File.ReadAllBytes((string)path);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetAsciiEncoding()
        {
            // ASCII encoding turns each character outside 0 to 127 into a question mark byte.
            return System.Text.Encoding.ASCII;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object EncodeText(object encoding, object text)
        {
            return ((System.Text.Encoding)encoding).GetBytes((string)text);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void WriteTextFile(object path, object text)
        {
            // Creates or overwrites the file; the text is written as UTF-8 without a byte order
            // mark.
            File.WriteAllText((string)path, (string)text);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void WriteBytes(object writer, object bytes)
        {
            ((BinaryWriter)writer).Write((byte[])bytes);
        }
        /// <summary>
        /// Value comparer for the float3 keys of vList in BuildIndexedFace; Equals and GetHashCode
        /// agree, because equal components always give the same sum.
        /// </summary>
        public class Float3EqualityComparer : IEqualityComparer<float3>
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            public bool Equals(float3 first, float3 second)
            {
                return FieldsEqual(first, second);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public int GetHashCode(float3 value)
            {
                // The sum is truncated toward zero: (1.5, 2.25, -0.5) sums to 3.25 and hashes to
                // 3, and every vertex whose components sum to strictly between -1 and 1 hashes to
                // 0, so nearby vertices collide while equal ones always match.
                return (int)(value.x + value.y + value.z);
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static bool FieldsEqual(object first, object second)
            {
                // Boxes both values and defers to SceneExporter.Float3Equal, so equality is exact
                // per component.
                return SceneExporter.Float3Equal(first, second);
            }
        }
    }
}
