using System;
using Autodesk.Navisworks.Api;
using Autodesk.Navisworks.Api.Interop;
using Autodesk.Navisworks.Api.Interop.ComApi;
using VMModelContainer;
using System.Windows.Media.Media3D;
using Point3D = System.Windows.Media.Media3D.Point3D;

//readly simple primitives class. for triangular extraction from navis 
// from COM api. 

public class FaceCollector : InwSimplePrimitivesCB 
{
    /// <summary>
    /// Keeps the corners of every triangle in arrival order, three points per triangle; normals,
    /// when enabled, follow the same order.
    /// </summary>
    public VMFace Facedata { get; set; }

    public FaceCollector() 
    {               
        Facedata = new VMFace();
    }
   /// <summary>
   /// Only triangles are kept; lines, points and snap points from the geometry callback are
   /// ignored.
   /// </summary>
   public void Line(InwSimpleVertex v1, InwSimpleVertex v2)  {    }
    public void Point(InwSimpleVertex v1) { }
    public void SnapPoint(InwSimpleVertex v1) {  }

     /// <summary>
     /// Each call appends exactly three vertices, so the vertex count stays a multiple of three.
     /// </summary>
     public void Triangle(InwSimpleVertex v1, InwSimpleVertex v2, InwSimpleVertex v3) 
     {
        VMFace e = getdata(v1, v2, v3);
        // getdata gives null when a vertex cannot be read; that triangle is skipped.
        if (e == null) return;

        Facedata.vertices.Add(new Point3D(e.vertices[0].X, e.vertices[0].Y, e.vertices[0].Z));
        Facedata.vertices.Add(new Point3D(e.vertices[1].X, e.vertices[1].Y, e.vertices[1].Z));
        Facedata.vertices.Add(new Point3D(e.vertices[2].X, e.vertices[2].Y, e.vertices[2].Z));
        // Same setting as in getdata, so e.normals holds three entries whenever this branch runs.
        if(ProductSettings.CommonSettings.getSettings.Normals) 
        {
            Facedata.normals.Add(e.normals[0]);
            Facedata.normals.Add(e.normals[1]);
            Facedata.normals.Add(e.normals[2]);
        }
     }

    public VMFace getdata(InwSimpleVertex v1, InwSimpleVertex v2, InwSimpleVertex v3) 
    {
        try 
        {
            VMFace f = new VMFace();
            Point3D u;
            Point3D v;

            // Indices 1 to 3 are read, so these arrays are expected to start at index 1; each
            // value is converted through its string form.
            System.Array c = (System.Array)v1.coord;
            v = new Point3D(double.Parse(c.GetValue(1).ToString()),
                    double.Parse(c.GetValue(2).ToString()),
                    double.Parse(c.GetValue(3).ToString()));

            f.vertices.Add(v);

            System.Array a = (System.Array)v2.coord;
            v = new Point3D(double.Parse(a.GetValue(1).ToString()),
                    double.Parse(a.GetValue(2).ToString()),
                    double.Parse(a.GetValue(3).ToString()));

            f.vertices.Add(v);

            System.Array k = (System.Array)v3.coord;
            v = new Point3D(double.Parse(k.GetValue(1).ToString()),
                        double.Parse(k.GetValue(2).ToString()),
                        double.Parse(k.GetValue(3).ToString()));

            f.vertices.Add(v);
            // Normals are gathered in the same corner order v1, v2, v3 as the points.
            if(ProductSettings.CommonSettings.getSettings.Normals) 
            {
                System.Array g = (System.Array)v1.normal;
                u = new Point3D(double.Parse(g.GetValue(1).ToString()),
                        double.Parse(g.GetValue(2).ToString()),
                        double.Parse(g.GetValue(3).ToString()));

                f.normals.Add(u);

                System.Array j = (System.Array)v2.normal;
                u = new Point3D(double.Parse(j.GetValue(1).ToString()),
                        double.Parse(j.GetValue(2).ToString()),
                        double.Parse(j.GetValue(3).ToString()));

                f.normals.Add(u);

                System.Array t = (System.Array)v3.normal;
                u = new Point3D(double.Parse(t.GetValue(1).ToString()),
                        double.Parse(t.GetValue(2).ToString()),
                        double.Parse(t.GetValue(3).ToString()));

                f.normals.Add(u);
            }
            return f;
        } catch (Exception) { }
        return null;
    } 
 }
