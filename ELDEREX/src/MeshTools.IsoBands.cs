/*
 * Turns per-vertex scalar values on a Rhino mesh into geometry: bands of mesh between two values,
 * iso-line segments at single values, and polyline strips and outline rebuilds used for cutting
 * and flattening. MeshIsoSplitting checks its inputs and calls MeshMinMax once per pair of
 * consecutive iso values, serially or in parallel, and each call builds an independent band mesh;
 * ExtractIsoMeshBandOld runs the same steps on its own. MeshIsoSplittingToLines triangulates the
 * mesh, then MeshIsoLine picks a corner order for each triangle and AddLineForFace turns that
 * order into segments, using IsInsideStrictForMax's half-open range test. CutMesh extrudes each
 * polyline across the mesh with ExtrudePolylineBothSideOfMesh and hands the strips to a
 * MeshCutter. The remaining methods build strips from polylines or rebuild a nearly planar mesh
 * from its outline.
 */
using Rhino;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ClipperLib;
using Rhino.Collections;
using Grasshopper;
using ELDEREX;

namespace ELDEREX
{
    public static partial class MeshTools
    {
        /// <summary>
        /// Builds the part of the mesh whose values lie between minValue and maxValue in three
        /// passes. It keeps the in-range vertices, adds crossing points on topology edges, then
        /// walks each face's edges in order to collect the clipped polygon and fan-triangulate it.
        /// Values are indexed by mesh vertex, so the list needs at least one value per vertex.
        /// </summary>
        public static Mesh ExtractIsoMeshBandOld(Mesh mesh, IReadOnlyList<double> values, double minValue, double maxValue, double tolerance)
        {
            // The test below is not strict, so a vertex whose value equals either bound is kept.
            Interval interval = new Interval(minValue, maxValue);
            Mesh rgmesh_new = new Mesh();

            // Index of the last vertex added to the new mesh. It is pre-incremented on each add,
            // so the first vertex gets 0.
            int vertexindex = -1;

            /// On stocke la correspondance entre les sommets du mesh initial (filtrés)
            /// et les sommets de l'isosplit mesh
            int[] newPointAtMeshVertice = new int[mesh.Vertices.Count];
            // -1 marks an original vertex that has no copy in the new mesh, and the face pass
            // relies on this marker.
            for (int i = 0; i < newPointAtMeshVertice.Length; i++)
                newPointAtMeshVertice[i] = -1;

            /// calcul la liste des points compris entre les deux valeurs d'isos
            for (int i = 0; i < mesh.Vertices.Count; i++)
            {
                if (interval.IncludesParameter(values[i]))
                {
                    rgmesh_new.Vertices.Add(mesh.Vertices[i]);
                    newPointAtMeshVertice[i] = ++vertexindex;
                }
            }
            // For each topology edge, t1 holds the new-mesh index of the point where the edge
            // crosses minValue and t2 where it crosses maxValue; -1 means there is no such point.
            int edgecount = mesh.TopologyEdges.Count;
            /// ces listes seront remplis avec les valeurs a placer dans le mesh isosplit
            /// les index sont les index des arêtes du mesh initial
            int[] t1 = new int[edgecount];
            int[] t2 = new int[edgecount];

            for (int i = 0; i < t1.Length; i++)
                t1[i] = -1;

            for (int i = 0; i < t2.Length; i++)
                t2[i] = -1;

            for (int i = 0; i < edgecount; i++)
            {

                // A topology vertex may stand for several coincident mesh vertices. Only the first
                // one's position and value are read, and the face pass below makes the same
                // choice.
                IndexPair topvertexindexpair = mesh.TopologyEdges.GetTopologyVertices(i);
                int vertexAindex = mesh.TopologyVertices.MeshVertexIndices(topvertexindexpair.I)[0];

                int vertexBindex = mesh.TopologyVertices.MeshVertexIndices(topvertexindexpair.J)[0];

                double valueA = values[vertexAindex];
                double valueB = values[vertexBindex];
                // Rhino interval tests accept the ends in either order, so the direction of the
                // edge does not matter here.
                Interval intervalAB = new Interval(valueA, valueB);

                /// si il y a inclusion geometrique d'une iso sur les valeurs de l arête, alors c est une arête avec des valeurs entre IsoA et IsoB
                /// Attention il suffit d'avoir un point très près
                if (intervalAB.IncludesParameter(minValue, true) && Math.Abs(valueA - valueB) > double.Epsilon)
                {
                    // The strict test above rejects a bound that sits exactly on an end value,
                    // since that vertex was already kept. Linear interpolation: valueA=2, valueB=6
                    // and minValue=3 give t=(3-2)/(6-2)=0.25, a quarter of the way from A to B.
                    double t = (minValue - valueA) / (valueB - valueA);
                    Point3d intersection = mesh.Vertices[vertexAindex] + t * (mesh.Vertices[vertexBindex] - mesh.Vertices[vertexAindex]);
                    rgmesh_new.Vertices.Add(intersection);
                    t1[i] = ++vertexindex;
                }

                // The max crossing is snapped to an end vertex when it falls within tolerance of
                // it, instead of creating a near-duplicate point; the min crossing is never
                // snapped.
                if (intervalAB.IncludesParameter(maxValue, true) && Math.Abs(valueA - valueB) > double.Epsilon)
                {
                    double t = (maxValue - valueA) / (valueB - valueA);
                    Point3d intersection = mesh.Vertices[vertexAindex] + t * (mesh.Vertices[vertexBindex] - mesh.Vertices[vertexAindex]);

                    double distA = intersection.DistanceTo(mesh.Vertices[vertexAindex]);
                    double distB = intersection.DistanceTo(mesh.Vertices[vertexBindex]);

                    // Example: with tolerance 0.01 and the crossing 0.005 from A, no new point is
                    // made and vertex A is used instead.
                    if (distA > tolerance && distB > tolerance)
                    {
                        /// nouvelle intersection créée
                        rgmesh_new.Vertices.Add(intersection);
                        t2[i] = ++vertexindex;
                    }
                    else
                    {
                        /// intersection déjà existante (utiliser l'intersection existante)
                        int existingVertexindex = distA <= tolerance ? vertexAindex : vertexBindex;
                        // The vertex snapped to may lie just above maxValue and so was skipped in
                        // the first pass. It is added now so the face pass sees it as a kept
                        // corner.
                        if (newPointAtMeshVertice[existingVertexindex] == -1)
                        {
                            rgmesh_new.Vertices.Add(mesh.Vertices[existingVertexindex]);
                            newPointAtMeshVertice[existingVertexindex] = ++vertexindex;
                        }
                    }


                }

            }
            // Reused for every face to gather the vertex indices of the clipped ring in boundary
            // order.
            List<int> liste = new List<int>(8);
            for (int j = 0; j < mesh.Faces.Count; j++)
            {
                /// récupère les arêtes d'un poly
                var edges = mesh.TopologyEdges.GetEdgesForFace(j, out bool[] direction);

                liste.Clear();
                /// pour chaque edge, on récupère les 4 valeurs associées
                /// avec le J qui clock
                for (int i = 0; i < edges.Length; i++)
                {
                    int edgeindex = edges[i];

                    IndexPair topvertexindexpair = mesh.TopologyEdges.GetTopologyVertices(edgeindex);
                    int m0 = topvertexindexpair.I;
                    int m1 = topvertexindexpair.J;

                    // direction tells whether the edge runs the same way as the face boundary. The
                    // ends are swapped so that m0 is always the start of the edge as the face is
                    // walked.
                    if (direction[i] == false)
                    {
                        int _temp = m0;
                        m0 = m1;
                        m1 = _temp;
                    }

                    int vertexAindex = mesh.TopologyVertices.MeshVertexIndices(m0)[0];
                    int vertexBindex = mesh.TopologyVertices.MeshVertexIndices(m1)[0];

                    // Each edge adds its start corner if kept, then its crossings. The end corner
                    // is the next edge's start, so each ring point is added once, in order.
                    if (newPointAtMeshVertice[vertexAindex] > -1)
                    {
                        liste.Add(newPointAtMeshVertice[vertexAindex]);
                    }

                    // Crossings are added in the order met when walking from A to B. For example,
                    // with A=1, B=10 and bounds 3 and 7, the walk meets 3 then 7; with A=10 and
                    // B=1 it meets 7 then 3.
                    bool dirValueA_1 = values[vertexAindex] < values[vertexBindex];

                    int i0 = t1[edgeindex];
                    int i1 = t2[edgeindex];


                    if (dirValueA_1)
                    {
                        if (i0 > -1)
                        {
                            liste.Add(i0);
                        }
                        if (i1 > -1)
                        {
                            liste.Add(i1);
                        }
                    }
                    else
                    {
                        if (i1 > -1)
                        {
                            liste.Add(i1);
                        }

                        if (i0 > -1)
                        {
                            liste.Add(i0);
                        }
                    }
                }
                // Fewer than three points gives no area, so nothing is added for this face.
                if (liste.Count >= 3)
                {
                    /// trianguler une face avec une liste d'index
                    /// pour comptage en triangles [P0 P1 P2 P3] => [P0 P1 P2] [P0 P2 P3]
                    for (int j1 = 0; j1 < liste.Count - 2; j1++)
                    {
                        rgmesh_new.Faces.AddFace(liste[0], liste[j1 + 1], liste[j1 + 2]);
                    }
                }

            }
            // Cleanup merges coincident vertices, drops triangles collapsed by snapped or repeated
            // points, and removes vertices that no face uses. It then rebuilds normals and
            // compacts storage.
            rgmesh_new.Vertices.CombineIdentical(true, true);
            rgmesh_new.Faces.CullDegenerateFaces();
            rgmesh_new.Vertices.CullUnused();
            rgmesh_new.RebuildNormals();
            rgmesh_new.Compact();
            return rgmesh_new;
        }


