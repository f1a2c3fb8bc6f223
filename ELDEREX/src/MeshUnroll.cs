/*
 * Splits a master mesh into its disjoint pieces, welds and orients each one, then flattens the
 * pieces through MeshFlatten and lays the flat results side by side along X. Callers build a
 * MeshUnroller, may register following geometry through the Add methods, then call one
 * PerformUnroll overload; the registered lists are shared state that every overload reads. The
 * geometry overloads carry each registered item onto each flat piece, shift it by the same running
 * offset as that piece, and file it under a Grasshopper path equal to the piece index. MeshPart
 * pairs one mesh with its MeshMultiMaterial and a material number.
 */
using System.Collections.Generic;
using System.Linq;

using Rhino.Collections;
using Rhino.Geometry;

namespace ELDEREX
{
    public class MeshUnroller
    {
        /// <summary>
        /// Tolerance passed to GetProjectedCurve when curves are carried onto a flattened piece.
        /// </summary>
        public double AbsoluteTolerance;
        /// <summary>
        /// Extra gap left between consecutive flattened pieces along X, on top of each piece's
        /// bounding-box width.
        /// </summary>
        public double OffsetX;
        /// <summary>
        /// Distance limit passed to MeshTools.OrientMesh, GetProjectedCurve and GetPoints.
        /// </summary>
        public double MaximumDistance;
        List<Mesh> meshesFrom;
        /// <summary>
        /// Pieces built by the constructor; every PerformUnroll overload walks this list in order,
        /// and a piece's index becomes the path of everything unrolled with it.
        /// </summary>
        List<Mesh> meshesFromDisjoined;
        /// <summary>
        /// The following-geometry lists are filled only by the Add methods and never cleared, so
        /// repeated Add calls accumulate.
        /// </summary>
        List<Curve> followingGeometryCurves;
        List<Line> followingRivetAxes;
        List<Point3d> followingGeometryPoints;
        List<Plane> followingGeometryPlanes;

        public MeshUnroller(Mesh meshMaster, double arg_tolerance, double arg_offsetX, double arg_maximumDistance)
        {
            AbsoluteTolerance = arg_tolerance;
            OffsetX = arg_offsetX;
            MaximumDistance = arg_maximumDistance;
            meshesFrom = new List<Mesh>();
            meshesFrom.Add(meshMaster);
            meshesFromDisjoined = new List<Mesh>();
            {

                // meshesFrom holds only meshMaster at this point, so this loop runs exactly once.
                foreach (Mesh m in meshesFrom)
                {
                    Mesh[] pieces = m.SplitDisjointPieces();
                    foreach (Mesh piece in pieces)
                    {
                        Mesh weldedPiece = piece.DuplicateMesh();
                        // Merges coincident vertices, ignoring normals and additional data, so
                        // neighbouring faces share vertices before normals are rebuilt and
                        // unified.
                        weldedPiece.Vertices.CombineIdentical(true, true);
                        weldedPiece.RebuildNormals();
                        weldedPiece.UnifyNormals();
                        // Each welded piece is oriented against the whole master mesh, not against
                        // the piece it came from.
                        MeshTools.OrientMesh(meshMaster, ref weldedPiece, MaximumDistance);
                        meshesFromDisjoined.Add(weldedPiece);

                    }
                }
            }
            followingGeometryCurves = new List<Curve>();
            followingRivetAxes = new List<Line>();
            followingGeometryPoints = new List<Point3d>();
            followingGeometryPlanes = new List<Plane>();
        }


        /// <summary>
        /// Null curves are accepted here and skipped later during projection.
        /// </summary>
        public void AddFollowingGeometry(List<Curve> curves)
        {
            foreach (Curve precurve in curves)
            {
                followingGeometryCurves.Add(precurve);
            }
        }
        public void AddFollowingRivetAxe(List<Line> lines)
        {
            foreach (Line precurve in lines)
            {
                followingRivetAxes.Add(precurve);
            }
        }
        public void AddFollowingPlanes(List<Plane> planes)
        {
            foreach (Plane precurve in planes)
            {
                followingGeometryPlanes.Add(precurve);
            }
        }
        public void AddFollowingPoint(List<Point3d> points)
        {
            foreach (Point3d precurve in points)
            {
                followingGeometryPoints.Add(precurve);
            }
        }

        /// <summary>
        /// Returns the internal list itself, so changes made by the caller affect later unrolls.
        /// </summary>
        public List<Mesh> GetMeshesFrom()
        { return meshesFromDisjoined; }

        /// <summary>
        /// Flattens each piece with the given limit but applies no translation, license step or
        /// following geometry, so the results keep their flattened positions.
        /// </summary>
        public List<Mesh> PerformUnroll(int limit)
        {
            List<Mesh> ret = new List<Mesh>();
            foreach (Mesh m in meshesFromDisjoined)
            {

                MeshFlatten b = new MeshFlatten(m, limit);
                ret.Add(b.GetMeshFlattened());

            }
            return ret;
        }


