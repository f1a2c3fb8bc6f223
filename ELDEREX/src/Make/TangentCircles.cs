/*
 * Lays out the circles tied to mesh vertices flat on the world XY plane by unrolling them along a
 * tree of neighbouring vertices. TangentCircles pairs circle i with vertex i, wraps each circle in
 * a Node, and grows a tree in breadth-first rings over the vertex adjacency table. The no-overlap
 * variant computes each candidate's flattening transform from its tree parent and keeps the
 * candidate only if its flat circle stays clear of those already placed. A Node's local transform
 * folds its plane onto its parent's plane about a hinge. Its global transform chains the parent's
 * global transform with that local one, then corrects the result onto Z = 0, so parents must be
 * transformed before their children.
 */
using Grasshopper.Kernel;
using Plankton;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Rhino.Runtime.InteropWrappers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ELDEREX.Make
{
    public class TangentCircles
    {
        private Mesh mesh;
        /// <summary>
        /// Indexed by vertex; each entry lists that vertex's neighbours, whose indices double as
        /// indices into tab_nodes and tab_circlesTangent.
        /// </summary>
        int[][] tab_VertexVertexesConnection;
        Circle[] tab_circlesTangent;
        Node[] tab_nodes;        

        public TangentCircles(Mesh arg_mesh, List<Circle> arg_lst_circles)
        {
            // Circle i is bound to mesh vertex i, so the counts must match; otherwise an exception
            // is thrown before any state is set.
            if (arg_mesh.Vertices.Count != arg_lst_circles.Count)
            {
                throw new Exception("TangentCircles : there must be the same number of circles and the same number of mesh vertices");
            }
            // Works on a duplicate, so the caller's mesh is left unchanged.
            this.mesh = arg_mesh.DuplicateMesh();
            this.tab_VertexVertexesConnection = MeshTools.MeshVertexConnectedVertices(mesh);
            tab_nodes = new Node[arg_lst_circles.Count];
            tab_circlesTangent = new Circle[arg_lst_circles.Count];
            for (int i = 0; i < arg_lst_circles.Count; i++)
            {
                tab_circlesTangent[i] = arg_lst_circles[i];
            }

            for (int i = 0; i < arg_lst_circles.Count; i++)
            {
                // Each Node may reverse its own copy of the circle to agree with the mesh normal,
                // while tab_circlesTangent keeps the circles exactly as given.
                tab_nodes[i] = new Node(arg_lst_circles[i], this.mesh, i);
            }
        }


        /// <summary>
        /// Grows a tree breadth-first from vertex arg_index for arg_rowNumber rings and returns the
        /// start node as its root. Each candidate circle is flattened through its tree parent and
        /// kept only if it clears every circle already placed. With arg_rowNumber = 0, the root
        /// alone is returned.
        /// </summary>
        public Node ClusterAroundNodeNoOverlap(int arg_index, int arg_rowNumber, double arg_tolerance)
        {

            Node nodeStart = this.tab_nodes[arg_index];
            // The root has no parent, so its global transform is just its plane mapped onto
            // WorldXY.
            nodeStart.CalculateTransformLocalAndGobal(null);


            bool[] tab_boolVertexAlreadyVisited = new bool[this.tab_nodes.Length];

            List<Node> currentNode = new List<Node>();
            currentNode.Add(this.tab_nodes[arg_index]);
            // The visited flags are local to this call, but AddNode writes to the shared Node
            // objects, so children appended by an earlier call on this instance stay in NodesTo.
            tab_boolVertexAlreadyVisited[arg_index] = true;

            List<Circle> lst_circles2D = new List<Circle>{tab_nodes[arg_index].GetCircleProjectedOnPlane()};

            for (int i = 0; i < arg_rowNumber; i++)
            {
                List<Node> tempList = new List<Node>();

                foreach (Node n in currentNode)
                {
                    foreach (int indexConnected in this.tab_VertexVertexesConnection[n.Index])
                    {
                        if (!tab_boolVertexAlreadyVisited[indexConnected])
                        {
                            // The vertex is marked before the overlap test, so a rejected vertex
                            // is not retried from another parent in this call. It is also not
                            // queued, so the ring does not expand through it.
                            tab_boolVertexAlreadyVisited[indexConnected] = true;

                            Node nodeNew = this.tab_nodes[indexConnected];
                            // Transforms are computed before the test and stay on the node even
                            // when it is rejected.
                            nodeNew.CalculateTransformLocalAndGobal(n);

                            var circle_test = nodeNew.GetCircleProjectedOnPlane();
                            if (!IsCircleIntersecting(lst_circles2D, circle_test, arg_tolerance))
                            {
                                n.AddNode(nodeNew);
                                tempList.Add(nodeNew);

                                // Accepted flat circles accumulate, so each later candidate is
                                // tested against every circle placed so far, not only against its
                                // parent.
                                lst_circles2D.Add(circle_test);
                            }
                        }
                    }
                }
                currentNode = tempList;
            }
            return nodeStart;
        }

        /// <summary>
        /// Returns true when the candidate overlaps any listed circle by more than the tolerance,
        /// that is, when the centre distance is less than r1 + r2 - tolerance. Example: with radii
        /// 1 and 1 and a tolerance of 0.1, a distance of 1.95 gives 0.05 (clear) and 1.85 gives
        /// -0.05 (overlapping). An empty list gives false. Only centres and radii are used.
        /// </summary>
        public static bool IsCircleIntersecting(List<Circle> arg_lst_circles2D, Circle circleTest, double tolerance)
        {
            bool bool_isIntersecting = false;
            foreach(Circle c in arg_lst_circles2D)
            {
                double distCenter = c.Center.DistanceTo(circleTest.Center);

                double testValue = distCenter - (c.Radius + circleTest.Radius - tolerance);

                if(testValue < 0)
                {
                    bool_isIntersecting = true;
                    break;
                }
            }
            return bool_isIntersecting;
        }


        /// <summary>
        /// The same ring-by-ring traversal without transforms or overlap checks. Every vertex
        /// within arg_rowNumber neighbour steps joins the tree, under the first visited node that
        /// reaches it.
        /// </summary>
        public Node ClusterAroundNode(int arg_index, int arg_rowNumber)
        {

            Node nodeStart = this.tab_nodes[arg_index];

            bool[] tab_boolVertexAlreadyVisited = new bool[this.tab_nodes.Length];

            List<Node> currentNode = new List<Node>();
            currentNode.Add(this.tab_nodes[arg_index]);
            tab_boolVertexAlreadyVisited[arg_index] = true;

            for (int i = 0; i < arg_rowNumber; i++)
            {
                List<Node> tempList = new List<Node>();

                foreach(Node n in currentNode)
                {
                    foreach(int indexConnected in this.tab_VertexVertexesConnection[n.Index])
                    {
                        if(!tab_boolVertexAlreadyVisited[indexConnected])
                        {
                            tab_boolVertexAlreadyVisited[indexConnected] = true;
                            n.AddNode(this.tab_nodes[indexConnected]);
                            tempList.Add(this.tab_nodes[indexConnected]);
                        }
                    }
                }

                currentNode = tempList;
            }

            return nodeStart;
        }

        /// <summary>
        /// Returns the circles as passed to the constructor, one for each neighbour of vertexIndex,
        /// in adjacency-table order.
        /// </summary>
        public List<Circle> CirclesAround(int vertexIndex)
        {
            List<Circle> lst_out = new List<Circle>();

            foreach(int i in this.tab_VertexVertexesConnection[vertexIndex])
            {
                lst_out.Add(this.tab_circlesTangent[i]);
            }

            return lst_out;
        }
    }

    public class Node
    {
        /// <summary>
        /// May be reversed at construction so that its plane normal agrees with the nearby mesh
        /// normal.
        /// </summary>
        public Circle Circle;
        public Plane ReferencePlane;
        public Node NodeFrom;
        public List<Node> NodesTo;
        public int Index;
        /// <summary>
        /// Maps this circle's plane into its parent's frame, or straight onto WorldXY when no
        /// parent has been applied.
        /// </summary>
        public Transform transformToParentNode;
        /// <summary>
        /// The full map from this circle's plane to the flat layout in world XY; each child's
        /// global transform is built on top of it.
        /// </summary>
        public Transform transformGlobal;

        public Node(Circle arg_circle, Mesh arg_meshForOrientation, int arg_index)
        {
            this.Circle = arg_circle;
            this.ReferencePlane = this.Circle.Plane;

            MeshPoint on_msh = arg_meshForOrientation.ClosestMeshPoint(this.Circle.Center, 0);
            // A negative dot product means the circle's normal points away from the mesh normal at
            // the closest mesh point. The circle is then reversed, and ReferencePlane is re-read
            // to pick up the flipped plane.
            if (arg_meshForOrientation.NormalAt(on_msh) * this.Circle.Plane.ZAxis < 0)
            {
                this.Circle.Reverse();
                this.ReferencePlane = this.Circle.Plane;
            }


            // Until a parent is applied, both transforms send the plane to WorldXY, so the
            // flattened circle sits centred at the world origin.
            this.transformToParentNode = Transform.PlaneToPlane(this.ReferencePlane, Plane.WorldXY);
            this.transformGlobal = Transform.PlaneToPlane(this.ReferencePlane, Plane.WorldXY);

            this.NodeFrom = null;
            this.NodesTo = new List<Node>();
            this.Index = arg_index;
        }
        public void AddNode(Node arg_node)
        {
            this.NodesTo.Add(arg_node);
            // Also sets the child's NodeFrom, which LinkAndUnroll follows.
            arg_node.SetParent(this);
        }


        public Circle GetCircleProjectedOnPlane()
        {
            // Circle is a struct, so only the copy is transformed and this.Circle stays in 3D.
            Circle c = this.Circle;
            c.Transform(this.transformGlobal);
            return c;
        }

        /// <summary>
        /// Level-order walk through NodesTo: the root first, then each depth in turn, for at most
        /// nMax levels below the root; deeper nodes are left out. Example: nMax = 1 returns the
        /// root and its direct children.
        /// </summary>
        public List<Circle> GetAllCircles2D(int nMax = 100)
        {
            List<Circle> lst_out = new List<Circle>();

            lst_out.Add(this.GetCircleProjectedOnPlane());

            List<Node> nodesTemp = new List<Node>();
            nodesTemp.AddRange(this.NodesTo);

            for (int i = 0; i < nMax; i++)
            {
                List<Node> newNodes = new List<Node>();

                foreach (var n in nodesTemp)
                {

                    lst_out.Add(n.GetCircleProjectedOnPlane());

                    newNodes.AddRange(n.NodesTo);
                }

                nodesTemp = newNodes;
            }
            return lst_out;
        }
        /// <summary>
        /// The same walk as GetAllCircles2D, but it returns the circles in their 3D positions.
        /// </summary>
        public List<Circle> GetAllCircles3D(int nMax = 100)
        {
            List<Circle> lst_out = new List<Circle>();

            lst_out.Add(this.Circle);

            List<Node> nodesTemp = new List<Node>();
            nodesTemp.AddRange(this.NodesTo);

            for (int i = 0; i < nMax; i++)
            {
                List<Node> newNodes = new List<Node>();

                foreach (var n in nodesTemp)
                {

                    lst_out.Add(n.Circle);

                    newNodes.AddRange(n.NodesTo);
                }

                nodesTemp = newNodes;
            }
            return lst_out;
        }


        private void SetParent(Node arg_node)
        {
            this.NodeFrom = arg_node;
        }

        /// <summary>
        /// Builds both transforms against arg_parentNode; with null, transformGlobal is just
        /// plane-to-WorldXY. The parent's transformGlobal must already be final when this is
        /// called.
        /// </summary>
        public void CalculateTransformLocalAndGobal(Node arg_parentNode)
        {
            this.transformToParentNode = Transform.PlaneToPlane(this.ReferencePlane, Plane.WorldXY);
            this.transformGlobal = this.transformToParentNode;

            if (arg_parentNode != null)
            {
                // Parallel normals (within 1e-12 rad): the child plane is only slid onto the
                // parent plane, moving its origin to its projection there.
                if (Vector3d.VectorAngle(arg_parentNode.ReferencePlane.ZAxis, this.ReferencePlane.ZAxis) < 1E-12)
                {
                    double u;
                    double v;
                    if (arg_parentNode.ReferencePlane.ClosestParameter(this.ReferencePlane.Origin, out u, out v))
                    {
                        Point3d pt = arg_parentNode.ReferencePlane.PointAt(u, v);
                        this.transformToParentNode = Transform.Translation(pt - this.ReferencePlane.Origin);
                    }
                }
                else
                {
                    Vector3d vAB = this.ReferencePlane.Origin - arg_parentNode.ReferencePlane.Origin;

                    // Because ZAxis is a unit vector, Z × (v × Z) keeps only the part of vAB lying
                    // in the parent plane, which is the in-plane direction from parent towards
                    // child. The same is done in reverse for the child plane.
                    Vector3d vAB_normalOnA = Vector3d.CrossProduct(vAB, arg_parentNode.ReferencePlane.ZAxis);

                    vAB_normalOnA = Vector3d.CrossProduct(arg_parentNode.ReferencePlane.ZAxis, vAB_normalOnA);

                    Vector3d vBA = -vAB;

                    Vector3d vBA_normalOnB = Vector3d.CrossProduct(vBA, this.ReferencePlane.ZAxis);

                    vBA_normalOnB = Vector3d.CrossProduct(this.ReferencePlane.ZAxis, vBA_normalOnB);

                    Line lineA = new Line(arg_parentNode.ReferencePlane.Origin,
                        arg_parentNode.ReferencePlane.Origin + vAB_normalOnA);

                    Line lineB = new Line(this.ReferencePlane.Origin,
                        this.ReferencePlane.Origin + vBA_normalOnB);

                    // The closest points of the two in-plane lines locate the hinge on lineA.
                    Intersection.LineLine(lineA, lineB, out double paramA_OnLineA, out double paramB_OnLineB);

                    // This axis lies in the parent plane, at right angles to the direction towards
                    // the child. Rotating by minus the signed angle from the parent normal to the
                    // child normal about it folds the child plane into the parent plane around the
                    // hinge.
                    Vector3d axisRot = Vector3d.CrossProduct(arg_parentNode.ReferencePlane.ZAxis, vAB_normalOnA);

                    double angleRad = -Vector3d.VectorAngle(arg_parentNode.ReferencePlane.ZAxis, this.ReferencePlane.ZAxis, axisRot);

                    this.transformToParentNode = Transform.Rotation(angleRad, axisRot, lineA.PointAt(paramA_OnLineA));
                }


                // The local transform is applied first and the parent's global transform second,
                // which carries the child into the parent's flattened layout.
                this.transformGlobal = arg_parentNode.transformGlobal * transformToParentNode;
                Plane newPlane = this.ReferencePlane;
                newPlane.Transform(this.transformGlobal);
                Vector3d normal = newPlane.ZAxis;

                // must be in the ZAxis
                double rotAngleToGetToZAxis = Vector3d.VectorAngle(Vector3d.ZAxis, normal);
                // If the resulting normal is more than 1e-6 rad off world Z, it is rotated about
                // normal × Z through the transformed origin, which turns the normal onto Z.
                if (rotAngleToGetToZAxis > 1E-6)
                {
                    Vector3d axisRot = Vector3d.CrossProduct(normal, Vector3d.ZAxis);
                    Transform rotTraToAlignToZAxis = Transform.Rotation(rotAngleToGetToZAxis, axisRot, newPlane.Origin);
                    this.transformGlobal = rotTraToAlignToZAxis * this.transformGlobal;
                }

                Plane newPlane2 = this.ReferencePlane;
                newPlane2.Transform(this.transformGlobal);
                // Finally drops the transformed origin onto Z = 0, so every flat circle lies in
                // one plane.
                if (Math.Abs(newPlane2.Origin.Z) > 1E-12)
                {
                    Transform trans = Transform.Translation(new Vector3d(0,0,-newPlane2.Origin.Z));
                    this.transformGlobal = trans * this.transformGlobal;
                }
            }

        }

        /// <summary>
        /// Builds the same transforms as CalculateTransformLocalAndGobal with NodeFrom as the
        /// parent, then recurses depth-first through NodesTo. For the root (NodeFrom null), only
        /// transformToParentNode is reset; its transformGlobal keeps its earlier value and anchors
        /// the whole tree. The recursion depth equals the tree depth.
        /// </summary>
        public void LinkAndUnroll()
        {
            this.transformToParentNode = Transform.PlaneToPlane(this.ReferencePlane, Plane.WorldXY);


            if (this.NodeFrom != null)
            {
                if (Vector3d.VectorAngle(this.NodeFrom.ReferencePlane.ZAxis, this.ReferencePlane.ZAxis) < 1E-12)
                {
                    double u;
                    double v;
                    if (this.NodeFrom.ReferencePlane.ClosestParameter(this.ReferencePlane.Origin, out u, out v))
                    {
                        Point3d pt = this.NodeFrom.ReferencePlane.PointAt(u, v);
                        this.transformToParentNode = Transform.Translation(pt - this.ReferencePlane.Origin);
                    }
                }
                else
                {
                    Vector3d vAB = this.ReferencePlane.Origin - this.NodeFrom.ReferencePlane.Origin;

                    Vector3d vAB_normalOnA = Vector3d.CrossProduct(vAB, this.NodeFrom.ReferencePlane.ZAxis);

                    vAB_normalOnA = Vector3d.CrossProduct(this.NodeFrom.ReferencePlane.ZAxis, vAB_normalOnA);

                    Vector3d vBA = -vAB;

                    Vector3d vBA_normalOnB = Vector3d.CrossProduct(vBA, this.ReferencePlane.ZAxis);

                    vBA_normalOnB = Vector3d.CrossProduct(this.ReferencePlane.ZAxis, vBA_normalOnB);

                    Line lineA = new Line(this.NodeFrom.ReferencePlane.Origin,
                        this.NodeFrom.ReferencePlane.Origin + vAB_normalOnA);

                    Line lineB = new Line(this.ReferencePlane.Origin,
                        this.ReferencePlane.Origin + vBA_normalOnB);

                    Intersection.LineLine(lineA, lineB, out double paramA_OnLineA, out double paramB_OnLineB);

                    Vector3d axisRot = Vector3d.CrossProduct(NodeFrom.ReferencePlane.ZAxis, vAB_normalOnA);

                    double angleRad = -Vector3d.VectorAngle(NodeFrom.ReferencePlane.ZAxis, this.ReferencePlane.ZAxis, axisRot);

                    this.transformToParentNode = Transform.Rotation(angleRad, axisRot, lineA.PointAt(paramA_OnLineA));
                }

                this.transformGlobal = this.NodeFrom.transformGlobal * transformToParentNode;


                Plane newPlane = this.ReferencePlane;
                newPlane.Transform(this.transformGlobal);
                Vector3d normal = newPlane.ZAxis;

                // must be in the ZAxis
                double rotAngleToGetToZAxis = Vector3d.VectorAngle(Vector3d.ZAxis, normal);
                if (rotAngleToGetToZAxis > 1E-6)
                {
                    Vector3d axisRot = Vector3d.CrossProduct(normal, Vector3d.ZAxis);
                    Transform rotTraToAlignToZAxis = Transform.Rotation(rotAngleToGetToZAxis, axisRot, newPlane.Origin);
                    this.transformGlobal = rotTraToAlignToZAxis * this.transformGlobal;
                }

                Plane newPlane2 = this.ReferencePlane;
                newPlane2.Transform(this.transformGlobal);
                if (Math.Abs(newPlane2.Origin.Z) > 1E-12)
                {
                    Transform trans = Transform.Translation(new Vector3d(0, 0, -newPlane2.Origin.Z));
                    this.transformGlobal = trans * this.transformGlobal;
                }
            }

            // Recursing only after this node's transforms are set lets each child chain onto an
            // up-to-date parent.
            foreach (var n in this.NodesTo)
            {
                n.LinkAndUnroll();
            }




        }

    }
}