        /// <summary>
        /// Splits a mesh into bands between consecutive iso values and returns one mesh per band,
        /// in the order of _isos. Throws on an invalid mesh, on fewer values than vertices, or on
        /// an empty iso list. Values past the vertex count are not read by MeshMinMax.
        /// </summary>
        public static Mesh[] MeshIsoSplitting(Mesh _mesh, List<double> _values, List<double> _isos, double tolerance, bool parallel)
        {
            Mesh[] tab_meshes = null;

            /// Test separate on the input data
            if (!_mesh.IsValid)
                throw new Exception("MeshIsoSplitting : mesh is invalid");
            if (_values.Count < _mesh.Vertices.Count)
                throw new Exception("MeshIsoSplitting :there is not the same values as the number of vertices in the mesh");
            if (_isos.Count < 1)
                throw new Exception("MeshIsoSplitting : no iso splitting values");

            /// only one iso splitting values
            /// not handle as parallel because removed the leaves
            if (_isos.Count == 1)
            {
                // With a single iso, the band limits come from the full value range. For example,
                // values 0..10 with iso 4 become isos [0, 4, 10], giving two bands. The caller's
                // list is changed in place.
                double minVal = _values.Min();
                double maxVal = _values.Max();

                // Strict test: an iso at or beyond either end leaves the list at one value. The
                // input mesh itself, not a copy, is then returned as the only element, and the
                // block below is skipped.
                if (_isos[0] > minVal && _isos[0] < maxVal)
                {
                    _isos.Insert(0, minVal);
                    _isos.Add(maxVal);
                }
                else
                {
                    tab_meshes = new Mesh[1];
                    tab_meshes[0] = _mesh;
                }
            }
            if (_isos.Count > 1)
            {
                // n iso values give n-1 bands, with band i between _isos[i] and _isos[i+1]. The
                // order of the values isn't checked.
                tab_meshes = new Mesh[_isos.Count - 1];

                if (parallel)
                {
                    // Each task writes only its own slot of tab_meshes and reads the source mesh
                    // and lists without changing them. Topology is built lazily, so it is built
                    // here once before the bands read it.
                    int topologyVertexCount = _mesh.TopologyVertices.Count;
                    int topologyEdgeCount = _mesh.TopologyEdges.Count;
                    Parallel.For(0, _isos.Count - 1, (int i) =>
                    {
                        Mesh mesh_temp;
                        MeshMinMax(_mesh, _values, _isos[i], _isos[i + 1], tolerance, out mesh_temp);
                        tab_meshes[i] = mesh_temp;
                    });
                }
                else
                {
                    for (int i = 0; i < _isos.Count - 1; i++)
                    {
                        Mesh mesh_temp;
                        MeshMinMax(_mesh, _values, _isos[i], _isos[i + 1], tolerance, out mesh_temp);
                        tab_meshes[i] = mesh_temp;
                    }
                }
            }

            return tab_meshes;
        }

