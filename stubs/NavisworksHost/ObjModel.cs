// Part of the host example (stand-in for the host program): opens a Wavefront OBJ file as a document.
// Each object or group becomes one item under a root item named after the file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Autodesk.Navisworks.Api;

namespace NavisworksHost
{
    public static class ObjModel
    {
        public static Document Open(string path, Units units)
        {
            Document document = new Document { FileName = Path.GetFullPath(path), Units = units };
            ModelItem root = new ModelItem(Path.GetFileName(path));
            document.Models.RootItems.Add(root);
            List<double[]> vertices = new List<double[]>();
            ModelItem item = root;
            List<double> triangles = new List<double>();
            foreach (string line in File.ReadAllLines(path))
            {
                string[] words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                {
                    continue;
                }
                switch (words[0])
                {
                    case "o":
                    case "g":
                        Finish(item, triangles);
                        item = root.AddChild(new ModelItem(string.Join(" ", words.Skip(1))));
                        break;
                    case "v":
                        vertices.Add(words.Skip(1).Take(3).Select(word => double.Parse(word, CultureInfo.InvariantCulture)).ToArray());
                        break;
                    case "f":
                        // A polygon becomes a fan of triangles; indices may be negative (from the end)
                        // and may carry texture and normal indices after a slash.
                        int[] corners = words.Skip(1).Select(word => int.Parse(word.Split('/')[0], CultureInfo.InvariantCulture))
                            .Select(index => index < 0 ? vertices.Count + index : index - 1).ToArray();
                        for (int i = 1; i + 1 < corners.Length; i++)
                        {
                            triangles.AddRange(vertices[corners[0]].Concat(vertices[corners[i]]).Concat(vertices[corners[i + 1]]));
                        }
                        break;
                }
            }
            Finish(item, triangles);
            return document;
        }

        private static void Finish(ModelItem item, List<double> triangles)
        {
            if (triangles.Count > 0)
            {
                item.AddFragment(triangles.ToArray());
                triangles.Clear();
            }
        }
    }
}
