using Rhino;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ELDEREX
{
  /// <summary>
  /// Represents a class designed to calculate points transposition from one mesh to another,
  /// utilizing topological matrix transformations and 3d techniques.
  /// </summary>
  public class MeshPingPong
  {
    // class designed to calculate points transposition from one mesh to another,
    // utilizing topological matrix transformations and 3d techniques.

    private Mesh meshFrom;
    /// <summary>
    /// Paired with meshFrom by face index; both meshes need the same face topology.
    /// </summary>
    private Mesh meshTo;

    private Triangle3d[] tab_TrianglesFrom;
    /// <summary>
    /// Unit normals from (B-A)x(C-A), so their sign follows the vertex winding rather than stored
    /// normals.
    /// </summary>
    private Vector3d[] tab_TrianglesNormalsFrom;
    private Triangle3d[] tab_TrianglesTo;
    private Vector3d[] tab_TrianglesNormalsTo;
    public int countLimit;

    /// <summary>
    /// Constructs a new MeshPingPong object.
    /// </summary>
    /// <param name="arg_meshFrom">The mesh from which the transformation originates.</param>
    /// <param name="arg_meshTo">The mesh to which the transformation is applied.</param>
    public MeshPingPong ( Mesh arg_meshFrom, Mesh arg_meshTo )
    {
      meshFrom = arg_meshFrom.DuplicateMesh();
      meshTo = arg_meshTo.DuplicateMesh();
      CalculateMatrixTransformation();
    }

    /// <summary>
    /// Calculates the transformation matrix from one mesh to another by computing the vector cross products for corresponding faces.
    /// Throws an exception if the source and target meshes do not have the same number of vertices or faces.
    /// </summary>
    private void CalculateMatrixTransformation ()
    {

      if ( meshFrom.Vertices.Count != meshTo.Vertices.Count || meshFrom.Faces.Count != meshTo.Faces.Count )
      {
        // Only counts are checked; the vertex order of each paired face must also match for the
        // barycentric map to hold.
        throw new Exception( "MeshTools:MeshFlatten : Not the same size in MeshFrom and MeshTo" );
      }

      SplitQuads( meshFrom );
      SplitQuads( meshTo );

      tab_TrianglesFrom = new Triangle3d[meshTo.Faces.Count];
      tab_TrianglesTo = new Triangle3d[meshTo.Faces.Count];
      tab_TrianglesNormalsFrom = new Vector3d[meshTo.Faces.Count];
      tab_TrianglesNormalsTo = new Vector3d[meshTo.Faces.Count];
      for ( int i = 0 ; i < meshFrom.Faces.Count ; i++ )
      {
        tab_TrianglesFrom[i] = new Triangle3d( meshFrom.Vertices[meshFrom.Faces[i].A], meshFrom.Vertices[meshFrom.Faces[i].B], meshFrom.Vertices[meshFrom.Faces[i].C] );
        // A degenerate triangle gives a zero cross product, and Unitize leaves it zero.
        Vector3d normal = Vector3d.CrossProduct( meshFrom.Vertices[meshFrom.Faces[i].B] - meshFrom.Vertices[meshFrom.Faces[i].A], meshFrom.Vertices[meshFrom.Faces[i].C] - meshFrom.Vertices[meshFrom.Faces[i].A] );
        normal.Unitize();
        tab_TrianglesNormalsFrom[i] = normal;
        tab_TrianglesTo[i] = new Triangle3d( meshTo.Vertices[meshTo.Faces[i].A], meshTo.Vertices[meshTo.Faces[i].B], meshTo.Vertices[meshTo.Faces[i].C] );
        normal = Vector3d.CrossProduct( meshTo.Vertices[meshTo.Faces[i].B] - meshTo.Vertices[meshTo.Faces[i].A], meshTo.Vertices[meshTo.Faces[i].C] - meshTo.Vertices[meshTo.Faces[i].A] );
        normal.Unitize();
        tab_TrianglesNormalsTo[i] = normal;
      }

    }

    private static void SplitQuads ( Mesh mesh )
    {
      int faceCount = mesh.Faces.Count;
      for ( int i = 0 ; i < faceCount ; i++ )
      {
        MeshFace face = mesh.Faces[i];
        if ( face.IsQuad )
        {
          mesh.Faces.SetFace( i, face.A, face.B, face.C );
          mesh.Faces.AddFace( face.A, face.C, face.D );
        }
      }
      mesh.FaceNormals.ComputeFaceNormals();
    }

    /// <summary>
    /// Transforms a list of points from one mesh to another based on closest points on the source mesh.
    /// </summary>
    /// <param name="arg_lst_pointsFrom">List of points from which to transform.</param>
    /// <param name="maximumDistance">Maximum distance threshold for finding closest points.</param>
    /// <param name="project">Determines if points should be projected onto the target mesh.</param>
    /// <returns>List of transformed points or points with distances to the original points adjusted.</returns>
    public List<Point3d> GetPointsFromTo ( List<Point3d> arg_lst_pointsFrom, double maximumDistance, bool project )
    {
      List<Point3d> lst_TransformedPointsTo = new List<Point3d>();
      if ( arg_lst_pointsFrom != null && arg_lst_pointsFrom.Count > 0 )
      {
        foreach ( Point3d ptFrom in arg_lst_pointsFrom )
        {
          Point3d ptIntersectMesh;
          int faceindex = meshFrom.ClosestPoint( ptFrom, out ptIntersectMesh, maximumDistance );
          if ( faceindex >= 0 )
          {
            lst_TransformedPointsTo.Add( MatrixTransformFromTo( faceindex, ptFrom, project ) );
          }
          else
          {
            //Add a Point3d.Unset when the Point3d do not intersect
            lst_TransformedPointsTo.Add( Point3d.Unset );
          }
        }
      }
      return lst_TransformedPointsTo;
    }

    /// <summary>
    /// Transforms a point from one mesh to another using a specific transformation matrix.
    /// </summary>
    /// <param name="faceIndex">Index of the face in the source mesh from which the point will transform.</param>
    /// <param name="pointFrom">Point to be transformed from the source mesh.</param>
    /// <param name="project">A flag indicating whether the vertical position should be projected onto the target mesh's plane or retained from the source mesh.</param>
    /// <returns>The transformed point in the target mesh.</returns>
    public Point3d MatrixTransformFromTo ( int faceIndex, Point3d pointFrom, bool project )
    {
      double verticalParam = 0;
      // Barycentric coordinates in the source triangle, plus the point's signed offset along that
      // triangle's normal.
      Point2d lastBarycentricCoord = tab_TrianglesFrom[faceIndex].BarycentricCoordsAt( pointFrom, out verticalParam );
      // The same coordinates rebuild the point in the paired target triangle.
      Point3d point3d = tab_TrianglesTo[faceIndex].PointAtBarycentricCoords( lastBarycentricCoord );
      if ( project == true )
      {
        return point3d;
      }
      else
      {
        // The offset is reapplied along the target normal at its original length, not scaled to
        // the target triangle's size.
        return point3d + (tab_TrianglesNormalsTo[faceIndex] * verticalParam);
      }

    }
  }
}
