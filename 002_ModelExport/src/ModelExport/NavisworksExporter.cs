/*
 * Exports the active Navisworks document, or its visible current selection, to a file the user
 * chooses. ExportActiveDocument checks the license, asks for a target path and sets the unit
 * scale, then hands off to exportEpic. exportEpic walks model items in enumeration order and opens
 * a writer group for each visible item that passes the optional section-box test. For each
 * instance whose hash has not been seen, it pulls triangle fragments through the COM bridge, welds
 * them with ReindexFace, moves them to world space and flushes batches to an EpicWriter in a
 * temporary folder. Once the scene is saved, AppendArchive copies the produced archive to the
 * chosen path behind a short random header, and the temporary folder is deleted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Navisworks.Api.Interop;
using Autodesk.Navisworks.Api;
using Autodesk.Navisworks.Api.ComApi;
using Autodesk.Navisworks.Api.Interop.ComApi;
using Autodesk.Navisworks.Api.DocumentParts;
using System.Windows.Media.Media3D;
using VMModelContainer;
using System.IO;
using System.Diagnostics;
using Navisworks_MobileView;

using ProductSettings;
using VWChecker;

using NSEpicWriter;

using ResourceStrings;
using UnitConversion;

using System.Globalization;

using Point3D = System.Windows.Media.Media3D.Point3D;
using Matrix3D = System.Windows.Media.Media3D.Matrix3D;

namespace ModelExport
{
    class NavisworksExporter
    {
        /// <summary>
        /// Unit multiplier passed to every epicWriter.write call. It is reassigned only when the
        /// unit setting is not "meter", so otherwise it keeps its last value on this instance (1.0
        /// at first).
        /// </summary>
        double scale = 1.0;
        /// <summary>
        /// Created fresh at the start of each exportEpic run; begingroup, write and SaveScene are
        /// all called on this one writer, in that order.
        /// </summary>
        EpicWriter epicWriter;

        /// <summary>
        /// Records instance hash codes that have already been exported, so shared geometry is
        /// written once. It is never cleared, so a second export on the same object also skips
        /// instances seen in the first.
        /// </summary>
        Dictionary<long, int> exportedHashes = new Dictionary<long, int>();

        /// <summary>
        /// Shared by AppendArchive to pick header characters.
        /// </summary>
        static Random random = new Random();

        /// <summary>
        /// Looks up a UI or path string by numeric id and casts the result to string; every
        /// message, title and folder name in this class comes from here.
        /// </summary>
        static string GetResourceString(int id)
        {
            return (string)StringTable.y7VBgqvcQ(id);
        }

        /// <summary>
        /// Entry point: returns true only when both license checks pass, the document has a file
        /// name, the user confirms the dialog and exportEpic succeeds. Every other path shows a
        /// message or returns false silently on dialog cancel.
        /// </summary>
        public bool ExportActiveDocument()
        {
            if (!VWLicense.License().checkProductLicense())
            {
                MessageBox.Show(GetResourceString(268), GetResourceString(384));
                return false;
            }
            // A second, separate license condition; either failing shows the same message.
            if (VWLicense.License().clo() == false)
            {
                MessageBox.Show(GetResourceString(268), GetResourceString(384));
                return false;
            }

            System.Windows.Forms.SaveFileDialog saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();

            saveFileDialog1.Filter = "epic files (*.epic)|*.epic|All files (*.*)|*.*";
            saveFileDialog1.FilterIndex = 1;
            saveFileDialog1.RestoreDirectory = true;

            // An unsaved document has no file name to suggest as the default output name, so
            // export is refused.
            if (string.IsNullOrEmpty(Autodesk.Navisworks.Api.Application.ActiveDocument.FileName))
            {
                MessageBox.Show(GetResourceString(1846));
                return false;
            }

            // The suggested name is the document's file name without folder or extension; the
            // dialog adds the .epic filter extension.
            saveFileDialog1.FileName = System.IO.Path.GetFileNameWithoutExtension(System.IO.Path.GetFileName(Autodesk.Navisworks.Api.Application.ActiveDocument.FileName));

            if (saveFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // The scale is read from settings only here, before exportEpic runs, so it is
                // fixed for the whole export.
                if (ProductSettings.CommonSettings.getSettings.Unit != "meter")
                {
                    scale = new UnitScaleConverter().GetScaleFromSettings();
                }

                if (exportEpic(saveFileDialog1.FileName))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Performs the export to paramFilePath and returns true only after the archive has been
        /// appended there. Every exit path ends the Navisworks progress bar, either directly, in
        /// the cancel branches or in the catch block.
        /// </summary>
        bool exportEpic(string paramFilePath)
        {
            // Output goes to a fixed folder under the system temp path; any folder left from an
            // earlier run is deleted first so stale files are not packed.
            string tempFolderName = GetResourceString(634);

            string tempPath = System.IO.Path.GetTempPath();

            string epicOutputPath = System.IO.Path.Combine(tempPath, tempFolderName);

            if ((System.IO.Directory.Exists(epicOutputPath)))
            {
                System.IO.Directory.Delete(epicOutputPath, true);
            }

            bool userCanceled = false;

            // The progress bar must be ended on every exit path; the cancel branches, the success
            // path and the catch block each call EndProgress.
            Progress progress = Autodesk.Navisworks.Api.Application.BeginProgress(GetResourceString(1508), GetResourceString(1962));

            try
            {
                List<VMModelContainer.VMPart> epicParts = new List<VMModelContainer.VMPart>();

                List<VMModelContainer.VMMaterial> materialList = new List<VMModelContainer.VMMaterial>();
                // The clip box of a copy of the current viewpoint; it is used only when the
                // SectionBox setting is on.
                Autodesk.Navisworks.Api.BoundingBox3D sectionBox = Autodesk.Navisworks.Api.Application.ActiveDocument.ActiveView.CreateViewpointCopy().InternalClipPlanes.GetBox();

                Autodesk.Navisworks.Api.BoundingBox3D documentBox = Autodesk.Navisworks.Api.Application.ActiveDocument.GetBoundingBox(false);

                // Small-part filter. With Detailing 10 the factor is 0.05, so for a document box
                // surface area of 2000 any item whose box surface area is under 100 is skipped. A
                // factor of 0 disables the filter.
                double detailFactor = ProductSettings.CommonSettings.getSettings.Detailing / 200f;
                double minimumArea = documentBox.SurfaceArea * detailFactor;

                // Next whole percent at which accumulated parts are flushed to the writer.
                uint nextFlushPercent = 1;

                Autodesk.Navisworks.Api.ModelItemEnumerableCollection allitems = null;

                // A non-empty selection whose first item is visible limits the export to the
                // selection and its descendants; otherwise every model item is walked.
                if (Autodesk.Navisworks.Api.Application.ActiveDocument.CurrentSelection.SelectedItems.Count > 0 && Autodesk.Navisworks.Api.Application.ActiveDocument.CurrentSelection.SelectedItems[0].IsHidden == false) //if there's anything in zoom selection
                {
                    allitems = Autodesk.Navisworks.Api.Application.ActiveDocument.CurrentSelection.SelectedItems.DescendantsAndSelf;
                }
                else
                {
                    allitems = Autodesk.Navisworks.Api.Application.ActiveDocument.Models.RootItemDescendantsAndSelf;
                }
                // Items are read through a manual enumerator, rather than foreach, so hidden or
                // clipped subtrees can be skipped by advancing it by their descendant count.
                IEnumerator<ModelItem> enumerator = allitems.GetEnumerator();
                long cntAll = Enumerable.Count(allitems);

                ModelItem currentModel = null;

                long iCounter = 1;

                int tmpCnt = 0;

                string currentModelName;

                epicWriter = new EpicWriter(epicOutputPath);

                // The loop runs once per enumerated item; i and the enumerator are both moved
                // forward when a subtree is skipped, so they stay in step.
                for (int i = 0; i < cntAll; i++)
                {

                    enumerator.MoveNext();

                    currentModel = enumerator.Current;
                    // A hidden item's descendants are skipped without a group being written. The
                    // skip relies on those descendants directly following the item in the
                    // enumeration; iCounter also advances so progress stays consistent.
                    if (currentModel.IsHidden) //if hidden
                    {
                        tmpCnt = Enumerable.Count(currentModel.Descendants);
                        i = i + tmpCnt;
                        for (int j = 0; j < tmpCnt; j++)
                        {
                            enumerator.MoveNext();
                        }
                        iCounter = iCounter + tmpCnt;
                    }
                    else
                    {
                        // When the viewpoint box has an all-zero Max, it is treated as no section
                        // box and every item passes. Items outside a real box are skipped with
                        // their whole subtree, like hidden ones.
                        if (ProductSettings.CommonSettings.getSettings.SectionBox == true)
                        {
                            if (sectionBox.Max.X != 0 || sectionBox.Max.Y != 0 || sectionBox.Max.Z != 0)
                            {
                                if (sectionBox.Intersects(currentModel.BoundingBox()) == false)
                                {
                                    tmpCnt = Enumerable.Count(currentModel.Descendants);
                                    i = i + tmpCnt;
                                    for (int j = 0; j < tmpCnt; j++)
                                    {
                                        enumerator.MoveNext();
                                    }
                                    iCounter = iCounter + tmpCnt;
                                    continue;
                                }
                            }
                        }

                        // Name fallback order: the item's display name, then the first child's
                        // name for an insert, then the class display name or, if that is empty,
                        // the class name.
                        currentModelName = "";
                        if (!String.IsNullOrEmpty(currentModel.DisplayName))
                        {
                            currentModelName = currentModel.DisplayName;
                        }
                        else if (currentModel.IsInsert == true && currentModel.Children.First != null)
                        {
                            currentModelName = currentModel.Children.First.DisplayName;
                        }
                        else if (String.IsNullOrEmpty(currentModel.DisplayName))
                        {
                            currentModelName = String.IsNullOrEmpty(currentModel.ClassDisplayName) ? currentModel.ClassName : currentModel.ClassDisplayName;
                        }
                        // Spaces become underscores, and an empty result becomes "model", so the
                        // writer never gets a blank group name.
                        currentModelName = currentModelName.Replace(' ', '_');
                        if (String.IsNullOrEmpty(currentModelName)) currentModelName = "model";

                        // A group is opened for every visible, in-box item, including ones with no
                        // geometry or already-exported instances. The ancestor count gives the
                        // nesting depth.
                        epicWriter.begingroup(currentModelName, Enumerable.Count(currentModel.Ancestors), currentModel.HasGeometry);

                        // Cancel is checked once per item: the progress bar is closed, the temp
                        // folder is removed if possible, and the method returns false. A failed
                        // delete is ignored.
                        if (progress.IsCanceled)
                        {
                            Autodesk.Navisworks.Api.Application.EndProgress();

                            userCanceled = true;

                            MessageBox.Show(GetResourceString(2040), GetResourceString(1828));

                            if (Directory.Exists(epicOutputPath))
                            {
                                try
                                {
                                    Directory.Delete(epicOutputPath, true);
                                }
                                catch
                                {

                                }
                            }
                            return false;
                        }


                        // Fraction done, for example item 50 of 200 gives 0.25; values above 1 are
                        // not sent to the progress bar.
                        double tmpProgress = ((double)iCounter) / cntAll;
                        if (tmpProgress <= 1)
                        {
                            progress.Update(tmpProgress);
                        }
                        iCounter++;
                        // Only the first item with a given instance hash is exported. The hash is
                        // recorded before the size filter, so later instances of a too-small item
                        // are skipped as well.
                        if (currentModel.HasGeometry && exportedHashes.ContainsKey((long)currentModel.InstanceHashCode) == false)
                        {
                            exportedHashes.Add((long)currentModel.InstanceHashCode, 1);
                            // Cancel is checked again here because the fragment work that follows
                            // can be slow.
                            if (detailFactor == 0 || !(currentModel.BoundingBox().SurfaceArea < minimumArea))
                            {
                                if (progress.IsCanceled)
                                {
                                    Autodesk.Navisworks.Api.Application.EndProgress();

                                    userCanceled = true;

                                    MessageBox.Show(GetResourceString(2040), GetResourceString(1828));

                                    if (Directory.Exists(epicOutputPath))
                                    {
                                        try
                                        {
                                            Directory.Delete(epicOutputPath, true);
                                        }
                                        catch
                                        {

                                        }
                                    }
                                    return false;
                                }
                                // The COM path gives access to the item's fragments, each with its
                                // own world matrix, appearance and triangles.
                                Autodesk.Navisworks.Api.Interop.ComApi.InwOaPath path = ComApiBridge.ToInwOaPath(currentModel);

                                VMModelContainer.VMPart newPart = new VMPart(currentModelName);

                                foreach (Autodesk.Navisworks.Api.Interop.ComApi.InwOaFragment3 objFragment in path.Fragments())
                                {
                                    // get the fragment's world matrix and create new transform
                                    Autodesk.Navisworks.Api.Interop.ComApi.InwOpState10 comapiState = ComApiBridge.State;

                                    Autodesk.Navisworks.Api.Interop.ComApi.InwOaPath3 fragpath = (Autodesk.Navisworks.Api.Interop.ComApi.InwOaPath3)(object)objFragment.path;
                                    Array arrayV = (Array)objFragment.GetLocalToWorldMatrix().Matrix;


                                    // The sixteen matrix elements are read from index 1 through 16
                                    // in row order into a WPF Matrix3D.
                                    Matrix3D matrix3D = new Matrix3D((double)arrayV.GetValue(1), (double)arrayV.GetValue(2), (double)arrayV.GetValue(3), (double)arrayV.GetValue(4), (double)arrayV.GetValue(5), (double)arrayV.GetValue(6), (double)arrayV.GetValue(7), (double)arrayV.GetValue(8), (double)arrayV.GetValue(9), (double)arrayV.GetValue(10), (double)arrayV.GetValue(11), (double)arrayV.GetValue(12), (double)arrayV.GetValue(13), (double)arrayV.GetValue(14), (double)arrayV.GetValue(15), (double)arrayV.GetValue(16));

                                    // Appearance elements 1–12 fill the four colours in groups of
                                    // three. Every colour's alpha is one minus element 14, so a
                                    // value of 0.25 gives alpha 0.75.
                                    Array appearanceV = (Array)objFragment.Appearance;
                                    VMModelContainer.VMColor diffusecolor = new VMColor((float)appearanceV.GetValue(1), (float)appearanceV.GetValue(2), (float)appearanceV.GetValue(3), 1f - (float)appearanceV.GetValue(14));
                                    VMModelContainer.VMColor emissivecolor = new VMColor((float)appearanceV.GetValue(4), (float)appearanceV.GetValue(5), (float)appearanceV.GetValue(6), 1f - (float)appearanceV.GetValue(14));
                                    VMModelContainer.VMColor specularcolor = new VMColor((float)appearanceV.GetValue(7), (float)appearanceV.GetValue(8), (float)appearanceV.GetValue(9), 1f - (float)appearanceV.GetValue(14));
                                    VMModelContainer.VMColor ambientcolor = new VMColor((float)appearanceV.GetValue(10), (float)appearanceV.GetValue(11), (float)appearanceV.GetValue(12), 1f - (float)appearanceV.GetValue(14));

                                    VMModelContainer.VMMaterial tmpMaterial = new VMModelContainer.VMMaterial(emissivecolor, diffusecolor, specularcolor, ambientcolor);

                                    // The material is added only if not already present. IndexOf
                                    // below then gives the index of the stored equal material,
                                    // which becomes the face's materialIndex.
                                    if (materialList.Contains(tmpMaterial) == false)
                                    {
                                        materialList.Add(tmpMaterial);
                                    }

                                    VMModelContainer.VMFace newVMFace = new VMFace();

                                    PrimitiveFaceCollector collector = new PrimitiveFaceCollector();

                                    // The collector gathers the fragment's triangles as a flat
                                    // vertex list with normals and texture coordinates requested.
                                    objFragment.GenerateSimplePrimitives(Autodesk.Navisworks.Api.Interop.ComApi.nwEVertexProperty.eNORMAL | Autodesk.Navisworks.Api.Interop.ComApi.nwEVertexProperty.eTEX_COORD, collector);

                                    // An empty fragment still yields a face with no vertices, and
                                    // that face is still added to the part.
                                    if (collector.Facedata.vertices.Count != 0)
                                    {
                                        newVMFace.vertices.AddRange(collector.Facedata.vertices);
                                        newVMFace = new VMFace(ReindexFace(newVMFace));
                                    }
                                    // The transform and material index are set after reindexing,
                                    // on the final face object.
                                    newVMFace.Transformation = matrix3D;
                                    newVMFace.materialIndex = materialList.IndexOf(tmpMaterial);
                                    newPart.faceList.Add(newVMFace);
                                    // Overwritten for every fragment, so the part keeps the
                                    // material of its last fragment.
                                    newPart.partMaterial = tmpMaterial;
                                }

                                // Only parts with at least one face are kept, even if those faces
                                // are empty.
                                if (newPart.faceList.Count > 0)
                                {
                                    epicParts.Add(newPart);

                                    Matrix3D tmp;

                                    // Vertices are moved to world space in place with each face's
                                    // own matrix before the part is written.
                                    foreach (VMFace tmpFace in newPart.faceList)
                                    {
                                        for (int itmp = 0; itmp < tmpFace.vertices.Count; itmp++)
                                        {
                                            Point3D tmpP = tmpFace.vertices[itmp];
                                            tmp = tmpFace.Transformation;
                                            tmpP = tmp.Transform(tmpP);
                                            tmpFace.vertices[itmp] = tmpP;
                                        }
                                    }

                                    // Flushes accumulated parts to the writer each time progress
                                    // reaches another whole percent. This bounds the memory held
                                    // in epicParts. nextFlushPercent rises by one per flush, so a jump of
                                    // several percent flushes on each following part until it
                                    // catches up.
                                    if (tmpProgress * 100d >= nextFlushPercent)
                                    {
                                        epicWriter.write(epicOutputPath, epicParts, scale);

                                        epicParts.Clear();
                                        epicParts = new List<VMPart>();

                                        nextFlushPercent++;
                                    }
                                }
                            }
                        }
                    }
                }
                // Writes whatever remains since the last percent-based flush, before the scene is
                // saved.
                if (epicParts.Count > 0)
                {
                    epicWriter.write(epicOutputPath, epicParts, scale);
                }

                // The save must come after all write calls; its result decides which message
                // follows.
                bool writeRes = epicWriter.SaveScene(epicOutputPath);

                if (userCanceled == false)
                {
                    Autodesk.Navisworks.Api.Application.EndProgress();

                    if (writeRes == true)
                    {
                        // The writer is expected to leave an archive named after the temp folder
                        // inside it. Without it, the user is shown a prompt and the export fails.
                        string archivePath = System.IO.Path.Combine(epicOutputPath, tempFolderName + ".EPICZIP");

                        if (System.IO.File.Exists(archivePath))
                        {
                            // On success the user may choose to open a location from the string
                            // table. On failure an error is shown. Either way the temp folder is
                            // removed before returning.
                            bool appended = AppendArchive(archivePath, paramFilePath);
                            if (appended)
                            {
                                if (MessageBox.Show(GetResourceString(768), GetResourceString(944), MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk) == System.Windows.Forms.DialogResult.Yes)
                                {
                                    Process.Start(GetResourceString(966));
                                }
                            }
                            else
                            {
                                MessageBox.Show(GetResourceString(1056));
                            }
                            if (Directory.Exists(epicOutputPath)) Directory.Delete(epicOutputPath, true);
                            if (!appended) return false;
                        }
                        else
                        {
                            // No archive was produced: the user is offered a link from the string
                            // table, the temp folder is removed and the export counts as failed.
                            if (MessageBox.Show(GetResourceString(1162), GetResourceString(1268), MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk) == System.Windows.Forms.DialogResult.Yes)
                            {
                                Process.Start(GetResourceString(1316));
                            }
                            if (Directory.Exists(epicOutputPath)) Directory.Delete(epicOutputPath, true);
                            return false;
                        }

                        MessageBox.Show(GetResourceString(2078), GetResourceString(2144));
                        return true;
                    }

                    MessageBox.Show(GetResourceString(2178));
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Any exception during the walk or writing is shown as-is, the progress bar is
                // closed, and the export returns false; the temp folder is left in place.
                MessageBox.Show(ex.Message);
                Autodesk.Navisworks.Api.Application.EndProgress();
                return false;
            }

            return false;
        }

        /// <summary>
        /// Writes a text dump of one part's world-space, scaled vertices and its triangle indices
        /// to fixed paths. Each failing section reports its error in a message box.
        /// </summary>
        void printVMPart(VMPart paramPart)
        {
            int cntIndex = 0;
            System.Globalization.CultureInfo culture = (System.Globalization.CultureInfo)System.Globalization.CultureInfo.InvariantCulture.Clone();
            StreamWriter valueFile;
            StreamWriter idxFile;

            // An invariant-culture clone with "." as decimal separator keeps the number text
            // independent of the machine locale.
            culture.NumberFormat.NumberDecimalSeparator = ".";
            valueFile = new StreamWriter(@"f:\distModels");
            idxFile = new StreamWriter(@"f:\distIdx");

            // For an empty face list the files are still created, and then closed empty.
            if (paramPart.faceList.Count > 0)
            {
                try
                {
                    valueFile.Write("partName = " + paramPart.partName);

                    foreach (VMFace item in paramPart.faceList)
                    {
                        valueFile.Write("materialInfo = " + item.materialIndex);

                        if (item.vertices.Count >= 1)
                        {
                            foreach (Point3D value in item.vertices)
                            {
                                Point3D tmpPoint = value;


                                Matrix3D tmpTrans = item.Transformation;

                                tmpPoint = tmpTrans.Transform(tmpPoint);

                                // Coordinates are scaled and cut to float precision before
                                // formatting.
                                tmpPoint.X = (float)(tmpPoint.X * scale);
                                tmpPoint.Y = (float)(tmpPoint.Y * scale);
                                tmpPoint.Z = (float)(tmpPoint.Z * scale);

                                // With Y_Z_Flip set, each point is written as (X, Z, -Y). Accuracy
                                // 5 means no rounding; any other value rounds to that many
                                // decimals.
                                if (ProductSettings.CommonSettings.getSettings.Y_Z_Flip == true)
                                {
                                    if (ProductSettings.CommonSettings.getSettings.Accuracy != 5)
                                    {
                                        valueFile.Write("value = " + Math.Round(tmpPoint.X, ProductSettings.CommonSettings.getSettings.Accuracy).ToString(culture) + "," + Math.Round(tmpPoint.Z, ProductSettings.CommonSettings.getSettings.Accuracy).ToString(culture) + "," + Math.Round(-tmpPoint.Y, ProductSettings.CommonSettings.getSettings.Accuracy).ToString(culture));
                                    }
                                    else
                                    {
                                        valueFile.Write("value = " + tmpPoint.X.ToString(culture) + "," + tmpPoint.Z.ToString(culture) + "," + (-tmpPoint.Y).ToString(culture));
                                    }
                                }
                                else
                                {
                                    if (ProductSettings.CommonSettings.getSettings.Accuracy != 5)
                                    {
                                        valueFile.Write("value = " + Math.Round(tmpPoint.X, ProductSettings.CommonSettings.getSettings.Accuracy).ToString(culture) + "," + Math.Round(tmpPoint.Y, ProductSettings.CommonSettings.getSettings.Accuracy).ToString(culture) + "," + Math.Round(tmpPoint.Z, ProductSettings.CommonSettings.getSettings.Accuracy).ToString(culture));
                                    }
                                    else
                                    {
                                        valueFile.Write("value = " + tmpPoint.X.ToString(culture) + "," + tmpPoint.Y.ToString(culture) + "," + tmpPoint.Z.ToString(culture));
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
                    // Indices are offset by the running vertex count of earlier non-empty faces.
                    // If face A has 4 vertices, face B's index 1 is written as 5, so all faces
                    // address one combined vertex list.
                    foreach (VMFace item in paramPart.faceList)
                    {
                        if (item.vertices.Count >= 1)
                        {
                            for (int indice = 0; indice < item.indices.Count; indice = indice + 3)
                            {
                                valueFile.Write(string.Format(culture, "index = " + (item.indices[indice] + cntIndex) + "," + (item.indices[indice + 1] + cntIndex) + "," + (item.indices[indice + 2] + cntIndex)));
                            }

                            cntIndex = cntIndex + item.vertices.Count;
                        }
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(GetResourceString(2638) + ex.Message + GetResourceString(2500), GetResourceString(2592));
                }
            }

            valueFile.Close();
            idxFile.Close();
        }

        /// <summary>
        /// Replaces every face of the part in place with its welded version from ReindexFace.
        /// </summary>
        public void ReindexPartFaces(ref VMPart paramVMPart)
        {
            for (int indice = 0; indice < paramVMPart.faceList.Count; indice = indice + 1)
            {
                VMModelContainer.VMFace tmpFace = ReindexFace(paramVMPart.faceList[indice]);
                paramVMPart.faceList[indice] = tmpFace;
            }
        }

        /// <summary>
        /// Turns a flat triangle list into shared vertices with 1-based triangle indices. Vertices
        /// are grouped in threes, so the count is expected to be a multiple of three, and the
        /// transform and material index are copied across.
        /// </summary>
        public VMModelContainer.VMFace ReindexFace(VMModelContainer.VMFace paramVMFace)
        {
            VMModelContainer.VMFace tmpFace = new VMFace();

            List<Point3D> tmpDatas = new List<Point3D>();
            List<tridata> tmpTris = new List<tridata>();
            List<float3> points = new List<float3>();

            tmpFace.Transformation = paramVMFace.Transformation;
            tmpFace.materialIndex = paramVMFace.materialIndex;

            // Each group of three points becomes one triangle whose indices are its own positions;
            // coordinates are narrowed to float, so points that differ only below float precision
            // will merge.
            for (int i = 0; i < paramVMFace.vertices.Count; i = i + 3)
            {
                points.Add(new float3((float)paramVMFace.vertices[i].X, (float)paramVMFace.vertices[i].Y, (float)paramVMFace.vertices[i].Z));
                points.Add(new float3((float)paramVMFace.vertices[i + 1].X, (float)paramVMFace.vertices[i + 1].Y, (float)paramVMFace.vertices[i + 1].Z));
                points.Add(new float3((float)paramVMFace.vertices[i + 2].X, (float)paramVMFace.vertices[i + 2].Y, (float)paramVMFace.vertices[i + 2].Z));
                tridata tmp = new tridata();
                tmp.Indices[0] = i;
                tmp.Indices[1] = i + 1;
                tmp.Indices[2] = i + 2;
                tmpTris.Add(tmp);
            }

            // Exact-match welding. tmpIndice gives each distinct point an index in first-seen
            // order, and tmpSwitchInd maps an original position to its new index wherever the two
            // differ.
            Dictionary<float3, int> tmpIndice = new Dictionary<float3, int>(new Float3Comparer());
            Dictionary<int, int> tmpSwitchInd = new Dictionary<int, int>();
            int nextIndex = 0;
            int tmpValue;

            // Example: points A,B,C,A,C,D give A→0, B→1, C→2, 3→0, 4→2 and D→3 (stored as 5→3), so
            // the triangles become (0,1,2) and (0,2,3).
            for (int i = 0; i < points.Count; i++)
            {
                if (tmpIndice.ContainsKey(points[i]) == false)
                {
                    tmpIndice.Add(points[i], nextIndex);
                    if (i != nextIndex)
                    {
                        tmpSwitchInd.Add(i, nextIndex);
                    }
                    nextIndex = nextIndex + 1;
                }
                else
                {
                    tmpIndice.TryGetValue(points[i], out tmpValue);
                    tmpSwitchInd.Add(i, tmpValue);
                }
            }

            // Positions with no entry in tmpSwitchInd already equal their new index and are left
            // unchanged.
            foreach (var triangle in tmpTris)
            {
                if (tmpSwitchInd.ContainsKey(triangle.Indices[0]))
                {
                    tmpSwitchInd.TryGetValue(triangle.Indices[0], out tmpValue);
                    triangle.Indices[0] = tmpValue;
                }

                if (tmpSwitchInd.ContainsKey(triangle.Indices[1]))
                {
                    tmpSwitchInd.TryGetValue(triangle.Indices[1], out tmpValue);
                    triangle.Indices[1] = tmpValue;
                }

                if (tmpSwitchInd.ContainsKey(triangle.Indices[2]))
                {
                    tmpSwitchInd.TryGetValue(triangle.Indices[2], out tmpValue);
                    triangle.Indices[2] = tmpValue;
                }
            }

            tmpFace.vertices = tmpDatas;

            // The vertex list is filled by enumerating tmpIndice. This lines up with the assigned
            // indices only while the dictionary yields entries in the order they were added, which
            // the numbering assumes.
            foreach (KeyValuePair<float3, int> kvp in tmpIndice)
            {
                tmpFace.vertices.Add(new Point3D(kvp.Key.x, kvp.Key.y, kvp.Key.z));
            }

            // Triangles that welding collapsed to two or fewer distinct corners are dropped.
            foreach (var triangle in tmpTris)
            {
                if (triangle.Indices[0] == triangle.Indices[1] || triangle.Indices[1] == triangle.Indices[2] || triangle.Indices[2] == triangle.Indices[0])
                {
                    continue;
                }

                // Indices are stored 1-based, so triangle (0,2,3) is stored as 1,3,4.
                tmpFace.indices.Add(triangle.Indices[0] + 1);
                tmpFace.indices.Add(triangle.Indices[1] + 1);
                tmpFace.indices.Add(triangle.Indices[2] + 1);
            }

            return tmpFace;
        }

        /// <summary>
        /// Exact component comparison with no tolerance; a NaN component never compares equal, so
        /// such points are never merged.
        /// </summary>
        static bool Float3Equals(float3 first, float3 second)
        {
            if (first.x == second.x && first.y == second.y && first.z == second.z)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Lets the welding dictionary key on coordinate values instead of default float3 equality.
        /// </summary>
        public class Float3Comparer : IEqualityComparer<float3>
        {
            public bool Equals(float3 x, float3 y)
            {
                return Float3Equals(x, y);
            }

            /// <summary>
            /// The hash is the coordinate sum truncated to int, so equal points always share a
            /// hash. Nearby points often collide too; for example (0.2,0.3,0.4) sums to 0.9 and
            /// hashes to 0.
            /// </summary>
            public int GetHashCode(float3 obj)
            {
                return (int)(obj.x + obj.y + obj.z);
            }
        }

        /// <summary>
        /// Returns true once targetPath holds a random header followed by the archive bytes. Any
        /// exception is swallowed and reported as false.
        /// </summary>
        bool AppendArchive(string archivePath, string targetPath)
        {
            try
            {
                // The whole archive is read into memory before the target is touched.
                byte[] zipFile = File.ReadAllBytes(archivePath);
                // The header has 28 characters, each drawn at random from the sixteen hexadecimal
                // characters.
                string header = new string(Enumerable.Repeat("1234567890ABCDEF", 28).Select(s => s[random.Next(s.Length)]).ToArray());
                // This creates or overwrites the target with just the header, so the target holds
                // no leftover content from a previous file.
                System.IO.File.WriteAllText(targetPath, header);
                // The archive bytes are appended directly after the header with no separator.
                using (var stream = new FileStream(targetPath, FileMode.Append, FileAccess.Write, FileShare.None))
                using (var writer = new BinaryWriter(stream))
                {
                    writer.Write(zipFile);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
