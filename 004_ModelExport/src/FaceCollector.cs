/*
 * Collects the triangles of a Navisworks geometry fragment through the COM simple-primitives
 * callback into one VMFace. Each Triangle callback passes its three vertices to getdata, which
 * parses their coordinates into a temporary VMFace, and their normals too when the Normals setting
 * is on. Triangle then appends those values to the shared Facedata, so every three consecutive
 * entries form one triangle. Line, point and snap-point primitives are ignored.
 */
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
    /// Holds the vertices and normals from every Triangle call on this instance, and nothing here
    /// clears it.
    /// </summary>
    public VMFace Facedata { get; set; }

    public FaceCollector() 
    {               
        Facedata = new VMFace();
    }
   /// <summary>
   /// These bodies are empty, so only triangles add anything to Facedata.
   /// </summary>
   public void Line(InwSimpleVertex v1, InwSimpleVertex v2)  {    }
    public void Point(InwSimpleVertex v1) { }
    public void SnapPoint(InwSimpleVertex v1) {  }

     public void Triangle(InwSimpleVertex v1, InwSimpleVertex v2, InwSimpleVertex v3) 
     {
        VMFace triangle = getdata(v1, v2, v3);
        // getdata gives null when a vertex cannot be read; that triangle is skipped.
        if (triangle == null) return;

        // Vertices go in v1, v2, v3 order, and with normals on, normals[i] belongs to vertices[i];
        // for example, entries 3 to 5 in both lists are the second triangle.
        Facedata.vertices.Add(new Point3D(triangle.vertices[0].X, triangle.vertices[0].Y, triangle.vertices[0].Z));
        Facedata.vertices.Add(new Point3D(triangle.vertices[1].X, triangle.vertices[1].Y, triangle.vertices[1].Z));
        Facedata.vertices.Add(new Point3D(triangle.vertices[2].X, triangle.vertices[2].Y, triangle.vertices[2].Z));
        // Same setting as in getdata, so triangle.normals holds three entries whenever this branch runs.
        if(ProductSettings.CommonSettings.getSettings.Normals) 
        {
            Facedata.normals.Add(triangle.normals[0]);
            Facedata.normals.Add(triangle.normals[1]);
            Facedata.normals.Add(triangle.normals[2]);
        }
     }

    /// <summary>
    /// Returns a VMFace with exactly three vertices, plus three normals when the Normals setting is
    /// on, or null if any read fails.
    /// </summary>
    public VMFace getdata(InwSimpleVertex v1, InwSimpleVertex v2, InwSimpleVertex v3) 
    {
        try 
        {
            VMFace face = new VMFace();
            Point3D normal;
            Point3D vertex;

            // coord arrives as an untyped object. Elements 1, 2 and 3 are taken as X, Y and Z, and
            // each goes through ToString and double.Parse, so the element type does not matter as
            // long as its text parses.
            System.Array coords1 = (System.Array)v1.coord;
            vertex = new Point3D(double.Parse(coords1.GetValue(1).ToString()),
                    double.Parse(coords1.GetValue(2).ToString()),
                    double.Parse(coords1.GetValue(3).ToString()));

            face.vertices.Add(vertex);

            System.Array coords2 = (System.Array)v2.coord;
            vertex = new Point3D(double.Parse(coords2.GetValue(1).ToString()),
                    double.Parse(coords2.GetValue(2).ToString()),
                    double.Parse(coords2.GetValue(3).ToString()));

            face.vertices.Add(vertex);

            System.Array coords3 = (System.Array)v3.coord;
            vertex = new Point3D(double.Parse(coords3.GetValue(1).ToString()),
                        double.Parse(coords3.GetValue(2).ToString()),
                        double.Parse(coords3.GetValue(3).ToString()));

            face.vertices.Add(vertex);
            // When the setting is off, face.normals stays empty.
            if(ProductSettings.CommonSettings.getSettings.Normals) 
            {
                System.Array normals1 = (System.Array)v1.normal;
                normal = new Point3D(double.Parse(normals1.GetValue(1).ToString()),
                        double.Parse(normals1.GetValue(2).ToString()),
                        double.Parse(normals1.GetValue(3).ToString()));

                face.normals.Add(normal);

                System.Array normals2 = (System.Array)v2.normal;
                normal = new Point3D(double.Parse(normals2.GetValue(1).ToString()),
                        double.Parse(normals2.GetValue(2).ToString()),
                        double.Parse(normals2.GetValue(3).ToString()));

                face.normals.Add(normal);

                System.Array normals3 = (System.Array)v3.normal;
                normal = new Point3D(double.Parse(normals3.GetValue(1).ToString()),
                        double.Parse(normals3.GetValue(2).ToString()),
                        double.Parse(normals3.GetValue(3).ToString()));

                face.normals.Add(normal);
            }
            return face;
        } catch (Exception) { }
        return null;
    } 
 }
