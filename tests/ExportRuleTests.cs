/*
 * Runs the export of each part, a theory over Parts, on small hand-built models and checks the OBJ
 * text it writes. These tests cover which items are skipped (hidden, outside the section box, too
 * small, or a repeated instance), how groups are named and marked, and cancelling. They also call,
 * by reflection through the Part description, the helpers each part carries: face rebuilders, unit
 * tables and primitive collectors. Tests that change CommonSettings.getSettings or Application
 * events change shared state, so the cancelling test takes its handler off again in finally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.Navisworks.Api;
using Autodesk.Navisworks.Api.Interop.ComApi;
using ProductSettings;
using VMModelContainer;
using Xunit;
using Point3D = System.Windows.Media.Media3D.Point3D;

namespace Tests
{
    /// <summary>The rules that every part's export rests on, part by part.</summary>
    public class ExportRuleTests : PartTests
    {
        /// <summary>
        /// Gives the group names, with the "g " prefix cut off.
        /// </summary>
        private static string[] Groups(Export run)
        {
            return run.Lines("g ").Select(line => line.Substring(2)).ToArray();
        }

        [Theory]
        [MemberData(nameof(Parts))]
        public void HiddenAndSectionCulledItemsAreSkippedWithTheirSubtrees(string number)
        {
            // Hidden sits next to Inside, and both Hidden and Far have children, so the expected
            // output shows that skipping an item also skips its whole subtree.
            ModelItem root = new ModelItem("Site");
            root.AddChild(Square("Inside", 0, 0, 0));
            ModelItem hidden = root.AddChild(Square("Hidden", 0, 0, 0));
            hidden.IsHidden = true;
            hidden.AddChild(Square("UnderHidden", 0, 0, 0));
            ModelItem far = root.AddChild(Square("Far", 50, 50, 0));
            far.AddChild(Square("UnderFar", 50, 50, 0));
            root.AddChild(Square("AlsoInside", 1, 1, 0));
            // The box runs from -1 to 3 in x and y. The squares at 0 and 1 lie inside it, and Far
            // and UnderFar at 50 lie outside it.
            Open(root).ActiveView.SectionBox = new BoundingBox3D(new Autodesk.Navisworks.Api.Point3D(-1, -1, -1), new Autodesk.Navisworks.Api.Point3D(3, 3, 1));
            Export run = RunExport(Part.All[number]);
            Assert.Equal(new[] { "Site", "Inside", "AlsoInside" }, Groups(run));
            // Site carries no geometry, so it gives a group line but no object line.
            Assert.Equal(new[] { "o Inside", "o AlsoInside" }, run.Lines("o "));
        }

        [Theory]
        [MemberData(nameof(Parts))]
        public void AVisibleSelectionIsExportedAloneAndAHiddenOneGivesTheWholeModel(string number)
        {
            ModelItem chosen = Square("Chosen", 0, 0, 0);
            Document document = Open(chosen, Square("Other", 5, 0, 0));
            document.CurrentSelection.SelectedItems.Add(chosen);
            Assert.Equal(new[] { "Chosen" }, Groups(RunExport(Part.All[number])));
            chosen.IsHidden = true;
            // Once the selected item is hidden, the selection no longer counts and the whole model
            // is exported. Chosen is still left out, because hidden items are skipped, which
            // leaves only Other.
            Assert.Equal(new[] { "Other" }, Groups(RunExport(Part.All[number])));
        }

        [Theory]
        [MemberData(nameof(Parts))]
        public void DetailingDropsSmallItemsAndZeroKeepsThemAll(string number)
        {
            Open(Square("Big", 0, 0, 0, 10), Square("Small", 0, 0, 0, 1));
            Assert.Equal(new[] { "o Big", "o Small" }, RunExport(Part.All[number]).Lines("o "));
            CommonSettings.getSettings.Detailing = 10;
            // With Detailing at 0 both squares are kept. At 10, the square of size 10 is expected
            // to stay and the square of size 1 to be dropped.
            Assert.Equal(new[] { "o Big" }, RunExport(Part.All[number]).Lines("o "));
        }

        [Theory]
        [MemberData(nameof(Parts))]
        public void AnInstanceIsExportedOnce(string number)
        {
            ModelItem first = Square("First", 0, 0, 0);
            ModelItem again = Square("Again", 0, 0, 0);
            // Sharing the first item's instance code makes Again a second instance of the same
            // geometry. Both groups are still written, but the object, and so its geometry, only
            // once, under the first.
            again.InstanceHashCode = first.InstanceHashCode;
            Open(first, again);
            Export run = RunExport(Part.All[number]);
            Assert.Equal(new[] { "First", "Again" }, Groups(run));
            Assert.Equal(new[] { "o First" }, run.Lines("o "));
        }

        [Theory]
        [MemberData(nameof(Parts))]
        public void NamesFallBackFromDisplayNameToInsertChildToClassNames(string number)
        {
            // An insert with no name of its own is expected to take its first child's name. The
            // child then gives its own Door_Leaf group, which is why that name appears twice.
            ModelItem insert = new ModelItem("") { IsInsert = true };
            insert.AddChild(new ModelItem("Door Leaf"));
            Open(new ModelItem("Main Hall"), insert,
                new ModelItem("") { ClassDisplayName = "Solid Body", ClassName = "LcSolid" },
                new ModelItem("") { ClassName = "LcGeometry" },
                new ModelItem(""));
            Export run = RunExport(Part.All[number]);
            // Part 002 names an item that has nothing to go by "model". The other parts use the
            // key #2028 as it stands.
            string empty = number == "002" ? "model" : "#2028";
            // Spaces become underscores. Where there is no display name, ClassDisplayName (Solid
            // Body) is preferred over ClassName, and ClassName is used only when it is the sole
            // name left.
            Assert.Equal(new[] { "Main_Hall", "Door_Leaf", "Door_Leaf", "Solid_Body", "LcGeometry", empty }, Groups(run));
        }

        [Theory]
        [MemberData(nameof(Parts))]
        public void GroupsKeepTheirLevelAndWhetherTheyHoldGeometry(string number)
        {
            ModelItem root = new ModelItem("Site");
            root.AddChild(new ModelItem("Floor")).AddChild(Square("Slab", 0, 0, 0));
            Open(root);
            Export run = RunExport(Part.All[number]);
            // The level counts the depth from the exported root. Site and Floor hold no geometry
            // of their own, and only Slab does.
            Assert.Equal(new[] { "# level 0, geometry no", "# level 1, geometry no", "# level 2, geometry yes" }, run.Lines("# level"));
        }

        [Theory]
        [MemberData(nameof(Parts))]
        public void CancellingStopsTheExportWithItsMessage(string number)
        {
            Open(Square("Wall", 0, 0, 0));
            Action<Progress> cancel = progress => progress.Cancel();
            // The handler cancels as soon as the export starts its progress.
            Application.ProgressBegun += cancel;
            try
            {
                Export run = RunExport(Part.All[number]);
                Assert.False(run.Result);
                Assert.Equal(new[] { "#1828: #2040" }, run.Dialogs);
                // A cancelled export is expected to return false, show one dialog made of the two
                // keys as they stand, and leave no target file.
                Assert.False(File.Exists(run.Target));
            }
            finally
            {
                // The handler is removed here so that later tests are not cancelled as well.
                Application.ProgressBegun -= cancel;
            }
        }

        [Theory]
        [MemberData(nameof(Parts))]
        public void FaceRebuildersShareCornersDropDegenerateTrianglesAndCountFromOne(string number)
        {
            Part part = Part.All[number];
            object exporter = part.Create(part.Exporter);
            VMFace face = new VMFace { materialIndex = 3 };
            // Three triangles with nine corners. The third repeats (0,0,0), so it is degenerate
            // and is expected to be dropped. The first two share (0,0,0) and (1,1,0), which leaves
            // 4 distinct corners, numbered 1 to 4 in order of first use: 1 2 3 and 1 3 4.
            face.vertices.AddRange(new[]
            {
                new Point3D(0, 0, 0), new Point3D(1, 0, 0), new Point3D(1, 1, 0),
                new Point3D(0, 0, 0), new Point3D(1, 1, 0), new Point3D(0, 1, 0),
                new Point3D(0, 0, 0), new Point3D(0, 0, 0), new Point3D(1, 0, 0)
            });
            VMFace rebuilt = (VMFace)Call(exporter, part.FaceRebuilder, face);
            Assert.Equal(4, rebuilt.vertices.Count);
            Assert.Equal(new[] { 1, 2, 3, 1, 3, 4 }, rebuilt.indices);
            // The face's material index is expected to come through unchanged.
            Assert.Equal(3, rebuilt.materialIndex);

            VMPart whole = new VMPart("Part");
            whole.faceList.Add(face);
            object[] args = { whole };
            Call(exporter, part.PartRebuilder, args);
            // The part is read back from args[0], so the test still sees the result if the
            // rebuilder replaces the part through a ref parameter instead of changing it in place.
            Assert.Equal(new[] { 1, 2, 3, 1, 3, 4 }, ((VMPart)args[0]).faceList.Single().indices);
        }

        [Theory]
        [MemberData(nameof(Parts))]
        public void UnitTablesTurnOnTheDocumentUnits(string number)
        {
            Part part = Part.All[number];
            Open(Square("Wall", 0, 0, 0)).Units = Units.Feet;
            object converter = part.Create(part.Converter);
            Assert.Equal(0.3048, (double)Call(converter, part.UnitTables[0]), 9);
            // Table 0 gives the document unit in metres: 0.3048 for feet, 0.001 for millimetres.
            // Table 1 gives the reciprocal of the unit in centimetres: 1/30.48 = 0.0328 for feet,
            // 1/0.1 = 10 for millimetres.
            Assert.Equal(0.032808399, (double)Call(converter, part.UnitTables[1]), 9);
            Application.ActiveDocument.Units = Units.Millimeters;
            Assert.Equal(0.001, (double)Call(converter, part.UnitTables[0]), 9);
            Assert.Equal(10.0, (double)Call(converter, part.UnitTables[1]), 9);
            // The settings unit is matched against hidden texts, which no unit name equals, so the
            // factor falls back to 1.
            Assert.Equal(1.0, (double)Call(converter, part.UnitTables[2]), 9);
        }

        [Theory]
        [MemberData(nameof(Parts))]
        public void CollectorsKeepNormalsOnlyWhenTheSettingIsOn(string number)
        {
            Part part = Part.All[number];
            ModelItem wall = Square("Wall", 0, 0, 0);
            InwOaFragment3 fragment = Autodesk.Navisworks.Api.ComApi.ComApiBridge.ToInwOaPath(wall).Fragments().Cast<InwOaFragment3>().Single();
            foreach (bool normals in new[] { false, true })
            {
                CommonSettings.getSettings.Normals = normals;
                // A fresh collector is made for each setting, so normals gathered in the first
                // pass cannot carry over into the second.
                InwSimplePrimitivesCB collector = (InwSimplePrimitivesCB)part.Create(part.Collector);
                fragment.GenerateSimplePrimitives(nwEVertexProperty.eNORMAL, collector);
                VMFace collected = (VMFace)collector.GetType().GetProperty("Facedata").GetValue(collector);
                Assert.Equal(6, collected.vertices.Count);
                Assert.Equal(new Point3D(1, 1, 0), collected.vertices[2]);
                // The square's fragment gives two triangles, so 6 corners, and 6 normals are
                // expected only when the Normals setting is on. The last normal points up, as
                // (0,0,1).
                Assert.Equal(normals ? 6 : 0, collected.normals.Count);
                if (normals)
                {
                    Assert.Equal(new Point3D(0, 0, 1), collected.normals[5]);
                }
            }
        }

        [Theory]
        [InlineData("001")]
        [InlineData("005")]
        public void CollectorsSkipATriangleWhoseVertexCarriesNoNormal(string number)
        {
            Part part = Part.All[number];
            CommonSettings.getSettings.Normals = true;
            // The vertex is built through its non-public constructor, with coordinates and an
            // empty normal array, so it carries no normal.
            InwSimpleVertex vertex = (InwSimpleVertex)Activator.CreateInstance(typeof(InwSimpleVertex),
                BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { new float[] { 1, 2, 3 }, new float[0] }, null);
            InwSimplePrimitivesCB collector = (InwSimplePrimitivesCB)part.Create(part.Collector);
            collector.Triangle(vertex, vertex, vertex);
            VMFace collected = (VMFace)collector.GetType().GetProperty("Facedata").GetValue(collector);
            // With Normals on, the whole triangle is expected to be dropped, leaving neither
            // vertices nor normals.
            Assert.Empty(collected.vertices);
            Assert.Empty(collected.normals);
        }
    }
}
