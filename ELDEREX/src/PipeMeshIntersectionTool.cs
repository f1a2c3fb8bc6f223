/*
 * Intersects a mesh with a capped cylinder built around a line segment, then sorts the resulting
 * curves into lines, arcs and other curves. The mesh is copied and triangulated, and a pipe Brep
 * from the centre line is meshed and triangulated. The two meshes are intersected, and the
 * intersection polylines are joined and classified. Bad input throws ArgumentException, while a
 * failed geometry step returns an empty result.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Rhino.Collections;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace ELDEREX
{
    public static class PipeMeshIntersectionTool
    {
        /// <summary>
        /// All three lists are created up front, so callers can iterate even an empty result.
        /// </summary>
        public class PipeMeshIntersectionResult
        {
            public List<Line> Lines { get; set; }
            public List<Arc> Arcs { get; set; }
            public List<Curve> JoinedCurves { get; set; }

            public PipeMeshIntersectionResult()
            {
                Lines = new List<Line>();
                Arcs = new List<Arc>();
                JoinedCurves = new List<Curve>();
            }
        }

        public static PipeMeshIntersectionResult IntersectPipeWithMesh(Mesh mesh, Line centerLine, double radius, double tolerance = 0.001)
        {
            PipeMeshIntersectionResult result = new PipeMeshIntersectionResult();

            if (mesh == null || !mesh.IsValid || mesh.Faces.Count == 0)
                throw new ArgumentException("Input mesh is invalid or empty.");
            if (!centerLine.IsValid || centerLine.Length <= tolerance)
                throw new ArgumentException("Input centerline is invalid or too short.");
            if (radius <= tolerance)
                throw new ArgumentException("Pipe radius must be greater than tolerance.");

            // The quad conversion runs on a duplicate, so the caller's mesh is left unchanged.
            Mesh meshCopy = mesh.DuplicateMesh();
            if (meshCopy.Faces.QuadCount > 0)
            {
                meshCopy.Faces.ConvertQuadsToTriangles();
            }

            LineCurve lineCurve = new LineCurve(centerLine);
            // Builds a constant-radius pipe with flat caps; only the first Brep returned is
            // meshed.
            Brep[] pipes = Brep.CreatePipe(lineCurve, radius, false, PipeCapMode.Flat, false, tolerance, 0.1);
            if (pipes == null || pipes.Length == 0) return result;

            MeshingParameters meshingParams = MeshingParameters.QualityRenderMesh;
            meshingParams.Tolerance = tolerance;

            Mesh[] pipeMeshes = Mesh.CreateFromBrep(pipes[0], meshingParams);
            if (pipeMeshes == null || pipeMeshes.Length == 0) return result;

            Mesh unifiedPipeMesh = new Mesh();
            foreach (Mesh m in pipeMeshes)
            {
                unifiedPipeMesh.Append(m);
            }

            unifiedPipeMesh.Faces.ConvertQuadsToTriangles();

            Polyline[] rawPoly = Intersection.MeshMeshAccurate(meshCopy, unifiedPipeMesh, tolerance);
            if (rawPoly == null || rawPoly.Length == 0) return result;

            List<Curve> rawCurves = new List<Curve>();
            foreach (Polyline poly in rawPoly)
            {
                if (poly != null && poly.IsValid && poly.Count > 1)
                {
                    rawCurves.Add(poly.ToNurbsCurve());
                }
            }

            // Joining uses twice the tolerance to bridge small gaps between polyline ends. If the
            // join returns null, the unjoined curves are used instead.
            Curve[] joinedCurves = Curve.JoinCurves(rawCurves, tolerance * 2.0, false);
            if (joinedCurves == null)
            {
                joinedCurves = rawCurves.ToArray();
            }

            foreach (Curve crv in joinedCurves)
            {
                if (crv == null || !crv.IsValid) continue;

                // The linear test runs first, so a straight piece never reaches the arc test. A
                // curve that passes IsArc but fails TryGetArc is kept as a general curve rather
                // than dropped.
                if (crv.IsLinear(tolerance))
                {
                    result.Lines.Add(new Line(crv.PointAtStart, crv.PointAtEnd));
                }
                else if (crv.IsArc(tolerance))
                {
                    Arc arc;
                    if (crv.TryGetArc(out arc, tolerance))
                    {
                        result.Arcs.Add(arc);
                    }
                    else
                    {
                        result.JoinedCurves.Add(crv);
                    }
                }
                else
                {
                    result.JoinedCurves.Add(crv);
                }
            }

            return result;
        }
    }
}