        /// <summary>
        /// Builds one band mesh between minValue and maxValue and hands it back through
        /// isoSplitMesh. It uses the same three passes as ExtractIsoMeshBandOld: kept vertices,
        /// edge crossings, then collecting each face's ring and fan-triangulating it.
        /// </summary>
        public static void MeshMinMax(Mesh mesh, List<double> valueAtMeshVertex, double minValue, double maxValue, double tolerance, out Mesh isoSplitMesh)
        {
            Interval interval = new Interval(minValue, maxValue);
            isoSplitMesh = new Mesh();

            int vertexindex = -1;
            // -1 marks an original vertex with no copy in the band; otherwise the entry is the
            // index of its copy.
            int[] PointIndexAtMeshInitial = new int[mesh.Vertices.Count];

            int[] indexEdge1;
            int[] indexEdge2;
            for (int i = 0; i < mesh.Vertices.Count; i++)
            {
                PointIndexAtMeshInitial[i] = -1;
                if (interval.IncludesParameter(valueAtMeshVertex[i]))
                {
                    isoSplitMesh.Vertices.Add(mesh.Vertices[i]);
                    vertexindex++;
                    PointIndexAtMeshInitial[i] = vertexindex;
                }
            }


            // For each topology edge, the band index of the minValue crossing (indexEdge1) and of
            // the maxValue crossing (indexEdge2), or -1.
            indexEdge1 = new int[mesh.TopologyEdges.Count];
            indexEdge2 = new int[mesh.TopologyEdges.Count];
            for (int i = 0; i < mesh.TopologyEdges.Count; i++)
            {
                IndexPair topvertexindexpair = mesh.TopologyEdges.GetTopologyVertices(i);
                indexEdge1[i] = -1;
                indexEdge2[i] = -1;
                int[] m0 = mesh.TopologyVertices.MeshVertexIndices(topvertexindexpair.I);
                int[] m1 = mesh.TopologyVertices.MeshVertexIndices(topvertexindexpair.J);
                // Only the first mesh vertex of each topology vertex is read, as in the face pass
                // below.
                Interval intervalAB = new Interval(valueAtMeshVertex[m0[0]], valueAtMeshVertex[m1[0]]);

                // Strict inclusion is false when both end values are equal, so the denominator
                // below is never zero on this path.
                if (intervalAB.IncludesParameter(minValue, true))
                {
                    double t = (minValue - valueAtMeshVertex[m0[0]]) / (valueAtMeshVertex[m1[0]] - valueAtMeshVertex[m0[0]]);
                    Point3d intersection = mesh.Vertices[m0[0]] + t * (mesh.Vertices[m1[0]] - mesh.Vertices[m0[0]]);
                    isoSplitMesh.Vertices.Add(intersection);
                    vertexindex++;
                    indexEdge1[i] = vertexindex;
                }

                if (intervalAB.IncludesParameter(maxValue, true))
                {
                    double t = (maxValue - valueAtMeshVertex[m0[0]]) / (valueAtMeshVertex[m1[0]] - valueAtMeshVertex[m0[0]]);
                    Point3d intersection = mesh.Vertices[m0[0]] + t * (mesh.Vertices[m1[0]] - mesh.Vertices[m0[0]]);

                    // A max crossing within tolerance of an end vertex reuses that vertex instead
                    // of adding a point. The m0 end is checked first.
                    if (intersection.DistanceTo(mesh.Vertices[m0[0]]) > tolerance && intersection.DistanceTo(mesh.Vertices[m1[0]]) > tolerance)
                    {
                        isoSplitMesh.Vertices.Add(intersection);
                        vertexindex++;
                        indexEdge2[i] = vertexindex;

                    }
                    else if (intersection.DistanceTo(mesh.Vertices[m0[0]]) <= tolerance)
                    {
                        // Added here when its value lies just outside the band, so faces can use
                        // it as a corner.
                        if (PointIndexAtMeshInitial[m0[0]] == -1)
                        {
                            isoSplitMesh.Vertices.Add(mesh.Vertices[m0[0]]);
                            vertexindex++;
                            PointIndexAtMeshInitial[m0[0]] = vertexindex;
                        }
                    }
                    else
                    {
                        if (PointIndexAtMeshInitial[m1[0]] == -1)
                        {
                            isoSplitMesh.Vertices.Add(mesh.Vertices[m1[0]]);
                            vertexindex++;
                            PointIndexAtMeshInitial[m1[0]] = vertexindex;
                        }
                    }

                }

            }
            // Walks each face's edges in boundary order, collects kept start corners and crossings
            // into a ring, then fans the ring into triangles.
            for (int i = 0; i < mesh.Faces.Count; i++)
            {
                var edges = mesh.TopologyEdges.GetEdgesForFace(i, out bool[] direction);

                List<int> liste = new List<int>();

                for (int j = 0; j < edges.Length; j++)
                {
                    IndexPair topvertexindexpair = mesh.TopologyEdges.GetTopologyVertices(edges[j]);
                    if (direction[j] == false)
                    {
                        int _temp = topvertexindexpair.J;
                        topvertexindexpair.J = topvertexindexpair.I;
                        topvertexindexpair.I = _temp;
                    }
                    int[] n0 = mesh.TopologyVertices.MeshVertexIndices(topvertexindexpair.I);
                    int[] n1 = mesh.TopologyVertices.MeshVertexIndices(topvertexindexpair.J);

                    if (PointIndexAtMeshInitial[n0[0]] > -1)
                    {
                        liste.Add(PointIndexAtMeshInitial[n0[0]]);

                    }

                    // Rising values meet minValue before maxValue, and falling values meet them in
                    // reverse, which keeps the ring in boundary order.
                    if (valueAtMeshVertex[n0[0]] < valueAtMeshVertex[n1[0]])
                    {
                        if (indexEdge1[edges[j]] > -1)
                        {
                            liste.Add(indexEdge1[edges[j]]);
                        }
                        if (indexEdge2[edges[j]] > -1)
                        {
                            liste.Add(indexEdge2[edges[j]]);
                        }
                    }
                    else
                    {
                        if (indexEdge2[edges[j]] > -1)
                        {
                            liste.Add(indexEdge2[edges[j]]);
                        }
                        if (indexEdge1[edges[j]] > -1)
                        {
                            liste.Add(indexEdge1[edges[j]]);
                        }
                    }
                }
                // The ring is fanned from its first point, so k points give k-2 triangles.
                if (liste.Count >= 3)
                {
                    for (int j = 0; j < liste.Count - 2; j++)
                    {
                        isoSplitMesh.Faces.AddFace(liste[0], liste[j + 1], liste[j + 2]);
                    }
                }
            }
            // CombineIdentical also merges snapped corners that end up at equal positions.
            isoSplitMesh.Vertices.CombineIdentical(true, true);
            isoSplitMesh.Faces.CullDegenerateFaces();
            isoSplitMesh.Vertices.CullUnused();
            isoSplitMesh.RebuildNormals();
            isoSplitMesh.Compact();

        }

