// Stand-in for the host's model tree (Autodesk.Navisworks.Api.ModelItem and its collections): items
// with their hierarchy, names, state and geometry, enumerated depth-first so that an item's
// descendants follow it directly.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Autodesk.Navisworks.Api.Interop.ComApi;

namespace Autodesk.Navisworks.Api
{
    public class ModelItem
    {
        private static int nextInstance;
        private readonly List<ModelItem> children = new List<ModelItem>();
        internal readonly List<InwOaFragment3> fragments = new List<InwOaFragment3>();

        public ModelItem(string displayName)
        {
            DisplayName = displayName;
            // Each item is its own instance until it is made to share another's geometry.
            InstanceHashCode = ++nextInstance;
        }

        public string DisplayName { get; set; }
        public string ClassName { get; set; } = "";
        public string ClassDisplayName { get; set; } = "";
        public bool IsHidden { get; set; }
        public bool IsInsert { get; set; }
        public int InstanceHashCode { get; set; }
        public ModelItem Parent { get; private set; }

        public bool HasGeometry
        {
            get { return fragments.Count > 0; }
        }

        public ModelItemEnumerableCollection Children
        {
            get { return new ModelItemEnumerableCollection(children); }
        }

        /// <summary>Every item below this one, depth-first: each child is followed by its own descendants.</summary>
        public ModelItemEnumerableCollection Descendants
        {
            get { return new ModelItemEnumerableCollection(children.SelectMany(child => new[] { child }.Concat(child.Descendants))); }
        }

        /// <summary>The parent, its parent, and so on up to the root.</summary>
        public ModelItemEnumerableCollection Ancestors
        {
            get
            {
                List<ModelItem> chain = new List<ModelItem>();
                for (ModelItem up = Parent; up != null; up = up.Parent)
                {
                    chain.Add(up);
                }
                return new ModelItemEnumerableCollection(chain);
            }
        }

        public ModelItem AddChild(ModelItem child)
        {
            child.Parent = this;
            children.Add(child);
            return child;
        }

        /// <summary>
        /// Gives the item one fragment of geometry: triangles as x, y, z triples in the item's own
        /// coordinates (nine values a triangle), an optional local-to-world matrix of 16 values read
        /// row by row with the translation in values 13 to 15, and optional appearance values
        /// (ambient, diffuse, specular and emissive colours, then shininess and transparency).
        /// </summary>
        public void AddFragment(double[] triangles, double[] localToWorld = null, float[] appearance = null)
        {
            fragments.Add(new InwOaFragment3(this, triangles,
                localToWorld ?? new double[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 },
                appearance ?? new float[] { 0.2f, 0.2f, 0.2f, 0.8f, 0.8f, 0.8f, 0, 0, 0, 0, 0, 0, 0.5f, 0 }));
        }

        /// <summary>The world box around this item's own geometry and its descendants'.</summary>
        public BoundingBox3D BoundingBox()
        {
            IEnumerable<double[]> corners = fragments.SelectMany(fragment => fragment.WorldCorners());
            IEnumerable<BoundingBox3D> own = corners.Select(c => new BoundingBox3D(new Point3D(c[0], c[1], c[2]), new Point3D(c[0], c[1], c[2])));
            return BoundingBox3D.Around(own.Concat(children.Select(child => child.BoundingBox())));
        }
    }

    public class ModelItemEnumerableCollection : IEnumerable<ModelItem>
    {
        private readonly IEnumerable<ModelItem> items;

        public ModelItemEnumerableCollection(IEnumerable<ModelItem> items)
        {
            this.items = items;
        }

        public ModelItem First
        {
            get { return items.FirstOrDefault(); }
        }

        public IEnumerator<ModelItem> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class ModelItemCollection : Collection<ModelItem>
    {
        /// <summary>Each item followed by its descendants, in the collection's order.</summary>
        public ModelItemEnumerableCollection DescendantsAndSelf
        {
            get { return new ModelItemEnumerableCollection(this.SelectMany(item => new[] { item }.Concat(item.Descendants))); }
        }
    }
}
