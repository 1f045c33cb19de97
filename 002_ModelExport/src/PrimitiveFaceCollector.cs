/*
 * Collects triangle geometry from a Navisworks COM primitive walk into one VMFace. Navisworks
 * calls Triangle once per triangle on this callback object, while lines, points and snap points
 * are ignored. getdata reads each triangle's vertex arrays, and the result is appended to
 * Facedata. After the walk, the caller reads Facedata to get all triangles as consecutive vertex
 * triples, plus matching normal triples when the Normals setting is on.
 */
using System;
using Autodesk.Navisworks.Api.Interop.ComApi;
using System.Windows.Media.Media3D;
using VMModelContainer;
using ProductSettings;

public class PrimitiveFaceCollector : InwSimplePrimitivesCB
{
    /// <summary>
    /// Backing field for Facedata and the accumulator that every Triangle call appends to, until
    /// the property is reassigned.
    /// </summary>
    private VMFace face;
    public PrimitiveFaceCollector()
    {
        Facedata = new VMFace();
    }

    public VMFace Facedata { get => face; set => face = value; } 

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
        VMFace triangle = getdata(v1, v2, v3);
        // getdata gives null when a vertex cannot be read; that triangle is skipped.
        if (triangle == null) return;

        // Vertices are appended in call order, so entries 3k to 3k+2 form triangle k; for the
        // second triangle those are entries 3, 4 and 5.
        face.vertices.Add(new Point3D(triangle.vertices[0].X, triangle.vertices[0].Y, triangle.vertices[0].Z));
        face.vertices.Add(new Point3D(triangle.vertices[1].X, triangle.vertices[1].Y, triangle.vertices[1].Z));
        face.vertices.Add(new Point3D(triangle.vertices[2].X, triangle.vertices[2].Y, triangle.vertices[2].Z));

        // The setting is read again here; normals are added three per triangle, keeping them
        // aligned index for index with the vertices.
        if ((ProductSettings.CommonSettings.getSettings.Normals))
        {
            face.normals.Add(triangle.normals[0]);
            face.normals.Add(triangle.normals[1]);
            face.normals.Add(triangle.normals[2]);
        }
    }


    public VMFace getdata(InwSimpleVertex v1, InwSimpleVertex v2, InwSimpleVertex v3)
    {
        try
        {
            // This local face shadows the class field, so the triangle is built in a fresh VMFace
            // and nothing is written to Facedata here.
            VMFace face = new VMFace();
            Point3D p1, p2, p3;

            Array arrp = (Array)v1.coord, arrn;
            // Reads elements 1 to 3 of the coordinate array, so the array is indexed from 1; each
            // value goes through a string before conversion to double.
            p1 = new Point3D(Convert.ToDouble(arrp.GetValue(1).ToString()), Convert.ToDouble(arrp.GetValue(2).ToString()), Convert.ToDouble(arrp.GetValue(3).ToString()));

            arrp = (Array)v2.coord;
            p2 = new Point3D(Convert.ToDouble(arrp.GetValue(1).ToString()), Convert.ToDouble(arrp.GetValue(2).ToString()), Convert.ToDouble(arrp.GetValue(3).ToString()));

            arrp = (Array)v3.coord;
            p3 = new Point3D(Convert.ToDouble(arrp.GetValue(1).ToString()), Convert.ToDouble(arrp.GetValue(2).ToString()), Convert.ToDouble(arrp.GetValue(3).ToString()));

            face.vertices.Add(p1);
            face.vertices.Add(p2);
            face.vertices.Add(p3);

            //normals

            if (ProductSettings.CommonSettings.getSettings.Normals)
            {
                Point3D n1, n2, n3;

                // Normals are read only when the setting is on and are stored as Point3D values
                // holding the x, y and z components.
                arrn = (Array)v1.normal;
                n1 = new Point3D(Convert.ToDouble(arrn.GetValue(1).ToString()), Convert.ToDouble(arrn.GetValue(2).ToString()), Convert.ToDouble(arrn.GetValue(3).ToString()));
                face.normals.Add(n1);

                arrn = (Array)v2.normal;
                n2 = new Point3D(Convert.ToDouble(arrn.GetValue(1).ToString()), Convert.ToDouble(arrn.GetValue(2).ToString()), Convert.ToDouble(arrn.GetValue(3).ToString()));
                face.normals.Add(n2);

                arrn = (Array)v3.normal;
                n3 = new Point3D(Convert.ToDouble(arrn.GetValue(1).ToString()), Convert.ToDouble(arrn.GetValue(2).ToString()), Convert.ToDouble(arrn.GetValue(3).ToString()));
                face.normals.Add(n3);
            }

            return face;
        }
        catch
        {
            // Any failure while reading or converting a vertex returns null for the whole
            // triangle, so a partly read triangle never reaches the accumulator.
            return null;
        }
    }
}