        /// <summary>
        /// Returns iso-line segments for each value in _isos, one branch per value. Quads in the
        /// caller's mesh are converted to triangles in place, since MeshIsoLine reads only the
        /// first three corners of each face.
        /// </summary>
        public static Grasshopper.DataTree<Line> MeshIsoSplittingToLines(Mesh _mesh, List<double> _values, List<double> _isos, double tolerance, bool parallel)
        {
            if (!_mesh.IsValid)
                throw new Exception("MeshIsoSplitting : mesh is invalid");
            if (_values.Count < _mesh.Vertices.Count)
                throw new Exception("MeshIsoSplitting :there is not the same values as the number of vertices in the mesh");

            _mesh.Faces.ConvertQuadsToTriangles();

            List<Line>[] tab_lst_lines = null;
            // With no iso values, the array stays null and is passed on as it is.
            if (_isos.Count >= 1)
            {
                tab_lst_lines = new List<Line>[_isos.Count];

                if (parallel)
                {
                    // Each task fills only its own slot of the array and only reads the mesh and
                    // values.
                    Parallel.For(0, _isos.Count, (int i) =>
                    {
                        List<Line> lst_line_temp;
                        MeshIsoLine(_mesh, _values.ToArray(), _isos[i], tolerance, out lst_line_temp);
                        tab_lst_lines[i] = lst_line_temp;
                    });
                }
                else
                {
                    for (int i = 0; i < _isos.Count; i++)
                    {
                        List<Line> lst_line_temp;
                        MeshIsoLine(_mesh, _values.ToArray(), _isos[i], tolerance, out lst_line_temp);
                        tab_lst_lines[i] = lst_line_temp;
                    }
                }
            }
            return Tools.TabOfListToDataTree<Line>(tab_lst_lines);
        }

