/*
 * Builds the outer shape of a drafted mold from a triangle mesh. The constructor slices the mesh
 * into MoldLayer sections at even heights above a base plane. GetContourCurves unions each layer's
 * section with every higher section, each grown by the draft for its height gap, so each contour
 * covers everything above it. GetTessellationMesh divides those contours into points and
 * triangulates them in the base plane. GetDelaunayMeshWithOriginalMesh then adds upward-facing
 * mesh vertices that rise above that surface and triangulates again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rhino.Geometry;
using Clipper2Lib;

namespace ELDEREX;

public class MoldMaking
{
    public Mesh OriginalMeshTriangles { get; }

    public Plane BasePlane { get; }
    public double LayerHeight { get; }
    public double Tolerance { get; }
    /// <summary>
    /// Top of the mesh along the base plane's Z axis, in plane coordinates; it sets the highest
    /// slice and the height the downward rays start from.
    /// </summary>
    private double HeightMax { get; }

    /// <summary>
    /// Equal to Tolerance. Model distances are divided by it before going to Clipper, matching the
    /// tolerance used to turn sections into integer paths.
    /// </summary>
    public double ToleranceClipper { get; }

    private List<MoldLayer> lst_moldLayers;
    public List<Curve>[] SliceCurves { get; set; }

    /// <summary>
    /// With a null mesh only the two nulls below are assigned and lst_moldLayers stays null, so the
    /// other methods return empty or null results. Throws when layerHeight is not positive or the
    /// layer count exceeds limitNumberOfPlanes.
    /// </summary>
    public MoldMaking(Mesh mesh, Plane basePlane, double layerHeight = 1, double tolerance = 0.01, int limitNumberOfPlanes = 1000)
    {
        this.OriginalMeshTriangles = null;
        this.SliceCurves = null;
        if (mesh != null)
        {
            this.OriginalMeshTriangles = mesh.DuplicateMesh();
            OriginalMeshTriangles.Faces.ConvertQuadsToTriangles();
            // GetDelaunayMeshWithOriginalMesh reads Normals by vertex index, so normals are
            // rebuilt when there are fewer than one per vertex.
            if (this.OriginalMeshTriangles.Normals == null || this.OriginalMeshTriangles.Normals.Count < this.OriginalMeshTriangles.Vertices.Count)
            {
                this.OriginalMeshTriangles.RebuildNormals();
            }
            this.OriginalMeshTriangles.UnifyNormals();
            this.lst_moldLayers = new List<MoldLayer>();
            this.BasePlane = basePlane;
            this.LayerHeight = layerHeight;
            this.Tolerance = tolerance;
            this.ToleranceClipper = tolerance;

            var box = mesh.GetBoundingBox(basePlane);
            this.HeightMax = box.Max.Z;

            if (layerHeight <= 0)
            {
                throw new System.Exception("MoldMaking : layer height can't be <= 0 !");
            }
            var nbLayers = this.HeightMax / layerHeight;
            if (nbLayers > limitNumberOfPlanes)
            {
                throw new System.Exception("MoldMaking : there will be too many section planes => " + ((int)nbLayers).ToString() + " => Augment the number of possible section planes");
            }
            // Only the part from the plane upward is sliced. Example: HeightMax 10.5 and
            // layerHeight 1 give nbLayers 10.5 and slices at 0, 1 … 10, which is eleven layers in
            // height order, each cut from the mesh as passed in.
            for (double height = 0; height <= this.HeightMax; height += layerHeight)
            {
                var section_plane = basePlane;
                section_plane.Transform(Transform.Translation(basePlane.ZAxis * height));
                var value = new MoldLayer(mesh, section_plane, height, tolerance);
                lst_moldLayers.Add(value);

            }

        }
    }
    /// <summary>
    /// Returns one contour list per layer, in layer order; the array is empty when there are no
    /// layers.
    /// </summary>
    public List<Curve>[] GetContourCurves(double angleDegree, double tolerance = 0.01, double filetRadius = 0.0, double smoothRadius = 0.0, JoinType closedFilletType = JoinType.Round)
    {
        var curves = new List<Curve>[this.lst_moldLayers?.Count ?? 0];

        if (this.OriginalMeshTriangles != null)
        {
            // Each iteration owns its Clipper and writes only curves[i]; the layer list is only
            // read.
            Parallel.For(0, this.lst_moldLayers.Count, i =>
            {
                var layer = this.lst_moldLayers[i];
                var clipper = new Clipper64();
                clipper.AddSubject(layer.SectionCurvesAsPaths64);

                var anglerad = angleDegree * Math.PI / 180;
                foreach (var l in this.lst_moldLayers)
                {
                    var dif = l.Height - layer.Height;

                    // Every layer at or above this one, itself included at offset 0, is grown by
                    // dif·tan(angle). Example: angle 45°, this layer at 2 and the upper layer at 5
                    // give dif 3 and offset 3.
                    if (dif >= 0)
                    {
                        var offset = dif * Math.Tan(anglerad);
                        var filet_offset = filetRadius * (1 - Math.Sin(anglerad));
                        // Fillet zone: below filet_offset = r(1 − sin a) the offset follows a
                        // circle of radius r. Example: r 2, a 0°, upper layer 5 give filet_offset
                        // 2; at height 0, acos(1) = 0 gives 2; at height 1, acos(0.5) = 60° gives
                        // 2 − 1.73 ≈ 0.27. With filetRadius 0 no height is below filet_offset, so
                        // the branch never runs.
                        if (l.Height > filet_offset && layer.Height < filet_offset)
                        {
                            var filet_diff = (l.Height - filet_offset) * Math.Tan(anglerad);


                            var angle_pq_mc = Math.Acos(1.0 - layer.Height / filetRadius);
                            offset = filetRadius * Math.Cos(anglerad) + filet_diff
                                - filetRadius * Math.Sin(angle_pq_mc);
                        }
                        var offslice = l.Offset(offset, closedFilletType);
                        clipper.AddSubject(offslice);
                    }
                }

                var solution = new PolyTree64();
                clipper.Execute(ClipType.Union, FillRule.NonZero, solution);
                var paths = Clipper2Rhino.GetPaths64FromPolyTreeStructure(solution);

                var contours = new List<Curve>();
                foreach (var p in paths)
                {
                    List<Curve> closedCurves;
                    // Growing then shrinking by the same distance fills gaps and concave corners
                    // narrower than about smoothRadius; this is skipped unless smoothRadius
                    // exceeds tolerance.
                    if (smoothRadius > tolerance)
                    {
                        var pSmooth = Clipper.InflatePaths(p, smoothRadius / this.ToleranceClipper, closedFilletType, EndType.Polygon);
                        pSmooth = Clipper.InflatePaths(pSmooth, -smoothRadius / this.ToleranceClipper, closedFilletType, EndType.Polygon);
                        closedCurves = Clipper2Rhino.Paths64ToCurves(pSmooth, layer.SectionPlane, tolerance);
                    }
                    else
                    {
                        closedCurves = Clipper2Rhino.Paths64ToCurves(p, layer.SectionPlane, tolerance);
                    }
                    if (closedCurves != null)
                    {
                        contours.AddRange(closedCurves);
                    }
                }
                curves[i] = contours;
            });
        }
        return curves;
    }

    /// <summary>
    /// Earlier variant: rays start HeightMax along ZAxis as given, any upward normal qualifies, and
    /// any height above the hit keeps the vertex.
    /// </summary>
    public (Mesh, Mesh) GetDelaunayMeshWithOriginalMeshOld(double angleDegree, double tolerance, double filetRadius, double smoothRadius, List<Curve> lst_curves = null)
    {
        var closedFilletType = JoinType.Round;

        if (this.OriginalMeshTriangles != null)
        {
            List<List<Point3d>> edges;
            var tesselationMesh = this.GetTessellationMesh(angleDegree, tolerance, filetRadius, smoothRadius, out edges, lst_curves, closedFilletType);


            var pointCloud = new List<Point3d>();
            pointCloud.AddRange(tesselationMesh.Vertices.ToPoint3dArray());
            for (int i = 0; i < this.OriginalMeshTriangles.Vertices.Count; i++)
            {
                var v = this.OriginalMeshTriangles.Vertices[i];
                var n = this.OriginalMeshTriangles.Normals[i];
                if ((Vector3d)n * this.BasePlane.ZAxis > 0)
                {
                    var ray = new Ray3d(v + this.HeightMax * this.BasePlane.ZAxis, -this.BasePlane.ZAxis);
                    var trIntersect = Rhino.Geometry.Intersect.Intersection.MeshRay(tesselationMesh, ray);
                    if (trIntersect > Rhino.RhinoMath.ZeroTolerance)
                    {
                        var pI = ray.PointAt(trIntersect);
                        if (((v - pI) * this.BasePlane.ZAxis) > 0)
                        {
                            pointCloud.Add(v);
                        }
                    }
                }
            }

            var C = new CloudUniquePoints3D(pointCloud);
            var uniq = C.GetUniquePointsAndIndexes(tolerance / 2);
            pointCloud = uniq.Item1;

            var delaunayMesh = Mesh.CreateFromTessellation(pointCloud, edges, this.BasePlane, false);
            return (tesselationMesh, delaunayMesh);

        }
        else
        {
            return (null, null);
        }
    }
    /// <summary>
    /// Returns the tessellation of the contours and a second triangulation that also holds original
    /// vertices standing above it, so top detail is kept. Both are null without a mesh or a
    /// tessellation. The lowest-layer loops bound both.
    /// </summary>
    public (Mesh, Mesh) GetDelaunayMeshWithOriginalMesh(double angleDegree, double tolerance, double filetRadius, double smoothRadius, List<Curve> lst_curves = null)
    {
        var closedFilletType = JoinType.Round;

        if (this.OriginalMeshTriangles != null)
        {
            List<List<Point3d>> edges;
            var tesselationMesh = this.GetTessellationMesh(angleDegree, tolerance, filetRadius, smoothRadius, out edges, lst_curves, closedFilletType);
            if (tesselationMesh == null)
                return (null, null);
            var pointCloud = new List<Point3d>();
            pointCloud.AddRange(tesselationMesh.Vertices.ToPoint3dArray());

            // Rays start 10·tolerance above the top height, and a unit zDir makes the dot products
            // below true heights.
            var offset = this.HeightMax + 10 * tolerance;
            var zDir = this.BasePlane.ZAxis;
            zDir.Unitize();
            for (int i = 0; i < this.OriginalMeshTriangles.Vertices.Count; i++)
            {
                var v = this.OriginalMeshTriangles.Vertices[i];
                var n = this.OriginalMeshTriangles.Normals[i];
                if ((Vector3d)n * zDir > 0.001)
                {
                    var v_b = v + zDir * offset;
                    var ray = new Ray3d(v_b, -zDir);
                    var trIntersect = Rhino.Geometry.Intersect.Intersection.MeshRay(tesselationMesh, ray);
                    if (trIntersect > 1e-05)
                    {

                        var pI = ray.PointAt(trIntersect);
                        // Keeps a vertex only when it stands more than tolerance above the
                        // surface. Example: a hit at 4.00 and a vertex at 4.30 with tolerance 0.01
                        // give 0.30, so it is kept; a vertex at 4.005 is dropped.
                        if ((v - pI) * zDir > tolerance)
                        {
                            pointCloud.Add(v);
                        }

                    }
                }
            }

            // Points closer than tolerance/2 are merged before triangulating again with the same
            // loops and no new vertices.
            var C = new CloudUniquePoints3D(pointCloud);
            var uniq = C.GetUniquePointsAndIndexes(tolerance / 2);
            pointCloud = uniq.Item1;

            var delaunayMesh = Mesh.CreateFromTessellation(pointCloud, edges, this.BasePlane, false);
            return (tesselationMesh, delaunayMesh);

        }
        else
        {
            return (null, null);
        }

    }
    /// <summary>
    /// Stores the contours in SliceCurves. Lowest-layer contours become closed constraint loops,
    /// and higher layers add interior points only. With one layer or fewer, edges stays null and no
    /// points are gathered.
    /// </summary>
    public Mesh GetTessellationMesh(double angleDegree, double tolerance, double filetRadius, double smoothRadius, out List<List<Point3d>> edges, List<Curve> lst_curves = null, JoinType closedFilletType = JoinType.Round)
    {

        // Division spacing is about coef·tolerance. Example: a 50-unit contour at tolerance 0.01
        // gets 50 / 0.1 = 500 segments; curves no longer than 0.1 are skipped.
        var coef = 10.0;
        edges = null;

        var point3DList = new List<Point3d>();
        if (this.OriginalMeshTriangles != null)
        {
            this.SliceCurves = GetContourCurves(angleDegree, tolerance, filetRadius, smoothRadius, closedFilletType);
            if (this.SliceCurves.Length > 1)
            {
                if (this.SliceCurves.Length > 0)
                {
                    edges = new List<List<Point3d>>();
                    if (this.SliceCurves != null && this.SliceCurves.Length > 0 && this.SliceCurves[0] != null)
                        foreach (var curve in this.SliceCurves[0])
                        {
                            if (curve != null)
                            {
                                var length = curve.GetLength() / (tolerance * coef);
                                if (length > 1)
                                {
                                    curve.DivideByCount((int)length, true, out var ptDivide);

                                    var points = ptDivide.ToList();
                                    points.Add(points[0]);//that's ok because it's a closed curve
                                    edges.Add(points);
                                }
                            }
                        }
                }
                for (int l = 1; l < this.SliceCurves.Length; l++)
                {
                    foreach (var curve in this.SliceCurves[l])
                    {
                        var length = curve.GetLength() / (tolerance * coef);
                        if (length > 1)
                        {
                            curve.DivideByCount((int)length, true, out var ptDivide);

                            point3DList.AddRange(ptDivide);
                        }
                    }

                }
            }

            return Mesh.CreateFromTessellation(point3DList, edges, this.BasePlane, false);
        }
        return null;

    }
    /// <summary>
    /// Raw sections of all layers, lowest first, with no draft applied.
    /// </summary>
    public List<Curve> GetContourCurves()
    {
        var lst_curves = new List<Curve>();
        foreach (var l in this.lst_moldLayers ?? new List<MoldLayer>())
        {
            lst_curves.AddRange(l.SectionCurves);
        }
        return lst_curves;
    }

}

/// <summary>
/// One slice: its valid closed section curves, their polylines, and those polylines as Clipper
/// integer paths used for the offsets.
/// </summary>
public class MoldLayer
{
    public double Height { get; }
    public List<Curve> SectionCurves { get; }
    public List<Polyline> SectionPolylines { get; }
    public Paths64 SectionCurvesAsPaths64 { get; }
    public Plane SectionPlane { get; }

    public double ToleranceClipper { get; }

    public Paths64 Offset(double offset, JoinType closedFilletType)
    {
        return Clipper.InflatePaths(this.SectionCurvesAsPaths64, offset / this.ToleranceClipper, closedFilletType, EndType.Polygon);
    }

    /// <summary>
    /// Grows by offset + smoothRadius, then shrinks by smoothRadius, so the net growth is offset
    /// with concave corners rounded.
    /// </summary>
    public Paths64 OffsetSmooth(double offset, double smoothRadius, JoinType closedFilletType)
    {
        var sectionOfs = Clipper.InflatePaths(this.SectionCurvesAsPaths64, (offset + smoothRadius) / this.ToleranceClipper, closedFilletType, EndType.Polygon);
        return Clipper.InflatePaths(sectionOfs, -smoothRadius / this.ToleranceClipper, closedFilletType, EndType.Polygon);
    }

    
    public MoldLayer(Mesh mesh, Plane sectionPlane, double height, double tolerance)
    {
        this.Height = height;
        this.SectionPlane = sectionPlane;
        this.ToleranceClipper = tolerance;
        // Closed curves that are not polylines stay in SectionCurves but not in the paths, so they
        // take no part in offsets or unions.
        var curves = Mesh.CreateContourCurves(mesh, this.SectionPlane, this.ToleranceClipper);
        this.SectionCurves = new List<Curve>();
        this.SectionPolylines = new List<Polyline>();
        foreach (var curve in curves)
        {
            if (curve != null)
            {
                if (curve.IsValid)
                {
                    if (curve.IsClosed)
                    {
                        this.SectionCurves.Add(curve);
                        if (curve.TryGetPolyline(out var pl))
                        {
                            this.SectionPolylines.Add(pl);
                        }
                    }
                }
            }
        }

        this.SectionCurvesAsPaths64 = Clipper2Rhino.PolylinesToPaths64(this.SectionPolylines, this.SectionPlane, tolerance);

    }

    
}
