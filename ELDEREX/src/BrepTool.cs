/*
 * Builds and analyses Rhino breps in three independent ways. The first lofts rectangular rib
 * sections along a curve, turning each section by the brep's surface normal. The second finds
 * cylindrical hole faces and groups coaxial ones into Hole objects, each reporting an area ratio
 * and end planes. The third splits a brep with planes, rotates the part below each plane about a
 * hinge and fills the gap with a revolved or lofted elbow. Hole recomputes its derived fields
 * through Calculate on construction and on every successful Add. The multi-plane cut updates the
 * caller's later planes as it goes, so planes are handled strictly in list order.
 */
using Clipper2Lib;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Rhino.PlugIns;
using Rhino.Runtime.InteropWrappers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ELDEREX
{
    /// <summary>
    /// Stateless helpers; every method works only on its arguments and on the breps it creates.
    /// </summary>
    public static class BrepTools
    {
        #region Square tube offset with planar surfaces only
        //----------------------------------------------------

        public static void OffsetOnPlane(Rhino.Geometry.Brep openBrep, Rhino.Geometry.Vector3d direction, int nSections)
        {
        }

        #endregion

        #region Generate ribs that fit the curvature of the figure

        /// <summary>
        /// Places one rectangle across the curve at each division point and lofts them. Each
        /// rectangle's long side follows the inner brep's normal, and its half-height is the wall
        /// thickness to brepOutside minus distanceFromBrepOutside. Returns null for bad input or
        /// fewer than two sections, a single joined brep when joining works, otherwise the capped
        /// loft pieces.
        /// </summary>
        public static Brep[] MakeRibDoubleSided(Brep brep, Brep brepOutside, Curve curve, double width, double distanceFromBrepOutside,
           int nSections, double tolerance)
        {
            // At least two sections are needed for a loft, and the widths and distances must be
            // positive for the rectangles to have area.
            if (brep == null || curve == null || width <= 0 || distanceFromBrepOutside <= 0 || nSections < 2)
            {
                return null;
            }

            // The division includes the curve's start, and on an open curve its end too, so an
            // open curve gives nSections + 1 parameters.
            double[] curveParams = curve.DivideByCount(nSections, true);

            if (curveParams == null)
            {
                return null;
            }

            List<Curve> lst_crv = new List<Curve>();


            foreach (double param in curveParams)
            {
                Point3d point = curve.PointAt(param);
                Vector3d x = curve.TangentAt(param);
                Point3d closestPoint;
                ComponentIndex ci;
                double u;
                double v;
                Vector3d z;
                // A zero tangent cannot be unitized, so that section is skipped. A maximum
                // distance of 0.0 means the closest-point search on the brep has no distance
                // limit.
                if (x.Unitize() && brep.ClosestPoint(point, out closestPoint, out ci, out u, out v, 0.0, out z))
                {
                    Point3d closestPointOutside;
                    Vector3d zHalf;
                    // Only the point on the outer brep is used here, to measure the wall thickness
                    // at this section.
                    brepOutside.ClosestPoint(closestPoint, out closestPointOutside, out ci, out u, out v, 0.0, out zHalf);
                    // For example, a wall 10 thick with distanceFromBrepOutside 2 gives height2 =
                    // 8, so the rectangle spans -8..8 along the normal.
                    double height2 = closestPointOutside.DistanceTo(closestPoint) - distanceFromBrepOutside;

                    if (z.Unitize())
                    {
                        // y is perpendicular to both the normal and the tangent. It becomes zero,
                        // and the section is dropped, where the tangent is parallel to the surface
                        // normal.
                        Vector3d y = Vector3d.CrossProduct(z, x);

                        if (y.Unitize())
                        {
                            Vector3d normal2 = z;
                            // The plane's axes are y and the surface normal, so the rectangle
                            // stands across the curve and is centred on the curve point, not on
                            // the brep.
                            Plane plane = new Plane(point, y, normal2);
                            // The width is centred on the curve, so width 4 gives the interval
                            // -2..2.
                            Rectangle3d rect1 = new Rectangle3d(plane, new Rhino.Geometry.Interval(((-1) * width) / 2, width / 2), new Rhino.Geometry.Interval((-1) * height2, height2));
                            Curve crv1 = rect1.ToNurbsCurve();

                            if (crv1 != null && crv1.IsValid)
                            {
                                lst_crv.Add(crv1);
                            }
                        }
                    }

                }
            }
            // Sections may have been dropped above, so the count is checked again before lofting.
            if (lst_crv.Count < 2)
            {
                return null;
            }

            // Loft type 0 is the normal loft. The sections are used in curve-parameter order, and
            // the loft is left open for capping below.
            Brep[] initialLoft = Brep.CreateFromLoft(lst_crv, Point3d.Unset, Point3d.Unset, 0, closed: false);
            List<Brep> lstr_loft = new List<Brep>();
            Brep[] array2 = initialLoft;
            foreach (Brep brep1 in array2)
            {
                if (brep1 != null && brep1.IsValid)
                {
                    // Capping closes the two planar rectangle ends. If capping fails, the open
                    // loft is kept rather than lost.
                    Brep brep2 = brep1.CapPlanarHoles(tolerance);
                    if (brep2 != null && brep2.IsValid)
                    {
                        lstr_loft.Add(brep2);
                    }
                    else
                    {
                        lstr_loft.Add(brep1);
                    }
                }
            }

            // Only the first joined result is returned. If joining yields nothing, or there is at
            // most one piece, the unjoined list is returned, which may be empty.
            if (lstr_loft.Count > 1)
            {
                Brep[] array3 = Brep.JoinBreps(lstr_loft, tolerance);
                Brep firstBrep;
                if (array3 == null)
                {
                    firstBrep = null;
                }
                else
                {
                    firstBrep = System.Linq.Enumerable.FirstOrDefault(array3);
                }

                Brep brep3 = firstBrep;

                if (brep3 != null)
                {
                    return new Brep[1]
                    {
                        brep3
                    };
                }
            }


            return lstr_loft.ToArray();
        }

        /// <summary>
        /// Does the same as the overload above, but every rectangle has the fixed half-height
        /// given, so the full rib depth is 2 * height; no outer brep is consulted.
        /// </summary>
        public static Brep[] MakeRibDoubleSided(Brep brep, Curve curve, double width, double height, int nSections,
            double tolerance)
        {
            if (brep == null|| curve == null|| width <= 0|| height <= 0|| nSections < 2)
            {
                return null;
            }

            // The count includes the curve's start, and its end when the curve is open.
            double[] curveParams = curve.DivideByCount(nSections, true);

            if (curveParams == null)
            {
                return null;
            }

            List<Curve> lst_crv = new List<Curve>();

            foreach (double param in curveParams)
            {
                Point3d point = curve.PointAt(param);
                Vector3d x = curve.TangentAt(param);

                if (x.Unitize())
                {
                    Point3d closestPoint;
                    ComponentIndex ci;
                    double u;
                    double v;
                    Vector3d z;
                    // Sections whose tangent or surface normal cannot be unitized are skipped.
                    if (brep.ClosestPoint(point, out closestPoint, out ci, out u, out v, 0.0, out z) && z.Unitize())
                    {
                        Vector3d y = Vector3d.CrossProduct(z, x);

                        if(y.Unitize())
                        {
                            Vector3d normal2 = z;
                            Plane plane = new Plane(point, y, normal2);
                            // For example, width 4 and height 3 give a 4 by 6 rectangle centred on
                            // the curve point.
                            Rectangle3d rect1 = new Rectangle3d(plane, new Rhino.Geometry.Interval(((-1) * width) / 2, width / 2), new Rhino.Geometry.Interval((-1) * height, height));
                            Curve crv1 = rect1.ToNurbsCurve();

                            if (crv1 != null && crv1.IsValid)
                            {
                                lst_crv.Add(crv1);
                            }

                        }
                    }

                }
            }
            // Fewer than two surviving sections cannot be lofted.
            if (lst_crv.Count < 2)
            {
                return null;
            }

            Brep[] ribBreps = Brep.CreateFromLoft(
                
                curves: lst_crv, start: Point3d.Unset, end: Point3d.Unset, loftType: 0, closed: false);
            
            List<Brep> closedBreps = new List<Brep>();

            foreach (Brep brep1 in ribBreps)
            {
                if (brep1 != null && brep1.IsValid)
                {
                    // Closes the planar ends. On failure the uncapped loft is kept.
                    Brep brep2 = brep1.CapPlanarHoles(tolerance);
                    if (brep2 != null && brep2.IsValid)
                    {
                        closedBreps.Add(brep2);
                    }
                    else
                    {
                        closedBreps.Add(brep1);
                    }
                }
            }

            // Joined output is reduced to its first brep. If joining fails, the separate closed
            // pieces are returned.
            if (closedBreps.Count > 1)
            {
                Brep[] joinedBreps = Brep.JoinBreps(closedBreps, tolerance);
                Brep firstBrep;
                if (joinedBreps == null)
                {
                    firstBrep = null;
                }
                else
                {
                    firstBrep = System.Linq.Enumerable.FirstOrDefault(joinedBreps);
                }

                Brep joinedBrep = firstBrep;

                if (joinedBrep != null)
                {
                    return new Brep[1]
                    {
                        joinedBrep
                    };
                }
            }
            return closedBreps.ToArray();

        }
        #endregion

        #region Find and separate holes in a brep
        //------------------------------------------
        public static Tuple<List<Plane>, List<Plane>, List<double>, List<bool>, List<bool>, List<double>, List<Line>> FindHolesInBrep(Brep brep, double tolerance, double ratioToFilter)
        {
            //We can just check if the diameter of the cylinder is the same as its height.

            List<Hole> lst_Hole = new List<Hole>();
            // A copy is used because ExtractFace removes each face from the brep it is taken from,
            // and the input must stay intact.
            Brep outerBrep = brep.DuplicateBrep();

            // Faces are taken from the last index down, so removing a face from the copy does not
            // shift the indices still to be extracted.
            for (int i = brep.Faces.Count - 1; i >= 0; i--)
            {
                Brep extractedFace = outerBrep.Faces.ExtractFace(i);
                for (int j = 0; j < extractedFace.Surfaces.Count; j++)
                {
                    Surface srf = extractedFace.Surfaces[j];
                    Cylinder cyl = new Cylinder();
                    // Only faces that are cylindrical within tolerance and can give a finite
                    // cylinder, with its height range, are considered.
                    if (srf.IsCylinder(tolerance))
                    {
                        if (srf.TryGetFiniteCylinder(out cyl, tolerance))
                        {
                            // Drops outward-facing cylinders such as bosses and keeps faces whose
                            // normal points toward the axis.
                            if (IsCylinderSurfaceHole(extractedFace, srf, cyl))
                            {
                                bool isAdded = true;
                                // The face is merged into the first existing hole that accepts it
                                // as coaxial, with the same radius and an overlapping axis.
                                // Otherwise it starts a new hole.
                                for (int k = 0; k < lst_Hole.Count; k++)
                                {
                                    if (lst_Hole[k].Add(brep, extractedFace, srf, cyl, tolerance))
                                    {
                                        isAdded = false;
                                        break;
                                    }
                                }
                                if (isAdded)
                                {

                                    lst_Hole.Add(new Hole(brep, extractedFace, srf, cyl, tolerance));
                                }
                            }
                        }
                    }


                }
            }

            // Parallel output lists: index k in each list describes the same accepted hole.
            List<Plane> lst_plane0 = new List<Plane>();
            List<Plane> lst_plane1 = new List<Plane>();
            List<double> lst_rad = new List<double>();
            List<bool> lst_isBothSide = new List<bool>();
            List<bool> lst_isPartialHole = new List<bool>();
            List<double> lst_ratioHole = new List<double>();
            List<Line> lst_axis = new List<Line>();
            List<Brep> lst_holeAsBrep = new List<Brep>();
            List<Box> lst_boundingBox = new List<Box>();
            foreach (Hole hole in lst_Hole)
            {
                // Holes without both end planes are left out.
                if (hole.plane0 != Plane.Unset && hole.plane1 != Plane.Unset)
                {
                    // relativeCylinder is the share of the full cylinder's side area covered by
                    // the hole's faces. For example, a half-cylinder scores about 0.5 and is
                    // dropped when ratioToFilter is 0.9.
                    if (hole.relativeCylinder >= ratioToFilter)
                    {
                        lst_plane0.Add(hole.plane0);
                        lst_plane1.Add(hole.plane1);
                        lst_rad.Add(hole.holeAsCylinder.Radius);
                        lst_isBothSide.Add(hole.isBothSide);
                        lst_boundingBox.Add(hole.boundingBox);
                        lst_axis.Add(GetAxisFromCylinder(hole.holeAsCylinder));
                        lst_isPartialHole.Add(hole.isPartial);
                        // The first face of a hole stands for the whole hole.
                        lst_holeAsBrep.Add(hole.lst_holeAsBrep[0]);
                        lst_ratioHole.Add(hole.relativeCylinder);
                    }

                }
            }


            // Order: start planes, end planes, radii, both-sided flags, partial flags, coverage
            // ratios, axes.
            return Tuple.Create(lst_plane0, lst_plane1, lst_rad, lst_isBothSide, lst_isPartialHole, lst_ratioHole, lst_axis);
        }

        /// <summary>
        /// Uses the same detection loop as FindHolesInBrep, but returns only planes, radii and
        /// both-sided flags for every hole, with no ratio or end-plane filter.
        /// </summary>
        public static Tuple<List<Plane>, List<Plane>, List<double>, List<bool>> FindHolesInBrepOld(Brep brep, double tolerance)
        {
            //We can just check if the diameter of the cylinder is the same as its height.
            List<Hole> lst_Hole = new List<Hole>();
            // A null or invalid brep yields four empty lists.
            if (brep != null && brep.IsValid)
            {
                Brep outerBrep = brep.DuplicateBrep();


                for (int i = brep.Faces.Count - 1; i >= 0; i--)
                {
                    Brep extractedFace = outerBrep.Faces.ExtractFace(i);
                    for (int j = 0; j < extractedFace.Surfaces.Count; j++)
                    {
                        Surface srf = extractedFace.Surfaces[j];
                        Cylinder cyl = new Cylinder();
                        if (srf.IsCylinder(tolerance))
                        {
                            if (srf.TryGetFiniteCylinder(out cyl, tolerance))
                            {
                                if (IsCylinderSurfaceHole(extractedFace, srf, cyl))
                                {
                                    bool isAdded = true;
                                    for (int k = 0; k < lst_Hole.Count; k++)
                                    {
                                        if (lst_Hole[k].Add(brep, extractedFace, srf, cyl, tolerance))
                                        {
                                            isAdded = false;
                                            break;
                                        }
                                    }
                                    if (isAdded)
                                    {

                                        lst_Hole.Add(new Hole(brep, extractedFace, srf, cyl, tolerance));
                                    }
                                }
                            }
                        }
                    }
                }
            }
            List<Plane> lst_plane0 = new List<Plane>();
            List<Plane> lst_plane1 = new List<Plane>();
            List<double> lst_rad = new List<double>();
            List<bool> lst_isBothSide = new List<bool>();

            List<Line> lst_axis = new List<Line>();
            List<Brep> lst_holeAsBrep = new List<Brep>();
            List<Box> lst_boundingBox = new List<Box>();
            foreach (Hole hole in lst_Hole)
            {
                // Unlike the filtered version, a hole's planes are passed on even if unset.
                lst_plane0.Add(hole.plane0);
                lst_plane1.Add(hole.plane1);
                lst_rad.Add(hole.holeAsCylinder.Radius);
                lst_isBothSide.Add(hole.isBothSide);
                lst_boundingBox.Add(hole.boundingBox);
                lst_axis.Add(GetAxisFromCylinder(hole.holeAsCylinder));
                lst_holeAsBrep.Add(hole.lst_holeAsBrep[0]);
            }
            return Tuple.Create(lst_plane0, lst_plane1, lst_rad, lst_isBothSide);
        }
        /// <summary>
        /// The axis runs along the base plane's Z between the two height values. For example,
        /// heights 0 and 5 give a 5-long segment starting at the base origin.
        /// </summary>
        public static Line GetAxisFromCylinder(Cylinder cyl)
        {
            return new Line(cyl.BasePlane.Origin + cyl.BasePlane.ZAxis * cyl.Height1, cyl.BasePlane.Origin + cyl.BasePlane.ZAxis * cyl.Height2);
        }

        /// <summary>
        /// Takes the surface's mid-domain point and the radial vector from the axis out to that
        /// point. The face is a hole when the brep normal there points against that vector, toward
        /// the axis.
        /// </summary>
        public static bool IsCylinderSurfaceHole(Brep brep, Surface surf, Cylinder cyl)
        {
            Interval interval0 = surf.Domain(0);
            Interval interval1 = surf.Domain(1);
            double u = interval0.ParameterAt(0.5);
            double v = interval1.ParameterAt(0.5);
            Point3d pt = surf.PointAt(u, v);
            // The closest point is taken on the unbounded line, so only the base origin and the Z
            // direction matter here.
            Line line = new Line(cyl.BasePlane.Origin, cyl.BasePlane.Origin + (cyl.BasePlane.ZAxis * cyl.Height1));
            //pt est le point du milieu du mur
            //pt_proj est le point qui est projeté sur la ligne.
            Point3d pt_proj = line.ClosestPoint(pt, false);
            //Le vecteur direction v
            Vector3d vectorFromProjected = pt - pt_proj;

            Point3d pointOnBrep;
            ComponentIndex ci;
            double u1;
            double v1;
            // The sample point lies on the face itself, so this limit only bounds the search.
            double maximumDistance = 100;
            Vector3d vectorFromBrep;
            brep.ClosestPoint(pt, out pointOnBrep, out ci, out u1, out v1, maximumDistance, out vectorFromBrep);

            // A negative dot product means the normal and the outward radial direction are
            // opposed.
            if (vectorFromBrep * vectorFromProjected < 0)
            {
                return true;
            }
            return false;
        }
        #endregion


        #region Cut the given brep at the given plane with angle and axial adjustment at the hinge
        /// <summary>
        /// Cuts the brep with each plane in turn and rotates everything below each plane by the
        /// matching angle in radians. Returns null when the lists are missing or differ in length.
        /// The caller's planes list is modified in place.
        /// </summary>
        public static List<Brep> CutBrepAndRotate(Brep arg_brep, List<Plane> planes, List<double> angles, double tolerance, double angleDivision, bool roundElbow, bool turnAtHinge, double offsetAtHinge)
        {
            if (planes != null && angles != null && planes.Count == angles.Count)
            {
                List<Brep> lst_breps = new List<Brep>();
                // A copy is cut so the input brep is not altered.
                lst_breps.Add(arg_brep.DuplicateBrep());

                for (int i = 0; i < planes.Count; i++)
                {
                    List<Brep> lst_lst_breps = new List<Brep>();
                    Rhino.Geometry.Transform transform = Rhino.Geometry.Transform.Identity;
                    foreach (Brep b in lst_breps)
                    {
                        // Every current piece is cut by the same plane. transform ends up holding
                        // the rotation from the last piece's call, or the identity if that piece
                        // did not straddle the plane.
                        lst_lst_breps.AddRange(CutBrepAndRotate(b, planes[i], angles[i], tolerance, angleDivision, roundElbow, turnAtHinge, offsetAtHinge, out transform));
                    }

                    // Pieces are joined again before the next plane is applied.
                    lst_breps = System.Linq.Enumerable.ToList(Brep.JoinBreps(lst_lst_breps, tolerance));


                    if (i < planes.Count - 1)
                    {
                        for (int j = i + 1; j < planes.Count; j++)
                        {
                            Plane plane0 = planes[i];
                            // DistanceTo is signed: a negative value means the later plane's
                            // origin lies below plane i, on the side that was just rotated. For
                            // example, an origin 3 below gives -3, so that plane is moved with the
                            // rotation.
                            double dist = plane0.DistanceTo(planes[j].Origin);
                            if (dist < 0)
                            {
                                Plane plane1 = planes[j];
                                plane1.Transform(transform);

                                planes[j] = plane1;
                            }
                        }
                    }
                }

                return lst_breps;

            }
            return null;
        }
        /// <summary>
        /// Splits the brep with one plane, keeps the part above it, and rotates the part below
        /// about an axis parallel to the plane's X axis. It then adds an elbow across the gap. The
        /// transform returned is only that rotation.
        /// </summary>
        public static List<Brep> CutBrepAndRotate(Brep brep, Plane planeIn, double angle, double tolerance, double angleDivision,
            bool roundElbow, bool turnAtHinge, double offsetAtHinge, out Rhino.Geometry.Transform transform)
        {
            // A copy is used because the plane is translated further down.
            Plane plane = new Plane(planeIn);

            transform = Rhino.Geometry.Transform.Identity;
            // The input is split with a square patch, so the pieces are copies.
            Brep[] lst_brepParts = SplitBrepWithPlane(brep, plane, tolerance);

            List<Brep> list_above = new List<Brep>();
            List<Brep> list_below = new List<Brep>();

            foreach (Brep brep_part in lst_brepParts)
            {
                // Pieces whose bounding-box centre lies within tolerance of the plane count as
                // below.
                if (IsBrepOverThePlane(brep_part, plane, tolerance))
                {
                    list_above.Add(brep_part);
                }
                else
                {
                    list_below.Add(brep_part);
                }
            }

            List <Brep> lst_brepOut = new List <Brep>();

            // If the plane does not split the brep into both sides, the brep is returned unchanged
            // and transform stays the identity.
            if (list_above.Count == 0 || list_below.Count == 0) //On or under the plane
            {
                lst_brepOut.Add(brep);
                return System.Linq.Enumerable.ToList(Brep.JoinBreps(lst_brepOut, tolerance));
            }

            // The hinge axis passes through the plane origin unless turnAtHinge moves it to the
            // edge of the section.
            Point3d pointImportant = plane.Origin;

            if (turnAtHinge)
            {
                pointImportant = PointTurnAtHinge(brep, plane, angle, offsetAtHinge, tolerance);
            }

            lst_brepOut.AddRange(list_above);


            // The hinge point lies on the plane at local x = 0, so this translation slides the
            // plane within itself and only moves the rotation axis.
            transform = Rhino.Geometry.Transform.Translation(pointImportant - plane.Origin);
            plane.Transform(transform);



            // The rotation axis is parallel to the plane's X axis through the hinge point, and the
            // angle is in radians.
            Rhino.Geometry.Transform rotationTransform = Rhino.Geometry.Transform.Rotation(angle, plane.XAxis, plane.Origin);

            foreach (Brep brep_part in list_below)
            {
                Brep brepPart = brep_part.DuplicateBrep();
                brepPart.Transform(rotationTransform);
                lst_brepOut.Add(brepPart);

                

            }

            // Overwrites the translation, so callers receive only the rotation for moving later
            // planes.
            transform = new Rhino.Geometry.Transform(rotationTransform);

            // The translated plane is the same plane in space, so these curves are the cut profile
            // of the original brep.
            Intersection.BrepPlane(brep, plane, tolerance, out Curve[] crvs, out Point3d[] pts);
            // Two opposed axes let the revolve always use a positive sweep. For a negative angle,
            // sweeping -angle around the reversed axis turns the same way as the rotation.
            Line toRight = new Line(pointImportant, pointImportant + plane.XAxis);
            Line toLeft = new Line(pointImportant, pointImportant - plane.XAxis);
            foreach (Curve curve in crvs)
            {

                // A round elbow sweeps each profile around the hinge axis through the full angle.
                if (roundElbow)
                {
                    RevSurface rs = null;
                    if (angle > 0)
                    {
                        rs = RevSurface.Create(curve, toRight, 0, angle);
                    }
                    else
                    {
                        rs = RevSurface.Create(curve, toLeft, 0, -angle);
                    }
                    lst_brepOut.Add(rs.ToBrep());
                }
                else
                {
                    // A mitred elbow lofts straight through the original, a half-way and a fully
                    // rotated copy of each profile.
                    List<Curve> crvsLoft = new List<Curve>();
                    crvsLoft.Add(curve.DuplicateCurve());
                    Curve midCurve = curve.DuplicateCurve();
                    // The scale along plane Y by 1 / cos(angle / 2) makes the middle section reach
                    // the corner of the bend. For example, a 90 degree angle gives about 1.414.
                    midCurve.Transform(Rhino.Geometry.Transform.Scale(plane, 1, 1 / Math.Cos(angle / 2), 1));
                    midCurve.Transform(Rhino.Geometry.Transform.Rotation(angle / 2, plane.XAxis, plane.Origin));
                    crvsLoft.Add(midCurve);
                    Curve rotatedCurve = curve.DuplicateCurve();
                    rotatedCurve.Transform(Rhino.Geometry.Transform.Rotation(angle, plane.XAxis, plane.Origin));
                    crvsLoft.Add(rotatedCurve);
                    lst_brepOut.AddRange(Brep.CreateFromLoft(crvsLoft, Point3d.Unset, Point3d.Unset, LoftType.Straight, false));

                }
            }


            // Above parts, rotated parts and elbow surfaces are joined into as few breps as
            // tolerance allows.
            return System.Linq.Enumerable.ToList(Brep.JoinBreps(lst_brepOut, tolerance));



        }

        /// <summary>
        /// Builds a square planar brep centred on the projection of the box centre onto the plane.
        /// Its half-size is 1.1 times half the box diagonal, so it covers the whole box. For
        /// example, diagonal 20 gives a 22 by 22 square.
        /// </summary>
        public static Brep ObjectPlaneCuting(BoundingBox bbox, Plane plane)
        {
            double dim = 1.1 * bbox.Diagonal.Length / 2;

            //Find the closest point on the plane.

            Point3d closestPt = plane.ClosestPoint(bbox.Center);
            return new PlaneSurface(new Plane(closestPt, plane.ZAxis), new Interval(-dim, dim), new Interval(-dim, dim)).ToBrep();
        }
        /// <summary>
        /// Returns the split pieces of a copy, or the whole copy when the plane misses the brep.
        /// </summary>
        public static Brep[] SplitBrepWithPlane(Brep brep, Plane plane, double tolerance)
        {
            Brep splittedBrep = brep.DuplicateBrep();
            BoundingBox bbox = brep.GetBoundingBox(false);
            double dim = 1.1 * bbox.Diagonal.Length / 2;
            Point3d closestPt = plane.ClosestPoint(bbox.Center);

            // The cutter square is sized from the brep's bounding box, as in ObjectPlaneCuting, so
            // it spans the whole brep.
            Brep splittingPlane = new PlaneSurface(new Plane(closestPt, plane.ZAxis), new Interval(-dim, dim), new Interval(-dim, dim)).ToBrep();

            var splittedBreps = splittedBrep.Split(splittingPlane, tolerance);
            // When there is no intersection the split gives no pieces, so the unsplit copy stands
            // in as the single piece.
            if (splittedBreps == null || splittedBreps.Length == 0)
            {
                splittedBreps = new Brep[1] { splittedBrep };
            }

            return splittedBreps;
        }
        /// <summary>
        /// Finds the extent of the brep's section curves along the plane's Y axis. It returns the
        /// point at local x = 0 just beyond that extent, past the largest Y for positive angles and
        /// the smallest for negative ones, moved out by offsetAtHinge.
        /// </summary>
        public static Point3d PointTurnAtHinge(Brep brep, Plane plane, double angle, double offsetAtHinge, double tolerance)
        {
            Transform toWorld = Transform.PlaneToPlane(Plane.WorldXY, plane);

            Intersection.BrepPlane(brep, plane, tolerance, out Curve[] brep_curves, out Point3d[] pts);
            double min = double.MaxValue;
            double max = double.MinValue;
            foreach (Curve crv in brep_curves)
            {
                // The plane-aligned bounding box comes back in plane coordinates, so its corners
                // are mapped back to world coordinates before measuring.
                BoundingBox bb0 = crv.GetBoundingBox(plane);
                Point3d min0 = bb0.Min;
                min0.Transform(toWorld);
                // v is the corner's coordinate along the plane's Y axis.
                plane.ClosestParameter(min0, out double u, out double v);

                min = Math.Min(v, min);

                Point3d max0 = bb0.Max;
                max0.Transform(toWorld);
                plane.ClosestParameter(max0, out u, out v);
                max = Math.Max(v, max);
            }

            Point3d pointImportant = plane.Origin;

            // For example, a section spanning v = -3..5 with offset 1 gives a hinge at local y = 6
            // for a positive angle, or -4 for a negative one.
            if (angle < 0)
            {
                pointImportant = plane.PointAt(0, min - offsetAtHinge);


            }
            else
            {
                pointImportant = plane.PointAt(0, max + offsetAtHinge);

            }

            return pointImportant;
        }
        /// <summary>
        /// Returns true only when the bounding-box centre, measured in plane coordinates, lies
        /// above the plane by more than tolerance. For example, with tolerance 0.01 a centre at z =
        /// 0.005 counts as below.
        /// </summary>
        public static bool IsBrepOverThePlane(Brep brep, Plane plane, double tolerance)
        {
            bool isOverPlane = false;

            BoundingBox boundingBox = brep.GetBoundingBox(plane);

            Point3d boundingBoxCenter = boundingBox.Center;

            double z = boundingBoxCenter.Z;

            if (Math.Abs(z) > tolerance)
            {
                if (z < 0)
                {
                    isOverPlane = false;
                }
                else
                {
                    isOverPlane = true;
                }
            }
            return isOverPlane;
        }
        #endregion
    }

    /// <summary>
    /// One detected hole, made of one or more coaxial cylindrical faces with the same radius. Its
    /// derived fields are recomputed from all faces on every Calculate.
    /// </summary>
    public class Hole
    {
        //When an additional brep is added, we need to recalculate these information.
        private Brep initialBrep;
        /// <summary>
        /// Face breps of the hole. The first one also seeds the bounding box.
        /// </summary>
        public List<Brep> lst_holeAsBrep;
        private List<Surface> lst_holeAsSurface;
        /// <summary>
        /// The cylinder can grow when Add merges a face that extends past the current axis.
        /// </summary>
        public Cylinder holeAsCylinder;
        /// <summary>
        /// The diagonal of the whole brep's bounding box, used as the closest-point search limit
        /// for the hole's end points.
        /// </summary>
        readonly double maximumDistance;
        readonly double tolerance;
        /// <summary>
        /// End planes at the hole's two ends. In one-sided holes plane1 ends up at the end that
        /// lies on the brep surface.
        /// </summary>
        public Plane plane0;
        public Plane plane1;
        /// <summary>
        /// True when the end planes face opposite ways after Calculate, meaning both ends, or
        /// neither, lie on the brep surface.
        /// </summary>
        public bool isBothSide;
        /// <summary>
        /// True when the axis does not cross the faces' bounding box, so the full axis is used for
        /// the ends.
        /// </summary>
        public bool isPartial;
        public Box boundingBox;
        /// <summary>
        /// Face area divided by the full cylinder's side area over the axis length.
        /// </summary>
        public double relativeCylinder;
        /// <summary>
        /// tolerance, initialBrep and maximumDistance must be set before Calculate, which reads
        /// them.
        /// </summary>
        public Hole(Brep arg_initialBrep, Brep arg_holeBrep, Surface arg_holeSurface, Cylinder arg_holeCylinder, double arg_tolerance)
        {
            tolerance = arg_tolerance;
            initialBrep = arg_initialBrep;
            lst_holeAsBrep = new List<Brep>() { arg_holeBrep };
            lst_holeAsSurface = new List<Surface>() { arg_holeSurface };
            holeAsCylinder = arg_holeCylinder;

            maximumDistance = initialBrep.GetBoundingBox(false).Diagonal.Length;
            plane0 = Plane.Unset;
            plane1 = Plane.Unset;
            isBothSide = true;
            isPartial = true;
            Calculate();
        }
        /// <summary>
        /// Builds a box aligned to the cylinder's base plane that holds every face. It reports the
        /// axis parameter range inside that box through interval.
        /// </summary>
        public bool IsLineInsideBox(out Interval interval)
        {
            bool isLineInside = false;
            interval = Interval.Unset;
            Plane plane = holeAsCylinder.BasePlane;
            Box box = new Box(plane, lst_holeAsBrep[0]);
            foreach (Brep holeAsBrep in lst_holeAsBrep)//The set containing the different clipped arc.
            {
                Box holeAsBox = new Box(plane, holeAsBrep);//First we rotate the box containing the brep to make it local coordinates as the cyclinder.
                foreach (Point3d point in holeAsBox.GetCorners())
                {
                    // Union grows the box to take in each corner of the face's box.
                    box.Union(point); // we unify this bounding box with the previous 
                }
            }

            // The box is also stored, so every call refreshes boundingBox.
            boundingBox = box;
            Line line = BrepTools.GetAxisFromCylinder(holeAsCylinder);
            // interval holds the axis parameters where the line is inside the box. Calculate uses
            // them to trim the hole's ends.
            if (Intersection.LineBox(line, boundingBox, tolerance, out interval))
            {

                /*Si ils ont 0< t1 et t0 <L on dit line isInside===> le cylindre constitu entirely of holes */
                isLineInside = true;
            }
            return isLineInside;
        }
        /// <summary>
        /// Recomputes coverage, the trimmed end points, the end planes and their orientation from
        /// the current faces and cylinder.
        /// </summary>
        public void Calculate()
        {
            //First we find the surface area of the breps.
            Line line = BrepTools.GetAxisFromCylinder(holeAsCylinder);
            double totalArea = 0;
            foreach (Brep holeAsBrep in lst_holeAsBrep)
            {
                // Uses relative tolerance 0.001 and the hole's absolute tolerance.
                totalArea += holeAsBrep.GetArea(0.001, tolerance);
            }
            // For example, radius 1 and axis length 2 give a full side area of about 12.57, so
            // 6.28 of faces gives 0.5.
            relativeCylinder = totalArea / (line.Length * 2 * Math.PI * holeAsCylinder.Radius);

            // The full axis is the default. It is replaced by the trimmed range when the axis
            // meets the faces' box.
            Point3d startPoint = line.PointAt(0);
            Point3d endPoint = line.PointAt(1);
            if (IsLineInsideBox(out Interval interval))
            {
                startPoint = line.PointAt(interval.T0);
                endPoint = line.PointAt(interval.T1);
                isPartial = false;
            }
            else
            {
                isPartial = true;
            }

            // The search limit is the brep's diagonal, so a closest point is found for any end
            // point inside its bounding box.
            bool inside = initialBrep.ClosestPoint(startPoint, out Point3d point, out ComponentIndex ci, out double u, out double v, maximumDistance, out Vector3d normalAtPoint);
            bool isFirstOk = false;
            // The normal points from the end point toward the start, out along the axis.
            plane0 = new Plane(startPoint, startPoint - endPoint);
            if (inside)
            {
                // An end lying within half a radius of the brep surface is treated as an opening,
                // and its plane is flipped to point back into the hole.
                if (point.DistanceTo(startPoint) < holeAsCylinder.Radius / 2) //The orientation is depend on the opening side.
                {
                    plane0.Flip();//We seem not to need that for the cases we have, but it we might need it.
                    isFirstOk = true;
                }
            }
            inside = initialBrep.ClosestPoint(endPoint, out point, out ci, out u, out v, maximumDistance, out normalAtPoint);
            plane1 = new Plane(endPoint, endPoint - startPoint);
            if (inside)
            {
                if (point.DistanceTo(endPoint) < holeAsCylinder.Radius / 2)
                {
                    plane1.Flip();
                }
            }

            // Both planes start opposed, so they stay opposed when both or neither are flipped,
            // and they agree when exactly one is flipped.
            if (plane0.ZAxis * plane1.ZAxis < 0)
            {
                isBothSide = true;
            }
            else
            {
                isBothSide = false;
                // When only the start was an opening the planes are swapped, so plane1 is always
                // the opening end of a one-sided hole.
                if (isFirstOk)
                {
                    Plane tempPlane = plane0;
                    plane0 = plane1;
                    plane1 = tempPlane;
                }
            }
        }
        /// <summary>
        /// Merges the face into this hole and returns true when its axis lies on this axis within
        /// tolerance, the radii match, and at least one end projects onto the current segment.
        /// </summary>
        public bool Add(Brep arg_initialBrep, Brep arg_holeBrep, Surface arg_holeSurface, Cylinder arg_holeCylinder, double arg_tolerance)
        {
            //We verify if the added cylinder is connected to another cylinder, and they are both alligned 
            Line currentHoleAsLine = BrepTools.GetAxisFromCylinder(holeAsCylinder);
            Line addedHoleAsLine = BrepTools.GetAxisFromCylinder(arg_holeCylinder);

            // t0 and t1 are the positions of the added axis ends along the current axis, where 0
            // is its start and 1 its end.
            double t0 = currentHoleAsLine.ClosestParameter(addedHoleAsLine.PointAt(0));
            double t1 = currentHoleAsLine.ClosestParameter(addedHoleAsLine.PointAt(1));

            double dis0 = addedHoleAsLine.PointAt(0).DistanceTo(currentHoleAsLine.PointAt(t0));
            double dis1 = addedHoleAsLine.PointAt(1).DistanceTo(currentHoleAsLine.PointAt(t1));

            bool isAdded = false;
            // The tolerance is turned into a fraction of the axis length. For example, length 10
            // and tolerance 0.01 allow t from -0.001 to 1.001.
            double minimumPercentage = tolerance / currentHoleAsLine.Length;
            if ((t0 >= 0 - minimumPercentage && t0 <= 1 + minimumPercentage) || (t1 >= 0 - minimumPercentage && t1 <= 1 + minimumPercentage))
            {
                if (dis0 < tolerance && dis1 < tolerance && Math.Abs(arg_holeCylinder.Radius - holeAsCylinder.Radius) < tolerance)
                {
                    isAdded = true;
                    lst_holeAsBrep.Add(arg_holeBrep);
                    lst_holeAsSurface.Add(arg_holeSurface);
                    // If one end falls outside the current segment, the cylinder is stretched to
                    // cover both. For example, t0 = 0.5 and t1 = 1.8 on a 10-long axis give a new
                    // 18-long cylinder from the old start.
                    if (!((t0 >= 0 - minimumPercentage && t0 <= 1 + minimumPercentage) && (t1 >= 0 - minimumPercentage && t1 <= 1 + minimumPercentage)))
                    {
                        double minT = Math.Min(Math.Min(t0, t1), 0);
                        double maxT = Math.Max(Math.Max(t0, t1), 1);
                        Point3d ptMin = currentHoleAsLine.PointAt(minT);
                        Point3d ptMax = currentHoleAsLine.PointAt(maxT);
                        holeAsCylinder = new Cylinder(new Circle(holeAsCylinder.BasePlane, ptMin, holeAsCylinder.Radius), ptMax.DistanceTo(ptMin));

                    }

                    // Coverage, box and end planes are rebuilt so they include the new face.
                    Calculate();
                }
            }
            return isAdded;
        }

    }

    /// <summary>
    /// Plain value holder for a direction and distance. Only the zenith is derived.
    /// </summary>
    public struct HorizontalCoordinates //coordonnée horyzontale
    {
        public double azimuthDegree;
        public double altitudeDegree;
        public double distanceMeter;
        /// <summary>
        /// The zenith is measured from straight up, so altitude 30 gives zenith 60.
        /// </summary>
        public double zenithDegree
        {
            get
            {
                return 90 - altitudeDegree;
            }
        }
    }

}
