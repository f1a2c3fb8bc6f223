/*
 * Represents one step of a traced path: the segment between two MeshPoints, its unit direction,
 * the faces it lies in, and the cutting plane at its end. GeodesicPath.Move asks GetFaces which
 * faces to enter next, intersects their edges with plane, and then builds the next Trajectory
 * starting from this one's pointTo.
 */
using Rhino;
using Rhino.Geometry;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace ELDEREX
{
    public class Trajectory
    {
        public MeshPoint pointFrom;
        public MeshPoint pointTo;

        public bool isOnEdge;
        public bool isOnNakedEdge;
        public Vector3d direction;
        public Vector3d normal;
        public Vector3d dirOfPlane;

        public Plane plane;

        /// <summary>
        /// The faces containing the segment, found from its midpoint. These are both faces of the
        /// edge when the midpoint lies on an interior edge, and otherwise the same face twice.
        /// </summary>
        IndexPair FaceFrom;

        /// <summary>
        /// Lists the faces to enter from pointTo. Across an interior edge, that is the face other
        /// than FaceFrom.I; around a vertex, it is every face except FaceFrom's pair. A naked edge
        /// or a point inside a face gives an empty list.
        /// </summary>
        public List<int> GetFaces(Mesh mesh)
        {
            List<int> faces = new List<int>();
            if (pointTo.ComponentIndex.ComponentIndexType == ComponentIndexType.MeshTopologyEdge)
            {
                int[] connectedFaces = mesh.TopologyEdges.GetConnectedFaces(pointTo.ComponentIndex.Index);
                if (connectedFaces.Length == 2)
                {
                    if (connectedFaces[0] == FaceFrom.I)
                    {
                        faces.Add(connectedFaces[1]);
                    }
                    else
                    {
                        faces.Add(connectedFaces[0]);
                    }
                }
            }
            else if (pointTo.ComponentIndex.ComponentIndexType == ComponentIndexType.MeshTopologyVertex)
            {
                foreach (int i in mesh.TopologyVertices.ConnectedFaces(pointTo.ComponentIndex.Index))
                {
                    if (i != FaceFrom.I && i != FaceFrom.J)
                    {
                        faces.Add(i);
                    }
                }
            }
            return faces;
        }

        public Line GetLine()
        {
            return new Line(pointFrom.Point, pointTo.Point);
        }
        
        public Trajectory(MeshPoint mp1, MeshPoint mp2, Rhino.Geometry.Mesh mesh,  bool smoothMesh, bool arg_isOnNakedEdge)
        {
            pointFrom = mp1;
            pointTo = mp2;

            Point3d point = (mp1.Point + mp2.Point) / 2;

            direction = mp2.Point - mp1.Point;
            direction.Unitize();
            //prendre le point et faire averageFace et averageNormal

            isOnNakedEdge = arg_isOnNakedEdge;
             
            // The midpoint is snapped rather than either end, so the lookup lands on the face
            // being crossed and not on the edge or vertex where the step starts or ends.
            MeshPoint pmesh = mesh.ClosestMeshPoint(point, double.MaxValue);

            isOnEdge = false;
            FaceFrom.I = -1;
            FaceFrom.J = -1;
             
            if (pmesh.ComponentIndex.ComponentIndexType == ComponentIndexType.MeshTopologyEdge)
            {
                isOnEdge = true;
                int[] fs = mesh.TopologyEdges.GetConnectedFaces(pmesh.ComponentIndex.Index);
                if (fs.Length == 2)
                {
                    FaceFrom.I = fs[0];
                    FaceFrom.J = fs[1];
                    normal = (Vector3d)mesh.FaceNormals[fs[0]] + (Vector3d)mesh.FaceNormals[fs[1]];
                    normal.Unitize();
                }
                else
                {
                    normal = mesh.FaceNormals[fs[0]];
                    FaceFrom.I = fs[0];
                    FaceFrom.J = fs[0];
                }
            }
            else
            {
                normal = mesh.FaceNormals[pmesh.FaceIndex];
                FaceFrom.I = pmesh.FaceIndex;
                FaceFrom.J = pmesh.FaceIndex;
            }

            // dirOfPlane is the surface normal at pointTo. It is interpolated when smoothMesh is
            // set; otherwise it is the average of the two face normals across pointTo's edge, or
            // the segment's own face normal.
            if (smoothMesh)
            {
                dirOfPlane = mesh.NormalAt(pointTo);
            }
            else
            {
                if(pointTo.ComponentIndex.ComponentIndexType == ComponentIndexType.MeshTopologyEdge)
                {
                    int[] fs = mesh.TopologyEdges.GetConnectedFaces(pointTo.ComponentIndex.Index);
                    if(fs.Length == 2)
                    {
                        dirOfPlane = (Vector3d)mesh.FaceNormals[fs[0]] + (Vector3d)mesh.FaceNormals[fs[1]];
                        dirOfPlane.Unitize();
                    }
                    else
                        dirOfPlane = mesh.FaceNormals[fs[0]];
                }
                else
                    dirOfPlane = normal;
            }

            // The plane's normal is direction x dirOfPlane, so the plane contains both the
            // direction and the surface normal. Cutting the next face with it carries the path
            // straight across the edge.
            plane = new Plane(pointTo.Point, Vector3d.CrossProduct(direction, dirOfPlane));
        }
    }
}