        /// <summary>
        /// Collects one segment per triangle that the iso crosses. A triangle is selected when the
        /// iso lies in [lowest, highest) of its three values. The nested tests then pass the
        /// corners to AddLineForFace with B being the corner shared by the two crossed edges.
        /// Example: with values 0, 4, 10 at i0, i1, i2 and iso 5, 5 is not in [0,4), so the call
        /// gets A=i1, B=i2, C=i0.
        /// </summary>
        public static void MeshIsoLine(Mesh _mesh, double[] _values, double _iso, double tolerance, out List<Line> lines)
        {
            lines = new List<Line>();

            double minVal, maxVal;
            int i0, i1, i2;
            for (int i = 0; i < _mesh.Faces.Count; i++)
            {
                i0 = _mesh.Faces[i].A;
                i1 = _mesh.Faces[i].B;
                i2 = _mesh.Faces[i].C;

                minVal = Math.Min(Math.Min(_values[i0], _values[i1]), _values[i2]);
                maxVal = Math.Max(Math.Max(_values[i0], _values[i1]), _values[i2]);
                // The half-open range leaves out a triangle whose highest value equals the iso.
                if (IsInsideStrictForMax(_iso, minVal, maxVal))
                {
                    // Both i0-i1 and i0-i2 are crossed and they share i0, so i0 goes in the
                    // middle.
                    if (IsInsideStrictForMax(_iso, _values[i0], _values[i1]))
                    {
                        if (IsInsideStrictForMax(_iso, _values[i0], _values[i2]))
                        {
                            AddLineForFace(_mesh, i, _values, _iso, i2, i0, i1, tolerance, ref lines);
                        }
                        else
                        {
                            // i0-i1 is crossed but i0-i2 is not, so the other crossed edge is
                            // i1-i2 and i1 goes in the middle.
                            AddLineForFace(_mesh, i, _values, _iso, i0, i1, i2, tolerance, ref lines);
                        }
                    }
                    else
                    {
                        // i0-i1 is not crossed, so the crossed edges meet at i2.
                        AddLineForFace(_mesh, i, _values, _iso, i1, i2, i0, tolerance, ref lines);
                    }
                }
            }
        }

        /// <summary>
        /// Adds the segment where the iso crosses edges A-B and B-C, or whole edges when their end
        /// values match within double.Epsilon. Continuing the example A=4, B=10, C=0 with iso 5: P1
        /// = A + (B-A)·(5-4)/(10-4), one sixth of the way to B, and P2 = B + (C-B)·(5-10)/(0-10),
        /// halfway to C.
        /// </summary>
        public static void AddLineForFace(Mesh M, int i, double[] V, double iso, int A, int B, int C, double tolerance, ref List<Line> lines)
        {
            // Equal values along A-B add the whole edge; if C also matches, all three edges are
            // added.
            if (Math.Abs(V[B] - V[A]) < double.Epsilon)
            {
                lines.Add(new Line(M.Vertices[A], M.Vertices[B]));

                if (Math.Abs(V[C] - V[B]) < double.Epsilon)
                {

                    lines.Add(new Line(M.Vertices[C], M.Vertices[B]));
                    lines.Add(new Line(M.Vertices[C], M.Vertices[A]));
                }
            }
            else
            {
                // Equal values along B-C add only that edge.
                if (Math.Abs(V[C] - V[B]) < double.Epsilon)
                {
                    lines.Add(new Line(M.Vertices[C], M.Vertices[B]));
                }
                else
                {
                    Point3d P1, P2;
                    P1 = M.Vertices[A] + (M.Vertices[B] - M.Vertices[A]) * ((iso - V[A]) / (V[B] - V[A]));
                    P2 = M.Vertices[B] + (M.Vertices[C] - M.Vertices[B]) * ((iso - V[B]) / (V[C] - V[B]));

                    Line l = new Line(P1, P2);

                    // Segments no longer than tolerance/100 are dropped; for a tolerance of 0.01
                    // that is 0.0001.
                    if (l.IsValid && l.Length > tolerance / 100)
                    {
                        lines.Add(l);
                    }
                }

            }


        }
        /// <summary>
        /// Half-open range test with A and B in either order: true when min(A,B) &lt;= val &lt;
        /// max(A,B). For A=5 and B=2, a val of 2 gives true and 5 gives false; equal A and B always
        /// give false.
        /// </summary>
        public static bool IsInsideStrictForMax(double val, double A, double B)
        {
            bool b = false;

            if (val >= Math.Min(A, B) & val < Math.Max(A, B))
            {
                b = true;
            }

            return b;
        }
        /// <summary>
        /// Tessellates a set of planar polylines into one mesh, then drops each triangle whose
        /// center lies inside or on any polyline after the first. The first polyline therefore acts
        /// as the outer boundary and the rest as holes. Tessellation runs in WorldXY, while the
        /// hole tests use the given plane and tolerance to convert points to Clipper integer
        /// coordinates.
        /// </summary>
        public static Mesh CreateFromSortedListOfPolygons2D(List<Polyline> polylinesSorted, Plane plane, double tolerance)
        {

            Mesh mesh_base = Mesh.CreateFromTessellation(new List<Point3d>(), polylinesSorted, Plane.WorldXY, true);
            Mesh finalmesh = new Mesh();
            // Vertices are copied in the same order, so the indices of the kept faces still point
            // at the right vertices.
            finalmesh.Vertices.AddVertices(mesh_base.Vertices);

            List<List<IntPoint>> polylinesSorted_ClipperLib = new List<List<IntPoint>>();

            foreach (Polyline polyline in polylinesSorted)
            {
                polylinesSorted_ClipperLib.Add(Polyline3D.ToPath2D(polyline, plane, tolerance));
            }

            for (int i = 0; i < mesh_base.Faces.Count; i++)
            {
                bool isInside = false;
                if (polylinesSorted_ClipperLib.Count > 1)
                {

                    for (int j = 1; j < polylinesSorted_ClipperLib.Count; j++)
                    {
                        // PointInPolygon returns 0 outside, 1 inside and -1 on the boundary, so a
                        // center on a hole's edge also drops the face.
                        if (Clipper.PointInPolygon(Polyline3D.ToIntPoint2D(mesh_base.Faces.GetFaceCenter(i), plane, tolerance), polylinesSorted_ClipperLib[j]) != 0)
                        {
                            isInside = true;
                            break;
                        }
                    }

                    if (isInside == false)
                    {

                        finalmesh.Faces.AddFace(mesh_base.Faces[i]);
                    }
                }
                else        /// un seul polyline extrudé
                {
                    finalmesh.Faces.AddFace(mesh_base.Faces[i]);
                }

            }
            finalmesh.RebuildNormals();
            finalmesh.UnifyNormals();
            finalmesh.Faces.CullDegenerateFaces();
            return finalmesh;

        }

