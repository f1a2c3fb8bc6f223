/*
 * Intersects a whole mesh with a finite cylinder by running the triangle routine on each face.
 * Faces whose bounding box misses the cylinder's axis-aligned box are skipped. The per-face pieces
 * are converted to curves, joined across shared edges and sorted into lines, arcs and other
 * curves. Invalid mesh or axis input returns an empty result.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Rhino.Geometry;

namespace ELDEREX
{
    public static class WholeMeshPipeIntersectionTool
    {
        public static TrianglePipeResult IntersectMeshWithCylinder(Mesh mesh, Point3d origin, Vector3d direction, double radius, double length, double tolerance = 0.001)
        {
            TrianglePipeResult finalResult = new TrianglePipeResult();

            if (mesh == null || !mesh.IsValid || mesh.Faces.Count == 0)
            {
                return finalResult;
            }

            if (direction.Length <= tolerance || radius <= tolerance || length <= tolerance)
            {
                return finalResult;
            }

            // pipeAxis uses the raw direction, and the bounding box spans the same axis, unitizing
            // it only for the disc extents.
            Line pipeAxis = new Line(origin, origin + (direction * length));
            BoundingBox cylinderBBox = GetCylinderBoundingBox(origin, direction, radius, length);

            Mesh targetMesh = mesh;
            // The mesh is copied only when it has quads; a triangle-only mesh is read in place and
            // not modified.
            if (mesh.Faces.QuadCount > 0)
            {
                targetMesh = mesh.DuplicateMesh();
                targetMesh.Faces.ConvertQuadsToTriangles();
            }

            List<Curve> collectedTrimmedCurves = new List<Curve>();

            for (int i = 0; i < targetMesh.Faces.Count; i++)
            {
                MeshFace face = targetMesh.Faces[i];
                Point3d p0 = targetMesh.Vertices[face.A];
                Point3d p1 = targetMesh.Vertices[face.B];
                Point3d p2 = targetMesh.Vertices[face.C];

                BoundingBox faceBBox = new BoundingBox(new Point3d[] { p0, p1, p2 });
                // The box test is a cheap filter that avoids the analytic section and splitting
                // work on faces far from the cylinder.
                if (!Tools.DoBoundingBoxesOverlap(faceBBox, cylinderBBox))
                {
                    continue;
                }

                TrianglePipeResult triResult = TrianglePipeIntersectionTool.IntersectTriangleWithPipe(p0, p1, p2, pipeAxis, radius, tolerance);

                // Every piece becomes a curve, so segments cut from neighbouring triangles can be
                // joined into continuous curves.
                foreach (Line line in triResult.Lines)
                {
                    collectedTrimmedCurves.Add(new LineCurve(line));
                }
                foreach (Arc arc in triResult.Arcs)
                {
                    collectedTrimmedCurves.Add(arc.ToNurbsCurve());
                }
                foreach (Curve crv in triResult.JoinedCurves)
                {
                    collectedTrimmedCurves.Add(crv);
                }
            }

            if (collectedTrimmedCurves.Count == 0)
            {
                return finalResult;
            }

            // Twice the tolerance bridges small gaps where pieces from adjacent faces meet at a
            // shared edge.
            Curve[] joinedCurves = Curve.JoinCurves(collectedTrimmedCurves, tolerance * 2.0, false);
            if (joinedCurves == null)
            {
                joinedCurves = collectedTrimmedCurves.ToArray();
            }

            foreach (Curve crv in joinedCurves)
            {
                if (crv == null || !crv.IsValid) continue;

                if (crv.IsLinear(tolerance))
                {
                    finalResult.Lines.Add(new Line(crv.PointAtStart, crv.PointAtEnd));
                }
                else
                {
                    Arc arc;
                    // IsArc and TryGetArc are combined here, so a curve that fails either test
                    // falls through to JoinedCurves.
                    if (crv.IsArc(tolerance) && crv.TryGetArc(out arc, tolerance))
                    {
                        finalResult.Arcs.Add(arc);
                    }
                    else
                    {
                        finalResult.JoinedCurves.Add(crv);
                    }
                }
            }

            return finalResult;
        }

        private static BoundingBox GetCylinderBoundingBox(Point3d origin, Vector3d direction, double radius, double length)
        {
            Vector3d unitDir = direction;
            unitDir.Unitize();
            Point3d p0 = origin;
            Point3d p1 = origin + (direction * length);

            // A disc of radius r perpendicular to the unit axis reaches radius·√(1 − d²) along a
            // world axis whose axis component is d. An axis along Z gives half-extents r, r and 0.
            // The box spans the discs at both ends, which enclose the whole cylinder.
            double dx = radius * Math.Sqrt(1.0 - unitDir.X * unitDir.X);
            double dy = radius * Math.Sqrt(1.0 - unitDir.Y * unitDir.Y);
            double dz = radius * Math.Sqrt(1.0 - unitDir.Z * unitDir.Z);

            double minX = Math.Min(p0.X - dx, p1.X - dx);
            double minY = Math.Min(p0.Y - dy, p1.Y - dy);
            double minZ = Math.Min(p0.Z - dz, p1.Z - dz);
            double maxX = Math.Max(p0.X + dx, p1.X + dx);
            double maxY = Math.Max(p0.Y + dy, p1.Y + dy);
            double maxZ = Math.Max(p0.Z + dz, p1.Z + dz);

            Point3d min = new Point3d(minX, minY, minZ);
            Point3d max = new Point3d(maxX, maxY, maxZ);
            return new BoundingBox(min, max);
        }
    }
}
