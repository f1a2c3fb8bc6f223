/*
 * Measures mesh thickness and builds view screens. The ray tracer casts a ray from each vertex
 * inward against its normal, then outward if nothing is hit, and returns per-vertex distances plus
 * a circle whose diameter spans each measured gap. MakeScreenAround fits two flat grid meshes,
 * behind and in front of the mesh along a view direction, sized to the mesh's projected extent and
 * to the pixel aspect ratio. The remaining static helpers reduce an ordered array of ray hit
 * points to a single thickness value, under different assumptions about whether the mesh is a
 * closed solid, an open surface, or the hits come from curves.
 */
using System;
using Rhino.Geometry.Intersect;
using Rhino.Geometry;
using System.Threading.Tasks;

namespace ELDEREX
{
    public static class MeshAnalysis
    {

        #region Thickness analysis

        public static double[] SimpleRayTracingThickness(Rhino.Geometry.Mesh mesh, double tolerance, out Rhino.Geometry.Circle[] circles)
        {
            //prerequisite
            if (mesh.Normals.Count < mesh.Vertices.Count)
            {
                // Normals must exist per vertex; rebuilding and unifying them edits the caller's
                // mesh in place.
                mesh.RebuildNormals();
                mesh.UnifyNormals();
            }

            Vector3d[] tab_normals = new Vector3d[mesh.Vertices.Count];
            double[] tab_distances = new double[mesh.Vertices.Count];
            circles = new Circle[mesh.Vertices.Count];

            // Each iteration writes only index i of the arrays, so the parallel loop needs no
            // locks.
            Parallel.For(0, mesh.Vertices.Count, (i) =>
            {
                // Both rays start a tolerance away from the vertex so they do not hit the faces
                // that meet at the vertex itself.
                Rhino.Geometry.Ray3d ray_in = new Ray3d(mesh.Vertices[i] - mesh.Normals[i] * tolerance, -mesh.Normals[i]);
                Rhino.Geometry.Ray3d ray_out = new Ray3d(mesh.Vertices[i] + mesh.Normals[i] * tolerance, mesh.Normals[i]);

                // MeshRay returns the ray parameter of the first hit and a negative value when
                // there is none, so only positive values count.
                double intersection_in = Rhino.Geometry.Intersect.Intersection.MeshRay(mesh, ray_in);

                double thickness = 0;
                if (intersection_in > 0)
                {
                    thickness = ((Point3d)mesh.Vertices[i]).DistanceTo(ray_in.PointAt(intersection_in));
                    // Records the direction in which the gap was measured; it later orients the
                    // circle.
                    tab_normals[i] = -mesh.Normals[i];
                }
                else
                {
                    // The outward ray is tried only when the inward one misses; thickness stays 0
                    // if both miss.
                    double intersection_out = Rhino.Geometry.Intersect.Intersection.MeshRay(mesh, ray_out);

                    if (intersection_out > 0)
                    {
                        thickness = ((Point3d)mesh.Vertices[i]).DistanceTo(ray_in.PointAt(intersection_out));
                    }
                    tab_normals[i] = mesh.Normals[i];
                }

                tab_distances[i] = thickness;
            });

            // Circles are built after the parallel pass, from the stored direction and distance of
            // each vertex.
            for (int i = 0; i < mesh.Vertices.Count; i++)
            {
                Vector3d v3 = Tools.LateralUnitVector(tab_normals[i]);
                // The plane origin is the midpoint of the gap and its X axis is the ray direction,
                // so a circle of radius d/2 passes through the vertex and the hit point; for
                // example, d = 4 puts the centre 2 units along the ray with radius 2.
                Plane p = new Plane(mesh.Vertices[i] + (tab_normals[i] * tab_distances[i] / 2), tab_normals[i], v3);
                circles[i] = new Circle(p, tab_distances[i] / 2);
            }

            return tab_distances;
        }
        