        public List<Mesh> PerformUnroll(Grasshopper.DataTree<Curve> unrolledCurves, Grasshopper.DataTree<Point3d> unrolledRivetsCenters, Grasshopper.DataTree<Point3d> unrolledPoints)
        {
            List<Mesh> ret = new List<Mesh>();
            BoundingBox b = new BoundingBox(Point3d.Origin, Point3d.Origin);
            // Running X offset shared by each piece and by all geometry carried onto it.
            Vector3d accumulableTranslation = Vector3d.Zero;
            for (int i = 0; i < meshesFromDisjoined.Count; i++)
            {

                MeshFlatten m = new MeshFlatten(meshesFromDisjoined[i]);
                Mesh _m = m.GetMeshFlattened();
                _m.Translate(accumulableTranslation);
                ret.Add(_m);
                // Curves
                foreach (Curve prec in followingGeometryCurves)
                {
                    if (prec != null)
                    {
                        // Projection uses the same MeshFlatten instance as the piece, before
                        // translation, so the curves are shifted afterwards to stay on the shifted
                        // piece.
                        List<PolylineCurve> l_polylineCurves = m.GetProjectedCurve(prec, AbsoluteTolerance, MaximumDistance);
                        if (l_polylineCurves != null)
                        {
                            foreach (PolylineCurve pc in l_polylineCurves) pc.Translate(accumulableTranslation);
                            // Empty results add nothing, so path i can be absent from the tree.
                            if (l_polylineCurves.Count > 0)
                                unrolledCurves.AddRange(l_polylineCurves, new Grasshopper.Kernel.Data.GH_Path(i));

                        }
                    }
                }

                foreach (Line l in followingRivetAxes)
                {
                    Point3d p_temp = m.GetLineIntersection(l);
                    // Point3d.Unset marks an axis that does not meet this piece; such axes are
                    // dropped.
                    if (p_temp != Point3d.Unset)
                        unrolledRivetsCenters.Add(p_temp + accumulableTranslation, new Grasshopper.Kernel.Data.GH_Path(i));
                }
                // Points
                List<Point3d> points = m.GetPoints(followingGeometryPoints, MaximumDistance);
                if (points != null)
                {
                    if (points.Count > 0)
                    {
                        unrolledPoints.AddRange(points.Select(p => p + accumulableTranslation), new Grasshopper.Kernel.Data.GH_Path(i));
                    }
                }

                // Example: with OffsetX 10 and a first flat piece 50 wide, the second piece is
                // shifted by 60; if that one is 30 wide, the third is shifted by 100.
                b = _m.GetBoundingBox(false);
                accumulableTranslation.X += (OffsetX + b.Diagonal.X);
            }
            // The returned list is replaced by whatever the license singleton returns for these
            // meshes with argument 1.
            ret = SingletonLicence.Instance.ApplyLicenceToListOfMeshes(ret, 1);
            return ret;
        }


        /// <summary>
        /// Same layout as the rivet overload, but carries planes instead of rivet axes and points;
        /// maxDistance applies only to planes, while curves still use MaximumDistance.
        /// </summary>
        public List<Mesh> PerformUnroll(Grasshopper.DataTree<Curve> unrolledCurves, Grasshopper.DataTree<Plane> unrolledPlanes, double maxDistance)
        {
            List<Mesh> ret = new List<Mesh>();
            BoundingBox b = new BoundingBox(Point3d.Origin, Point3d.Origin);
            Vector3d accumulableTranslation = Vector3d.Zero;
            for (int i = 0; i < meshesFromDisjoined.Count; i++)
            {

                MeshFlatten m = new MeshFlatten(meshesFromDisjoined[i]);
                Mesh _m = m.GetMeshFlattened();
                _m.Translate(accumulableTranslation);
                ret.Add(_m);
                // Curves
                foreach (Curve prec in followingGeometryCurves)
                {
                    if (prec != null)
                    {
                        List<PolylineCurve> l_polylineCurves = m.GetProjectedCurve(prec, AbsoluteTolerance, MaximumDistance);
                        if (l_polylineCurves != null)
                        {
                            foreach (PolylineCurve pc in l_polylineCurves) pc.Translate(accumulableTranslation);
                            if (l_polylineCurves.Count > 0)
                                unrolledCurves.AddRange(l_polylineCurves, new Grasshopper.Kernel.Data.GH_Path(i));

                        }
                    }
                }

                foreach (Plane p in followingGeometryPlanes)
                {
                    Plane p_temp = m.GetPlaneIntersection(p, maxDistance);
                    // The plane is rebuilt with a translated origin and the same axes, so only its
                    // position follows the piece.
                    if (p_temp != Plane.Unset)
                        unrolledPlanes.Add(new Plane(p_temp.Origin + accumulableTranslation, p_temp.XAxis, p_temp.YAxis), new Grasshopper.Kernel.Data.GH_Path(i));
                }

                b = _m.GetBoundingBox(false);
                accumulableTranslation.X += (OffsetX + b.Diagonal.X);
            }
            ret = SingletonLicence.Instance.ApplyLicenceToListOfMeshes(ret, 1);
            return ret;
        }

    }

    /// <summary>
    /// Class implement access to a part of a mesh with a material reference.
    /// </summary>
    public class MeshPart
    {
        /// <summary>
        /// The mesh. It is part of the MeshMultiMaterial from which it has been extracted.
        /// </summary>
        public Mesh mesh;
        /// <summary>
        /// The number of the mesh of reference into the master MeshMultiMaterial.
        /// </summary>
        public int materialNumber { get; }
        MeshMultiMaterial refMeshMultiMaterialReference;
        /// <summary>
        /// Initialize the MeshPart.
        /// </summary>
        /// <param name="arg_refMeshMultiMaterial">The source MeshMultiMaterial from which is extracted the mesh.</param>
        /// <param name="arg_mesh">The mesh extracted from the MeshMultiMaterial.</param>
        /// <param name="arg_number">The number of the mesh  into the MeshMultiMaterial.</param>
        public MeshPart(MeshMultiMaterial arg_refMeshMultiMaterial, Mesh arg_mesh, int arg_number)
        {
            refMeshMultiMaterialReference = arg_refMeshMultiMaterial;
            mesh = arg_mesh;
            materialNumber = arg_number;
        }
		


    }
}
