/*
 * Builds a Grasshopper field element from sample points that each carry a vector. The constructor
 * pads the points' bounding box, fills it with a cubic grid at the given step, and interpolates a
 * vector at each grid point by inverse distance weighting with the given power. The box the grid
 * actually used is reported as the element's bounds. Duplication rebuilds everything from the
 * stored inputs.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace ELDEREX.Noise
{
    public sealed class FieldFromVectors : GH_FieldElement
    {
        List<Point3d> lst_pts;
        List<Vector3d> lst_vectors;
        double power;
        double scale;

        Box outBox;
        Point3d corner;
        double stepSize;
        int nAlongX, nAlongY, nAlongZ;
        Point3d[] tab_pts;
        Vector3d[] tab_vectors;

        public FieldFromVectors(List<Point3d> arg_lst_pts, List<Vector3d> arg_lst_vectors, double arg_power, double arg_step, double arg_scaleBoundingBox)
        {
            lst_pts = arg_lst_pts;
            lst_vectors = arg_lst_vectors;
            power = arg_power;
            stepSize = arg_step;
            scale = arg_scaleBoundingBox;
            // Scales below 1 are raised to 1, so 0.5 becomes 1.
            scale = Math.Max(1, scale);
            if(arg_lst_pts.Count != arg_lst_vectors.Count)
                throw new Exception("FieldFromVectors number of points must be the same as number of vectors");
            BoundingBox bb = new BoundingBox(arg_lst_pts); 
            // Inflates every side by the diagonal length times scale, so points with a diagonal of
            // 10 and a scale of 2 gain 20 per side.
            bb.Inflate(bb.Diagonal.Length * scale);
            Box srcbox = new Box(bb);
            double fillingSizeOfBoundingBox = 1000000;
            tab_pts = Point3dTools.PopulateBoxWithCubicGrid(
                box: srcbox,
                stepSize: stepSize,
                limit: fillingSizeOfBoundingBox,
                inx: out nAlongX,
                iny: out nAlongY,
                inz: out nAlongZ,
                boxUsed: out outBox
            );
            corner = outBox.GetCorners()[0];
            // Each interpolated vector lines up with tab_pts by index.
            tab_vectors = InverseDistanceWeighting.InverseDistanceWeighting_Vectors(arg_lst_pts, arg_lst_vectors,arg_power, tab_pts.ToList()).ToArray();

        }

        public override Guid ElementGuid{ get{return new Guid("D1C2C6BF-ABA9-4169-8751-F316A64E7693");}}
        public override BoundingBox BoundingBox{get {return outBox.BoundingBox;}}
        public override IGH_FieldElement Duplicate()
        {
            // Rebuilds the grid and the interpolation from the stored inputs instead of copying
            // the arrays.
            return new FieldFromVectors(lst_pts, lst_vectors, power, stepSize, scale);
        }

        public override Vector3d Force(Point3d pt)
        {
            return new Vector3d(0,0,0);
        }
        
        
    }
}
