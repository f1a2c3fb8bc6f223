/*
 * Builds meshes for a Rhino/Grasshopper plug-in: thick envelopes around networks of lines,
 * ellipsoids fitted to polylines and optionally draped over a guide mesh, meshes cut by planes and
 * folded with a filled elbow, and simpler shapes such as disks, hollow disks, quick pipes, lofts
 * and subdivided icosahedral spheres. The larger methods build on the smaller ones.
 * EllipsoidFromPolylinesOnMesh starts from IcosahedronSphere, which refines a 20-face base through
 * RecursiveSubdivisionNormalized. The many-plane CutMeshAndRotate runs the single-plane overload
 * once per plane, and that overload uses IsMeshOverThePlane, PointTurnAtHinge and
 * LoftFromPolylines. The methods share no state, and EnvelopLines and EllipsoidFromPolylinesOnMesh
 * return their results through SingletonLicence.Instance.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Grasshopper;
using Grasshopper.Kernel.Data;
using Rhino.Collections;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace ELDEREX
{
    public static partial class MeshTools
    {
        /// <summary>
        /// Builds a mesh envelope around each line of a network. Each lineVertex branch holds the
        /// two vertex indices of one line, and these index points, NormalsAtPoint and
        /// WidthsAtPoint, so every branch needs at least two entries. The output tree has one
        /// branch per group of panels that GetIntersections links together.
        /// </summary>
        public static DataTree<Mesh> EnvelopLines(
            List<Point3d> points,
            DataTree<int> lineVertex,
            DataTree<int> vertexVertexes,
            List<Vector3d> NormalsAtPoint,
            List<double> WidthsAtPoint,
            int NumberOfSections,
            double Striction,
            List<double> LateralCoordinates,
            List<double> HeightCoordinates,
            int nfans,
            bool zbool
            )
        {
            // Chamfer, R and biasside are fixed here and passed unchanged to every LDPanel.ToMesh
            // call below.
            double Chamfer = Math.PI;
            double R = 0;
            int biasside = 2;
            double flipout;
            bool toomuchchamfer;
            // Centerlines are filed in branches 2i and 2i+1 for line i, while lines receives only
            // those whose call reported toomuchchamfer.
            DataTree<Line> treeOfLines = new DataTree<Line>();
            List<Line> lines = new List<Line>();

            //Section
            Section section = new Section(LateralCoordinates, HeightCoordinates);

            
            // Receives two panels per input line, so it holds 2 × lineVertex.BranchCount panels
            // before grouping.
            List<LDPanel> _PANELS = new List<LDPanel>();

            // widths1 takes the width at each line's first vertex (index 0) and widths2 the width
            // at its second, both indexed by line number; normals1 and normals2 below follow the
            // same layout.
            List<double> widths1 = new List<double>();
            List<double> widths2 = new List<double>();
            for (int j = 0; j < lineVertex.BranchCount; j++)
            {
                widths1.Add(WidthsAtPoint[lineVertex.Branch(j)[0]]);
                widths2.Add(WidthsAtPoint[lineVertex.Branch(j)[1]]);

            }
            List<Vector3d> normals1 = new List<Vector3d>();
            List<Vector3d> normals2 = new List<Vector3d>();
            for (int j = 0; j < lineVertex.BranchCount; j++)
            {
                normals1.Add(NormalsAtPoint[lineVertex.Branch(j)[0]]);
                normals2.Add(NormalsAtPoint[lineVertex.Branch(j)[1]]);
            }
            // For each line, LinePerp is called once for each combination of its two booleans. The
            // (true,true) result gives a side at vertex 1 and (false,false) a side at vertex 0,
            // which form the first panel. The (false,true) result gives a side at vertex 0 and
            // (true,false) a side at vertex 1, which form the second. Both panels carry line
            // number i.
            for (int i = 0; i < lineVertex.BranchCount; i++)
            {
                /*
                 
                 Creation of 4 Linear Direction Panels that Surround each Line
                 
                 */
                Line centerline = new Line();

                // toomuchchamfer and flipout are overwritten by each LinePerp call, so each LDSide
                // must be built right after the call that produced its values, as done here.
                centerline = CurveTools.LinePerp(points, lineVertex, vertexVertexes, true, true, i, widths1, widths2, out toomuchchamfer, out flipout, normals1, normals2);
                if (toomuchchamfer)
                {
                    lines.Add(centerline);
                }
                treeOfLines.Add(centerline, new GH_Path(i * 2));
                // The side takes the end's vertex index and position, the direction of the line
                // just computed, both flags, and the normal at that same end.
                LDSide ldside1 = new LDSide(lineVertex.Branch(i)[1], points[lineVertex.Branch(i)[1]], centerline.Direction, toomuchchamfer, flipout, normals2[i]);


                centerline = CurveTools.LinePerp(points, lineVertex, vertexVertexes, false, false, i, widths1, widths2, out toomuchchamfer, out flipout, normals1, normals2);
                if (toomuchchamfer)
                {
                    lines.Add(centerline);
                }
                treeOfLines.Add(centerline, new GH_Path(i * 2));
                LDSide ldside2 = new LDSide(lineVertex.Branch(i)[0], points[lineVertex.Branch(i)[0]], centerline.Direction, toomuchchamfer, flipout, normals1[i]);

                _PANELS.Add(new LDPanel(ldside1, ldside2, i));
                centerline = CurveTools.LinePerp(points, lineVertex, vertexVertexes, false, true, i, widths1, widths2, out toomuchchamfer, out flipout, normals1, normals2);
                if (toomuchchamfer)
                {
                    lines.Add(centerline);
                }
                treeOfLines.Add(centerline, new GH_Path(i * 2 + 1));
                ldside1 = new LDSide(lineVertex.Branch(i)[0], points[lineVertex.Branch(i)[0]], centerline.Direction, toomuchchamfer, flipout, normals1[i]);


                centerline = CurveTools.LinePerp(points, lineVertex, vertexVertexes, true, false, i, widths1, widths2, out toomuchchamfer, out flipout, normals1, normals2);
                if (toomuchchamfer)
                {
                    lines.Add(centerline);
                }
                treeOfLines.Add(centerline, new GH_Path(i * 2 + 1));
                ldside2 = new LDSide(lineVertex.Branch(i)[1], points[lineVertex.Branch(i)[1]], centerline.Direction, toomuchchamfer, flipout, normals2[i]);

                _PANELS.Add(new LDPanel(ldside1, ldside2, i));
            }


            /*

            Panel Regrouping

            */
            DataTree<LDPanel> _PANELSandBRANCHES = new DataTree<LDPanel>();
            // Mirrors the branch layout of _PANELSandBRANCHES but stores each panel's line number,
            // so a line number sits under every group that holds one of its panels.
            DataTree<int> lineNumberToLDPanels = new DataTree<int>();
            int lineNumbers = 0;
            int branchNumber = 0;
            // Grouping
            while (_PANELS.Count > 0)
            {
                _PANELSandBRANCHES.Add(_PANELS[0], new GH_Path(branchNumber));
                lineNumberToLDPanels.Add(_PANELS[0].lineNumber, new GH_Path(branchNumber));

                _PANELS.RemoveAt(0);
                int intersections;

                do
                {
                    List<LDPanel> intersectPanels = CurveTools.GetIntersections(_PANELSandBRANCHES.Branch(branchNumber), _PANELS);
                    intersections = intersectPanels.Count;
                    // Each reported panel is added to the current branch and removed from the
                    // pool, so later passes and later groups never see it again.
                    for (int i = intersectPanels.Count - 1; i >= 0; i--)
                    {
                        _PANELSandBRANCHES.Add(intersectPanels[i], new GH_Path(branchNumber));
                        lineNumberToLDPanels.Add(intersectPanels[i].lineNumber, new GH_Path(branchNumber));

                        _PANELS.Remove(intersectPanels[i]);
                    }
                } while (intersections > 0);
                lineNumbers++;
                // branchNumber always equals the index of the branch just filled, which keeps
                // GH_Path(branchNumber) and Branch(branchNumber) in step.
                branchNumber++;
            }

            // point3s, centerlines and biliteral are passed by ref to every ToMesh call, so
            // whatever the panels add to them builds up across all groups.
            DataTree<Mesh> tree = new DataTree<Mesh>();
            List<Point3d> point3s = new List<Point3d>();
            DataTree<LineCurve> centerlines = new DataTree<LineCurve>();
            DataTree<LineCurve> biliteral = new DataTree<LineCurve>();

            for (int i = 0; i < _PANELSandBRANCHES.BranchCount; i++)
            {
                for (int j = 0; j < _PANELSandBRANCHES.Branch(i).Count; j++)
                {
                        // Striction enters as Math.Exp(Striction), so a Striction of 0 gives a
                        // factor of 1, and each panel's mesh lands in the branch of its group.
                        tree.Add(_PANELSandBRANCHES
                            .Branch(i)[j].ToMesh( NumberOfSections,biasside, Math.Exp(Striction),Chamfer,ref point3s,ref centerlines,ref biliteral,R, zbool, section,nfans), new GH_Path(i));
                }
            }




            // The finished tree is handed to
            // SingletonLicence.Instance.ApplyLicenceToDataTreeOfMeshes with argument 1, and that
            // call's result is returned.
            return SingletonLicence.Instance.ApplyLicenceToDataTreeOfMeshes(tree, 1);
        }
        /// <summary>
        /// For each polyline, fits a minimum ellipse through CurveTools, builds an icosahedral
        /// sphere of radius Radius1 on the ellipse plane and scales it into an ellipsoid. When a
        /// guide mesh is given, it can also shift the vertices along the guide's normals. The
        /// polylines are processed in parallel into a ConcurrentBag, so the output order is not
        /// tied to the input order.
        /// </summary>
        public static List<Mesh> EllipsoidFromPolylinesOnMesh(List<Polyline> arg_lst_polylines, Mesh arg_guideMesh, double arg_ratioOfHeight, double arg_globalScaling, double arg_precision, bool arg_deform, bool arg_followX)
        {
            System.Collections.Concurrent.ConcurrentBag<Mesh> lst_ellipsoids = new ConcurrentBag<Rhino.Geometry.Mesh>();


            // A null or invalid guide mesh turns deformation off. Otherwise the caller's mesh is
            // triangulated in place before the parallel loop starts, so the threads only read from
            // it.
            if (arg_guideMesh == null || !arg_guideMesh.IsValid)
            {
                arg_deform = false;
            }
            else
            {
                arg_guideMesh.Faces.ConvertQuadsToTriangles();
            }

            Parallel.For(0, arg_lst_polylines.Count, j =>
            {


                Ellipse ellipse = CurveTools.MinimumEllipseFromPoints(arg_lst_polylines[j].ToList(), arg_precision);


                Mesh ellipsoid = MeshTools.IcosahedronSphere(ellipse.Plane, ellipse.Radius1, arg_precision);

                // The sphere is scaled in ellipse-plane axes by 1 along X, Radius2/Radius1 along Y
                // and ratio·min(R1,R2)/R1 along Z, all times global scaling. Example: R1=4, R2=2,
                // ratio 0.5 and global 1 give semi-axes 4, 2 and 0.5·2 = 1.
                Transform transform = Transform.Scale(ellipse.Plane, arg_globalScaling * 1, arg_globalScaling * ellipse.Radius2 / ellipse.Radius1, arg_globalScaling * arg_ratioOfHeight * Math.Min(ellipse.Radius2, ellipse.Radius1) / ellipse.Radius1);
                ellipsoid.Transform(transform);

                if (arg_deform)
                {
                    var newPoints = new List<Point3d>();
                    foreach (Point3f point in ellipsoid.Vertices)
                    {
                        Point3d curpoint = (Point3d)point;

                        double t, s;
                        // The vertex is projected onto the ellipse plane, or only onto its X axis
                        // when arg_followX is set by forcing s to 0, and that projection is what
                        // gets matched against the guide.
                        ellipse.Plane.ClosestParameter(curpoint, out t, out s);

                        Point3d curpointPlane = ellipse.Plane.PointAt(t, s);

                        if (arg_followX)
                        {
                            curpointPlane = ellipse.Plane.PointAt(t, 0);
                        }


                        // The closest guide point is searched within a distance of 100 of the
                        // projected point.
                        MeshPoint mPoint = arg_guideMesh.ClosestMeshPoint(curpointPlane, 100);
                        Point3d pRef = arg_guideMesh.PointAt(mPoint);

                        Vector3d vRef = arg_guideMesh.NormalAt(mPoint);

                        // The full distance from the guide point takes the sign of its side along
                        // the guide normal. The vertex is then moved back by that amount along the
                        // normal. Example: a projection 3 units above the surface on the normal
                        // side moves the vertex 3 units against the normal.
                        double dot = (curpointPlane - pRef) * vRef;

                        double distancetominustwo = (curpointPlane - pRef).Length;

                        if (dot < 0) { distancetominustwo *= -1; }



                        newPoints.Add(curpoint - vRef * distancetominustwo);
                    }

                    // The new mesh keeps the vertex order of the ellipsoid, so its faces can be
                    // reused as they are.
                    Mesh newMesh = new Mesh();
                    newMesh.Vertices.AddVertices(newPoints);
                    newMesh.Faces.AddFaces(ellipsoid.Faces);
                    newMesh.RebuildNormals();
                    lst_ellipsoids.Add(newMesh);
                }
                else
                {
                    lst_ellipsoids.Add(ellipsoid);
                }

            });

            return SingletonLicence.Instance.ApplyLicenceToListOfMeshes(lst_ellipsoids.ToList(), 1);
        }

        /// <summary>
        /// Returns null unless planes and angles are non-null lists of equal length. It cuts and
        /// folds a duplicate of the mesh once per plane, in list order. After each fold, every
        /// later plane whose origin lies on the negative side of the current plane is replaced in
        /// the caller's list by a copy moved with the same rotation, so it follows the part that
        /// turned.
        /// </summary>
        public static Mesh CutMeshAndRotate(Mesh mesh, List<Plane> planes, List<double> angles, double tolerance, double angleDivision, bool roundElbow, bool turnAtHinge, double offsetAtHinge)
        {
            if (planes == null || angles == null || planes.Count != angles.Count)
            {
                return null;
            }
            Mesh meshout = mesh.DuplicateMesh();
            for (int i = 0; i < planes.Count; i++)
            {
                Rhino.Geometry.Transform transform;
                meshout = MeshTools.CutMeshAndRotate(meshout, planes[i], angles[i], tolerance, angleDivision, roundElbow, turnAtHinge, offsetAtHinge, out transform);


                if (i < planes.Count - 1)
                {
                    for (int j = i + 1; j < planes.Count; j++)
                    {
                        Plane refPlane = planes[i];
                        // The negative side matches the pieces the single-plane overload rotates,
                        // because those are the ones IsMeshOverThePlane does not put on the
                        // positive side. When a cut did not split the mesh, transform is the
                        // identity and the plane is left where it was.
                        if (refPlane.DistanceTo(planes[j].Origin) < 0)
                        {
                            Plane newplane = new Plane(planes[j]);
                            newplane.Transform(transform);
                            planes[j] = newplane;
                        }
                    }
                }
            }
            return meshout;

        }



        /// <summary>
        /// Intersects the mesh with the plane and records the smallest and largest plane-Y
        /// parameter (w) over all section points. It returns a point on the plane's Y axis just
        /// beyond that range, on the side chosen by the sign of angle. Example: with w from -2 to 3
        /// and an offset of 0.5, a positive angle gives plane point (0, 3.5) and a negative one
        /// gives (0, -2.5).
        /// </summary>
        public static Point3d PointTurnAtHinge(Mesh mesh, Plane plane, double angle, double offsetAtHinge)
        {
            var plandout = Intersection.MeshPlane(mesh, plane);
            double closestomin = double.MaxValue;
            double closestomax = double.MinValue;
            foreach (Polyline polyline in plandout)
            {
                foreach (Point3d point in polyline)
                {
                    plane.ClosestParameter(point, out double t, out double w);
                    closestomin = Math.Min(w, closestomin);
                    closestomax = Math.Max(w, closestomax);
                }
            }
            Point3d newOrigin;
            if (angle < 0)
            {
                newOrigin = plane.PointAt(0, closestomin - offsetAtHinge);
            }
            else
            {
                newOrigin = plane.PointAt(0, closestomax + offsetAtHinge);
            }
            return newOrigin;


        }

        /// <summary>
        /// Splits the mesh by the plane and sorts the pieces by side. When both sides have pieces,
        /// it rotates the pieces on the negative side about the plane's X axis and fills the gap
        /// with a loft through the plane section. The applied rotation is returned through
        /// transform, and it stays the identity when no fold happens.
        /// </summary>
        public static Mesh CutMeshAndRotate(Mesh mesh, Plane planeIn, double angle, double tolerance, double angleDivision, bool roundElbow, bool turnAtHinge, double offsetAtHinge, out Transform transform)
        {
            Plane plane = new Plane(planeIn);
            transform = Rhino.Geometry.Transform.Identity;

            // A null result from Split is treated as no pieces, which leaves both lists empty and
            // returns the original mesh below.
            Mesh[] _MeshSplit = mesh.Split(plane) ?? new Mesh[0];
            List<Mesh> firstSynthesis = new List<Mesh>();
            List<Mesh> secondSynthesis = new List<Mesh>();
            foreach (Mesh submesh in _MeshSplit)
            {
                if (IsMeshOverThePlane(submesh, plane, tolerance))
                {
                    firstSynthesis.Add(submesh);
                }
                else
                {
                    secondSynthesis.Add(submesh);
                }
            }

            List<Mesh> fourthSynthesis = new List<Mesh>();
            // When all pieces fall on one side, the original mesh is passed on unchanged and
            // transform stays the identity.
            if (firstSynthesis.Count == 0 || secondSynthesis.Count == 0)
            {
                fourthSynthesis.Add(mesh);
            }
            else
            {
                Point3d newOrigin = plane.Origin;
                if(turnAtHinge)
                {
                    newOrigin = PointTurnAtHinge(mesh, plane, angle, offsetAtHinge);
                }

                fourthSynthesis.AddRange(firstSynthesis);
                // newOrigin is either the plane origin or a point on its Y axis, so the moved
                // plane is the same surface. Only the hinge axis, the plane's X axis through the
                // new origin, shifts.
                Rhino.Geometry.Transform translate = Rhino.Geometry.Transform.Translation(newOrigin - plane.Origin);
                plane.Transform(translate);
                Transform rotationMatrix = Rhino.Geometry.Transform.Rotation(angle, plane.XAxis, plane.Origin);
                foreach (Mesh submesh in secondSynthesis)
                {
                    Mesh mymesh = submesh.DuplicateMesh();
                    mymesh.Transform(rotationMatrix);
                    fourthSynthesis.Add(mymesh);
                }

                transform = new Transform(rotationMatrix);
                // Because the moved plane still lies in the cut plane, this section of the unsplit
                // mesh traces the edge where the two parts separated.
                var plandout = Intersection.MeshPlane(mesh, plane);
                foreach (Polyline polyline in plandout)
                {
                    List<Polyline> polylinesToJoin = new List<Polyline>();
                    if (roundElbow)
                    {


                        // The number of steps is ceiling(angle / angleDivision) made positive, and
                        // never less than 2. Example: angle 1.0 and division 0.3 give
                        // ceiling(3.33) = 4, so five copies are made, at 0, 0.25, 0.5, 0.75 and
                        // 1.0 times the angle.
                        double divisionsAngle = Math.Abs(Math.Ceiling(angle / angleDivision));
                        divisionsAngle = Math.Max(2, divisionsAngle);

                        int nfaces = (int)divisionsAngle;
                        for (int t = 0; t <= nfaces; t++)
                        {
                            double newangle = angle * t / divisionsAngle;
                            Polyline polylinedup = polyline.Duplicate();
                            polylinedup.Transform(Rhino.Geometry.Transform.Rotation(newangle, plane.XAxis, plane.Origin));
                            polylinesToJoin.Add(polylinedup);
                        }


                    }
                    else
                    {
                        // A sharp elbow uses three profiles: the section unchanged, a copy rotated
                        // by half the angle and stretched along plane Y by 1/cos(angle/2), and a
                        // copy rotated by the full angle. Example: at 90°, the middle profile is
                        // stretched by 1/cos45° ≈ 1.414 so it reaches the corner between the two
                        // outer faces.
                        polylinesToJoin.Add(polyline.Duplicate());

                        Polyline polyline2 = polyline.Duplicate();
                        polyline2.Transform(Rhino.Geometry.Transform.Scale(plane, 1, 1 / Math.Cos(angle / 2), 1));
                        polyline2.Transform(Rhino.Geometry.Transform.Rotation(angle / 2, plane.XAxis, plane.Origin));
                        polylinesToJoin.Add(polyline2);
                        Polyline polyline3 = polyline.Duplicate();
                        polyline3.Transform(Rhino.Geometry.Transform.Rotation(angle, plane.XAxis, plane.Origin));
                        polylinesToJoin.Add(polyline3);
                    }


                    // An open loft is used here, and LoftFromPolylines expects every profile to
                    // have the same point count, which the rotated copies of one polyline keep.
                    fourthSynthesis.Add(MeshTools.LoftFromPolylines(polylinesToJoin, false));
                }



            }
            // The pieces are merged and identical vertices are welded so the loft joins the cut
            // faces. Degenerate faces are then removed, and edges sharper than π/18 (10°) are
            // unwelded so the normals break at creases before they are rebuilt and unified.
            Mesh outmesh = new Mesh();
            outmesh.Append(fourthSynthesis);
            outmesh.Vertices.CombineIdentical(true, true);
            outmesh.Faces.CullDegenerateFaces();
            outmesh.Unweld(Math.PI / 18, true);
            outmesh.RebuildNormals();
            outmesh.UnifyNormals();
            return outmesh;
        }



        /// <summary>
        /// Decides from the first vertex farther than tolerance from the plane: true if that vertex
        /// lies on the positive side, false if on the negative side. A mesh with no vertices, or
        /// with every vertex within tolerance of the plane, gives false.
        /// </summary>
        public static bool IsMeshOverThePlane(Mesh mesh, Plane plane, double tolerance)
        {
            bool isOverThePlane = false;
            foreach (Point3f point in mesh.Vertices)
            {
                Point3d pointd = (Point3d)point;
                double dist = plane.DistanceTo(pointd);
                if (Math.Abs(dist) > tolerance)
                {
                    if (dist < 0)
                    {
                        isOverThePlane = false;
                        break;
                    }
                    else
                    {
                        isOverThePlane = true;
                        break;
                    }
                }

            }
            return isOverThePlane;
        }




        /// <summary>
        /// Builds the disk on World XY and maps it onto the given plane with a plane-to-plane
        /// transform.
        /// </summary>
        public static Mesh Disk(Plane plane, double radius, int nPoints)
        {
            Mesh mesh = Disk(radius, nPoints);
            Transform transform = Rhino.Geometry.Transform.PlaneToPlane(Plane.WorldXY, plane);
            mesh.Transform(transform);
            return mesh;

        }
        /// <summary>
        /// Makes a triangle fan with ring vertices 0..nPoints-1 at angles 2πi/nPoints and a centre
        /// vertex at index nPoints. Texture coordinates are (1, i/nPoints) on the ring and (0, 0)
        /// at the centre. Example: nPoints 4 gives faces (4,0,1), (4,1,2), (4,2,3) and (4,3,0), the
        /// last closing through the modulo.
        /// </summary>
        public static Mesh Disk(double radius, int nPoints)
        {
            Mesh mesh = new Mesh();
            Point2f[] textCoords = new Point2f[nPoints + 1];
            for (int i = 0; i < nPoints; i++)
            {
                double angle = 2 * Math.PI * i / nPoints;
                mesh.Vertices.Add(new Point3d(radius * Math.Cos(angle), radius * Math.Sin(angle), 0));
                textCoords[i] = new Point2f(1, (double)i / nPoints);
            }
            mesh.Vertices.Add(Point3d.Origin);
            textCoords[nPoints] = new Point2f(0, 0);
            for (int i = 0; i < nPoints; i++)
            {
                mesh.Faces.AddFace(nPoints, i, (i + 1) % nPoints);
            }
            mesh.RebuildNormals();
            mesh.TextureCoordinates.AddRange(textCoords);
            return mesh;

        }

        /// <summary>
        /// Builds a flat ring of quads between R1 and R2 on Plane, with N spokes. The rings are
        /// spaced geometrically so that the width of each quad grows with its radius. N is raised
        /// to at least 4, and the radii are swapped if needed so that R1 ≤ R2.
        /// </summary>
        public static Mesh CreateHollowDiskWithQuads(Plane Plane, double R1, double R2, int N)
        {

            #region ensure input
            if (N < 4)
            {
                N = 4;
            }

            if (R2 < R1)
            {
                var temp = R1;
                R1 = R2;
                R2 = temp;
            }
            #endregion

            #region break Radii differences
            var alpha = Math.PI / N;
            // q is (cos a + sin a)/(cos a − sin a) with a = π/N. Example: for N = 8, a = 22.5°, so
            // q ≈ 1.307/0.541 ≈ 2.414. Rings are multiplied by q until one reaches R2, with at
            // most 10000 steps.
            var q = (Math.Cos(alpha) + Math.Sin(alpha)) / (Math.Cos(alpha) - Math.Sin(alpha));
            List<double> radii = new List<double>();
            int counter = 0;
            var ri = R1;
            radii.Add(ri);

            do
            {
                ri = ri * q;
                radii.Add(ri);
                counter++;
            }
            while (ri < R2 && counter < 10000);

            // The last ring is dropped if the one before it is closer to R2. Example: R1 = 1, R2 =
            // 5 and q = 2.414 give 1, 2.414 and 5.83; since 0.83 is closer than 2.586, all three
            // are kept.
            if (radii.Count > 2 && Math.Abs(radii[radii.Count - 2] - R2) < Math.Abs(radii[radii.Count - 1] - R2))
            {
                radii.RemoveAt(radii.Count - 1);
            }
            #endregion

            #region make it sync
            var numberOfSections = radii.Count - 1;
            // The ratio is then recomputed so that the last ring lands exactly on R2. In the
            // example, 2 sections give q = √5 ≈ 2.236 and radii 1, 2.236 and 5.
            q = Math.Pow(R2 / R1, 1.0 / numberOfSections);
            radii.Clear();
            ri = R1;
            radii.Add(ri);

            for (int i = 0; i < numberOfSections; i++)
            {
                ri = ri * q;
                radii.Add(ri);
            }
            #endregion

            #region create mesh
            var pts = new List<Point3d>();
            var textPts = new List<Point2f>();

            for (int i = 0; i < N; i++)
            {
                var theta = 2 * Math.PI * i / N;

                for (int j = 0; j < radii.Count; j++)
                {
                    var ri2 = radii[j];
                    var X = Math.Cos(theta) * ri2;
                    var Y = Math.Sin(theta) * ri2;
                    var pos = Plane.PointAt(X, Y);
                    pts.Add(pos);
                    // The texture is a planar projection scaled by R2 and shifted into the unit
                    // square, so the centre of the disk maps to (0.5, 0.5).
                    var TexturePos = new Point2f((ri2 / R2 * Math.Cos(theta) + 1) / 2, (ri2 / R2 * Math.Sin(theta) + 1) / 2);
                    textPts.Add(TexturePos);
                }
            }

            var mesh = new Mesh();
            mesh.Vertices.AddVertices(pts);
            mesh.TextureCoordinates.AddRange(textPts.ToArray());

            for (int i = 0; i < N; i++)
            {
                for (int j = 0; j < radii.Count - 1; j++)
                {
                    // Vertex j of spoke i sits at j + i·radii.Count. The modulo wraps the last
                    // spoke's neighbours back to spoke 0, which closes the ring.
                    var v1 = j + i * radii.Count;
                    var v2 = j + 1 + i * radii.Count;
                    var v3 = (j + 1 + (i + 1) * radii.Count) % (N * radii.Count);
                    var v4 = (j + (i + 1) * radii.Count) % (N * radii.Count);
                    mesh.Faces.AddFace(new MeshFace(v1, v2, v3, v4));
                }
            }

            mesh.RebuildNormals();
            #endregion

            return mesh;
        }


        /// <summary>
        /// Spaces the rings by increments that grow linearly from the inner-circle segment length
        /// D1 to the outer one D2, scaled so they add up to the ring width. N is raised to at least
        /// 4 and the radii are ordered as in CreateHollowDiskWithQuads. Example: radii 1 and 3 with
        /// 8 segments give D1 = 0.785, D2 = 2.356 and n2 = (int)(2/1.571) = 1. With n2 = 1, t is 1,
        /// so the single step is D2 scaled to 2, and the radii are 1 and 3.
        /// </summary>
        public static Mesh CreateHollowDiskWithQuadsObsolete(Plane Plane, double radius1, double radius2, int nSubdivisionAround)
        {

            #region ensure input
            if (nSubdivisionAround < 4)
            {
                nSubdivisionAround = 4;
            }

            if (radius2 < radius1)
            {
                var temp = radius1;
                radius1 = radius2;
                radius2 = temp;
            }
            #endregion

            #region treat radii

            var C1 = 2 * Math.PI * radius1;
            var C2 = 2 * Math.PI * radius2;
            var D1 = C1 / nSubdivisionAround;
            var D2 = C2 / nSubdivisionAround;
            var D3 = (D1 + D2) / 2;
            var total = radius2 - radius1;
            int n2 = (int)(total / D3);
            if (n2 < 1)
            {
                n2 = 1;
            }

            //sum for homogeneous subdivision
            var _sum = 0.0;
            for (int i = 0; i < n2; i++)
            {
                var t = 1.0;
                if (n2 > 1)
                {
                    t = (double)i / (n2 - 1);
                }
                _sum += D1 + t * (D2 - D1);
            }
            //mult factor
            var _factor = total / _sum;
            D1 *= _factor;
            D2 *= _factor;

            var _radii = new List<double>();
            _radii.Add(radius1);
            var _current = radius1;
            for (int i = 0; i < n2; i++)
            {
                var t = 1.0;
                if (n2 > 1)
                {
                    t = (double)i / (n2 - 1);
                }
                _current += D1 + (D2 - D1) * t;
                _radii.Add(_current);
            }

            var pts = new List<Point3d>();
            for (int i = 0; i < nSubdivisionAround; i++)
            {
                var theta = 2 * Math.PI * i / nSubdivisionAround;

                for (int j = 0; j < _radii.Count; j++)
                {
                    var ri = _radii[j];
                    var X = Math.Cos(theta) * ri;
                    var Y = Math.Sin(theta) * ri;
                    pts.Add(Plane.PointAt(X, Y));
                }

            }


            #endregion

            var mesh = new Mesh();
            mesh.Vertices.AddVertices(pts);

            for (int i = 0; i < nSubdivisionAround; i++)
            {
                for (int j = 0; j < _radii.Count - 1; j++)
                {
                    var v1 = j + i * _radii.Count;
                    var v2 = j + 1 + i * _radii.Count;
                    var v3 = (j + 1 + (i + 1) * _radii.Count) % (nSubdivisionAround * _radii.Count);
                    var v4 = (j + (i + 1) * _radii.Count) % (nSubdivisionAround * _radii.Count);
                    mesh.Faces.AddFace(new MeshFace(v1, v2, v3, v4));
                }
            }

            mesh.RebuildNormals();
            return mesh;
        }



        /// <summary>
        /// Stacks the points of all polylines as vertices in order. It joins points i and i+1 of
        /// row j to the same points of row j+1 with a quad, and closed also joins the last row back
        /// to the first. The row offset uses polylines[j].Count, so every polyline must have the
        /// same number of points.
        /// </summary>
        public static Mesh LoftFromPolylines(List<Polyline> polylines, bool closed)
        {
            Mesh mesh = new Mesh();
            for (int i = 0; i < polylines.Count; i++)
            {
                foreach (Point3d point in polylines[i])
                {
                    mesh.Vertices.Add(point);
                }
            }
            int nbRows = polylines.Count - 1;
            if (closed == true) nbRows = polylines.Count;
            for (int j = 0; j < nbRows; j++)
            {
                for (int i = 0; i < polylines[j].Count - 1; i++)
                {
                    int A = j * polylines[j].Count + i;
                    int B = j * polylines[j].Count + i + 1;
                    int C = ((j + 1) % polylines.Count) * polylines[j].Count + i + 1;
                    int D = ((j + 1) % polylines.Count) * polylines[j].Count + i;
                    mesh.Faces.AddFace(new MeshFace(A, B, C, D));
                }
            }


            // Faces made degenerate by repeated points, for example in profiles that coincide, are
            // removed before the normals are rebuilt and unified.
            mesh.Faces.CullDegenerateFaces();
            mesh.RebuildNormals();
            mesh.UnifyNormals();
            return mesh;
        }

        /// <summary>
        /// Builds an open eight-sided tube, with no end caps, around each line. The radial vector
        /// comes from crossing the direction with Z, or with Y when the line is nearly vertical and
        /// that cross product is close to zero.
        /// </summary>
        public static Mesh FastPipe(List<Line> lst_lines, double radius)
        {
            Mesh result = new Mesh();
            int nPointsRound = 8;
            for (int i = 0; i < lst_lines.Count; i++)
            {
                Line line = lst_lines[i];
                Vector3d vec_radiusPerp = Vector3d.CrossProduct(line.Direction, Vector3d.ZAxis);
                if (vec_radiusPerp.Length < 0.00000001)
                {
                    vec_radiusPerp = Vector3d.CrossProduct(line.Direction, Vector3d.YAxis);
                }
                vec_radiusPerp.Unitize();
                vec_radiusPerp = vec_radiusPerp * radius;
                for (int t = 0; t < nPointsRound; t++)
                {
                    double angle = t * Math.PI * 2 / nPointsRound;
                    Vector3d vec_actual = vec_radiusPerp;
                    vec_actual.Rotate(angle, line.Direction);
                    // Each angle step adds a From vertex at offset 2t and a To vertex at 2t+1
                    // within the line's block of 16 vertices.
                    result.Vertices.Add(line.From + vec_actual);
                    result.Vertices.Add(line.To + vec_actual);
                }

                for (int t = 0; t < nPointsRound; t++)
                {
                    // Each quad joins step t to step t+1 within the same block. The modulo closes
                    // the tube: for t = 7 the face is (14, 15, 1, 0), plus the block offset.
                    result.Faces.AddFace((i * nPointsRound * 2) + 2 * t, (i * nPointsRound * 2) + 2 * t + 1, (i * nPointsRound * 2) + (2 * t + 3) % (nPointsRound * 2), (i * nPointsRound * 2) + (2 * t + 2) % (nPointsRound * 2));
                }
            }

            result.RebuildNormals();
            return result;

        }



        /// <summary>
        /// Turns a target size, precision (at least 1e-6) relative to radius, into a subdivision
        /// count: n = (int)((0.1213 − log10(precision/radius)) / 0.5924), but never below 1.
        /// Example: radius 10 and precision 0.1 give a ratio of 0.01, so 2.1213/0.5924 ≈ 3.58 and 3
        /// subdivisions.
        /// </summary>
        public static Mesh IcosahedronSphere(Plane plane, double radius, double precision)
        {
            precision = Math.Max(0.000001, precision);
            double arg_sizeOfFace = precision / radius;
            double precisionFromSize = 0.1213 - Math.Log10(arg_sizeOfFace);
            int numberOfRecursions = (int)(precisionFromSize / 0.5924);
            numberOfRecursions = Math.Max(1, numberOfRecursions);
            return IcosahedronSphereRecursion(plane, radius, numberOfRecursions);
        }

        /// <summary>
        /// Picks n = floor(log4(nfaces/20)), because each subdivision multiplies the 20 base faces
        /// by 4. Example: 1280 faces gives 1280/20 = 64, so n = 3. For nfaces below 20, the
        /// truncating cast can give 0.
        /// </summary>
        public static Mesh IcosahedronSphere(Plane plane, double radius, int nfaces)
        {
            int n = (int)(Math.Log10(nfaces / 20.0) / Math.Log10(4));
            return IcosahedronSphereRecursion(plane, radius, n);
        }

        public static Mesh IcosahedronSphereRecursion(Plane plane, double radius, int numberOfRecursions)
        {
            double phi = (1.0 + Math.Sqrt(5.0)) / 2.0;

            // rad equals sqrt(1 + φ²), so dividing by it puts every (±1, ±φ, 0)-type vertex at
            // distance 1 from the origin.
            double rad = Math.Sqrt(1 + (1 + Math.Sqrt(5)) * (1 + Math.Sqrt(5)) / 4);

            #region First mesh is the same every time

            Mesh mesh = new Mesh();

            // Defines vertices for 12 points
            mesh.Vertices.Add(-1.0 / rad, phi / rad, 0);
            mesh.Vertices.Add(1.0 / rad, phi / rad, 0);
            mesh.Vertices.Add(-1.0 / rad, -phi / rad, 0);
            mesh.Vertices.Add(1.0 / rad, -phi / rad, 0);
            mesh.Vertices.Add(0, -1.0 / rad, phi / rad);
            mesh.Vertices.Add(0, 1.0 / rad, phi / rad);
            mesh.Vertices.Add(0, -1.0 / rad, -phi / rad);
            mesh.Vertices.Add(0, 1.0 / rad, -phi / rad);
            mesh.Vertices.Add(phi / rad, 0, -1.0 / rad);
            mesh.Vertices.Add(phi / rad, 0, 1.0 / rad);
            mesh.Vertices.Add(-phi / rad, 0, -1.0 / rad);
            mesh.Vertices.Add(-phi / rad, 0, 1.0 / rad);

            // Defines faces
            mesh.Faces.AddFace(0, 11, 5);
            mesh.Faces.AddFace(0, 5, 1);
            mesh.Faces.AddFace(0, 1, 7);
            mesh.Faces.AddFace(0, 7, 10);
            mesh.Faces.AddFace(0, 10, 11);
            mesh.Faces.AddFace(1, 5, 9);
            mesh.Faces.AddFace(5, 11, 4);
            mesh.Faces.AddFace(11, 10, 2);
            mesh.Faces.AddFace(10, 7, 6);
            mesh.Faces.AddFace(7, 1, 8);
            mesh.Faces.AddFace(3, 9, 4);
            mesh.Faces.AddFace(3, 4, 2);
            mesh.Faces.AddFace(3, 2, 6);
            mesh.Faces.AddFace(3, 6, 8);
            mesh.Faces.AddFace(3, 8, 9);
            mesh.Faces.AddFace(4, 9, 5);
            mesh.Faces.AddFace(2, 4, 11);
            mesh.Faces.AddFace(6, 2, 10);
            mesh.Faces.AddFace(8, 6, 7);
            mesh.Faces.AddFace(9, 8, 1);



            // Each pass replaces every triangle with four, so after n passes the mesh has 20·4ⁿ
            // faces.
            for (int i = 0; i < numberOfRecursions; i++)
            {
                Mesh newmesh;
                RecursiveSubdivisionNormalized(mesh, out newmesh);
                mesh = newmesh;
            }
            #endregion

            Transform scaling = Transform.Scale(Point3d.Origin, radius);
            Transform planing = Rhino.Geometry.Transform.PlaneToPlane(Plane.WorldXY, plane);

            // The product planing * scaling applies the scaling first, so the unit sphere is sized
            // around the origin and then mapped onto the plane. Welding is needed because
            // subdivision writes separate vertices for each face, and Compact then drops any
            // vertices left unused.
            mesh.Transform(planing * scaling);
            mesh.Vertices.CombineIdentical(true, true);
            mesh.Normals.ComputeNormals();
            mesh.UnifyNormals();
            mesh.Compact();
            return mesh;
        }
        /// <summary>
        /// Writes six new vertices for each input face, its three corners and three points from
        /// MiddlePointNormalized, with nothing shared between faces. The output therefore has 6
        /// vertices and 4 triangles for every input face.
        /// </summary>
        public static void RecursiveSubdivisionNormalized(Mesh mesh, out Mesh mesh_rec)
        {
            mesh_rec = new Mesh();
            int t = 0;
            for (int i = 0; i < mesh.Faces.Count; i++)
            {
                Point3d a = new Point3d(mesh.Vertices[mesh.Faces[i].A].X, mesh.Vertices[mesh.Faces[i].A].Y, mesh.Vertices[mesh.Faces[i].A].Z);
                Point3d b = new Point3d(mesh.Vertices[mesh.Faces[i].B].X, mesh.Vertices[mesh.Faces[i].B].Y, mesh.Vertices[mesh.Faces[i].B].Z);
                Point3d c = new Point3d(mesh.Vertices[mesh.Faces[i].C].X, mesh.Vertices[mesh.Faces[i].C].Y, mesh.Vertices[mesh.Faces[i].C].Z);
                t = mesh_rec.Vertices.Count;
                mesh_rec.Vertices.Add(a); // 0
                mesh_rec.Vertices.Add(MiddlePointNormalized(a, b)); // 1
                mesh_rec.Vertices.Add(b); // 2
                mesh_rec.Vertices.Add(MiddlePointNormalized(b, c)); // 3
                mesh_rec.Vertices.Add(c); // 4
                mesh_rec.Vertices.Add(MiddlePointNormalized(c, a)); // 5
                // t is the index of this face's first new vertex. The four triangles are the three
                // corner triangles plus the centre triangle (t+1, t+3, t+5).
                mesh_rec.Faces.AddFace(t, t + 1, t + 5);
                mesh_rec.Faces.AddFace(t + 1, t + 3, t + 5);
                mesh_rec.Faces.AddFace(t + 1, t + 2, t + 3);
                mesh_rec.Faces.AddFace(t + 5, t + 3, t + 4);
            }
        }
    }
}
