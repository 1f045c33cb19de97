/*
 * Gathers the triangles that the Navisworks COM API reports into one VMFace, acting as the
 * callback invoked for each primitive. Each Triangle call reads its three vertices through getdata
 * and appends them to Facedata.vertices, so that list grows by three points per triangle. With the
 * Normals setting on, the three vertex normals are appended in the same order to Facedata.normals.
 * Line, point and snap point callbacks do nothing.
 */
using Autodesk.Navisworks.Api.Interop.ComApi;
using System.Windows.Media.Media3D;

using VMModelContainer;

public class PrimitiveFaceCollector : InwSimplePrimitivesCB
{
    /// <summary>
    /// Holds every triangle received so far; nothing clears it, so it keeps growing for the
    /// collector's lifetime.
    /// </summary>
    public VMFace Facedata { get; set; }

    public PrimitiveFaceCollector()
    {
        this.Facedata = new VMFace();
    }

    #region InwSimplePrimitivesCB Members  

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
        VMFace vMFace;

        vMFace = getdata(v1, v2, v3);
        // getdata gives null when a vertex cannot be read; that triangle is skipped.
        if (vMFace == null) return;
        // Vertex i and normal i describe the same corner; for example, after two triangles with
        // normals on, both lists hold six entries.
        Facedata.vertices.Add(new Point3D(vMFace.vertices[0].X, vMFace.vertices[0].Y, vMFace.vertices[0].Z));
        Facedata.vertices.Add(new Point3D(vMFace.vertices[1].X, vMFace.vertices[1].Y, vMFace.vertices[1].Z));
        Facedata.vertices.Add(new Point3D(vMFace.vertices[2].X, vMFace.vertices[2].Y, vMFace.vertices[2].Z));

        // The setting is read again here, and normals are appended only when it is on, matching
        // the branch in getdata that filled them.
        if (ProductSettings.CommonSettings.getSettings.Normals == true)
        {
            Facedata.normals.Add(vMFace.normals[0]);
            Facedata.normals.Add(vMFace.normals[1]);
            Facedata.normals.Add(vMFace.normals[2]);
        }
    }
    #endregion
    public VMFace getdata(InwSimpleVertex v1, InwSimpleVertex v2, InwSimpleVertex v3)
    {
        try
        {
            VMFace vMFace = new VMFace();

            Point3D point;
            // coord is a COM array whose elements 1 to 3 are read as X, Y and Z, each converted
            // through ToString and double.Parse.
            System.Array arrVertexes = (System.Array)v1.coord;
            point = new Point3D(double.Parse(arrVertexes.GetValue(1).ToString()), double.Parse(arrVertexes.GetValue(2).ToString()), double.Parse(arrVertexes.GetValue(3).ToString()));
            vMFace.vertices.Add(point);
            arrVertexes = (System.Array)v2.coord;
            point = new Point3D(double.Parse(arrVertexes.GetValue(1).ToString()), double.Parse(arrVertexes.GetValue(2).ToString()), double.Parse(arrVertexes.GetValue(3).ToString()));
            vMFace.vertices.Add(point);
            arrVertexes = (System.Array)v3.coord;
            point = new Point3D(double.Parse(arrVertexes.GetValue(1).ToString()), double.Parse(arrVertexes.GetValue(2).ToString()), double.Parse(arrVertexes.GetValue(3).ToString()));
            vMFace.vertices.Add(point);

            if (ProductSettings.CommonSettings.getSettings.Normals == true)
            {
                // Each vertex's normal array is read the same way, using elements 1 to 3.
                arrVertexes = (System.Array)v1.normal;
                Point3D normal = new Point3D(double.Parse(arrVertexes.GetValue(1).ToString()), double.Parse(arrVertexes.GetValue(2).ToString()), double.Parse(arrVertexes.GetValue(3).ToString()));
                vMFace.normals.Add(normal);

                arrVertexes = (System.Array)v2.normal;
                normal = new Point3D(double.Parse(arrVertexes.GetValue(1).ToString()), double.Parse(arrVertexes.GetValue(2).ToString()), double.Parse(arrVertexes.GetValue(3).ToString()));
                vMFace.normals.Add(normal);

                arrVertexes = (System.Array)v3.normal;
                normal = new Point3D(double.Parse(arrVertexes.GetValue(1).ToString()), double.Parse(arrVertexes.GetValue(2).ToString()), double.Parse(arrVertexes.GetValue(3).ToString()));
                vMFace.normals.Add(normal);

            }
            return vMFace;
        }
        catch
        {
            // A failure reading or parsing any coordinate or normal discards the whole triangle,
            // so neither list ever receives a partial entry.
            return null;
        }
    }
}
