/*
 * Precomputes an inverse-distance-weighted vector field on a regular cubic grid that covers an
 * inflated bounding box of the sample points. Queries are then answered by trilinear interpolation
 * of the stored grid vectors. The constructor does all the heavy work: it inflates the box, builds
 * the grid through Point3dTools, and evaluates the weighting helper once per grid point. Force
 * only converts a point to fractional grid indices, clamps them, and blends the eight surrounding
 * corners.
 */
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Geometry.Delaunay;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Grasshopper.Kernel.Geometry.SpatialSearch;
using Rhino.Geometry.Intersect;
using Rhino.Collections;


namespace ELDEREX
{
    public sealed class FieldFromVectorsInBox : GH_FieldElement
    {
        private List<Point3d> lst_pts;
        private List<Vector3d> lst_vectors;
        private double power;

        private double scale;
        private Box outBox;
        private Point3d corner;
        private double stepSize;

        private int nAlongX;
        private int nAlongY;
        private int nAlongZ;
        private Point3d[,,] tab_pts;
        private Vector3d[,,] tab_vectors;

        public FieldFromVectorsInBox(List<Point3d> arg_lst_pts, List<Vector3d> arg_lst_vectors, double arg_power, double arg_step,double arg_scaleBoundingBox)
        {
            lst_pts = arg_lst_pts;
            lst_vectors = arg_lst_vectors;
            power = arg_power;
            stepSize = arg_step;
            scale = arg_scaleBoundingBox;
            // Scale is raised to at least 1, so the box is always inflated by at least one
            // diagonal length. E.g. samples with a diagonal of 10 and scale 0.5 still grow by 10
            // on every side.
            scale = Math.Max(1, scale);

            if (arg_lst_pts.Count != arg_lst_vectors.Count)
            {
                throw new Exception("FieldFromVectors number of points must be the same as number of vectors");
            }

            BoundingBox localBbox = new BoundingBox(arg_lst_pts);
            localBbox.Inflate(localBbox.Diagonal.Length * scale);
            Box localBox = new Box(localBbox);
            // Cap passed to the grid builder along with the box and step. The builder also returns
            // the grid counts and the box actually used.
            double localMaxBoxVolume = 1000000;

            tab_pts = Point3dTools.PopulateBoxWithCubicGridTab(localBox, stepSize, localMaxBoxVolume,
              out nAlongX, out nAlongY, out nAlongZ, out outBox);

            // The first corner of the returned box is the grid origin. Force turns world
            // coordinates into grid indices relative to it using stepSize.
            corner = outBox.GetCorners()[0];

            // Every grid vector is interpolated once here, so Force only reads this table.
            tab_vectors = InverseDistanceWeighting.InverseDistanceWeighting_Vectors(arg_lst_pts, arg_lst_vectors, arg_power, tab_pts);
        }
        public override Guid ElementGuid
        {
            get { return new Guid("BE172EF2-AA09-4100-99E0-26ABF3A2AB6D"); }
        }

        public override BoundingBox BoundingBox
        {
            get { return outBox.BoundingBox; }
        }

        public override IGH_FieldElement Duplicate()
        {
            // Duplicate rebuilds the whole grid from the stored inputs rather than copying tables.
            return new FieldFromVectorsInBox(lst_pts, lst_vectors, power, stepSize, scale);
        }

        public override Vector3d Force(Point3d pt)
        {
            // Fractional grid index. E.g. corner X 0, stepSize 2 and pt.X 5 give testX 2.5, so i0
            // is 2 and i_diff is 0.5.
            double testX = (pt.X - corner.X) / stepSize;
            double testY = (pt.Y - corner.Y) / stepSize;
            double testZ = (pt.Z - corner.Z) / stepSize;

            // Clamping makes points outside the grid take the value of the nearest boundary cell
            // instead of indexing out of range.
            testX = Math.Min(nAlongX - 1, Math.Max(0, testX));
            testY = Math.Min(nAlongY - 1, Math.Max(0, testY));
            testZ = Math.Min(nAlongZ - 1, Math.Max(0, testZ));

            int i0 = (int)Math.Floor(testX);
            int j0 = (int)Math.Floor(testY);
            int k0 = (int)Math.Floor(testZ);

            int i1 = i0;
            int j1 = j0;
            int k1 = k0;

            double i_diff = 0;
            double j_diff = 0;
            double k_diff = 0;

            // On the last index there is no upper neighbour, so i1 stays equal to i0 and i_diff
            // stays 0. The same applies to j and k.
            if (i0 < nAlongX-1)
            {
                i_diff = testX - i0;
                i1 = i0 + 1;
            }

            if (j0 < nAlongY-1)
            {
                j_diff = testY - j0;
                j1 = j0 + 1;
            }

            if (k0 < nAlongZ-1)
            {
                k_diff = testZ - k0;
                k1 = k0 + 1;
            }

            // The comment on each corner gives its i, j, k offsets as bits; 0 means the lower
            // index and 1 the upper.
            return MathTools.TrilinearInterpolation(i_diff, j_diff, k_diff,
              /*000*/ tab_vectors[i0, j0, k0],
              /*001*/ tab_vectors[i0, j0, k1],
              /*010*/ tab_vectors[i0, j1, k0],
              /*011*/ tab_vectors[i0, j1, k1],
              /*100*/ tab_vectors[i1, j0, k0],
              /*101*/ tab_vectors[i1, j0, k1],
              /*110*/ tab_vectors[i1, j1, k0],
              /*111*/ tab_vectors[i1, j1, k1]
            );

        }
    }
}