        public static void MakeScreenAround(Mesh mesh, Vector3d viewVector, int widthPixel, int heightPixel, bool includeAll, out Mesh backScreen, out Mesh frontScreen)
        {
            // Clamping to the range 2 to 10000 keeps at least one face per side, since each grid
            // uses the pixel count minus one as its face count.
            widthPixel = Math.Min(10000, Math.Max(2, widthPixel));
            heightPixel = Math.Min(10000, Math.Max(2, heightPixel));
            
            Plane p = Plane.WorldXY;

            // Need to change the plane if view vector is in the XY direction
            if (Math.Abs(viewVector.X)>1E-6 || Math.Abs(viewVector.Y) > 1E-6) 
            {
                // v1 is horizontal and perpendicular to the view, and v2 = v1 × view is the
                // screen's up direction, so the plane normal lies along the view. A vertical view
                // would make this cross product zero, which is why WorldXY is used in that case.
                Vector3d v1 = Vector3d.CrossProduct(viewVector, Vector3d.ZAxis);
                Vector3d v2 = Vector3d.CrossProduct(v1, viewVector);

                p = new Plane(Point3d.Origin, v1, v2);
            }
            else 
            {
                p = Plane.WorldXY;
            }

            Box outBox;
            // The box is aligned to the plane, so the plane parameters of its corners give the
            // extent seen along the view.
            mesh.GetBoundingBox(p, out outBox);
            Point3d[] retCorners = outBox.GetCorners();

            double minU = Double.MaxValue;
            double minV = Double.MaxValue;

            double maxU = Double.MinValue;
            double maxV = Double.MinValue;

            foreach (Point3d p3temp in retCorners) 
            {
                double u, v;
                p.ClosestParameter(p3temp, out u, out v);
                minU = Math.Min(u, minU);
                minV = Math.Min(v, minV);

                maxU = Math.Max(u, maxU);
                maxV = Math.Max(v, maxV);
            }

            // dx and dy are the width and height of the mesh projected onto the screen plane.
            double dx = maxU - minU;
            double dy = maxV - minV;

            //screen creation around the center dimension
            viewVector.Unitize();
            // Offsetting by depth / 1.999, just over half the depth, places each screen slightly
            // outside the box: the back one beyond the mesh along the view, and the front one
            // before it.
            Point3d centerBack = outBox.Center + outBox.Z.Length * viewVector / 1.999;
            Point3d centerFront = outBox.Center - outBox.Z.Length * viewVector / 1.999;

            double ratioPixel = (double)widthPixel / heightPixel;

            double ratioScreen = dx / dy;

            // With includeAll, the short side is enlarged so the whole mesh fits the pixel aspect;
            // otherwise the long side is cropped. For dx = 4, dy = 1 and 200 × 100 pixels,
            // including all gives dy = 2, while cropping gives dx = 2.
            if (includeAll)
            {
                if (ratioScreen > ratioPixel)
                {
                    dy = (dy * ratioScreen) / ratioPixel;
                }
                else
                {
                    dx = (dx * ratioPixel) / ratioScreen;
                }
            }
            else 
            {
                if (ratioScreen > ratioPixel)
                {
                    dx = (dx * ratioPixel) / ratioScreen;
                }
                else
                {
                    dy = (dy * ratioScreen) / ratioPixel;
                }
            }

            // A flat projection makes dx or dy zero, or NaN through 0/0 in the ratio; that side
            // then becomes one pixel size of the other side, two vertices wide.
            if (dx < Double.Epsilon || Double.IsNaN(dx))
            {
                dx = dy / heightPixel;
                widthPixel = 2;
            }

            if (dy < Double.Epsilon || Double.IsNaN(dy))
            {
                dy = dx / widthPixel;
                heightPixel = 2;
            }

            // The Y axis is negated, so the grid's second direction runs opposite to the plane's
            // up vector; widthPixel - 1 faces give widthPixel vertices across.
            backScreen = Mesh.CreateFromPlane(new Plane(centerBack, p.XAxis, -1 * p.YAxis), new Interval(-dx / 2, dx / 2), new Interval(-dy / 2, dy / 2), widthPixel - 1, heightPixel - 1);
            frontScreen = Mesh.CreateFromPlane(new Plane(centerFront, p.XAxis, -1 * p.YAxis), new Interval(-dx / 2, dx / 2), new Interval(-dy / 2, dy / 2), widthPixel - 1, heightPixel - 1);

        }

        #region > Methods for Eval Thickness

        #region ++Method for multiple intersections with original meshes

