/*
 * Describes an interval [b0, b1], measured from vertex n_point0 along the edge to n_point1 of face
 * faceIndex, that a source unfolded into the plane reaches with distances d0 and d1 at its ends;
 * ro adds the distance already travelled to that source. Constructors put the vertex indices in
 * ascending order and b0 at or below b1, so windows on one vertex pair share GetEdgeKey whatever
 * order they were made in. sx and sy recover the source position from those four values.
 */
using System;
using System.Linq;
using Rhino.Geometry;

namespace ELDEREX
{
    public class Window
    {
        #region Fields

        public double b0, b1, d0, d1, ro, tau, edgeLength;
        public int n_point0, n_point1, faceIndex;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor that derived from setSourceFromPoint
        /// </summary>
        /// <param name="pt">source point</param>
        /// <param name="mesh">mesh holding the edge</param>
        /// <param name="n_numpt0">first vertex index of the edge</param>
        /// <param name="n_numpt1">second vertex index of the edge</param>
        /// <param name="num_face">face index</param>
        public Window(Point3d pt, Mesh mesh, int n_numpt0, int n_numpt1, int num_face)
        {
            this.setSourceFromPointInside(pt, mesh, n_numpt0, n_numpt1, num_face);
        }
        public Window(Window w)
        {
            this.n_point0 = w.n_point0;
            this.n_point1 = w.n_point1;
            this.faceIndex = w.faceIndex;

            this.b0 = w.b0;
            this.b1 = w.b1;

            this.d0 = w.d0;
            this.d1 = w.d1;

            this.ro = w.ro;
            this.tau = w.tau;
            this.edgeLength = w.edgeLength;
        }
        /// <summary>
        /// Vertices given in descending order are swapped, with positions remapped as length - b
        /// and distances exchanged; e.g. (7, 3) with b 0.2 to 0.5 on an edge of length 1 becomes
        /// (3, 7) with b 0.5 to 0.8.
        /// </summary>
        public Window(int n_numpt0, int n_numpt1, int num_face, double b_0, double b_1, double d_0, double d_1, double r_o, double tau_, double length)
        {
            if (n_numpt0 < n_numpt1)
            {
                this.n_point0 = n_numpt0;
                this.n_point1 = n_numpt1;
                this.faceIndex = num_face;
                this.b0 = b_0;
                this.b1 = b_1;
                this.d0 = d_0;
                this.d1 = d_1;
                this.ro = r_o;
                this.tau = tau_;
            }
            else
            {
                this.n_point0 = n_numpt1;
                this.n_point1 = n_numpt0;
                this.faceIndex = num_face;
                this.b0 = length - b_1;
                this.b1 = length - b_0;
                this.d0 = d_1;
                this.d1 = d_0;
                this.ro = r_o;
                this.tau = tau_;
            }
            if (b0 > b1)
            {
                var temp = b0;
                this.b0 = this.b1;
                this.b1 = temp;
                temp = d0;
                this.d0 = d1;
                this.d1 = temp;
            }
            this.edgeLength = length;

        }
        #endregion

        #region Methods

        /// <summary>
        /// Heap key: the smaller end distance plus ro.
        /// </summary>
        public double Min()
        {
            return (Math.Min(d0, d1) + ro);
        }

        /// <summary>
        /// Seeds a window over the whole edge from a real source, with ro = 0, tau = -1, and end
        /// distances equal to the straight 3D distances to the source point.
        /// </summary>
        public void setSourceFromPointInside(Point3d pt_source, Mesh mesh, int n_numpt0, int n_numpt1, int num_face)
        {
            if (n_numpt0 < n_numpt1)
            {
                this.n_point0 = n_numpt0;
                this.n_point1 = n_numpt1;
            }
            else
            {
                this.n_point0 = n_numpt1;
                this.n_point1 = n_numpt0;
            }

            this.b0 = 0;
            this.b1 = new Point3d(mesh.Vertices[this.n_point1]).DistanceTo(new Point3d(mesh.Vertices[this.n_point0]));
            this.d0 = new Point3d(mesh.Vertices[this.n_point0]).DistanceTo(pt_source);
            this.d1 = new Point3d(mesh.Vertices[this.n_point1]).DistanceTo(pt_source);
            this.ro = 0;
            this.tau = -1;
            this.faceIndex = num_face;
            this.edgeLength = this.b1;
        }

        /// <summary>
        /// Source position along the edge, where the circles of radius d0 about (b0, 0) and d1
        /// about (b1, 0) meet.
        /// </summary>
        public double sx()
        {
            return 0.5 * (this.b0 + this.b1 + (this.d0 * this.d0 - this.d1 * this.d1) / (this.b1 - this.b0));
        }

        public double sy()
        {
            // tau = -1 gives a positive height.
            return this.tau * (-1) * Math.Sqrt(Math.Max(0, this.d0 * this.d0 - Math.Pow(this.sx() - this.b0, 2)));
        }


        public long GetEdgeKey()
        {
            // Packs both indices into one 64-bit value; the uint casts stop a sign bit from
            // spreading into the other half. E.g. (3, 7) gives 3 · 2^32 + 7 = 12884901895.
            return ((long)(uint)n_point0 << 32) | (uint)n_point1;
        }

        #endregion
    }
}
