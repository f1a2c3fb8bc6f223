/*
 * Defines a Grasshopper field element whose force at a point follows the mesh normal at the
 * nearest mesh point. That normal is tilted by two angles and scaled by a user function of the
 * distance to the mesh. The constructor prepares the normals, the bounding box and the radian
 * angles that Force reads.
 */
using System;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

using Rhino.Geometry;

public sealed class FieldNormal : GH_FieldElement
    {
        private Mesh mesh;
        private BoundingBox bb;
        private Func<double, double> function_x;
        private double angle_1;
        private double angle_2;

        public FieldNormal(Mesh _mesh, Func<double, double> _function_x, double angle_1_deg,double angle_2_deg)
        {
            this.mesh = _mesh;
            // Normals are rebuilt only when their count differs from the vertex count, so Force
            // has a normal for every vertex.
            if(mesh.Vertices.Count>0 && mesh.Vertices.Count != mesh.Normals.Count) { mesh.RebuildNormals(); }
            this.function_x = _function_x;

            this.bb = this.mesh.GetBoundingBox(false);
            angle_1 = angle_1_deg * Math.PI / 180;
            angle_2 = angle_2_deg * Math.PI / 180;
        }

        public override Guid ElementGuid
        {
            get { return new Guid("3DE2C61C-0D49-47AA-9360-C6031FEBACCD"); }
        }

        public override BoundingBox BoundingBox
        {
            get { return this.bb; }
        }

        public override IGH_FieldElement Duplicate()
        {
            // Angles go back to degrees because the constructor converts from degrees; the copy
            // shares the same mesh and function instances.
            return new FieldNormal(this.mesh, this.function_x, angle_1 * 180 / Math.PI, angle_2 * 180 / Math.PI);
        }

        public override Vector3d Force(Point3d pt)
        {
            // An empty mesh has no closest point, so the force is zero.
            if (mesh.Vertices.Count == 0) return Vector3d.Zero;

            // A maximum distance of 0 places no limit on the closest-point search.
            MeshPoint mp = mesh.ClosestMeshPoint(pt, 0);
            Vector3d n = mesh.NormalAt(mp);
            double d = pt.DistanceTo(mesh.PointAt(mp));

            Vector3d n2 = Vector3d.CrossProduct(n, Vector3d.ZAxis);
            Vector3d n3 = n;
            // When the normal is parallel to Z, the cross product is zero and gives no rotation
            // axis, so the normal is used untilted.
            if(n2.Length>Double.Epsilon)
            {
                // First tilts the normal by angle_1 about the horizontal axis perpendicular to it,
                // then spins the result by angle_2 about the original normal.
                n3.Rotate(angle_1, n2);
                n3.Rotate(angle_2, n);
            }
            return n3 * function_x(d);
        }
    }