        /// <summary>
        /// Treats consecutive hits as entry and exit pairs and sums segments 0 to 1, 2 to 3, and so
        /// on; hits at 0, 1, 3 and 6 along a line give 1 + 3 = 4. A single hit returns thickness;
        /// null or empty input returns 0.
        /// </summary>
        public static double DistanceBetweenPointsFalseSolid(Point3d[] tab_pts , double thickness , double tolerance)
        {
            double res = 0;
            if(tab_pts!= null && tab_pts.Length != 0)
            {
                if(tab_pts.Length == 1)
                {
                    res = thickness;
                }
                else
                {
                    for (int i = 0; i < tab_pts.Length - 1; i++)
                    {
                        Line l1 = new Line(tab_pts[i], tab_pts[i + 1]);
                        if(i%2 == 0)
                        {
                            res += l1.Length;
                        }
                    }
                }
            }
            return res;
        }

        public static double DistanceBetweenPointsTrueSolid(Mesh mesh, Point3d[] tab_pts, double thicknessOfSurface , double tolerance, bool isClosed)
        {
            double res = 0;
            if (tab_pts != null && tab_pts.Length != 0)
            {
                if (tab_pts.Length == 1)
                {
                    res = thicknessOfSurface;
                }
                else
                {
                    // For a closed mesh, a segment counts only if its midpoint lies strictly
                    // inside, so gaps between separate parts are skipped.
                    if (isClosed)
                    {
                        for (int i = 0; i < tab_pts.Length - 1; i++)
                        {
                            Line l1 = new Line(tab_pts[i], tab_pts[i + 1]);
                            Point3d pMiddle = l1.PointAt(0.5);

                            if(mesh.IsPointInside(pMiddle,tolerance,true))
                            {
                                res += l1.Length;
                            }
                        }
                    }
                    else 
                    {
                        // For an open mesh, each hit adds one surface thickness; three hits at
                        // thickness 2 give 6.
                        res = tab_pts.Length*thicknessOfSurface;
                    }
                    
                }
            }
            return res;
        }

        // Return the sum of distance between points assuming mesh is surfacic
        public static double ConsiderMeshAsSurfacic(Point3d[] tab_pts, Vector3d[] normals, Vector3d direction, double thicknessOfSurface)
        {
            double res = 0;

            // Empty input or arrays of different lengths return 0.
            if (tab_pts != null && tab_pts.Length != 0 && tab_pts.Length == normals.Length)
            {
                for (int i = 0; i < tab_pts.Length; i++)
                {
                    double angle = Vector3d.VectorAngle(normals[i], direction);

                    double dist = 0;
                    if (i < tab_pts.Length - 1)
                    {
                        dist = tab_pts[i].DistanceTo(tab_pts[i + 1]);
                    }

                    // Folds the angle into the range 0 to π/2, so a hit from either side of a face
                    // counts the same.
                    if (angle > Math.PI / 2)
                    {
                        angle = Math.PI - angle;
                    }
                    if (angle < Math.PI)
                    {
                        // Oblique hits cross more material, so 1/cos(angle) scales the thickness:
                        // 60° doubles it, and grazing hits are capped at 4 times.
                        res += thicknessOfSurface * Math.Min(4, 1 / Math.Cos(angle));
                    }
                    else 
                    {
                        res += dist;
                    }
                }
            }

            return res;
        }

        #endregion

        #region ++Method for multiple intersections with original curves

        /// <summary>
        /// Uses the span from the first hit to the last; hits at 0 and 5 along a line give 5, and a
        /// single hit returns thickness.
        /// </summary>
        public static double DistanceBetweenPointsFirstLast(Point3d[] tab_pts, double thickness)
        {
            double res = 0;
            if (tab_pts != null && tab_pts.Length != 0)
            {
                if (tab_pts.Length == 1)
                {
                    res = thickness;
                }
                else
                {
                    res = tab_pts[0].DistanceTo(tab_pts[tab_pts.Length - 1]);
                }
            }
            return res;
        }

        public static double CountIntersections(Point3d[] tab_pts, double thickness)
        {
            // Multiplies the hit count by thickness; three hits at thickness 2 give 6.
            return tab_pts.Length * thickness;

        }

        #endregion

        #endregion

        #endregion
    }
}
