/*
 * Wraps a Rhino mesh as an array of Triangle objects, one per face, and gathers per-triangle
 * results into flat lists. The constructor changes the mesh it is given: quads are split into
 * triangles and normals are unified before any Triangle is built, so face indices refer to the
 * triangulated mesh. Ribbon covering, covered and uncovered points, and sub-part centres with
 * weights are passed through to every triangle and concatenated in face order. Static helpers test
 * box overlap, clip collinear lines, and classify points and lines in a triangle's (u,v) space.
 */
using ELDEREX;
using Rhino;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ELDEREX

{
  public class MeshAsTriangle
  {
    public readonly Mesh MainMesh;
    public readonly Triangle[] Triangles;
    public double Epsilon;

    public MeshAsTriangle(Mesh arg_mainMesh, double arg_epsilon, int arg_level)
    {
      MainMesh = arg_mainMesh;
      MainMesh.Faces.ConvertQuadsToTriangles();
      MainMesh.UnifyNormals();

      Epsilon = arg_epsilon;
      // The array is sized after triangulation, so each face index gets one slot; Parallel.For
      // writes only to its own slot, so the loop needs no locking.
      Triangles = new Triangle[MainMesh.Faces.Count];
      Parallel.For(0, MainMesh.Faces.Count, i =>
      {
        Triangles[i] = new Triangle(MainMesh, i, Epsilon, arg_level);
      });
    }

    public void CalculateRibbonCovering(Ribbon arg_ribbon)
    {
      foreach (Triangle tr in this.Triangles)
      {
        tr.CalculateRibbonCovering(arg_ribbon);
      }
    }

    public List<Point3d> GetCoveredPoints()
    {
      List<Point3d> lp = new List<Point3d>();
      foreach (Triangle tr in this.Triangles)
      {
        lp.AddRange(tr.GetCoveredPoints());
      }
      return lp;
    }

    public List<Point3d> GetUnCoveredPoints()
    {
      List<Point3d> lp = new List<Point3d>();
      foreach (Triangle tr in this.Triangles)
      {
        lp.AddRange(tr.GetUnCoveredPoints());
      }
      return lp;
    }

    /// <summary>
    /// Item1 and Item2 stay index-aligned because each triangle's pair is appended to both lists in
    /// the same iteration.
    /// </summary>
    public Tuple<List<Point3d>, List<double>> GetCentersWeights()
    {
      List<Point3d> lp = new List<Point3d>();
      List<double> weights = new List<double>();
      foreach (Triangle tr in this.Triangles)
      {
        Tuple<List<Point3d>, List<double>> pair = tr.GetSubPartsCentersWeights();
        lp.AddRange(pair.Item1);
        weights.AddRange(pair.Item2);
      }
      return new Tuple<List<Point3d>, List<double>>(lp, weights);
    }

    /// <summary>
    /// Finds the faces that share the vertex or edge a (u,v) point lies on: (0,0), (1,0) and (0,1)
    /// map to vertices 1, 2 and 3; u≈0, v≈0 and u+v≈1 map to edges 1-3, 1-2 and 2-3; any other
    /// point gives only the triangle's own face. Corners are tested first because a corner also
    /// passes two edge tests; for example, (0.5,0) reaches the v≈0 branch and returns the faces on
    /// edge 1-2.
    /// </summary>
    public List<int> GetFacesIndex(Point3d nextPtUV, Triangle tr)
    {
      List<int> neighbourNum = new List<int>();
      double u = nextPtUV.X;
      double v = nextPtUV.Y;
      if (Math.Abs(u) < this.Epsilon && Math.Abs(v) < this.Epsilon)
      {
        neighbourNum.AddRange(
            this.MainMesh.TopologyVertices.ConnectedFaces(tr.TopologyIndexVertex1).ToList()
            );
      }
      else if (Math.Abs(u - 1.0) < this.Epsilon && Math.Abs(v) < this.Epsilon)
      {
        neighbourNum.AddRange(
                this.MainMesh.TopologyVertices.ConnectedFaces(tr.TopologyIndexVertex2).ToList()
                );
      }
      else if (Math.Abs(u) < this.Epsilon && Math.Abs(v - 1.0) < this.Epsilon)
      {
        neighbourNum.AddRange(
                  this.MainMesh.TopologyVertices.ConnectedFaces(tr.TopologyIndexVertex3).ToList()
                  );
      }
      else if (Math.Abs(u) < this.Epsilon)
      {
        neighbourNum.AddRange(
                  this.MainMesh.TopologyEdges.GetConnectedFaces(tr.EdgeIndex_1_3).ToList()
                  );
      }
      else if (Math.Abs(v) < this.Epsilon)
      {
        neighbourNum.AddRange(
                        this.MainMesh.TopologyEdges.GetConnectedFaces(tr.EdgeIndex_1_2).ToList()
                  );
      }
      else if (Math.Abs(u + v - 1.0) < this.Epsilon)
      {
        neighbourNum.AddRange(
                  this.MainMesh.TopologyEdges.GetConnectedFaces(tr.EdgeIndex_2_3).ToList()
                  );
      }
      else
      {
        neighbourNum.Add(tr.FaceIndex);
      }
      return neighbourNum;
    }

    //----------------. static .-----------------
    public static bool BoundingBoxClash(BoundingBox bb1, BoundingBox bb2)
    {
      bool answer = false;
      if (
      ((bb1.Min.X >= bb2.Min.X && bb1.Min.X <= bb2.Max.X)
      || (bb1.Max.X >= bb2.Min.X && bb1.Max.X <= bb2.Max.X)
      || (bb2.Min.X >= bb1.Min.X && bb2.Min.X <= bb1.Max.X)
      || (bb2.Max.X >= bb1.Min.X && bb2.Max.X <= bb1.Max.X)
      ))
      {
        if (
      ((bb1.Min.Y >= bb2.Min.Y && bb1.Min.Y <= bb2.Max.Y)
      || (bb1.Max.Y >= bb2.Min.Y && bb1.Max.Y <= bb2.Max.Y)
      || (bb2.Min.Y >= bb1.Min.Y && bb2.Min.Y <= bb1.Max.Y)
      || (bb2.Max.Y >= bb1.Min.Y && bb2.Max.Y <= bb1.Max.Y)
      ))
        {
          if (
      ((bb1.Min.Z >= bb2.Min.Z && bb1.Min.Z <= bb2.Max.Z)
      || (bb1.Max.Z >= bb2.Min.Z && bb1.Max.Z <= bb2.Max.Z)
      || (bb2.Min.Z >= bb1.Min.Z && bb2.Min.Z <= bb1.Max.Z)
      || (bb2.Max.Z >= bb1.Min.Z && bb2.Max.Z <= bb1.Max.Z)
      ))
          {
            answer = true;

          }
        }
      }

      return answer;
    }

    /// <summary>
    /// Projects line2's ends onto line1's parameter and clips them to line1's own 0..1 span. With
    /// line1 (0,0)-(10,0) and line2 (5,0)-(15,0), t becomes 0.5 and 1.5, clipped to [0.5,1], giving
    /// (5,0)-(10,0). Line.Unset is returned when the intersection is not valid.
    /// </summary>
    public static Line GetIntersectionOfTwoColinearLine(Line line1, Line line2)
    {
      double t1a = line1.ClosestParameter(line2.From);
      double t1b = line1.ClosestParameter(line2.To);
      Interval interval1 = new Interval(0.0, 1.0);
      Interval interval2 = new Interval(t1a, t1b);
      Interval intersection = Interval.FromIntersection(interval1, interval2);
      Line interLine = Line.Unset;
      if (intersection.IsValid)
      {
        interLine = new Line(line1.PointAt(intersection.T0), line1.PointAt(intersection.T1));
      }

      return interLine;
    }

    /// <summary>
    /// Uses the same corner and edge tests, in the same order, as GetFacesIndex, but with a
    /// different labelling: (0,0)→(1,2), (1,0)→(1,3), (0,1)→(2,3), u≈0→(2,2), v≈0→(1,1),
    /// u+v≈1→(3,3). Interior points keep (-1,-1).
    /// </summary>
    public static IndexPair GetIndexPair(Point3d uv_coordinate, double tolerance)
    {
      var answer = new IndexPair(-1, -1);
      double u = uv_coordinate.X;
      double v = uv_coordinate.Y;
      if (Math.Abs(u) < tolerance && Math.Abs(v) < tolerance)
      {
        answer = new IndexPair(1, 2);
      }
      else if (Math.Abs(1.0 - u) < tolerance && Math.Abs(v) < tolerance)
      {
        answer = new IndexPair(1, 3);
      }
      else if (Math.Abs(u) < tolerance && Math.Abs(1.0 - v) < tolerance)
      {
        answer = new IndexPair(2, 3);
      }
      else if (Math.Abs(u) < tolerance)
      {
        answer = new IndexPair(2, 2);
      }
      else if (Math.Abs(v) < tolerance)
      {
        answer = new IndexPair(1, 1);
      }
      else if (Math.Abs(1.0 - (u + v)) < tolerance)
      {
        answer = new IndexPair(3, 3);
      }
      return answer;
    }

    /// <summary>
    /// Each judge flag is true when either end lies within 1e-6 of one corner, because &amp;&amp;
    /// binds tighter than ||. The result is 1 for a line touching (0,0) and (1,0), 2 for (0,0) and
    /// (0,1), 3 for (1,0) and (0,1), and otherwise 0.
    /// </summary>
    public static int IsLineUV(Line line)
    {
      int answer = 0;
      double error = 0.000001;
      bool judge1_2 = Math.Abs(line.From.X - 0.0) < error && Math.Abs(line.From.Y - 0.0) < error
                   || Math.Abs(line.To.X - 0.0) < error && Math.Abs(line.To.Y - 0.0) < error;
      bool judge1_3 = Math.Abs(line.From.X - 1.0) < error && Math.Abs(line.From.Y - 0.0) < error
                   || Math.Abs(line.To.X - 1.0) < error && Math.Abs(line.To.Y - 0.0) < error;
      bool judge2_3 = Math.Abs(line.From.X - 0.0) < error && Math.Abs(line.From.Y - 1.0) < error
                   || Math.Abs(line.To.X - 0.0) < error && Math.Abs(line.To.Y - 1.0) < error;
      if (judge1_2 && judge1_3)
      {
        answer = 1;
      }
      else if (judge1_2 && judge2_3)
      {
        answer = 2;
      }
      else if (judge1_3 && judge2_3)
      {
        answer = 3;
      }
      else
      {
        answer = 0;
      }

      return answer;
    }
  }
}
