/*
 * Gathers triangle geometry from Navisworks COM primitive callbacks into one VMFace. Each Triangle
 * callback reads its three vertices through getdata, which turns the COM coordinate arrays into
 * Point3D values, then appends them to Facedata. Normals are read and stored only while
 * CommonSettings' Normals option is on. Line, point and snap-point callbacks collect nothing, and
 * results keep accumulating in Facedata across callbacks until the caller reads or replaces it.
 */
using Autodesk.Navisworks.Api.Interop.ComApi;
using System;
using System.Windows.Media.Media3D;
using VMModelContainer;

using ProductSettings;

public class FaceCollector : InwSimplePrimitivesCB
{
    /// <summary>
    /// Holds a flat vertex list, three entries per triangle, plus normals in the same order when
    /// they are enabled.
    /// </summary>
    VMFace facedata;
    public VMFace Facedata { get => facedata; set => facedata = value; }

    public FaceCollector()
    {
        facedata = new VMFace();
    }
    public void Line(InwSimpleVertex v1, InwSimpleVertex v2)
    {

    }
    public void Point(InwSimpleVertex v1)
    {

    }
    public void SnapPoint(InwSimpleVertex v1)
    {

    }


    public void Triangle(InwSimpleVertex v1, InwSimpleVertex v2, InwSimpleVertex v3)
    {
        VMFace triangle;
        triangle = getdata(v1,v2,v3);
        // getdata gives null when a vertex cannot be read; that triangle is skipped.
        if (triangle == null) return;

        // Vertices are appended in callback order, so triangle n fills entries 3n to 3n+2; for
        // example, the second triangle fills indices 3, 4 and 5.
        facedata.vertices.Add(new Point3D(triangle.vertices[0].X, triangle.vertices[0].Y, triangle.vertices[0].Z));
        facedata.vertices.Add(new Point3D(triangle.vertices[1].X, triangle.vertices[1].Y, triangle.vertices[1].Z));
        facedata.vertices.Add(new Point3D(triangle.vertices[2].X, triangle.vertices[2].Y, triangle.vertices[2].Z));

        // Normals are appended three per triangle in the same order as the vertices, so vertex i
        // pairs with normal i.
        if (CommonSettings.getSettings.Normals)
        {
            facedata.normals.Add(triangle.normals[0]);
            facedata.normals.Add(triangle.normals[1]);
            facedata.normals.Add(triangle.normals[2]);
        }
    }


    /// <summary>
    /// Builds a separate VMFace for one triangle instead of writing into Facedata, so a failure
    /// partway through leaves Facedata unchanged.
    /// </summary>
    public VMFace getdata(InwSimpleVertex v1, InwSimpleVertex v2, InwSimpleVertex v3)
    {
        try
        {
            Point3D vertex = default(Point3D), normal = default(Point3D);

            VMFace face = new VMFace();

            var coords = (System.Array)v1.coord;
            // Elements 1, 2 and 3 of the array are read as X, Y and Z, and each goes through
            // ToString and Double.Parse, which parses with the current culture.
            vertex = new Point3D(Double.Parse(coords.GetValue(1).ToString()), Double.Parse(coords.GetValue(2).ToString()), Double.Parse(coords.GetValue(3).ToString()));
            face.vertices.Add(vertex);

            coords = (System.Array)v2.coord;
            vertex = new Point3D(Double.Parse(coords.GetValue(1).ToString()), Double.Parse(coords.GetValue(2).ToString()), Double.Parse(coords.GetValue(3).ToString()));
            face.vertices.Add(vertex);

            coords = (System.Array)v3.coord;
            vertex = new Point3D(Double.Parse(coords.GetValue(1).ToString()), Double.Parse(coords.GetValue(2).ToString()), Double.Parse(coords.GetValue(3).ToString()));
            face.vertices.Add(vertex);

            if (CommonSettings.getSettings.Normals)
            {
                // Normals are read the same way, at indices 1 to 3 of each vertex's normal array.
                var normals = (System.Array)v1.normal;
                normal = new Point3D(Double.Parse(normals.GetValue(1).ToString()), Double.Parse(normals.GetValue(2).ToString()), Double.Parse(normals.GetValue(3).ToString()));
                face.normals.Add(normal);

                normals = (System.Array)v2.normal;
                normal = new Point3D(Double.Parse(normals.GetValue(1).ToString()), Double.Parse(normals.GetValue(2).ToString()), Double.Parse(normals.GetValue(3).ToString()));
                face.normals.Add(normal);

                normals = (System.Array)v3.normal;
                normal = new Point3D(Double.Parse(normals.GetValue(1).ToString()), Double.Parse(normals.GetValue(2).ToString()), Double.Parse(normals.GetValue(3).ToString()));
                face.normals.Add(normal);
            }

            return face;
        }
        catch(Exception)
        {
            // Any failure, such as a value that is not an array or an element that does not parse,
            // discards the whole triangle.
            return null;
        }
    }

}
