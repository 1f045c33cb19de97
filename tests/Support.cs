/*
 * Gives the tests reflection access to every plug-in part and a shared starting state. Part.All
 * maps a part number to its assembly, loaded by name, and to the type and method names the tests
 * reach; Create builds a type from that assembly. The PartTests constructor resets the shared
 * settings, the active document and the scene folder, so tests do not see each other's state.
 * Square and Open build geometry and an active document, Call runs any method by name and argument
 * count, and RunExport uses Dialogs to read the exported archive while the first dialog is open.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using Autodesk.Navisworks.Api;
using NavisworksHost;
using ProductSettings;

namespace Tests
{
    /// <summary>Where each plug-in part keeps what the tests reach, by the names its files use.</summary>
    public sealed class Part
    {
        /// <summary>
        /// The dictionary is keyed by Number, so a repeated number would throw while the type is
        /// first initialised; each assembly is also loaded then, and a missing one fails that
        /// initialisation.
        /// </summary>
        public static readonly Dictionary<string, Part> All = new[]
        {
            new Part("001", "001_MobileViewerPlugin", "MobileViewerPlugin.MobileViewerCommand", "NavisworksExport.SceneExporter", "ShowExportDialog", "ExportScene",
                "BuildIndexedFace", "OptimizeFaces", "PrimitiveFaceCollector", "UnitConversion.UnitScaleConverter",
                new[] { "GetScaleFromUnitEnum", "GetScaleFromDocumentUnits", "ResolveSettingsUnitScale" }, "\\MobileViewer_Help.html"),
            new Part("002", "002_ModelExport", "NavisworksMobileViewer.MobileViewCommand", "ModelExport.NavisworksExporter", "ExportActiveDocument", "exportEpic",
                "ReindexFace", "ReindexPartFaces", "PrimitiveFaceCollector", "UnitConversion.UnitScaleConverter",
                new[] { "GetDocumentScale", "GetInverseDocumentScale", "GetScaleFromSettings" }, null),
            new Part("003", "003_ExportSettings", "NavisworksMobileViewer.MobileViewerCommand", "MobileViewExport.SceneExporter", "ExportScene", "CollectGeometry",
                "WeldFace", "WeldPartFaces", "MeshFaceCollector", "ExportSettings.UnitScaleCalculator",
                new[] { "GetDocumentUnitToMetres", "GetCentimetresToDocumentUnit", "ResolveUnitScale" }, "//Help_EN.pdf"),
            new Part("004", "004_ModelExport", "NavisworksMobileViewer.MobileViewerCommand", "ModelExport.ModelExporter", "PromptAndExport", "Export",
                "DeduplicateFace", "DeduplicateFaces", "FaceCollector", "UnitConversion.UnitConverter",
                new[] { "GetDocumentScale", "GetInverseDocumentScale", "GetScaleFromSettings" }, "/Resources/NavisworksMobile.chm"),
            new Part("005", "005_MobileViewer", "MobileViewer.MobileViewerCommand", "NavisworksExporter.SceneExporter", "ExportModel", "ExportScene",
                "RebuildFace", "RebuildFaces", "FaceCollector", "UnitConversion.UnitConverter",
                new[] { "GetDocumentUnitScale", "GetInverseUnitScale", "GetUnitScale" }, "\\Users_Manual_v1.pdf"),
        }.ToDictionary(part => part.Number);

        private Part(string number, string assembly, string command, string exporter, string export, string exportBehindCheck,
            string faceRebuilder, string partRebuilder, string collector, string converter, string[] unitTables, string helpDocument)
        {
            Number = number;
            Assembly = Assembly.Load(assembly);
            Command = command;
            Exporter = exporter;
            Export = export;
            ExportBehindCheck = exportBehindCheck;
            FaceRebuilder = faceRebuilder;
            PartRebuilder = partRebuilder;
            Collector = collector;
            Converter = converter;
            UnitTables = unitTables;
            HelpDocument = helpDocument;
        }

        public string Number { get; }
        public Assembly Assembly { get; }
        public string Command { get; }
        public string Exporter { get; }
        public string Export { get; }
        public string ExportBehindCheck { get; }
        public string FaceRebuilder { get; }
        public string PartRebuilder { get; }
        public string Collector { get; }
        public string Converter { get; }
        /// <summary>Metres per document unit, document units per centimetre, and the factor that adds the settings unit.</summary>
        public string[] UnitTables { get; }
        /// <summary>The help document's path after the folder above the assembly, as TryShowCommandHelp builds it.</summary>
        public string HelpDocument { get; }

        /// <summary>
        /// GetType is called with throwOnError set, so an unknown type name throws instead of
        /// returning null; the second argument to CreateInstance allows non-public parameterless
        /// constructors.
        /// </summary>
        public object Create(string typeName)
        {
            return Activator.CreateInstance(Assembly.GetType(typeName, true), true);
        }

        public override string ToString()
        {
            return Number;
        }
    }

    /// <summary>
    /// Each test starts with the shipped settings, no active document, and no scene left by another.
    /// </summary>
    public abstract class PartTests
    {
        /// <summary>
        /// All tests share this folder under the temp path, and RunExport looks for the archive
        /// inside it.
        /// </summary>
        public static readonly string SceneFolder = Path.Combine(Path.GetTempPath(), "#634");

        protected PartTests()
        {
            // The values are set on the object that getSettings returns, so each test starts with
            // the same unit, detailing, flags and accuracy, whatever an earlier test changed.
            CommonSettings settings = CommonSettings.getSettings;
            settings.Unit = "Meters";
            settings.Detailing = 0;
            settings.SectionBox = true;
            settings.Normals = false;
            settings.Y_Z_Flip = true;
            settings.Accuracy = 5;
            Application.ActiveDocument = null;
            // The folder is deleted with its contents so that RunExport cannot read an archive
            // left by an earlier test as this test's scene.
            if (Directory.Exists(SceneFolder))
            {
                Directory.Delete(SceneFolder, true);
            }
        }

        public static IEnumerable<object[]> Parts
        {
            // Yields one single-element argument row per part number, in the dictionary's key
            // order.
            get { return Part.All.Keys.Select(number => new object[] { number }); }
        }

        /// <summary>A flat square of two triangles with its corner at (x, y, z).</summary>
        protected static ModelItem Square(string name, double x, double y, double z, double size = 1, double[] localToWorld = null)
        {
            ModelItem item = new ModelItem(name);
            // Nine doubles make one triangle: (x,y,z), (x+size,y,z), (x+size,y+size,z), then
            // (x,y,z), (x+size,y+size,z), (x,y+size,z). At (0,0,0) with size 1 these cover the
            // unit square in the plane z = 0. localToWorld is passed on as given, null by default.
            item.AddFragment(new[]
            {
                x, y, z, x + size, y, z, x + size, y + size, z,
                x, y, z, x + size, y + size, z, x, y + size, z
            }, localToWorld);
            return item;
        }

        /// <summary>Makes a saved document with these root items the active one.</summary>
        protected static Document Open(params ModelItem[] roots)
        {
            // A fixed file name is set so that the document counts as saved.
            Document document = new Document { FileName = "/models/Tower.nwd" };
            foreach (ModelItem root in roots)
            {
                document.Models.RootItems.Add(root);
            }
            Application.ActiveDocument = document;
            return document;
        }

        protected static object Call(object target, string method, params object[] args)
        {
            // A Type can be passed as the target to reach static methods; in that case null is
            // passed as the instance when the method is invoked.
            Type type = target as Type ?? target.GetType();
            // Matching uses only the name and the parameter count, at any visibility. When
            // overloads share a count, the first one reflection returns is used; if none match,
            // First throws InvalidOperationException.
            MethodInfo info = type.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
                .First(m => m.Name == method && m.GetParameters().Length == args.Length);
            try
            {
                return info.Invoke(target is Type ? null : target, args);
            }
            catch (TargetInvocationException e)
            {
                // Rethrowing the inner exception lets tests expect the exception the method itself
                // threw rather than the reflection wrapper, though its stack trace starts again
                // here.
                throw e.InnerException;
            }
        }

        /// <summary>Runs an action while every dialog it opens is recorded and closed.</summary>
        protected static IList<string> Dialogs(Action action, Action<string> whileOpen = null)
        {
            // Shown is read before the using block disposes the watcher, so the list holds every
            // dialog recorded while the action ran.
            using (DialogWatcher watcher = new DialogWatcher(TimeSpan.FromMilliseconds(100), whileOpen))
            {
                action();
                return watcher.Shown;
            }
        }

        /// <summary>The result of a part's export behind the licence check.</summary>
        protected sealed class Export
        {
            public bool Result;
            public IList<string> Dialogs;
            public string Obj;
            public string Target;

            public string[] Lines(string prefix)
            {
                // Obj is split on '\n' only, so with CRLF line endings each returned line keeps
                // its trailing '\r'; a null Obj gives an empty array.
                return Obj == null ? new string[0] : Obj.Split('\n').Where(line => line.StartsWith(prefix)).ToArray();
            }
        }

        /// <summary>
        /// Calls the private method that follows the part's licence check, with a new exporter and a
        /// target file (a new one in the temp folder unless given); the scene is read from the
        /// archive EpicWriter left, while the first dialog after it is open, before the export
        /// deletes its folder.
        /// </summary>
        protected static Export RunExport(Part part, string target = null)
        {
            // By default the target is named after the part number. Any existing file is deleted
            // first, so an output from an earlier run cannot pass for this one.
            Export run = new Export { Target = target ?? Path.Combine(Path.GetTempPath(), "export-" + part.Number + ".epic") };
            if (File.Exists(run.Target))
            {
                File.Delete(run.Target);
            }
            string archive = Path.Combine(SceneFolder, "#634.EPICZIP");
            object exporter = part.Create(part.Exporter);
            // The callback reads the archive once, on the first dialog shown after the archive
            // exists; Obj stays as it is for later dialogs, even if the archive changes.
            run.Dialogs = Dialogs(() => run.Result = (bool)Call(exporter, part.ExportBehindCheck, run.Target), shown =>
            {
                if (run.Obj == null && File.Exists(archive))
                {
                    run.Obj = ReadObj(File.ReadAllBytes(archive));
                }
            });
            return run;
        }

        protected static string ReadObj(byte[] archive)
        {
            // The archive bytes are read from memory, so the file can be deleted afterwards;
            // GetEntry returns null when there is no such entry, and Open then throws.
            using (ZipArchive zip = new ZipArchive(new MemoryStream(archive)))
            using (StreamReader reader = new StreamReader(zip.GetEntry("#634.obj").Open()))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