        /// <summary>
        /// Extrudes each polyline across the mesh on both sides and registers the strips as cutters
        /// on a MeshCutter built with a fixed 1e-09 value. It returns that cutter's split pieces.
        /// </summary>
        public static List<Mesh> CutMesh(Mesh mesh, List<Polyline> lst_polylines, double extrusionHeight, double toleranceUnit, double tolerance)
        {
            MeshCutter cutter = new MeshCutter(mesh, 1e-09);
            foreach (Polyline polyline in lst_polylines)
            {
                cutter.AddCutter(ExtrudePolylineBothSideOfMesh(mesh, polyline, extrusionHeight));
            }

            return cutter.GetSplittedMeshes(toleranceUnit, tolerance);
        }

        /// <summary>
        /// Builds a strip standing on the mesh along the polyline. Each point is moved to its
        /// closest mesh point and extruded along the mesh normal there, with nDivisions rows of
        /// quads. UnifyNormals is called on the input mesh, so the caller's mesh may have its face
        /// orientation changed.
        /// </summary>
        public static Mesh ExtrudePolylineOneSideOfMesh(Mesh mesh, Polyline polyline, double extrusionHeight, int nDivisions)
        {
            mesh.UnifyNormals();
            // Keeps at least one row of faces and at most 1000: 0 becomes 1 and 5000 becomes 1000.
            nDivisions = Math.Max(1, Math.Min(1000, nDivisions)); // Sécurisation

            Mesh myMesh = new Mesh();

            // Vecteur de secours si on sort du mesh
            Vector3d fallbackNormal = Vector3d.ZAxis;

            foreach (var P in polyline)
            {
                // The search distance is limited to extrusionHeight. A point farther from the mesh
                // gets null and keeps its own position.
                MeshPoint meshPoint = mesh.ClosestMeshPoint(P, extrusionHeight);
                Point3d pointOnMesh;

                if (meshPoint != null)
                {
                    // On prend la normale du mesh au point le plus proche
                    fallbackNormal = mesh.NormalAt(meshPoint);
                    pointOnMesh = mesh.PointAt(meshPoint);
                }
                else
                {
                    // Hors mesh : on garde la dernière normale connue ou ZAxis
                    pointOnMesh = P;
                }

                // When no mesh point is found, the normal of the last point found is reused, or
                // the world Z axis before any is found.
                fallbackNormal.Unitize();

                // Génération des divisions
                for (int i = 0; i <= nDivisions; i++)
                {
                    // t steps through 0, 1/n, ..., 1, so each stack runs from the mesh point out
                    // to extrusionHeight along the normal.
                    double t = (double)i / nDivisions;
                    // On utilise la normale du point précis
                    myMesh.Vertices.Add(pointOnMesh + (fallbackNormal * extrusionHeight * t));
                }
            }

            // Connectivité des faces
            for (int i = 0; i < polyline.Count - 1; i++)
            {
                for (int j = 0; j < nDivisions; j++)
                {
                    // Each polyline point owns nDivisions+1 consecutive vertices. With
                    // nDivisions=2, point i uses 3i..3i+2, and the face for i=0, j=0 is 0, 1, 4,
                    // 3.
                    int index0 = i * (nDivisions + 1) + j;
                    int index1 = i * (nDivisions + 1) + 1 + j;
                    int index2 = (i + 1) * (nDivisions + 1) + 1 + j;
                    int index3 = (i + 1) * (nDivisions + 1) + j;

                    myMesh.Faces.AddFace(index0, index1, index2, index3);
                }
            }

            myMesh.Vertices.CullUnused();
            // Vertices at identical positions are merged, which joins stacks that land on the same
            // points.
            myMesh.Vertices.CombineIdentical(true, true);
            myMesh.RebuildNormals();

            return myMesh;
        }

        /// <summary>
        /// Builds a strip through the mesh along the polyline. Each point is moved to its closest
        /// mesh point within extrusionHeight and given one vertex below and one above along the
        /// normal there. The input mesh's normals are unified as a side effect.
        /// </summary>
        public static Mesh ExtrudePolylineBothSideOfMesh(Mesh mesh, Polyline polyline, double extrusionHeight)
        {
            mesh.UnifyNormals();
            Mesh myMesh = new Mesh();

            Vector3d avgNormal = Vector3d.ZAxis;
            Point3d pointOnMesh;
            foreach (var P in polyline)
            {
                MeshPoint meshPoint = mesh.ClosestMeshPoint(P, extrusionHeight);
                if (meshPoint != null)
                {
                    avgNormal = mesh.NormalAt(meshPoint);
                    pointOnMesh = mesh.PointAt(meshPoint);
                }
                else
                {
                    pointOnMesh = P;
                }

                // Points off the mesh reuse the previous point's normal, or the world Z axis if
                // none was found yet.
                avgNormal.Unitize();

                // Point i owns vertices 2i (below) and 2i+1 (above), and faces join point i to
                // point i+1; i=0 gives 0, 1, 3, 2.
                myMesh.Vertices.Add(pointOnMesh - avgNormal * extrusionHeight);
                myMesh.Vertices.Add(pointOnMesh + avgNormal * extrusionHeight);

            }

            for (int i = 0; i < polyline.Count - 1; i++)
            {
                myMesh.Faces.AddFace(i * 2, i * 2 + 1, (i + 1) * 2 + 1, (i + 1) * 2);
            }

            myMesh.Vertices.CullUnused();
            myMesh.Vertices.CombineIdentical(true, true);
            myMesh.RebuildNormals();

            return myMesh;

        }

