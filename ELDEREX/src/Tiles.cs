/*
 * Models square and 45° rhombus tiles in the XY plane, each fixed by a side length, a start corner
 * and a rotation angle stored in fields of TileAbstract. Every edge vector comes from
 * GetDirection, which is the X axis scaled by size and turned about Z by angle plus a shift.
 * PointFromUV, GetCenter, GetContour and Subdivide all build on it. Subdivide returns smaller
 * squares and rhombi whose side is the parent's divided by 1+√2, and each returned tile can be
 * subdivided again.
 */
using System;
using System.Collections.Generic;
using Rhino.Geometry;

namespace ELDEREX
{
    public class TileSquare : TileAbstract
    {
        public TileSquare(double arg_size, Point3d arg_corner, double arg_angle)
        {
            size = arg_size;
            corner = arg_corner;
            angle = arg_angle;
        }
        /// <summary>
        /// Builds the square from its center instead of its corner. The center sits half a
        /// diagonal, size·√2/2, from the corner along angle+π/4.
        /// </summary>
        public TileSquare(Point3d arg_center, double arg_size, double arg_angle)
        {
            angle = arg_angle;
            size = arg_size;

            var diag = new Vector3d(Math.Cos(angle + Math.PI / 4), Math.Sin(angle + Math.PI / 4), 0);
            diag *= size;

            // Example: size 2, angle 0, center (0,0) gives diag (√2,√2); scaled by √2/2 that is
            // (1,1), so the corner is (-1,-1).
            corner = arg_center - diag * Math.Sqrt(2.0) / 2.0;
        }
        public override Point3d PointFromUV(double u, double v)
        {
            // u and v are coordinates along the two edge vectors, so (1,0), (0,1) and (1,1) land
            // on the other three vertices.
            return corner + GetDirection(0) * u + GetDirection(Math.PI / 2) * v;
        }
        public override Vector3d GetDirection(double arg_shift)
        {
            // The returned vector has length size, so callers can step a full edge by adding it.
            var vector = Vector3d.XAxis * size;
            vector.Rotate(angle + arg_shift, Vector3d.ZAxis);
            return vector;
        }
        public override Point3d GetCenter()
        {
            // A full-length vector along the diagonal direction, scaled by √2/2, reaches half the
            // diagonal, which is the center.
            return corner + GetDirection(Math.PI / 4) * Math.Sqrt(2.0) / 2.0;
        }
        public override Polyline GetContour()
        {
            // Walks the four edges counterclockwise, turning 90° each time. The fifth point
            // returns to corner, which closes the polyline.
            var points = new List<Point3d>();
            var dir = GetDirection(0);
            var pt = corner;
            points.Add(pt);
            pt = pt + dir;
            points.Add(pt);
            dir.Rotate(Math.PI / 2, Vector3d.ZAxis);
            pt = pt + dir;
            points.Add(pt);
            dir.Rotate(Math.PI / 2, Vector3d.ZAxis);
            pt = pt + dir;
            points.Add(pt);
            dir.Rotate(Math.PI / 2, Vector3d.ZAxis);
            pt = pt + dir;
            points.Add(pt);
            return new Polyline(points);
        }
        public override List<TileAbstract> Subdivide()
        {
            // Child side ratio 1/(1+√2) ≈ 0.414, so a parent of size 1 yields children of size ≈
            // 0.414.
            double newSize = 1.0 / (1.0 + Math.Sqrt(2));

            // Since (1+√2)·newSize equals 1, the first square's corner lies at distance size along
            // the diagonal direction.
            return new List<TileAbstract> {
            new TileRhombic(size * newSize,corner,angle),
            new TileRhombic(size * newSize,corner,angle+Math.PI / 4),
            new TileRhombic(size * newSize,corner+GetDirection(0),angle+Math.PI / 2),
            new TileRhombic(size * newSize,corner+GetDirection(Math.PI / 2),angle-Math.PI / 4),
            new TileSquare(size*newSize,corner+GetDirection(Math.PI/4)*(1+Math.Sqrt(2))*newSize,angle+Math.PI),
            new TileSquare(size*newSize,PointFromUV(1,0),angle+3*Math.PI/4),
            new TileSquare(size*newSize,PointFromUV(0,1),angle+13*Math.PI/4),
            new TileSquare(size*newSize,PointFromUV(1,1),angle+11*Math.PI/4),
            new TileSquare(size*newSize,PointFromUV(1,1),angle+13*Math.PI/4),
        };
        }
    }
    public class TileRhombic : TileAbstract
    {
        public TileRhombic(double arg_size, Point3d arg_corner, double arg_angle)
        {
            size = arg_size;
            corner = arg_corner;
            angle = arg_angle;
        }
        public override Point3d PointFromUV(double u, double v)
        {
            // The second axis is at π/4, which gives the rhombus its 45° acute angle at corner.
            return corner + GetDirection(0) * u + GetDirection(Math.PI / 4) * v;
        }
        public override Polyline GetContour()
        {
            var points = new List<Point3d>();
            var dir = GetDirection(0);
            var pt = corner;
            points.Add(pt);
            pt = pt + dir;
            points.Add(pt);
            // The rhombus turns 45° at the first vertex and 135° at the second. The last 45° turn
            // gives direction angle+5π/4, which leads back to corner.
            dir.Rotate(Math.PI / 4, Vector3d.ZAxis);
            pt = pt + dir;
            points.Add(pt);
            dir.Rotate(3 * Math.PI / 4, Vector3d.ZAxis);
            pt = pt + dir;
            points.Add(pt);
            dir.Rotate(Math.PI / 4, Vector3d.ZAxis);
            pt = pt + dir;
            points.Add(pt);
            return new Polyline(points);
        }
        public override Vector3d GetDirection(double arg_shift)
        {
            var vector = Vector3d.XAxis * size;
            vector.Rotate(angle + arg_shift, Vector3d.ZAxis);
            return vector;
        }
        public override Point3d GetCenter()
        {
            // Direction π/8 bisects the acute angle at corner. The long diagonal measures
            // 2·size·cos(π/8), so half of it reaches the center.
            return corner + GetDirection(Math.PI / 8) * Math.Cos(Math.PI / 8);
        }
        public override List<TileAbstract> Subdivide()
        {
            double newSize = 1.0 / (1.0 + Math.Sqrt(2));
            // The third rhombus starts at the far acute vertex, a full long diagonal away, and is
            // turned by π so it points back.
            return new List<TileAbstract> {
            new TileRhombic(size*newSize,corner,angle),
            new TileRhombic(size*newSize,corner+GetDirection(0),angle+Math.PI / 2),
            new TileRhombic(size*newSize,corner+GetDirection(Math.PI/8)*(2*Math.Cos(Math.PI/8)),angle+Math.PI),
            new TileSquare(size*newSize,corner+GetDirection(0),angle),
            new TileSquare(size*newSize,corner+GetDirection(0),angle+3*Math.PI/4),
            new TileSquare(size*newSize,corner+GetDirection(Math.PI/4),angle-Math.PI/4),
            new TileSquare(size*newSize,corner+GetDirection(Math.PI/4),angle+Math.PI),
        };
        }
    }
}
