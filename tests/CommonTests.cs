/*
 * Checks the scene writer and the shared settings: the vertex lines a one-triangle part gives
 * under changing scale, accuracy and axis settings, face numbering that runs on across groups, the
 * packed scene archive, a failed save, reading the settings file, and material equality. Each
 * writer test reads back SceneUnderTest.obj from a temporary folder through Written. Settings are
 * changed on the shared CommonSettings.getSettings instance, and the settings reader is reached by
 * name through Call.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using NSEpicWriter;
using ProductSettings;
using VMModelContainer;
using Xunit;
using Point3D = System.Windows.Media.Media3D.Point3D;

namespace Tests
{
    /// <summary>The scene writer and the settings that every part shares.</summary>
    public class CommonTests : PartTests
    {
        /// <summary>
        /// Written reads SceneUnderTest.obj and the archive test opens SceneUnderTest.EPICZIP, so
        /// these tests expect the writer to name its files after the last part of this folder.
        /// </summary>
        private static readonly string Folder = Path.Combine(Path.GetTempPath(), "SceneUnderTest");

        /// <summary>
        /// Builds a part with one face whose indices 1, 2, 3 count the corners from one. Called
        /// with no corners, it still gives a part with a full material, which EqualMaterialsAreOne
        /// uses alone.
        /// </summary>
        private static VMPart Triangle(string name, params Point3D[] corners)
        {
            VMFace face = new VMFace();
            face.vertices.AddRange(corners);
            face.indices.AddRange(new[] { 1, 2, 3 });
            VMPart part = new VMPart(name) { partMaterial = new VMMaterial(new VMColor(1, 0, 0, 1), new VMColor(0, 0, 0, 1), new VMColor(0, 0, 0, 1), new VMColor(0, 0, 0, 1)) };
            part.faceList.Add(face);
            return part;
        }

        /// <summary>
        /// Returns the lines of the written OBJ file that start with the prefix, in file order.
        /// </summary>
        private static string[] Written(string prefix)
        {
            return File.ReadAllLines(Path.Combine(Folder, "SceneUnderTest.obj")).Where(line => line.StartsWith(prefix)).ToArray();
        }

        [Fact]
        public void EpicWriterScalesNarrowsFlipsAndRounds()
        {
            VMPart part = Triangle("A", new Point3D(1.23456, 2, 3), new Point3D(0, 0, 0), new Point3D(1, 0, 0));
            EpicWriter writer = new EpicWriter(Folder);
            writer.write(Folder, new List<VMPart> { part }, 2);
            CommonSettings.getSettings.Accuracy = 2;
            writer.write(Folder, new List<VMPart> { part }, 2);
            CommonSettings.getSettings.Y_Z_Flip = false;
            writer.write(Folder, new List<VMPart> { part }, 2);
            // All three writes go through one writer and end up in one OBJ file, so there are
            // three vertex lines per write, and every third line is the first corner of one write.
            string[] first = Written("v ").Where((line, i) => i % 3 == 0).ToArray();
            // The corner (1.23456, 2, 3) scaled by 2 is (2.46912, 4, 6). With the flip on, y
            // becomes the old z and z becomes minus the old y, giving 6 and -4. The first write is
            // expected to print x as 2.46912 narrowed to float and widened back, with all its
            // digits. Accuracy 2 rounds x to 2.47. With the flip off, 4 and 6 stay as they are.
            Assert.Equal(new[] { "v " + ((double)(float)2.46912).ToString(System.Globalization.CultureInfo.InvariantCulture) + " 6 -4", "v 2.47 6 -4", "v 2.47 4 6" }, first);
        }

        [Fact]
        public void EpicWriterOffsetsFacesPastEverythingWrittenBeforeAndPacksTheScene()
        {
            EpicWriter writer = new EpicWriter(Folder);
            writer.begingroup("A", 0, true);
            writer.write(Folder, new List<VMPart> { Triangle("A", new Point3D(0, 0, 0), new Point3D(1, 0, 0), new Point3D(0, 1, 0)) }, 1);
            writer.begingroup("B", 1, true);
            writer.write(Folder, new List<VMPart> { Triangle("B", new Point3D(0, 0, 0), new Point3D(1, 0, 0), new Point3D(0, 1, 0)) }, 1);
            Assert.True(writer.SaveScene(Folder));
            // The second group's face is expected as 4 5 6: its indices are pushed past the three
            // vertices the first group already wrote. Both groups use material0 because their
            // materials are equal.
            Assert.Equal(new[] { "f 1 2 3", "f 4 5 6" }, Written("f "));
            Assert.Equal(new[] { "usemtl material0", "usemtl material0" }, Written("usemtl "));
            using (ZipArchive zip = ZipFile.OpenRead(Path.Combine(Folder, "SceneUnderTest.EPICZIP")))
            {
                // The archive is expected to hold exactly the OBJ and then the MTL file, in that
                // order.
                Assert.Equal(new[] { "SceneUnderTest.obj", "SceneUnderTest.mtl" }, zip.Entries.Select(entry => entry.FullName));
            }
        }

        [Fact]
        public void SaveSceneAnswersFalseWhenWritingFails()
        {
            EpicWriter writer = new EpicWriter(Folder);
            // The folder is removed after the writer is made, so SaveScene is expected to report
            // the failure as false rather than throw.
            Directory.Delete(Folder, true);
            Assert.False(writer.SaveScene(Folder));
        }

        [Fact]
        public void SettingsAreReadFromTheFileAndKeepDefaultsForWhatItLacks()
        {
            string file = Path.GetTempFileName();
            // The comment line is skipped, and yes and no are read as true and false. SectionBox
            // and Accuracy are not given, so they are expected to keep their defaults, true and 5.
            File.WriteAllLines(file, new[] { "# comment", "Unit=Feet", "Detailing=7", "Normals=yes", "Y_Z_Flip=no" });
            CommonSettings read = (CommonSettings)Call(typeof(CommonSettings), "Read", file);
            Assert.Equal(new object[] { "Feet", 7, true, true, false, 5 },
                new object[] { read.Unit, read.Detailing, read.SectionBox, read.Normals, read.Y_Z_Flip, read.Accuracy });
            CommonSettings missing = (CommonSettings)Call(typeof(CommonSettings), "Read", file + ".missing");
            // A settings file that does not exist is expected to give every default: Meters,
            // detailing 0, section box on, normals off, flip on, accuracy 5.
            Assert.Equal(new object[] { "Meters", 0, true, false, true, 5 },
                new object[] { missing.Unit, missing.Detailing, missing.SectionBox, missing.Normals, missing.Y_Z_Flip, missing.Accuracy });
        }

        [Fact]
        public void EqualMaterialsAreOne()
        {
            VMMaterial red = Triangle("A").partMaterial;
            List<VMMaterial> materials = new List<VMMaterial> { red };
            // B's material is a separate object with the same colours, yet IndexOf finds it at 0,
            // so materials are expected to compare by value. Changing one colour makes them
            // differ.
            Assert.Equal(0, materials.IndexOf(Triangle("B").partMaterial));
            Assert.DoesNotContain(new VMMaterial(red.diffuse, red.ambient, red.specular, new VMColor(1, 1, 1, 1)), materials);
        }
    }
}
