/*
 * Provides the common base for polygonal tiles, holding a size, a corner point and a rotation
 * angle. Its static helpers build starting patches around the origin from square and rhombic
 * tiles, subdivide them repeatedly, and export the result. Each subdivision pass replaces every
 * tile with the children from its own Subdivide, then drops tiles whose centers coincide within a
 * tenth of the first tile's size. The results can be returned as closed contours, polyline curves
 * or one merged mesh.
 */
using Rhino.Display;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ELDEREX
{
    public abstract class TileAbstract
    {
        #region Fields
        /// <summary>
        /// size also sets the duplicate tolerance in SuppressDuplicate, one tenth of the first
        /// tile's size.
        /// </summary>
        public double size;
        public Point3d corner;
        public double angle;
        #endregion

        #region Methods
        public abstract Polyline GetContour();
        public abstract Vector3d GetDirection(double arg_shift );

        public abstract Point3d GetCenter();
        public abstract List<TileAbstract> Subdivide();
        public abstract Point3d PointFromUV(double u, double v);
        /// <summary>
        /// Builds a one-face mesh from the contour. More than four contour points gives a quad from
        /// the first four, otherwise a triangle from the first three. A closed contour repeats its
        /// start point, so a four-sided tile has five points.
        /// </summary>
        public Mesh ToMesh()
        {
            Polyline polyline = GetContour();
            Mesh mesh = new Mesh();
            // Double-precision vertices keep the trigonometrically computed corners from being
            // rounded to single precision before shared corners are merged.
            mesh.Vertices.UseDoublePrecisionVertices = true;
            mesh.Vertices.Add(polyline[0]);
            mesh.Vertices.Add(polyline[1]);
            mesh.Vertices.Add(polyline[2]);

            if (polyline.Count > 4)
            {
                mesh.Vertices.Add(polyline[3]);
                mesh.Faces.AddFace(new MeshFace(0, 1, 2, 3));
            }
            else
            {
                mesh.Faces.AddFace(new MeshFace(0, 1, 2));
            }
            return mesh;
        }
        #endregion

        #region Static Methods
        /// <summary>
        /// Builds 24 tiles in eight 45-degree sectors. Each sector has a rhombus at the origin
        /// turned by the sector angle, and a square placed size·(1 + √2/2) out along that direction
        /// and turned by angle − π/4 + π. It also has a second rhombus placed size·(1 + √2) out and
        /// turned a quarter turn past the sector. For sector 0, these lie at about 1.707·size and
        /// 2.414·size on X.
        /// </summary>
        static public List<TileAbstract> ABtiling( double arg_size )
        {
            List<TileAbstract> tiles = new List<TileAbstract>();
            for (int integer = 0; integer < 8; ++integer)
            {
                double angle = integer * (Math.PI / 4.0);
                tiles.Add(new TileRhombic(arg_size, Point3d.Origin, angle));

                Vector3d vecSquare = new Vector3d(Math.Cos(angle), Math.Sin(angle), 0);
                vecSquare *= arg_size * (1 + Math.Sqrt(2) /2.0);
                tiles.Add(new TileSquare(Point3d.Origin + vecSquare, arg_size, (angle- Math.PI / 4) + Math.PI));

                Vector3d vecRhombus = new Vector3d(Math.Cos(angle), Math.Sin(angle), 0.0);
                vecRhombus *= arg_size * (1 + Math.Sqrt(2) );
                tiles.Add(new TileRhombic(arg_size, Point3d.Origin + vecRhombus, angle + Math.PI / 2.0));
            }
            return tiles;
        }

        /// <summary>
        /// Builds four squares placed size·√2/2 from the origin at 0, 90, 180 and 270 degrees, each
        /// turned by angle − π/4. integer adds that many extra quarter turns to all four.
        /// </summary>
        static public List<TileAbstract> SquareTiling(double arg_size, int integer)
        {
            List<TileAbstract> tiles = new List<TileAbstract>();
            for (int square = 0; square < 4; ++square)
            {
                double angle = square * (Math.PI / 2.0);
                Vector3d vec = new Vector3d(Math.Cos(angle), Math.Sin(angle), 0);
                vec *= arg_size * (Math.Sqrt(2) / 2.0);
                tiles.Add(new TileSquare(Point3d.Origin + vec, arg_size, (angle - Math.PI / 4) + integer * Math.PI / 2.0 ));
            }
            return tiles;
        }
        
        /// <summary>
        /// Builds eight rhombi sharing the origin, rotated in 45-degree steps through a full turn.
        /// </summary>
        static public List<TileAbstract> EightRhombusTiling(double arg_size )
        {
            List<TileAbstract> tiles = new List<TileAbstract>();
            for (int integer = 0; integer < 8; ++integer)
            {
                double angle = integer * (Math.PI / 4.0);

                Vector3d vec = new Vector3d(Math.Cos(angle), Math.Sin(angle), 0);
                vec *= arg_size * (Math.Sqrt(2) / 2.0);

                tiles.Add( new TileRhombic(arg_size, Point3d.Origin, angle  ));
            }
            return tiles;
        }
        
        /// <summary>
        /// Builds six tiles in two halves at angles 0 and π. Each half is a square placed size·√2/2
        /// out and turned by angle − π/4, then two rhombi at the origin rotated 45 and 90 degrees
        /// past that angle. integer stays 0, so it adds no rotation.
        /// </summary>
        static public List<TileAbstract> TwoSquaresFourRhombusTiling(double arg_size )
        {
            int integer = 0;

            List<TileAbstract> tiles = new List<TileAbstract>();

            {
                double angle = 0;
                Vector3d vec = new Vector3d(Math.Cos(angle), Math.Sin(angle), 0);
                vec *= arg_size * (Math.Sqrt(2) / 2.0);
                tiles.Add(new TileSquare(Point3d.Origin + vec, arg_size, (angle - Math.PI / 4) + integer * Math.PI / 2.0));

                angle += (Math.PI / 4.0);
                tiles.Add(new TileRhombic(arg_size, Point3d.Origin, angle));

                angle += (Math.PI / 4.0);
                tiles.Add(new TileRhombic(arg_size, Point3d.Origin, angle));
            }

            {
                double angle = Math.PI;
                Vector3d vec = new Vector3d(Math.Cos(angle), Math.Sin(angle), 0);
                vec *= arg_size * (Math.Sqrt(2) / 2.0);
                tiles.Add(new TileSquare(Point3d.Origin + vec, arg_size, (angle - Math.PI / 4) + integer * Math.PI / 2.0));

                angle += (Math.PI / 4.0);
                tiles.Add(new TileRhombic(arg_size, Point3d.Origin, angle));

                angle += (Math.PI / 4.0);
                tiles.Add(new TileRhombic(arg_size, Point3d.Origin, angle));
            }

            return tiles;
        }

        /// <summary>
        /// Joins the tile meshes and welds identical vertices so neighbouring tiles share corners
        /// and become connected. Normals are rebuilt, face orientation is unified across the
        /// connected mesh, and normals are rebuilt again to match.
        /// </summary>
        static public Mesh ToMesh( List<TileAbstract> tiles)
        {
            Mesh msh = new Mesh();
            List<Mesh> meshes = new List<Mesh>();
            foreach ( TileAbstract tile in tiles )
                meshes.Add(tile.ToMesh());
            msh.Append(meshes);

            msh.Vertices.CombineIdentical(true, true);
            msh.RebuildNormals();
            msh.UnifyNormals();
            msh.RebuildNormals();
            return msh;
        }

        static public List<Curve> ToCurve(List<TileAbstract> tiles)
        {
            List<Curve> crvs = new List<Curve>();
            foreach (TileAbstract tile in tiles)
                crvs.Add(tile.GetContour().ToPolylineCurve());
            return crvs;
        }

        static public List<Polyline> ToPolyline(List<TileAbstract> tiles)
        {
            List<Polyline> polylines = new List<Polyline>();
            foreach (TileAbstract tile in tiles)
                polylines.Add(tile.GetContour());
            return polylines;
        }


        /// <summary>
        /// Removes tiles whose centers coincide within one tenth of the first tile's size, going by
        /// the indexes from the center cloud. Each index is kept the first time it appears. The
        /// list needs at least one tile, since the tolerance is read from the first.
        /// </summary>
        static public List<TileAbstract> SuppressDuplicate(List<TileAbstract> lst_tiles)
        {
            List< Point3d > lst_pts = new List<Point3d>();
            foreach (TileAbstract tile in lst_tiles )
                lst_pts.Add(tile.GetCenter());
            CloudUniquePoints3D cloudU = new CloudUniquePoints3D(lst_pts);
            int[] indexes = cloudU.GetIndexes( lst_tiles[0].size / 10.0 );

            List<TileAbstract> lst_finalTiles = new List<TileAbstract>();
            bool[] boolV = new bool[indexes.Length];
            foreach ( int index in indexes )
            {
                if (!boolV[index])
                {
                    boolV[index] = true;
                    lst_finalTiles.Add(lst_tiles[index]);
                }
            }
            return lst_finalTiles;
        }


        /// <summary>
        /// Clamps recursion to 0..10 and runs that many passes, so recursion 15 runs 10 passes and
        /// 0 returns a new list holding the input tiles. Each pass removes duplicates before the
        /// next one. Children from different parents whose centers coincide are then kept once and
        /// subdivided only once.
        /// </summary>
        static public List<TileAbstract> Subdivide(List<TileAbstract> lst_tiles, int recursion)
        {
            recursion = Math.Max(0, Math.Min(recursion, 10));
            // Starting the process
            List<TileAbstract> lst_previRecursion = new List<TileAbstract>(); // Levels : Recursion/Sub/Mini/Micro Starting level = -1. First recursion = mini
            List<TileAbstract> lst_recursion = new List<TileAbstract>();
            lst_recursion.AddRange(lst_tiles);

            for (recursion = recursion; recursion > 0; --recursion)
            {
                lst_previRecursion = lst_recursion;
                lst_recursion = new List<TileAbstract>();
                foreach (TileAbstract tile in lst_previRecursion)
                    lst_recursion.AddRange(tile.Subdivide());

                lst_recursion = SuppressDuplicate(lst_recursion);
            }

            return lst_recursion;
        }
        #endregion

        /// <summary>
        /// Protected, so only subclasses can call this constructor.
        /// </summary>
        protected TileAbstract() { }
        

    }
}
