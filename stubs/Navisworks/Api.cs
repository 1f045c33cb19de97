// Stand-in for the host program's API (Autodesk.Navisworks.Api): the application, its active
// document, views, boxes and progress, with only the members that the plug-in parts call, plus the
// public ways that the host example and the tests use to build a document.
using System;
using System.Linq;
using Autodesk.Navisworks.Api.ApplicationParts;
using Autodesk.Navisworks.Api.DocumentParts;
using Autodesk.Navisworks.Api.Interop;

namespace Autodesk.Navisworks.Api
{
    public static class Application
    {
        private static readonly ApplicationPlugins plugins = new ApplicationPlugins();

        /// <summary>Raised when a plug-in begins a progress, so that the host can watch or cancel it.</summary>
        public static event Action<Progress> ProgressBegun;

        public static Document ActiveDocument { get; set; }

        public static ApplicationPlugins Plugins
        {
            get { return plugins; }
        }

        public static Progress BeginProgress(string title, string message)
        {
            Progress progress = new Progress();
            ProgressBegun?.Invoke(progress);
            return progress;
        }

        public static void EndProgress()
        {
        }
    }

    public class Progress
    {
        internal Progress()
        {
        }

        public bool IsCanceled { get; private set; }

        /// <summary>The fraction last reported through Update.</summary>
        public double Fraction { get; private set; }

        /// <summary>What the user's Cancel button does.</summary>
        public void Cancel()
        {
            IsCanceled = true;
        }

        /// <summary>Reports the fraction done; returns false once the user has cancelled.</summary>
        public bool Update(double fraction)
        {
            Fraction = fraction;
            return !IsCanceled;
        }
    }

    public enum Units
    {
        Meters,
        Centimeters,
        Millimeters,
        Feet,
        Inches,
        Yards,
        Kilometers,
        Miles,
        Micrometers,
        Mils,
        Microinches
    }

    public class NativeHandle
    {
    }

    public class Document
    {
        public string FileName { get; set; }
        public Units Units { get; set; }
        public View ActiveView { get; } = new View();
        public DocumentCurrentSelection CurrentSelection { get; } = new DocumentCurrentSelection();
        public DocumentModels Models { get; } = new DocumentModels();

        /// <summary>The box around every root item, leaving hidden ones out when asked.</summary>
        public BoundingBox3D GetBoundingBox(bool ignoreHidden)
        {
            return BoundingBox3D.Around(Models.RootItems.Where(item => !(ignoreHidden && item.IsHidden)).Select(item => item.BoundingBox()));
        }
    }

    public class View
    {
        /// <summary>The section box of this view; null when sectioning is off.</summary>
        public BoundingBox3D SectionBox { get; set; }

        public Viewpoint CreateViewpointCopy()
        {
            return new Viewpoint(new LcOaClipPlaneSet(SectionBox));
        }
    }

    public class Viewpoint
    {
        internal Viewpoint(LcOaClipPlaneSet clipPlanes)
        {
            InternalClipPlanes = clipPlanes;
        }

        public LcOaClipPlaneSet InternalClipPlanes { get; }
    }

    public class Point3D
    {
        public Point3D(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }
    }

    public class BoundingBox3D
    {
        public BoundingBox3D(Point3D min, Point3D max)
        {
            Min = min;
            Max = max;
        }

        public Point3D Min { get; }
        public Point3D Max { get; }

        /// <summary>True for the box around nothing, whose Min lies above its Max.</summary>
        public bool IsEmpty
        {
            get { return Min.X > Max.X || Min.Y > Max.Y || Min.Z > Max.Z; }
        }

        public double SurfaceArea
        {
            get
            {
                if (IsEmpty)
                {
                    return 0;
                }
                double dx = Max.X - Min.X, dy = Max.Y - Min.Y, dz = Max.Z - Min.Z;
                return 2 * (dx * dy + dy * dz + dz * dx);
            }
        }

        /// <summary>True when the two boxes share at least one point; an empty box meets nothing.</summary>
        public bool Intersects(BoundingBox3D other)
        {
            return !IsEmpty && !other.IsEmpty
                && Min.X <= other.Max.X && other.Min.X <= Max.X
                && Min.Y <= other.Max.Y && other.Min.Y <= Max.Y
                && Min.Z <= other.Max.Z && other.Min.Z <= Max.Z;
        }

        internal static BoundingBox3D Around(System.Collections.Generic.IEnumerable<BoundingBox3D> boxes)
        {
            double[] low = { double.PositiveInfinity, double.PositiveInfinity, double.PositiveInfinity };
            double[] high = { double.NegativeInfinity, double.NegativeInfinity, double.NegativeInfinity };
            foreach (BoundingBox3D box in boxes.Where(b => !b.IsEmpty))
            {
                low = new[] { Math.Min(low[0], box.Min.X), Math.Min(low[1], box.Min.Y), Math.Min(low[2], box.Min.Z) };
                high = new[] { Math.Max(high[0], box.Max.X), Math.Max(high[1], box.Max.Y), Math.Max(high[2], box.Max.Z) };
            }
            return new BoundingBox3D(new Point3D(low[0], low[1], low[2]), new Point3D(high[0], high[1], high[2]));
        }
    }
}

namespace Autodesk.Navisworks.Api.DocumentParts
{
    public class DocumentCurrentSelection
    {
        public ModelItemCollection SelectedItems { get; } = new ModelItemCollection();
    }

    public class DocumentModels
    {
        /// <summary>The root item of each model loaded in the document.</summary>
        public ModelItemCollection RootItems { get; } = new ModelItemCollection();

        public ModelItemEnumerableCollection RootItemDescendantsAndSelf
        {
            get { return RootItems.DescendantsAndSelf; }
        }
    }
}

namespace Autodesk.Navisworks.Api.Interop
{
    public class LcOaClipPlaneSet
    {
        private readonly BoundingBox3D box;

        internal LcOaClipPlaneSet(BoundingBox3D box)
        {
            this.box = box;
        }

        /// <summary>The section box; all zero when the view has none.</summary>
        public BoundingBox3D GetBox()
        {
            return box ?? new BoundingBox3D(new Point3D(0, 0, 0), new Point3D(0, 0, 0));
        }
    }
}