        /// <summary>
        /// Uses the same strip layout as ExtrudePolylineBothSideOfMesh, but with one fixed
        /// direction for all points and no mesh.
        /// </summary>
        public static Mesh ExtrudePolylineBothSide(Polyline polyline, Vector3d normal, double extrusionHeight)
        {
            Mesh myMesh = new Mesh();

            // Unitized so that extrusionHeight is a true distance on each side. Vector3d is a
            // struct, so the caller's vector is unchanged.
            normal.Unitize();


            foreach (var P in polyline)
            {
                myMesh.Vertices.Add(P - normal * extrusionHeight);
                myMesh.Vertices.Add(P + normal * extrusionHeight);

            }

            for (int i = 0; i < polyline.Count - 1; i++)
            {
                myMesh.Faces.AddFace(i * 2, i * 2 + 1, (i + 1) * 2 + 1, (i + 1) * 2);
            }

            myMesh.Vertices.CullUnused();
            myMesh.Vertices.CombineIdentical(true, true);
            myMesh.RebuildNormals();

            return myMesh;

        }

        /// <summary>
        /// Builds a strip from the polyline up to extrusionHeight along the unitized normal: vertex
        /// 2i is the point itself and 2i+1 its offset, faced as in ExtrudePolylineBothSide.
        /// </summary>
        public static Mesh ExtrudePolylineOneSide(Polyline polyline, Vector3d normal, double extrusionHeight)
        {
            Mesh myMesh = new Mesh();

            normal.Unitize();


            foreach (var P in polyline)
            {
                myMesh.Vertices.Add(P);
                myMesh.Vertices.Add(P + normal * extrusionHeight);

            }

            for (int i = 0; i < polyline.Count - 1; i++)
            {
                myMesh.Faces.AddFace(i * 2, i * 2 + 1, (i + 1) * 2 + 1, (i + 1) * 2);
            }

            myMesh.Vertices.CullUnused();
            myMesh.Vertices.CombineIdentical(true, true);
            myMesh.RebuildNormals();

            return myMesh;

        }

        /// <summary>
        /// Rebuilds a nearly planar mesh with one boundary loop as a mesh made only from its
        /// outline, so interior vertices are dropped. The outline is projected on an average plane
        /// and triangulated there, and each outline vertex is moved back to the matching original
        /// boundary vertex. Returns null for a null or faceless mesh, and throws when the outline
        /// or planar mesh can't be built or the boundary isn't a single loop.
        /// </summary>
        public static Mesh MeshSuppressInnerPointsPlanarMethod(Mesh mesh, double tolerance)
        {
            if (mesh == null || mesh.Faces.Count == 0) return null;

            Vector3d avgNormal = Vector3d.Zero;
            Point3d avgCenter = Point3d.Origin;

            // Calcul du Plan Moyen
            mesh.RebuildNormals();
            for (int i = 0; i < mesh.Faces.Count; i++)
            {
                // Face normals are summed and only the sum is unitized. The center is the average
                // of each face's first vertex, not of all vertices.
                avgNormal += mesh.FaceNormals[i];
                avgCenter += mesh.Vertices[mesh.Faces[i].A];
            }

            // 1. Définition des axes
            Vector3d zAxis = avgNormal;
            zAxis.Unitize();

            Point3d origin = avgCenter / mesh.Faces.Count;

            // Le plan utilisé pour projeter et retrouver les points 3D
            Plane avgPlane = new Plane(origin, zAxis);

            // 2. Extraction de l'OUTLINE via le mesh
            // On projette le mesh complet pour trouver ses vrais bords
            Polyline[] borders = mesh.GetOutlines(avgPlane);
            // Only the first outline is used below.
            if (borders == null || borders.Length == 0)
                throw new Exception("MeshSuppressInnerPointsPlanarMethod: Failed to project outline onto plane.");

            // On génère le mesh plan à partir de cet outline
            Mesh planarMesh = Mesh.CreateFromClosedPolyline(borders[0]);
            if (planarMesh == null) throw new Exception("MeshSuppressInnerPointsPlanarMethod: Failed to create planar mesh from outline.");

            // 3. Mapping des sommets

            List<List<int>> listOfList = ListOfNakedVertexOnMesh(mesh);

            // Protection : si le mesh original a des trous (ex: = 2 loops), le mapping simple va planter.
            if (listOfList.Count != 1)
                throw new Exception("MeshSuppressInnerPointsPlanarMethod: Mesh must have exactly one boundary loop (no holes/multiple islands).");

            List<int> listOfIndex = listOfList[0];

            Point3d[] tabNewPointFor2Dmesh = new Point3d[planarMesh.Vertices.Count];
            bool[] verticeUsed = new bool[planarMesh.Vertices.Count];

            for (int i = 0; i < listOfIndex.Count; i++)
            {
                int indexMesh = listOfIndex[i];
                Point3d PonMesh = mesh.Vertices[indexMesh];

                // On projette le point du bord original sur le plan de référence
                Point3d PiPlanar = avgPlane.ClosestPoint(PonMesh);

                // recherche dans le listing
                int minIndex = -1;
                // Starting distanceMin at tolerance means only planar vertices nearer than
                // tolerance can match, and the nearest one wins. For example, tolerance 0.01 with
                // distances 0.004 and then 0.002 picks the second.
                double distanceMin = tolerance;

                for (int j = 0; j < planarMesh.Vertices.Count; j++)
                {
                    double d = planarMesh.Vertices[j].DistanceTo(PiPlanar);
                    if (d < distanceMin)
                    {
                        distanceMin = d;
                        minIndex = j;
                    }
                }

                // correspondance trouvé dans le listing pour l'affectation
                if (minIndex != -1)
                {
                    // If two boundary vertices match the same planar vertex, the later one
                    // overwrites the earlier.
                    tabNewPointFor2Dmesh[minIndex] = PonMesh;
                    verticeUsed[minIndex] = true;
                }
            }

            // Remplissage des points de l'outline qui ne correspondent à aucun sommet original
            for (int i = 0; i < planarMesh.Vertices.Count; i++)
            {
                // Outline vertices with no match keep their projected planar position.
                if (!verticeUsed[i])
                {
                    tabNewPointFor2Dmesh[i] = planarMesh.Vertices[i];
                }
            }

            // 4. Création du Mesh final
            Mesh finalMesh = new Mesh();

            // On crée le mesh avec la topologie du PLAN
            // mais on injecte les nouvelles positions 3D (tabNewPointFor2Dmesh)
            finalMesh.Vertices.AddVertices(tabNewPointFor2Dmesh);
            // Faces are reused as they are. Their indices line up because the new vertex array has
            // the planar mesh's order and count.
            finalMesh.Faces.AddFaces(planarMesh.Faces);

            finalMesh.Compact();
            finalMesh.Normals.ComputeNormals();
            finalMesh.UnifyNormals();

            return finalMesh;
        }

