/*
 * Gathers the triangles of Navisworks geometry into one VMFace as it is handed to this callback
 * object, one primitive at a time. Each Triangle call converts the three COM vertices through
 * getdata and appends their coordinates to Facedata. Normals are appended too, but only while the
 * Normals setting is on. A triangle whose vertex data cannot be read is dropped and does not
 * affect the rest. Lines, points and snap points add nothing.
 */
using System;
using System.Windows.Media.Media3D;
using Autodesk.Navisworks.Api.DocumentParts;
using Autodesk.Navisworks.Api.Interop;
using Autodesk.Navisworks.Api.Interop.ComApi;
using VMModelContainer;

public class MeshFaceCollector : InwSimplePrimitivesCB
{
    /// <summary>
    /// Grows across every Triangle call and is never cleared here; each run of three consecutive
    /// vertices is one triangle, and normals stays in step with it only while the Normals setting
    /// is on.
    /// </summary>
    public VMModelContainer.VMFace Facedata { get; set; }

    public MeshFaceCollector()
    {
        Facedata = new VMFace();
    }

    /// <summary>
    /// Non-triangle primitives are ignored, so only triangles reach Facedata.
    /// </summary>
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

        Facedata.vertices.Add(new Point3D(triangle.vertices[0].X, triangle.vertices[0].Y, triangle.vertices[0].Z));
        Facedata.vertices.Add(new Point3D(triangle.vertices[1].X, triangle.vertices[1].Y, triangle.vertices[1].Z));
        Facedata.vertices.Add(new Point3D(triangle.vertices[2].X, triangle.vertices[2].Y, triangle.vertices[2].Z));

        // The setting is read here and in getdata; triangle.normals holds three entries only when
        // getdata saw it as true.
        if (ProductSettings.CommonSettings.getSettings.Normals == true)
        {
            Facedata.normals.Add(triangle.normals[0]);
            Facedata.normals.Add(triangle.normals[1]);
            Facedata.normals.Add(triangle.normals[2]);
        }
    }

    public VMFace getdata(InwSimpleVertex v1, InwSimpleVertex v2, InwSimpleVertex v3)
    {
        try
        {
            VMFace face = new VMFace();
            // The coord and normal values are handled as Array objects so their elements can be
            // read by index.
            Point3D vertex1;                                   Array va1 = (Array)v1.coord;         
            Point3D vertex2;                                   Array va2 = (Array)v2.coord;
            Point3D vertex3;                                   Array va3 = (Array)v3.coord;
            
            if (ProductSettings.CommonSettings.getSettings.Normals == true)
            {
                Array na1 = (Array)v1.normal;                   Point3D normal1;
                Array na2 = (Array)v2.normal;                   Point3D normal2;
                Array na3 = (Array)v3.normal;                   Point3D normal3;

                // Elements 1, 2 and 3 are taken as X, Y and Z; each is turned into text and parsed
                // back with double.Parse.
                normal1 = new Point3D(double.Parse(na1.GetValue(1).ToString()), double.Parse(na1.GetValue(2).ToString()), double.Parse(na1.GetValue(3).ToString()));
                normal2 = new Point3D(double.Parse(na2.GetValue(1).ToString()), double.Parse(na2.GetValue(2).ToString()), double.Parse(na2.GetValue(3).ToString()));
                normal3 = new Point3D(double.Parse(na3.GetValue(1).ToString()), double.Parse(na3.GetValue(2).ToString()), double.Parse(na3.GetValue(3).ToString()));
                
                face.normals.Add(normal1);
                face.normals.Add(normal2);
                face.normals.Add(normal3);
            }

            
            // For example, a coord array holding 1.5, 0 and 2 at indices 1 to 3 gives Point3D(1.5,
            // 0, 2).
            vertex1 = new Point3D(double.Parse(va1.GetValue(1).ToString()), double.Parse(va1.GetValue(2).ToString()), double.Parse(va1.GetValue(3).ToString()));
            vertex2 = new Point3D(double.Parse(va2.GetValue(1).ToString()), double.Parse(va2.GetValue(2).ToString()), double.Parse(va2.GetValue(3).ToString()));
            vertex3 = new Point3D(double.Parse(va3.GetValue(1).ToString()), double.Parse(va3.GetValue(2).ToString()), double.Parse(va3.GetValue(3).ToString()));

            face.vertices.Add(vertex1);
            face.vertices.Add(vertex2);
            face.vertices.Add(vertex3);

            return face;
        }
        catch
        {
            // Any failure (cast, missing index or unparsable value) drops the whole triangle,
            // including normals already read.
            return null;
        }

    }
}
