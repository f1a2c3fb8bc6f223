/*
 * Finds where water would pool on a mesh terrain and builds lake geometry from it. The second
 * ExtractHydrologicalLakes overload takes one height per vertex and floods from the vertices given
 * by MeshTools.ListOfNakedVertexIndexOnMeshOneList. It then clips the faces around flooded
 * vertices and splits the result into one mesh per lake. The first overload feeds it vertex Z
 * values, builds a flat top for each lake, stores depth as texture coordinates, and joins each
 * lake to its top through MeshTools.ConnectBorderOfMeshes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Rhino;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using System.Runtime.Remoting.Messaging;
using Rhino.Geometry.Collections;
using System.Collections.Concurrent;
using System.Diagnostics;

namespace ELDEREX
{
    public static class MeshLakeGemini
    {
        /// <summary>
        /// Returns the lake pieces, their flat tops, the joined meshes (in the island slot) and the
        /// tallest lake's Z span; wall and island stay null when no lake is found.
        /// </summary>
        public static (Mesh[] lake, Mesh[] wall, Mesh[] island, double depth) ExtractHydrologicalLakes(Mesh mesh, double threshold, double epsilon = 0.000001)
        {
            List<double> weights = new List<double>();
            double size = 0;
            foreach (var v in mesh.Vertices)
            {
                Point3d vv = v;
                weights.Add(vv.Z);
            }

            // Vertex Z is the terrain height here, so this overload floods by elevation alone.
            var results = MeshLakeGemini.ExtractHydrologicalLakes(mesh, weights, threshold, epsilon);
            Mesh[] lakeMesh = results.lake;
            Mesh[] wall = null;
            if (results.lake != null && lakeMesh.Length != 0) 
            {
                wall = new Mesh[lakeMesh.Length];
                Point3d[] extent = new Point3d[lakeMesh.Length];
                double[] height = new double[lakeMesh.Length];
                for (int i = 0; i < lakeMesh.Length; i++)
                {
                    BoundingBox bb = lakeMesh[i].GetBoundingBox(true);
                    // Each lake's highest Z becomes its top level, while size ends as the largest
                    // Z span over all lakes and normalizes depth for every lake.
                    extent[i] = bb.Max;
                    height[i] = bb.Max.Z - bb.Min.Z;
                    size = Math.Max(height[i], size);
                }
                for (int i = 0; i < lakeMesh.Length; i++)
                {

                    wall[i] = lakeMesh[i].DuplicateMesh();
                    Plane map = new Plane(extent[i], Vector3d.XAxis, Vector3d.YAxis);
                    // Projecting onto a world-XY plane through the top corner moves every vertex
                    // to the top Z, giving a flat surface in the lake's vertex order, which the
                    // shared UV array below relies on.
                    wall[i].Transform(Transform.PlanarProjection(map));
                    float maxHeight = (float)extent[i].Z;
                    Point2f[] uvss = new Point2f[wall[i].Vertices.Count];
                    for (int j = 0; j < wall[i].Vertices.Count; j++)
                    {
                        // Depth below the top over the tallest span: top Z 10, vertex Z 7 and size
                        // 5 give 0.6, written to both U and V.
                        float ww = (maxHeight - (float)lakeMesh[i].Vertices[j].Z) / (float)size;
                        //Only when something went wrong
                        if (size == 0)
                        {
                            // size is zero only when every lake is flat, where the division would
                            // give NaN.
                            ww = (maxHeight - (float)lakeMesh[i].Vertices[j].Z);
                        }
                        uvss[j] = new Point2f(ww, ww);
                    }
                    lakeMesh[i].TextureCoordinates.AddRange(uvss);
                    wall[i].TextureCoordinates.AddRange(uvss);

                    lakeMesh[i].UnifyNormals();
                    wall[i].UnifyNormals();
                }
            }

            Mesh[] unions = null;

            if (lakeMesh != null && wall != null && lakeMesh.Length == wall.Length)
            {
                unions = new Mesh[lakeMesh.Length];
                for (int i = 0; i < lakeMesh.Length; i++)
                {
                    // Only valid pieces with faces are appended, so a lake whose pieces all fail
                    // gets an empty mesh, not null.
                    var united = MeshTools.ConnectBorderOfMeshes(lakeMesh[i], wall[i]);
                    Mesh unionMesh = new Mesh();
                    foreach (var u in united)
                    {
                        if (u.IsValid && u.Faces.Count > 0)
                        {
                            unionMesh.Append(u);
                        }
                    }
                    unions[i] = unionMesh;
                }
            }


            return (lakeMesh, wall, unions, size);
        }


        #region 하이드로로직 코드

        /// <summary>
        /// 이전 : 고립된 섬들은 빠질수 없었음. 
        /// 기존 Bubble & Trace 방식     try to make more equalize version 
        /// </summary>
        public static (Mesh[] lake, double[] weights, double depth) ExtractHydrologicalLakes(Mesh mesh, List<double> arg_lst_weights, double threshold, double epsilon = 0.000001)
        {



            // Triangulating the caller's mesh in place lets later code read each face through A, B
            // and C only.
            mesh.Faces.ConvertQuadsToTriangles();

            double[] weightys = arg_lst_weights.ToArray();

            int vertexCount = mesh.Vertices.Count;
            double[] waterLevel = new double[vertexCount];
            bool[] visited = new bool[vertexCount];

            // Priority Queue for Dijkstra-like flood-fill
            //우선순위 큐으로 최소힙으로 구현 
            SortedSet<(double, int)> pq = new SortedSet<(double, int)>();
            //위상 간선 형태
            MeshTopologyVertexList topologyVertices = mesh.TopologyVertices;
            //가쟉자리 edge 불러오기
            int[] ed = MeshTools.ListOfNakedVertexIndexOnMeshOneList(mesh).ToArray();

            // 1. **초기화**: 모든 정점의 수위를 최대값으로 초기화 
            for (int i = 0; i < vertexCount; i++)
            {
                waterLevel[i] = double.MaxValue; // 초기화
            }

            //2. 경계 설정 , 기존 Bubble & Trace 방식
            foreach (var b in ed)
            {
                // A seed's level is its own height or threshold, whichever is higher: a border
                // vertex at height 2 with threshold 3 lets water rise to 3 before it leaks out.
                if (weightys[b] > threshold)
                {
                    waterLevel[b] = weightys[b];
                    pq.Add((weightys[b], b));
                    visited[b] = true;
                }
                else
                {
                    waterLevel[b] = threshold;
                    pq.Add((threshold, b));
                    visited[b] = true;//This visited indicates that the topological vertex is on the water breach ges.
                }
            }

            // Perform Dijkstra-like processing
            while (pq.Count > 0)
            {
                // The lowest queued level comes out first, and a vertex is marked visited when
                // pushed, so its level is fixed by the lowest route that reaches it.
                var min = pq.Min;
                var currentVertex = min.Item2; //1
                var currentHeight = min.Item1;//2
                pq.Remove(min);
                int currentTopo = topologyVertices.TopologyVertexIndex(currentVertex);
                // Adding currentTopo itself reaches other mesh vertices at the same topological
                // vertex, so coincident duplicates share a level.
                var t_conn = topologyVertices.ConnectedTopologyVertices(currentTopo).Concat(new[] { currentTopo });
                foreach (var neighbor in t_conn.SelectMany(t => topologyVertices.MeshVertexIndices(t)))
                {
                    if (!visited[neighbor])
                    {
                        // Reached from level 5, a vertex at height 2 holds water 3 deep, while one
                        // at height 6 starts a higher front.
                        waterLevel[neighbor] = Math.Max(
                            weightys[neighbor],//이렇게 되면 임계값 까지 차오르게 됨.
                            waterLevel[currentVertex]
                            );

                        visited[neighbor] = true;
                        pq.Add((waterLevel[neighbor], neighbor));
                    }
                }
            }

            // Vertices cut off from every seed get their own height as level, so they stay dry.
            for (int i = 0; i < vertexCount; i++)
            {
                if (!visited[i])
                {
                    waterLevel[i] = weightys[i];
                }
            }

            //3.  물에 잠기는 면을 찾습니다.
            List<int> lst_waterLinedFace = new List<int>();//
            for (int j = 0; j < mesh.Faces.Count; j++)
            {
                var x = mesh.Faces[j];
                if (waterLevel[x.A] > weightys[x.A] + epsilon &&
                    waterLevel[x.B] > weightys[x.B] + epsilon &&
                    waterLevel[x.C] > weightys[x.C] + epsilon
                    )
                    lst_waterLinedFace.Add(j);
            }

            // 2. 지형과의 교차로 삼각형 클리핑 ( 더 적합한 방식)
            Mesh flooded = new Mesh();
            bool[] faceProcessed = new bool[mesh.Faces.Count];

            var vertex2faceMap = MeshTools.FastGetVertexFaces(mesh); // 정점-면 인접 맵

            double max_height = 0;
            for (int i = 0; i < mesh.Vertices.Count; i++)
            {
                // max_height tracks the deepest water and stays 0 when nothing floods.
                if (waterLevel[i] > +epsilon + weightys[i])
                {
                    max_height = Math.Max(max_height, waterLevel[i] - weightys[i]);
                    foreach (int faceIndex in vertex2faceMap[i])
                    {
                        if (!faceProcessed[faceIndex])
                        {
                            // Each face is clipped once, at the level of the first flooded vertex
                            // in index order that touches it.
                            Mesh clipped = MeshTools.ClipTriangleBelowThreshold(mesh, weightys, faceIndex, waterLevel[i], epsilon);
                            if (clipped.IsValid && clipped.Vertices.Count >= 3)
                            {
                                flooded.Append(clipped);
                            }
                            faceProcessed[faceIndex] = true;
                        }
                    }
                }
            }

            // Clean the mesh
            flooded.Vertices.CombineIdentical(true, true);
            // Welding first joins the separately appended clipped triangles, so
            // SplitDisjointPieces yields one mesh per connected lake.
            flooded.Faces.CullDegenerateFaces();

            var subMeshes = flooded.SplitDisjointPieces();

            foreach (var m in subMeshes)
            {
                m.RebuildNormals();
                m.UnifyNormals();
            }

            // The second slot carries the per-vertex water levels, not the input heights.
            return (subMeshes, waterLevel, max_height);
        }



        #endregion
    }
}