        /// <summary>
        /// Earlier form of the same rebuild. It requires the outline mesh and the boundary loop to
        /// have the same vertex count, and it matches each boundary vertex to the first planar
        /// vertex within tolerance rather than the nearest. It throws unless the boundary is a
        /// single loop. The result is passed to SingletonLicence.Instance.ApplyLicenceToMesh with
        /// 3, and that call's return value is returned.
        /// </summary>
        public static Mesh MeshSuppressInnerPointsPlanarMethod_old(Mesh mesh, double tolerance)
        {

            Vector3d avgNormal = Vector3d.Zero;
            Point3d avgCenter = Point3d.Origin;

            //ACTION : Define the average plane
            mesh.RebuildNormals();
            for (int i = 0; i < mesh.Faces.Count; i++)
            {
                avgNormal += (Vector3d)mesh.FaceNormals[i];
                avgCenter += (Point3d)mesh.Vertices[mesh.Faces[i].A];

            }
            // Averages of the face normals and of each face's first vertex.
            avgNormal /= mesh.Faces.Count;
            avgCenter /= mesh.Faces.Count;

            Plane avgPlane = new Plane(avgCenter, avgNormal);
            Mesh planarMesh = Mesh.CreateFromClosedPolyline(mesh.GetOutlines(avgPlane)[0]);

            List<List<int>> listOfList = ListOfNakedVertexOnMesh(mesh);

            Mesh meshFinalFor2D = new Mesh();


            /// tabNewPointFor2D => position of vertice on the plane
            if (listOfList.Count == 1)
            {
                List<int> listOfIndex = listOfList[0];
                // Sized by the boundary vertex count, which the check below ties to the planar
                // vertex count, so planar indices stay in range.
                Point3d[] tabNewPointFor2Dmesh = new Point3d[listOfIndex.Count];
                /// get listing of point on the plane
                if (planarMesh.Vertices.Count != listOfIndex.Count)
                    throw new Exception("MeshSuppressInnerPointsPlanarMethod : not the same number of points between edges and mesh");


                for (int i = 0; i < listOfIndex.Count; i++)
                {
                    int _index = listOfIndex[i];
                    Point3d PonMesh = mesh.Vertices[_index];  // get point from the mesh
                    Point3d PiPlanar = avgPlane.ClosestPoint(PonMesh);

                    /// searching in the listing
                    int minIndex = -1;
                    for (int j = 0; j < planarMesh.Vertices.Count; j++)
                    {
                        Point3d P = planarMesh.Vertices[j];
                        // Takes the first hit within tolerance, not the closest.
                        if (P.DistanceTo(PiPlanar) < tolerance)
                        {
                            minIndex = j;
                            break;
                        }
                    }
                    /// assign point
                    if (minIndex != -1)
                    {
                        tabNewPointFor2Dmesh[minIndex] = PonMesh;
                    }

                }

                /// ACTION : new 2D Surface
                meshFinalFor2D.Vertices.AddVertices(tabNewPointFor2Dmesh);
                meshFinalFor2D.Faces.AddFaces(planarMesh.Faces);
                meshFinalFor2D.RebuildNormals();
                meshFinalFor2D.UnifyNormals();
            }
            else
            {
                throw new Exception("MeshSuppressInnerPointsPlanarMethod : There is a hole in the mesh or mesh is too curvy");

            }

            return SingletonLicence.Instance.ApplyLicenceToMesh(meshFinalFor2D, 3);

        }



    }
}
