using ClipperLib;
using Rhino;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ELDEREX
{
  /// <summary>
  /// Represents the flattened version of a mesh surface.
  /// It provides methods for transforming curves, points, and planes from the original 3D mesh to the flattened 2D space,
  /// utilizing transformation matrices and barycentric coordinate calculations.
  /// </summary>
  public class MeshFlatten
  {
    //
    // Represents the flattened version of a mesh surface.
    // It provides methods for transforming curves, points, and planes from the original 3D mesh to the flattened 2D space,
    // utilizing transformation matrices and barycentric coordinate calculations.
    //
    private Mesh meshFrom;
    /// <summary>
    /// Starts as a copy of the input with quads split, so vertex and face indices match meshFrom
    /// one for one; PutThirdPoint overwrites vertex positions in place.
    /// </summary>
    private Mesh meshFlattened;
    /// <summary>
    /// One entry per face, indexed the same as meshFrom and meshFlattened; maps that face's 3D
    /// plane onto its flat plane.
    /// </summary>
    private Transform[] tab_Transform3Dto2D;
    private Transform[] tab_Transform2Dto3D;
    /// <summary>
    /// Marks faces already laid out so the breadth-first walk does not queue them again.
    /// </summary>
    private bool[] isFaceFlat;
    /// <summary>
    /// PutThirdPoint relies on at least two of a face's three vertices being flagged before it is
    /// called.
    /// </summary>
    private bool[] isPointFlat;
    /// <summary>
    /// Work queue of faces to lay out; a face waiting in it is not queued a second time.
    /// </summary>
    private List<int> faceToFlatten;
    /// <summary>
    /// Caps the number of queued faces processed, so a mesh with more faces than this stays partly
    /// unflattened.
    /// </summary>
    public int countLimit;

    //
    // Creates a 3D mesh from a set of 2D curves and holes within a specified maximum distance and tolerance.
    // Utilizes a flattened mesh and the provided parameters to compute the transformation from 2D to 3D space.
    // Returns the resulting mesh after processing.
    //
    public Mesh MakeMeshWith2dCurvesNoFaceUse ( List<Curve> lst_contours, List<Curve> lst_holes, double maxDistance, double tolerance, bool parallel)
    {
      List<Polyline> contoursAndHoles = new List<Polyline>();

      //On recupere les lists des Polyline originaux
      if ( lst_contours == null || lst_contours.Count == 0 )
      {
        // With no contours given, the naked edges of the flat pattern serve as the outer boundary.
        contoursAndHoles.AddRange(meshFlattened.GetNakedEdges().ToList());
      }
      else
      {
        contoursAndHoles.AddRange(CurveTools.ConvertCurvesToPolyline( lst_contours, tolerance ).ToList());
      }
      if ( lst_holes != null && lst_holes.Count > 0 )
      {
        contoursAndHoles.AddRange(CurveTools.ConvertCurvesToPolyline( lst_holes, tolerance ).ToList());
      }

      // Groups outlines so that holes stay with the contour that encloses them before
      // triangulating.
      List<List<Polyline>> lst_lst_polylines2d = PrintTools.SortPolygons2D( contoursAndHoles );

      List<Mesh> tabMeshes2d = new List<Mesh>();
      foreach ( List<Polyline> lst_polylines2d in lst_lst_polylines2d )
      {
        Mesh mesh2D = MeshTools.CreateFromSortedListOfPolygons2D( lst_polylines2d, Plane.WorldXY, tolerance );
        Mesh meshToProject = new Mesh();

        //for faster calcul
        Point3d[] tab_points_3d = new Point3d[mesh2D.Vertices.Count];
        if( parallel )
        {
          Parallel.For( 0, mesh2D.Vertices.Count,
                     ( int i ) =>
                     {
                       Point3d pointTransformed = (Point3d)mesh2D.Vertices[i];
                       // Each flat vertex takes the 2D-to-3D transform of the flat face it lies
                       // on; vertices of one triangle may use different faces, so triangles that
                       // span a fold are bent across it.
                       MeshPoint meshPoint = meshFlattened.ClosestMeshPoint( pointTransformed, maxDistance );
                       if ( meshPoint == null ) { meshPoint = meshFlattened.ClosestMeshPoint( pointTransformed, 0.0 ); }

                       // If nothing is found within maxDistance, the nearest face at any
                       // distance is used.
                       pointTransformed.Transform( tab_Transform2Dto3D[meshPoint.FaceIndex] );
                       // Each iteration writes only its own slot, so the parallel loop needs no
                       // lock.
                       tab_points_3d[i] = pointTransformed;
                     } );
        }
        else
        {
          for ( int i = 0 ; i < mesh2D.Vertices.Count ; i++ )
          {
            Point3d pointTransformed = (Point3d)mesh2D.Vertices[i];
            MeshPoint meshPoint = meshFlattened.ClosestMeshPoint( pointTransformed, maxDistance );
            if ( meshPoint == null ) { meshPoint = meshFlattened.ClosestMeshPoint( pointTransformed, 0.0 ); }

            pointTransformed.Transform( tab_Transform2Dto3D[meshPoint.FaceIndex] );
            tab_points_3d[i] = pointTransformed;
          }
        }
        meshToProject.Vertices.AddVertices( tab_points_3d );
        // Vertex order matches mesh2D, so the faces can be reused unchanged.
        meshToProject.Faces.AddFaces( mesh2D.Faces );

        tabMeshes2d.Add( meshToProject );
      }

      Mesh result = new Mesh();
      result.Append( tabMeshes2d );
      // Projection can collapse triangles; degenerate faces are removed before the normals are
      // rebuilt.
      result.Faces.CullDegenerateFaces();
      result.RebuildNormals();
      return SingletonLicence.Instance.ApplyLicenceToMesh( result, 1 );
    }

    //
    // Constructs a mesh from 2D curves and handles potential holes within the mesh.
    // Utilizes a flattened mesh and applies computations in parallel if specified.
    // Returns the constructed mesh.
    //
    public Mesh MakeMeshWith2dCurves ( List<Curve> lst_contours, List<Curve> lst_holes, double tolerance, bool parallel )
    {
      if ( lst_contours == null )
      {
        lst_contours = new List<Curve>();
      }

      List<Polyline> lst_contoursPolyline = CurveTools.ConvertCurvesToPolyline( lst_contours, tolerance ).ToList();
      List<Polyline> lst_holesPolyline = null;
      if ( lst_holes != null && lst_holes.Count > 0 )
      {
        lst_holesPolyline = CurveTools.ConvertCurvesToPolyline( lst_holes, tolerance ).ToList();
      }
      // One sub-mesh per flat face, filled by index, so the parallel branch writes separate slots.
      Mesh[] tab_meshesPerFace = new Mesh[meshFlattened.Faces.Count];
      if ( parallel )
      {
        Parallel.For( 0, meshFlattened.Faces.Count,
               ( int faceIndex ) =>
               {
                 // The two-list overload is used only when holes exist, which skips a difference
                 // pass per face.
                 if ( lst_holesPolyline != null && lst_holesPolyline.Count > 0 )
                 {
                   tab_meshesPerFace[faceIndex] = MakeFace( faceIndex, lst_contoursPolyline, lst_holesPolyline, tolerance );
                 }
                 else
                 {
                   tab_meshesPerFace[faceIndex] = MakeFace( faceIndex, lst_contoursPolyline, tolerance );
                 }
               } );
      }
      else
      {
        for ( int faceIndex = 0 ; faceIndex < meshFlattened.Faces.Count ; faceIndex++ )
        {
          if ( lst_holesPolyline != null && lst_holesPolyline.Count > 0 )
          {
            tab_meshesPerFace[faceIndex] = MakeFace( faceIndex, lst_contoursPolyline, lst_holesPolyline, tolerance );
          }
          else
          {
            tab_meshesPerFace[faceIndex] = MakeFace( faceIndex, lst_contoursPolyline, tolerance );
          }
        }
      }
      Mesh meshToReturn = new Mesh();
      meshToReturn.Append( tab_meshesPerFace );
      return SingletonLicence.Instance.ApplyLicenceToMesh( meshToReturn, 1 );
    }

    //
    // Constructs a 3D mesh representing a face defined by a set of contours in the flattened 2D mesh.
    // Adjusts the mesh representation based on the presence of contour curves to accurately represent the face geometry in 3D.
    //
    public Mesh MakeFace ( int faceIndex, List<Polyline> lst_contours, double tolerance )
    {
      List<Polyline> clippedPolylines = null;
      if ( lst_contours == null || lst_contours.Count == 0 )
      {
        clippedPolylines = new List<Polyline>() { Get2dFaceContour( faceIndex ) };
      }
      else
      {
        // Contours are clipped to this single triangle, so the whole piece uses one rigid
        // transform and stays on that face in 3D.
        clippedPolylines = ClipperLib.Polyline3D.Boolean( ClipperLib.ClipType.ctIntersection,
          new List<Polyline>() { Get2dFaceContour( faceIndex ) }, lst_contours, Plane.WorldXY, tolerance, true );


      }
      List<List<Polyline>> lst_lst_polylines2d = PrintTools.SortPolygons2D( clippedPolylines );

      List<Mesh> tabMeshes2d = new List<Mesh>();
      foreach ( List<Polyline> lst_polylines2d in lst_lst_polylines2d )
      {
        Mesh mesh2D = MeshTools.CreateFromSortedListOfPolygons2D( lst_polylines2d, Plane.WorldXY, tolerance );

        // The flat outline lies on WorldXY and is mapped back onto its own 3D triangle.
        mesh2D.Transform( tab_Transform2Dto3D[faceIndex] );
        tabMeshes2d.Add( mesh2D );
      }

      Mesh result = new Mesh();
      result.Append( tabMeshes2d );
      return result;

    }

    //
    // Makes a face using contour and hole polylines.
    // Adjusts and processes the mesh based on the provided contours and holes, applying transformations.
    //
    public Mesh MakeFace ( int faceIndex, List<Polyline> lst_contours, List<Polyline> lst_holes, double tolerance )
    {
      List<Polyline> clippedPolylines = null;
      if ( lst_contours == null || lst_contours.Count == 0 )
      {
        clippedPolylines = new List<Polyline>() { Get2dFaceContour( faceIndex ) };
      }
      else
      {
        clippedPolylines = ClipperLib.Polyline3D.Boolean( ClipperLib.ClipType.ctIntersection,
          new List<Polyline>() { Get2dFaceContour( faceIndex ) }, lst_contours, Plane.WorldXY, tolerance, true );
      }
      List<Polyline> clippedPolylines2 = clippedPolylines;
      if ( lst_holes != null && lst_holes.Count > 0 )
      {
        // Holes are cut after the intersection with the contours, so a hole removes area only
        // inside this face.
        clippedPolylines2 = ClipperLib.Polyline3D.Boolean( ClipperLib.ClipType.ctDifference, clippedPolylines, lst_holes, Plane.WorldXY, tolerance, true );
      }
      List<List<Polyline>> lst_lst_polylines2d = PrintTools.SortPolygons2D( clippedPolylines2 );

      List<Mesh> tabMeshes2d = new List<Mesh>();
      foreach ( List<Polyline> lst_polylines2d in lst_lst_polylines2d )
      {
        Mesh mesh2D = MeshTools.CreateFromSortedListOfPolygons2D( lst_polylines2d, Plane.WorldXY, tolerance );

        mesh2D.Transform( tab_Transform2Dto3D[faceIndex] );
        tabMeshes2d.Add( mesh2D );
      }

      Mesh result = new Mesh();
      result.Append( tabMeshes2d );
      return result;

    }

    /// <summary>
    /// Constructs a new instance of the MeshFlatten class using the provided 3D and 2D meshes.
    /// </summary>
    /// <param name="arg_mesh3d">The 3D mesh used in the transformation process for computing matrix transformations.</param>
    /// <param name="arg_mesh2d">The 2D mesh used as the initial source for the flattening procedure.</param>
    public MeshFlatten ( Mesh arg_mesh3d, Mesh arg_mesh2d )
    {
      meshFrom = arg_mesh3d.DuplicateMesh();
      // The two meshes must share vertex and face ordering; CalculateMatrixTransformation checks
      // only the counts.
      meshFlattened = arg_mesh2d.DuplicateMesh();
      CalculateMatrixTransformation( meshFrom, meshFlattened );
    }

    /// <summary>
    /// Constructs a new instance of MeshFlatten by flattening the specified mesh using a default limit on the number of faces processed.
    /// </summary>
    /// <param name="mesh">The input mesh to be flattened. It is duplicated internally to ensure the original mesh remains unmodified.</param>
    public MeshFlatten ( Mesh mesh )
      : this( mesh, 20000 )
    {
    }

    /// <summary>
    /// Initializes a new instance of the MeshFlatten class by flattening the provided mesh.
    /// </summary>
    /// <param name="mesh">The input mesh to be flattened.</param>
    /// <param name="limit">The limit on the number of faces to process during the flattening operation.</param>
    public MeshFlatten ( Mesh mesh, int limit )
    {
      countLimit = limit;
      meshFrom = mesh.DuplicateMesh();
      // Quads are split in both copies in the same way, so face indices still match.
      meshFrom.Faces.ConvertQuadsToTriangles();
      meshFrom.FaceNormals.ComputeFaceNormals();
      // Consistent normals are needed because PutThirdPoint uses the face normal to choose the
      // unfold side.
      meshFrom.UnifyNormals();
      // The oriented copy, not the caller's mesh, becomes meshFrom.
      MeshTools.OrientMesh( mesh, ref meshFrom, 1 );
      meshFlattened = mesh.DuplicateMesh();
      meshFlattened.Faces.ConvertQuadsToTriangles();

      isFaceFlat = new bool[meshFlattened.Faces.Count];
      isPointFlat = new bool[meshFlattened.Vertices.Count];

      faceToFlatten = new List<int>();

      for ( int i = 0 ; i < isFaceFlat.Length ; i++ )
      {
        isFaceFlat[i] = false;
      }
      for ( int i = 0 ; i < isPointFlat.Length ; i++ )
      {
        isPointFlat[i] = false;
      }

      // Unfolding is seeded from face 0; faces not reachable from it through shared edges keep
      // their 3D positions.
      MeshFace firstFace = meshFrom.Faces[0];

      int p1 = firstFace.A;
      int p2 = firstFace.B;
      int p3 = firstFace.C;

      // Edge length from p1 in meshFrom to p2 in meshFlattened; the two are still untouched copies
      // of the same vertices here, so this is the 3D edge length.
      double distance = meshFrom.Vertices[p1].DistanceTo( meshFlattened.Vertices[p2] );

      meshFlattened.Vertices[p1] = new Point3f( 0, 0, 0 );
      // The first edge is laid along +Y from the origin, so the pattern's position and rotation
      // are fixed by face 0.
      meshFlattened.Vertices[p2] = new Point3f( 0, (float)distance, 0 );

      isPointFlat[p1] = true;
      isPointFlat[p2] = true;

      PutThirdPoint( 0 );
      PutAdjacentFacesEdges( 0 );

      int count = 0;
      // Breadth-first order: the front of the queue is processed and neighbours go to the back.
      while ( faceToFlatten.Count > 0 && count < countLimit )
      {
        PutThirdPoint( faceToFlatten[0] );
        PutAdjacentFacesEdges( faceToFlatten[0] );
        faceToFlatten.RemoveAt( 0 );
        count++;
      }
      meshFlattened.FaceNormals.ComputeFaceNormals();
      meshFlattened.Normals.ComputeNormals();

      // Transforms are built only after layout, from the final flat positions.
      CalculateMatrixTransformation( meshFrom, meshFlattened );
    }


    //
    // Calculates the transformation matrices needed to convert between 2D and 3D mesh representations by comparing the vertices and faces of the given meshes.
    // Validates the input meshes to ensure they have the same number of vertices and faces before proceeding with the transformation calculation.
    // Throws an exception if the meshes do not meet the criteria.
    //
    private void CalculateMatrixTransformation ( Mesh arg_mesh3d, Mesh arg_mesh2d )
    {
      // Only the counts are checked; faces are paired by index.
      if ( arg_mesh3d.Vertices.Count != arg_mesh2d.Vertices.Count || arg_mesh3d.Faces.Count != arg_mesh2d.Faces.Count )
      {
        throw new Exception( "MeshTools:MeshFlatten : Not the same number of vertices or/and faces in Mesh3d and Mesh2D" );
      }

      tab_Transform3Dto2D = new Transform[arg_mesh2d.Faces.Count];
      tab_Transform2Dto3D = new Transform[arg_mesh2d.Faces.Count];
      for ( int i = 0 ; i < meshFrom.Faces.Count ; i++ )
      {
        Plane plane1 = new Plane( arg_mesh3d.Vertices[arg_mesh3d.Faces[i].A], arg_mesh3d.Vertices[arg_mesh3d.Faces[i].B], arg_mesh3d.Vertices[arg_mesh3d.Faces[i].C] );
        // The B and C indices come from the 3D mesh's faces, which is consistent only while both
        // meshes share face topology.
        Plane plane2 = new Plane( arg_mesh2d.Vertices[arg_mesh2d.Faces[i].A], arg_mesh2d.Vertices[arg_mesh3d.Faces[i].B], arg_mesh2d.Vertices[arg_mesh3d.Faces[i].C] );

        // PlaneToPlane is a rigid map, so a point on face i keeps its distances within that
        // triangle after unfolding.
        tab_Transform3Dto2D[i] = Transform.PlaneToPlane(plane1,plane2);
        tab_Transform2Dto3D[i] = Transform.PlaneToPlane(plane2, plane1);
      }

    }

    //
    // Computes the intersection point between a line and a mesh surface in 3D space. 
    // If a direct intersection isn't found, it projects the line onto the 2D flattened mesh and calculates the intersection point there.
    // Returns the point of intersection if one is found, otherwise returns Point3d.Unset.
    //
    public Point3d GetLineIntersection ( Line line )
    {
      int[] faceIndices;

      Point3d[] pts = Intersection.MeshLine( meshFrom, line, out faceIndices );

      Point3d ptToReturn = Point3d.Unset;
      if ( pts != null && pts.Length > 0 )
      {
        // Only the first hit is kept when the line crosses the mesh several times.
        ptToReturn = MatrixTransform3dTo2d( faceIndices[0], pts[0] );
      }
      else
      {
        Point3d ptClosest1 = Point3d.Unset;
        Point3d ptClosest2 = Point3d.Unset;
        Point3d pt1Transformed = Point3d.Unset;
        Point3d pt2Transformed = Point3d.Unset;

        // The line length is used as the search radius around each end.
        int faceIndex1 = meshFrom.ClosestPoint( line.From, out ptClosest1, line.Length );
        if ( faceIndex1 >= 0 )
        {
          // The end point itself, not its closest point, is transformed, so its offset from the
          // surface carries over as a Z value in the flat space.
          pt1Transformed = MatrixTransform3dTo2d( faceIndex1, line.From );
        }
        int faceIndex2 = meshFrom.ClosestPoint( line.To, out ptClosest2, line.Length );
        if ( faceIndex2 >= 0 )
        {
          pt2Transformed = MatrixTransform3dTo2d( faceIndex2, line.To );
        }
        if ( pt1Transformed != Point3d.Unset && pt2Transformed != Point3d.Unset )
        {
          Line lineTransformed = new Line( pt1Transformed, pt2Transformed );
          double param = 0;
          // With both ends mapped, the flat crossing is where the mapped segment passes through Z
          // = 0.
          if ( Rhino.Geometry.Intersect.Intersection.LinePlane( lineTransformed, Plane.WorldXY, out param ) )
          {
            ptToReturn = lineTransformed.PointAt( param );
          }
        }
      }
      return ptToReturn;
    }

    //
    // Calculates the intersection of a plane with a mesh surface by finding the closest point to the plane's origin.
    // Converts the found point to the equivalent position on the 2D representation of the mesh and sets up a plane at that location.
    //
    public Plane GetPlaneIntersection ( Plane plane, double maxDistance )
    {
      Plane planeToReturn = Plane.Unset;
      Point3d outPoint = Point3d.Unset;
      int faceIndex = meshFrom.ClosestPoint( plane.Origin, out outPoint, maxDistance );
      if ( faceIndex >= 0 )
      {
        // The plane is moved with the transform of the nearest face, so its origin keeps its
        // offset from the surface.
        planeToReturn = MatrixTransform3dTo2d( faceIndex, plane );
      }
      return planeToReturn;
    }

    //
    // Applies the transformation matrix corresponding to the specified face index to transform a 3D point into its 2D representation on the flattened mesh.
    //
    public Point3d MatrixTransform3dTo2d ( int faceIndex, Point3d point3d )
    {
      Point3d point2dTransform = point3d;
      point2dTransform.Transform( tab_Transform3Dto2D[faceIndex] );
      return point2dTransform;
    }

    //
    // Applies a transformation matrix corresponding to the specified face index onto a given 3D plane, 
    // transforming it to a new plane on the corresponding 2D plane.
    //
    public Plane MatrixTransform3dTo2d ( int faceIndex, Plane plane3d )
    {
      Plane plane2dTransform = plane3d;
      plane2dTransform.Transform( tab_Transform3Dto2D[faceIndex] );
      return plane2dTransform;
    }

    //
    // Converts a 3D curve into a list of 2D polylines on the flattened mesh surface within a specified distance and tolerance.
    // Utilizes the closest mesh face to transform points from 3D space to 2D while handling potential discontinuities.
    // Returns a list of projected 2D polylines.
    //
    public List<PolylineCurve> GetProjectedCurve ( Curve curve, double tolerance, double maximumDistance )
    {
      List<PolylineCurve> lst_polylinesProjected = new List<PolylineCurve>();
      Polyline polyline = new Polyline();
      if ( CurveTools.ConvertCurveToPolyline( curve, tolerance, out polyline ) )
      {
        List<Point3d> lst_TransformedPoints = new List<Point3d>();
        foreach ( Point3d pt in polyline )
        {
          Point3d ptIntersectMesh;
          int faceindex = meshFrom.ClosestPoint( pt, out ptIntersectMesh, maximumDistance );
          if ( faceindex >= 0 )
          {
            // The surface point is used, so results lie on the flat pattern at Z = 0.
            lst_TransformedPoints.Add( MatrixTransform3dTo2d( faceindex, ptIntersectMesh ) );
          }
          else
          {
            // A point with no face nearby splits the curve; runs shorter than two points are
            // dropped.
            if ( lst_TransformedPoints.Count >= 2 )
            {
              lst_polylinesProjected.Add( new PolylineCurve( lst_TransformedPoints ) );
            }
            lst_TransformedPoints.Clear();
          }
        }
        if ( lst_TransformedPoints.Count >= 2 )
        {
          lst_polylinesProjected.Add( new PolylineCurve( lst_TransformedPoints ) );
        }
      }
      return lst_polylinesProjected;
    }

    //
    // Returns a list of transformed 3D points based on their projection onto a flattened mesh related to the specified maximum distance.
    //
    public List<Point3d> GetProjectedPoints ( List<Point3d> points, double maximumDistance )
    {
      List<Point3d> lst_TransformedPoints = new List<Point3d>();
      if ( points != null && points.Count > 0 )
      {
        foreach ( Point3d pt3d in points )
        {
          Point3d ptIntersectMesh;
          int faceindex = meshFrom.ClosestPoint( pt3d, out ptIntersectMesh, maximumDistance );
          if ( faceindex >= 0 )
          {
            // Points with no face within range are skipped, so the output may be shorter than the
            // input and indices do not line up.
            lst_TransformedPoints.Add( MatrixTransform3dTo2d( faceindex, ptIntersectMesh ) );
          }
        }
      }
      return lst_TransformedPoints;
    }

    //
    // Transforms the provided 3D points by finding the closest point on the original mesh surface within a given maximum distance, 
    // and then applies a matrix transformation to convert the 3D coordinates to 2D.
    // Returns a list of transformed points, or null if no valid points are found.
    //
    public List<Point3d> GetPoints ( List<Point3d> points, double maximumDistance )
    {
      List<Point3d> lst_TransformedPoints = new List<Point3d>();
      if ( points != null && points.Count > 0 )
      {
        foreach ( Point3d pt3d in points )
        {
          Point3d ptIntersectMesh;
          int faceindex = meshFrom.ClosestPoint( pt3d, out ptIntersectMesh, maximumDistance );
          if ( faceindex >= 0 )
          {
            // Unlike GetProjectedPoints, this transforms the original point, so its distance from
            // the surface is kept as Z.
            lst_TransformedPoints.Add( MatrixTransform3dTo2d( faceindex, pt3d ) );
          }
        }
      }

      if ( lst_TransformedPoints.Count > 0 )
      {
        return lst_TransformedPoints;
      }
      // Returns null rather than an empty list when no point maps.
      return null;
    }

    //
    // Calculates the position of the third point in a triangle relative to the flattened mesh coordinates 
    // and updates the flat representation based on angle calculations and determines orientation through normal vectors if necessary.
    //
    private void PutThirdPoint ( int faceIndex )
    {
      int p1 = meshFrom.Faces[faceIndex].A;
      int p2 = meshFrom.Faces[faceIndex].B;
      int p3 = meshFrom.Faces[faceIndex].C;

      int pIndex1, pIndex2, pIndex3;
      // Orders the vertices so that pIndex1 and pIndex2 are already flat and pIndex3 is placed;
      // the last branch assumes B and C are flat when A is not.
      if ( isPointFlat[p1] == true )
      {
        pIndex1 = p1;
        if ( isPointFlat[p2] == true )
        {
          pIndex2 = p2;
          pIndex3 = p3;
        }
        else
        {
          pIndex2 = p3;
          pIndex3 = p2;
        }
      }
      else
      {
        pIndex3 = p1;
        pIndex1 = p2;
        pIndex2 = p3;
      }
      double lengthBase = meshFrom.Vertices[pIndex1].DistanceTo( meshFrom.Vertices[pIndex2] );
      double lengthToCalculate = meshFrom.Vertices[pIndex1].DistanceTo( meshFrom.Vertices[pIndex3] );
      Vector3d vecInit = new Vector3d( meshFrom.Vertices[pIndex2] - meshFrom.Vertices[pIndex1] );
      vecInit.Unitize();
      Vector3d vecBaseFlattened = new Vector3d( meshFlattened.Vertices[pIndex2] - meshFlattened.Vertices[pIndex1] );
      vecBaseFlattened.Unitize();

      Vector3d vectorToCalculate = new Vector3d( meshFrom.Vertices[pIndex3] - meshFrom.Vertices[pIndex1] );
      vectorToCalculate.Unitize();

      // The 3D angle at pIndex1 between the base edge and the new edge is kept in the flat layout.
      double angleRotation = Vector3d.VectorAngle( vecInit, vectorToCalculate );
      // The sign tells which side of the base edge the third vertex lies on, relative to the face
      // normal.
      double normalOrientation = Vector3d.CrossProduct( vecInit, vectorToCalculate ) * (Vector3d)meshFrom.FaceNormals[faceIndex];

      // Both candidates lie at the 3D edge length from pIndex1, rotated by plus and minus the
      // angle from the flat base direction.
      Point3d pointToCalculate1 = Point3dTools.RotatePointOnXYPlane( new Point3d( vecBaseFlattened ), angleRotation ) * lengthToCalculate + (Point3d)meshFlattened.Vertices[pIndex1];
      Vector3d vectorCalculated1 = new Vector3d( pointToCalculate1 - (Point3d)meshFlattened.Vertices[pIndex1] );

      Point3d pointToCalculate2 = Point3dTools.RotatePointOnXYPlane( new Point3d( vecBaseFlattened ), -angleRotation ) * lengthToCalculate + (Point3d)meshFlattened.Vertices[pIndex1];

      //the normal vector can allow us to set the position of the third point in 2d case ( if the normal is anti parallel ) 
      bool boolTand = (Vector3d.CrossProduct( vecBaseFlattened, vectorCalculated1 ) * Vector3d.ZAxis * normalOrientation > 0);

      if ( boolTand != false )
      {
        meshFlattened.Vertices[pIndex3] = (Point3f)pointToCalculate1;
      }
      else
      {
        meshFlattened.Vertices[pIndex3] = (Point3f)pointToCalculate2;
      }
      isPointFlat[pIndex3] = true;
      isFaceFlat[faceIndex] = true;
    }

    //
    // Adds adjacent faces of the given face index to the list of faces that need flattening if they haven't been flattened already.
    //
    private void PutAdjacentFaces ( int faceIndex )
    {
      int[] tabAdjacentFaces = meshFrom.Faces.AdjacentFaces( faceIndex );
      foreach ( int adjacentFaceIndex in tabAdjacentFaces )
      {
        if ( isFaceFlat[adjacentFaceIndex] == false && !faceToFlatten.Contains( adjacentFaceIndex ) )
        {
          faceToFlatten.Add( adjacentFaceIndex );
        }
      }
    }

    //
    // Adds adjacent faces to the faceToFlatten list if they are not already flattened, based on edge connections.
    //
    private void PutAdjacentFacesEdges ( int faceIndex )
    {
      foreach ( int edge in meshFrom.TopologyEdges.GetEdgesForFace(faceIndex) )
      {
        // GetConnectedFaces includes this face too, but it is already flagged flat, so it is not
        // queued.
        foreach ( int faceEdges in meshFrom.TopologyEdges.GetConnectedFaces(edge) )
        {
          // Faces already queued but not yet flat are not added again.
          if(isFaceFlat[faceEdges] == false && !faceToFlatten.Contains(faceEdges) ) 
          { 
            faceToFlatten.Add(faceEdges);
          }
        }
      }
    }

    //
    // Retrieves the current state of the flattened mesh.
    // Returns the mesh in its flattened form, which represents the 2D projection of the 3D mesh.
    //
    public Mesh GetMeshFlattened ()
    {
      // Returns the internal mesh, not a copy; changes to it alter the mesh the transforms were
      // built from.
      return meshFlattened;
    }

    //
    // Retrieves a 2D polyline representing the contour of a specific face in the flattened mesh, 
    // transforming its counter-clockwise orientation if necessary.
    //
    private Polyline Get2dFaceContour ( int faceIndex )
    {
      MeshFace face = meshFlattened.Faces[faceIndex];

      // Counter-clockwise order gives Clipper and the triangulation a consistent winding,
      // whichever way the face turns after flattening.
      return PrintTools.OrientCounterClockwise( new Polyline( new List<Point3d>()
      { (Point3d)meshFlattened.Vertices[face.A], (Point3d)meshFlattened.Vertices[face.B], (Point3d)meshFlattened.Vertices[face.C], (Point3d)meshFlattened.Vertices[face.A]} ) );
    }
  }
}
