using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.Collections;
using Rhino.Display;
using Rhino.Geometry;

namespace ELDEREX
{
    public class Ribbon
    {
        private RTree tree = new RTree();
        private Polyline polyline;
        private double width;

        private Mesh mesh;

        // store the RibbonParts in a list , and find the closest of this ribbon parts to an arg_point and an argdistance

        private List<RibbonPart> lst_RibbonParts;

        public double Width
        {
            get { return width; }
            set { width = value; }
        }


        /// <summary>
        /// Polyline and mesh are duplicated, so later changes to the inputs don't reach the ribbon.
        /// </summary>
        public Ribbon(Polyline arg_polyline, Mesh arg_mesh, double arg_width)
        {
            this.polyline = arg_polyline.Duplicate();
            this.width = arg_width;
            this.mesh = arg_mesh.DuplicateMesh();
            // Normals are rebuilt when missing so NormalAt has data.
            if (this.mesh.Normals.Count != this.mesh.Vertices.Count)
            {
                this.mesh.RebuildNormals();
            }

            this.tree = new RTree();

            this.lst_RibbonParts = new List<RibbonPart>();

            // One part per segment; part i runs from vertex i to i+1 and its center is stored in
            // the tree under id i, which is also its list index.
            for (int i = 0; i < this.polyline.Count - 1; i++)
            {
                Point3d center = this.polyline[i] + (this.polyline[i + 1] - this.polyline[i]) / 2;

                // Search is limited to arg_width first; with no mesh point that near, the search
                // is repeated without a distance limit.
                MeshPoint meshPointNear = this.mesh.ClosestMeshPoint(center, arg_width) ?? this.mesh.ClosestMeshPoint(center, 0.0);

                Vector3d vector_normal = this.mesh.NormalAt(meshPointNear);


                this.lst_RibbonParts.Add(new RibbonPart(this.polyline[i], this.polyline[i + 1], center, vector_normal, width, i));


                this.tree.Insert(center, i);

            }




        }

        public RibbonPart GetRibbonPart(int id)
        {
            return this.lst_RibbonParts[id];
        }

        /// <summary>
        /// return the ribbon parts whose centers lie within the given distance of the given point
        /// </summary>
        public List<RibbonPart> GetClosestRibbonPartCenters(Point3d arg_point, double arg_distance)
        {
            List<RibbonPart> ribbonParts = new List<RibbonPart>();
            this.tree.Search(new Sphere(arg_point, arg_distance), (sender, events) =>
            {
                RTreeEventArgs e = events;
                ribbonParts.Add(this.lst_RibbonParts[e.Id]);
            }

            );

            return ribbonParts;
        }


    }
}
