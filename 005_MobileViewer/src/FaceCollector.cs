using Autodesk.Navisworks.Api.Interop.ComApi;
using System;
using System.Windows.Media.Media3D;
using VMModelContainer;

using ProductSettings;

/// <summary>
/// Gathers the triangles from every Triangle callback into one VMFace. Normals are included only
/// when the Normals setting is on.
/// </summary>
public class FaceCollector : InwSimplePrimitivesCB
{
    VMFace facedata;
    public VMFace Facedata { get => facedata; set => facedata = value; }

    public FaceCollector()
    {
        facedata = new VMFace();
    }
    /// <summary>
    /// Lines, points and snap points are ignored, so only triangle geometry is collected.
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


    /// <summary>
    /// Each call appends three vertices in callback order. With Normals on, it also appends one
    /// normal per vertex, so both lists grow in step.
    /// </summary>
    public void Triangle(InwSimpleVertex v1, InwSimpleVertex v2, InwSimpleVertex v3)
    {
        VMFace normalize;
        normalize = getdata(v1,v2,v3);
        // getdata gives null when a vertex cannot be read; that triangle is skipped.
        if (normalize == null) return;

        facedata.vertices.Add(new Point3D(normalize.vertices[0].X, normalize.vertices[0].Y, normalize.vertices[0].Z));
        facedata.vertices.Add(new Point3D(normalize.vertices[1].X, normalize.vertices[1].Y, normalize.vertices[1].Z));
        facedata.vertices.Add(new Point3D(normalize.vertices[2].X, normalize.vertices[2].Y, normalize.vertices[2].Z));

        if (CommonSettings.getSettings.Normals)
        {
            facedata.normals.Add(normalize.normals[0]);
            facedata.normals.Add(normalize.normals[1]);
            facedata.normals.Add(normalize.normals[2]);
        }
    }


    /// <summary>
    /// Returns null if any coordinate or normal cannot be read, cast or parsed.
    /// </summary>
    public VMFace getdata(InwSimpleVertex v1, InwSimpleVertex v2, InwSimpleVertex v3)
    {
        try
        {
            Point3D local1 = default(Point3D), normal = default(Point3D);

            VMFace viewmodel = new VMFace();

            // Elements 1 to 3 of the coord array are read as X, Y and Z.
            var bary1var = (System.Array)v1.coord;
            local1 = new Point3D(Double.Parse(bary1var.GetValue(1).ToString()), Double.Parse(bary1var.GetValue(2).ToString()), Double.Parse(bary1var.GetValue(3).ToString()));
            viewmodel.vertices.Add(local1);

            bary1var = (System.Array)v2.coord;
            local1 = new Point3D(Double.Parse(bary1var.GetValue(1).ToString()), Double.Parse(bary1var.GetValue(2).ToString()), Double.Parse(bary1var.GetValue(3).ToString()));
            viewmodel.vertices.Add(local1);

            bary1var = (System.Array)v3.coord;
            local1 = new Point3D(Double.Parse(bary1var.GetValue(1).ToString()), Double.Parse(bary1var.GetValue(2).ToString()), Double.Parse(bary1var.GetValue(3).ToString()));
            viewmodel.vertices.Add(local1);

            if (CommonSettings.getSettings.Normals)
            {
                // Normals are read in the same vertex order as the coordinates, so index i of both
                // lists refers to one vertex.
                var x1 = (System.Array)v1.normal;
                normal = new Point3D(Double.Parse(x1.GetValue(1).ToString()), Double.Parse(x1.GetValue(2).ToString()), Double.Parse(x1.GetValue(3).ToString()));
                viewmodel.normals.Add(normal);

                x1 = (System.Array)v2.normal;
                normal = new Point3D(Double.Parse(x1.GetValue(1).ToString()), Double.Parse(x1.GetValue(2).ToString()), Double.Parse(x1.GetValue(3).ToString()));
                viewmodel.normals.Add(normal);

                x1 = (System.Array)v3.normal;
                normal = new Point3D(Double.Parse(x1.GetValue(1).ToString()), Double.Parse(x1.GetValue(2).ToString()), Double.Parse(x1.GetValue(3).ToString()));
                viewmodel.normals.Add(normal);
            }

            return viewmodel;
        }
        catch(Exception)
        {
            return null;
        }
    }

}
