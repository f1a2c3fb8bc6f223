using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper;
using Grasshopper.Kernel.Data;
using Rhino.Geometry;

namespace ELDEREX
{
    public class PlanarPolygonWithTabs
    {
        /// <summary>
        /// Flags each vertex that has exactly three faces, three pairwise perpendicular edges and
        /// an outward-pointing corner. The result is indexed by VertexTabs.Number, so it relies on
        /// the constructor having numbered vertices by their position in AllVertices.
        /// </summary>
        public bool[] AreVertexOnCubeCorners()
        {
            bool[] verticesCorners = new bool[AllVertices.Count];
            // This is fixed at three, so the guard below is always true and only vertices shared
            // by exactly three faces are tested.
            int numberOfAdjacentFaces = 3;
            DataTree<Line> corners = new DataTree<Line>();
            if (numberOfAdjacentFaces > 2)
            {
                for (int i = 0; i < AllVertices.Count; i++)
                {
                    VertexTabs vvert = AllVertices[i];
                    List<FaceTabs> facesList = vvert.GetFaces();
                    if (facesList.Count == numberOfAdjacentFaces)
                    {
                        // Each entry holds the two edges of one face that touch this vertex. The
                        // chaining below reads [0] and [1], so every face must meet the vertex
                        // through exactly two of its edges.
                        List<List<EdgeTabs>> edgesCouple = new List<List<EdgeTabs>>();
                        foreach (FaceTabs fv in facesList)
                        {
                            edgesCouple.Add(fv.GetEdgesOnVertex(vvert));
                        }
                        // This orders the edges around the vertex by walking from face to face
                        // through shared edges. It starts from face 0's pair and finds the
                        // unvisited face that holds the edge reached so far, then continues from
                        // that face's other edge.
                        List<EdgeTabs> edgesOrdered = new List<EdgeTabs>();
                        bool[] beenIn = new bool[edgesCouple.Count];
                        beenIn[0] = true;
                        edgesOrdered.Add(edgesCouple[0][0]);
                        EdgeTabs nextEdgeToFound = edgesCouple[0][1];
                        for (int j = 0; j < edgesCouple.Count; j++)
                        {
                            EdgeTabs foundedEdge = null;
                            for (int k = 0; k < edgesCouple.Count; k++)
                            {
                                if (!beenIn[k])
                                {
                                    if (edgesCouple[k][0] == nextEdgeToFound)
                                    {
                                        foundedEdge = edgesCouple[k][1];
                                        beenIn[k] = true;
                                        break;
                                    }
                                    else if (edgesCouple[k][1] == nextEdgeToFound)
                                    {
                                        foundedEdge = edgesCouple[k][0];
                                        beenIn[k] = true;
                                        break;
                                    }
                                }
                            }
                            // An edge is appended only when a further face was found through it. A
                            // broken chain leaves fewer lines than faces, and the count check
                            // below then rejects the vertex.
                            if (foundedEdge != null)
                            {
                                edgesOrdered.Add(nextEdgeToFound);
                            }
                            nextEdgeToFound = foundedEdge;
                        }
                        if (edgesOrdered.Count > 0)
                        {
                            List<Line> crossingLines = new List<Line>();
                            foreach (EdgeTabs ei in edgesOrdered)
                            {
                                crossingLines.Add(ei.GetEdgeAsLine(vvert));
                            }

                            if (crossingLines.Count == numberOfAdjacentFaces)
                            {
                                bool isOpen = false;
                                Vector3d v0 = crossingLines[0].Direction;
                                v0.Unitize();
                                Vector3d v1 = crossingLines[1].Direction;
                                v1.Unitize();
                                Vector3d v2 = crossingLines[2].Direction;
                                v2.Unitize();
                                // This tolerance works on unit vectors, so it demands near-exact
                                // right angles. For example, a dot product of 1e-9 (about 6e-8
                                // degrees off) already rejects the corner.
                                double tol = 1.0e-10;
                                if ((Math.Abs(v0 * v1) < tol) && (Math.Abs(v1 * v2) < tol) && (Math.Abs(v2 * v0) < tol))
                                {
                                    // o1 is the sum of the three edge directions leaving the
                                    // vertex, and o2 is the sum of the three face normals. A
                                    // negative dot product means the normals point away from the
                                    // side the edges run into. For a cube corner with outward
                                    // normals, o1 = (1,1,1) and o2 = (-1,-1,-1), giving -3.
                                    Vector3d o1 = v0 + v1 + v2;
                                    Vector3d o2 = Vector3d.Zero;
                                    foreach (FaceTabs fv in facesList)
                                    {
                                        Vector3d od = fv.Plane.ZAxis;
                                        od.Unitize();
                                        o2 += od;
                                    }

                                    if (((o2) * (o1)) < 0)
                                    {
                                        isOpen = true;
                                    }
                                }
                                if (isOpen)
                                {
                                    verticesCorners[vvert.Number] = true;
                                }
                            }
                        }
                    }

                }
            }
            return verticesCorners;
        }
        /// <summary>
        /// This uses the same corner test as AreVertexOnCubeCorners. It returns the three ordered
        /// edge lines of each matching corner, each line starting at the corner vertex.
        /// </summary>
        public DataTree<Line> GetOrderedLinesOnPerpandicularCorners()
        {

            int numberOfAdjacentFaces = 3;
            DataTree<Line> corners = new DataTree<Line>();
            if (numberOfAdjacentFaces > 2)
            {
                // The path index advances for every three-face vertex, including those that fail
                // the corner test. Branch numbers therefore count qualifying vertices, and
                // rejected vertices leave no branch.
                int paths = 0;
                foreach (VertexTabs vvert in AllVertices)
                {
                    List<FaceTabs> facesList = vvert.GetFaces();
                    if (facesList.Count == numberOfAdjacentFaces)
                    {
                        List<List<EdgeTabs>> edgesCouple = new List<List<EdgeTabs>>();
                        foreach (FaceTabs fv in facesList)
                        {
                            edgesCouple.Add(fv.GetEdgesOnVertex(vvert));
                        }
                        List<EdgeTabs> edgesOrdered = new List<EdgeTabs>();
                        bool[] beenIn = new bool[edgesCouple.Count];
                        beenIn[0] = true;
                        edgesOrdered.Add(edgesCouple[0][0]);
                        EdgeTabs nextEdgeToFound = edgesCouple[0][1];
                        for (int i = 0; i < edgesCouple.Count; i++)
                        {
                            EdgeTabs foundedEdge = null;
                            for (int j = 0; j < edgesCouple.Count; j++)
                            {
                                if (!beenIn[j])
                                {
                                    if (edgesCouple[j][0] == nextEdgeToFound)
                                    {
                                        foundedEdge = edgesCouple[j][1];
                                        beenIn[j] = true;
                                        break;
                                    }
                                    else if (edgesCouple[j][1] == nextEdgeToFound)
                                    {
                                        foundedEdge = edgesCouple[j][0];
                                        beenIn[j] = true;
                                        break;
                                    }
                                }
                            }
                            if (foundedEdge != null)
                            {
                                edgesOrdered.Add(nextEdgeToFound);
                            }
                            nextEdgeToFound = foundedEdge;
                        }
                        if (edgesOrdered.Count > 0)
                        {
                            List<Line> crossingLines = new List<Line>();
                            foreach (EdgeTabs ei in edgesOrdered)
                            {
                                crossingLines.Add(ei.GetEdgeAsLine(vvert));
                            }

                            if (crossingLines.Count == numberOfAdjacentFaces)
                            {
                                bool isOpen = false;
                                Vector3d v0 = crossingLines[0].Direction;
                                v0.Unitize();
                                Vector3d v1 = crossingLines[1].Direction;
                                v1.Unitize();
                                Vector3d v2 = crossingLines[2].Direction;
                                v2.Unitize();
                                double tol = 1.0e-10;
                                if ((Math.Abs(v0 * v1) < tol) && (Math.Abs(v1 * v2) < tol) && (Math.Abs(v2 * v0) < tol))
                                {
                                    Vector3d o1 = v0 + v1 + v2;
                                    Vector3d o2 = Vector3d.Zero;
                                    foreach (FaceTabs fv in facesList)
                                    {
                                        Vector3d od = fv.Plane.ZAxis;
                                        od.Unitize();
                                        o2 += od;
                                    }

                                    if (((o2) * (o1)) < 0)
                                    {
                                        isOpen = true;
                                    }
                                }
                                if (isOpen)
                                {
                                    corners.AddRange(crossingLines, new GH_Path(paths));
                                }                               
                            }
                        }
                        paths++;
                    }

                }
            }
            return corners;
        }
        /// <summary>
        /// This returns ordered edge lines for every vertex with exactly numberOfFaces faces, with
        /// no perpendicularity or orientation test. Values of 2 or less return an empty tree.
        /// </summary>
        public DataTree<Line> GetOrderedLinesWithNumberFaces(int numberOfFaces)
        {

            DataTree<Line> corners = new DataTree<Line>();
            if (numberOfFaces > 2)
            {
                int paths = 0;
                foreach (VertexTabs vvert in AllVertices)
                {
                    List<FaceTabs> facesList = vvert.GetFaces();
                    if (facesList.Count == numberOfFaces)
                    {
                        List<List<EdgeTabs>> edgesCouple = new List<List<EdgeTabs>>();
                        foreach (FaceTabs fv in facesList)
                        {
                            edgesCouple.Add(fv.GetEdgesOnVertex(vvert));
                        }
                        List<EdgeTabs> edgesOrdered = new List<EdgeTabs>();
                        bool[] beenIn = new bool[edgesCouple.Count];
                        beenIn[0] = true;
                        edgesOrdered.Add(edgesCouple[0][0]);
                        EdgeTabs nextEdgeToFound = edgesCouple[0][1];
                        for (int i = 0; i < edgesCouple.Count; i++)
                        {
                            EdgeTabs foundedEdge = null;
                            for (int j = 0; j < edgesCouple.Count; j++)
                            {
                                if (!beenIn[j])
                                {
                                    if (edgesCouple[j][0] == nextEdgeToFound)
                                    {
                                        foundedEdge = edgesCouple[j][1];
                                        beenIn[j] = true;
                                        break;
                                    }
                                    else if (edgesCouple[j][1] == nextEdgeToFound)
                                    {
                                        foundedEdge = edgesCouple[j][0];
                                        beenIn[j] = true;
                                        break;
                                    }
                                }
                            }
                            if (foundedEdge != null)
                            {
                                edgesOrdered.Add(nextEdgeToFound);
                            }
                            nextEdgeToFound = foundedEdge;
                        }
                        // Unlike the corner methods, the chain is emitted even when it is shorter
                        // than the face count.
                        if (edgesOrdered.Count > 0)
                        {
                            foreach (EdgeTabs ei in edgesOrdered)
                            {
                                corners.Add(ei.GetEdgeAsLine(vvert), new GH_Path(paths));
                            }

                        }
                        // There is one path number per vertex with the requested face count, and
                        // the numbering follows the order of AllVertices.
                        paths++;
                    }

                }
            }
            return corners;
        }
        /// <summary>
        /// This returns vertices whose face count equals numberOfFaces exactly. Faces are counted
        /// through incident edges, so for example a boundary vertex touched by a single face
        /// returns 1.
        /// </summary>
        public List<VertexTabs> GetAllVertexWithNumberFaces(int numberOfFaces)
        {

            List<VertexTabs> corners = new List<VertexTabs>();
            foreach (VertexTabs vvert in AllVertices)
            {
                List<FaceTabs> facesList = vvert.GetFaces();
                if (facesList.Count == numberOfFaces)
                {
                    corners.Add(vvert);
                }
            }

            return corners;
        }
        public List<Point3d> GetAllPointsWithNumberFaces(int numberOfFaces)
        {

            List<Point3d> corners = new List<Point3d>();
            foreach (VertexTabs vvert in AllVertices)
            {
                List<FaceTabs> facesList = vvert.GetFaces();
                if (facesList.Count == numberOfFaces)
                {
                    corners.Add(vvert.Position);
                }
            }

            return corners;
        }
        public List<FaceTabs> AllFaces { get; } = new List<FaceTabs>();
        public List<EdgeTabs> AllEdges { get; } = new List<EdgeTabs>();
        public List<VertexTabs> AllVertices { get; } = new List<VertexTabs>();

        // Map quasi-globale des coordonnées → VertexTabs
        private Dictionary<Point3d, VertexTabs> _vertexMap = new Dictionary<Point3d, VertexTabs>();

        /// <summary>
        /// Construit la structure à partir d’un set de faces planes (Curves fermées planes).
        /// </summary>
        /// <param name="closedPlanarCurves">Chaque Curve est une face plane fermée.</param>
        /// <param name="tolerance">Tolérance de fusion de vertices communs.</param>
        public PlanarPolygonWithTabs(IEnumerable<Curve> closedPlanarCurves, double tolerance = 1e-6)
        {
            // Parcourt chaque Curve => FaceTabs
            foreach (var crv in closedPlanarCurves)
            {
                // Construit la face
                var face = new FaceTabs(crv, tolerance);
                // Construit les edges/vertices de cette face
                face.BuildEdgesAndVertices(_vertexMap, tolerance);

                // Ajoute la face
                AllFaces.Add(face);

                // Ajoute les edges de la face, s’ils ne sont pas déjà dans AllEdges
                foreach (var edge in face.Edges)
                {
                    // The same EdgeTabs object is returned for a shared edge, so reference
                    // containment removes duplicates. The check is linear, so building costs grows
                    // quadratically with the edge count.
                    if (!AllEdges.Contains(edge))
                        AllEdges.Add(edge);
                }
            }

            // Collecte tous les VertexTabs
            AllVertices.Clear();
            // Numbers are assigned only after every face is built, because the vertex set is
            // incomplete until then. Number equals the index in each All* list, and
            // AreVertexOnCubeCorners and GetTabedUsingUnion index arrays with it.
            AllVertices.AddRange(_vertexMap.Values);
            for (int i = 0; i < AllVertices.Count; i++)
                AllVertices[i].Number = i;

            for (int i = 0; i < AllFaces.Count; i++)
                AllFaces[i].Number = i;

            for (int i = 0; i < AllEdges.Count; i++)
                AllEdges[i].Number = i;

            SingletonLog.Instance.AddLog("Vertices number=" + AllVertices.Count);
            SingletonLog.Instance.AddLog("Edges number=" + AllEdges.Count);
            SingletonLog.Instance.AddLog("Faces number=" + AllFaces.Count);
        }

        /// <summary>
        /// Génère un Mesh Rhino (triangles ou n-gones) à partir de la structure.
        /// </summary>
        public Mesh ToRhinoMesh()
        {
            var mesh = new Mesh();

            // Ajout des sommets
            foreach (var v in AllVertices)
                mesh.Vertices.Add(v.Position);

            // Ajout des faces
            foreach (var face in AllFaces)
            {
                // IndexOf matches the mesh vertex index, because mesh vertices were added in
                // AllVertices order.
                var faceIndices = face.Vertices
                    .Select(v => AllVertices.IndexOf(v))
                    .ToList();

                if (faceIndices.Count >= 3)
                {
                    if (faceIndices.Count == 3)
                    {
                        mesh.Faces.AddFace(faceIndices[0], faceIndices[1], faceIndices[2]);
                    }
                    else if (faceIndices.Count == 4)
                    {
                        mesh.Faces.AddFace(faceIndices[0], faceIndices[1], faceIndices[2], faceIndices[3]);
                    }
                    else
                    {
                        // Faces with more than four vertices are fan-triangulated from their first
                        // vertex. For example, a pentagon gives (0,1,2), (0,2,3) and (0,3,4). This
                        // assumes faces shaped so the fan stays inside them.
                        for (int i = 1; i < faceIndices.Count - 1; i++)
                        {
                            mesh.Faces.AddFace(faceIndices[0], faceIndices[i], faceIndices[i + 1]);
                        }
                    }
                }
            }

            mesh.Normals.ComputeNormals();
            // Compact removes unused vertices, so mesh indices may then differ from
            // VertexTabs.Number.
            mesh.Compact();

            return mesh;
        }

        /// <summary>
        /// Retourne la normale (FaceTabs.Plane) de chaque face sous forme de lignes RhinoCommon.
        /// </summary>
        public List<Line> GetFacesDirection(double length)
        {
            var lines = new List<Line>();
            foreach (var face in AllFaces)
            {
                lines.Add(face.GetOrientationAsLine(length));
            }
            return lines;
        }

        /// <summary>
        /// Retourne la liste des edges sous forme de lignes RhinoCommon.
        /// </summary>
        public List<Line> GetEdges()
        {
            var lines = new List<Line>();
            foreach (var edge in AllEdges)
            {
                lines.Add(edge.GetEdgeAsLine());
            }
            return lines;
        }

        /// <summary>
        /// Retourne la liste des edges sous forme de lignes RhinoCommon.
        /// Triées en edge createRibs si bord convenxe, createSlot si bord concave et neutral sinon.
        /// </summary>
        public (List<Line> ribs, List<Line> slots, List<Line> neutral) GetEdgesSorted()
        {
            List<Line> lines = new List<Line>();
            List<Line> slots = new List<Line>();
            List<Line> neutral = new List<Line>();
            foreach (var edge in AllEdges)
            {
                double angle = edge.GetAngleBetweenFaces();
                // Zero is returned for boundary edges and for an edge whose two sides are the same
                // face. Near-coplanar faces give a small nonzero angle and are sorted by sign.
                if (angle == 0)
                {
                    neutral.Add(edge.GetEdgeAsLine());
                }
                else if (angle < 0)
                {
                    slots.Add(edge.GetEdgeAsLine());
                }
                else
                {
                    lines.Add(edge.GetEdgeAsLine());
                }
            }
            return (lines, slots, neutral);
        }

        /// <summary>
        /// For each face, this builds one cutter per edge in that edge's local plane and optionally
        /// intersects them into a single outline. Output branch i matches AllFaces[i], and the
        /// third tree stays empty.
        /// </summary>
        public Tuple<DataTree<Curve>, DataTree<Plane>, DataTree<Curve>> GetTabed(TabsAbstract tabLengts, double toleranceClipper, bool useClipper, bool doBoolean)
        {
            DataTree<Curve> all = new DataTree<Curve>();
            DataTree<Curve> lefts = new DataTree<Curve>();
            DataTree<Plane> planes = new DataTree<Plane>();
            for (int i = 0; i < AllFaces.Count; i++)
            {
                FaceTabs face = AllFaces[i];
                List<Curve> cutters = new List<Curve>();
                // This is half the face perimeter and is passed to the tab builders as a size for
                // each cutter.
                double halfPerimeter = face.BoundaryCurve.GetLength() / 2;
                foreach (EdgeTabs edge in face.Edges)
                {
                    Curve cutter = null;
                    double lenght = edge.Length;
                    double angle = edge.GetAngleBetweenFaces();
                    Plane cutPlane = edge.GetPLane(face);
                    // The face that found an existing edge is its RightFace and gets right-edge
                    // tabs. Boundary edges get a plain cutter, and the first face on a shared edge
                    // gets left-edge tabs.
                    if (edge.RightFace == face)
                    {
                        cutter = tabLengts.GetCurveOnRightEdge(angle, lenght, halfPerimeter, true, edge.Number);
                    }
                    else if (edge.RightFace == null || edge.LeftFace == null)
                    {
                        cutter = tabLengts.GetStraigthCurve(halfPerimeter, true);
                    }
                    else
                    {
                        cutter = tabLengts.GetCurveOnLeftEdge(angle, lenght, halfPerimeter, true, edge.Number);
                    }
                    // Cutters are authored in WorldXY and moved onto the edge plane. Their X axis
                    // runs along the edge from the plane origin, and Y lies in the face.
                    cutter.Transform(Transform.PlaneToPlane(Plane.WorldXY, cutPlane));
                    cutters.Add(cutter);
                }
                if (doBoolean)
                {
                    if (!useClipper)
                    {
                        // The RhinoCommon boolean path uses a tenth of the tolerance, and only the
                        // largest resulting curve is kept.
                        var crv = CurveTools.MaximumAreaCurve(CurveTools.CreateBooleanIntersection(cutters, toleranceClipper / 10), toleranceClipper / 10);
                        if (crv != null)
                        {
                            all.Add(crv, new GH_Path(i));
                        }
                    }
                    else
                    {
                        all.AddRange(Clipper2Rhino.BooleanIntersection(cutters, face.Plane, toleranceClipper), new GH_Path(i));
                    }
                }
                else
                {
                    all.AddRange(cutters, new GH_Path(i));
                }

                planes.Add(face.Plane, new GH_Path(i));
            }
            return new Tuple<DataTree<Curve>, DataTree<Plane>, DataTree<Curve>>(all, planes, lefts);
        }
        /// <summary>
        /// This starts from the face outline, unions in the tab cutters, and subtracts the lateral
        /// cutters. Branch i matches AllFaces[i]. The lefts tree is filled only when doBoolean is
        /// false.
        /// </summary>
        public Tuple<DataTree<Curve>, DataTree<Plane>, DataTree<Curve>> GetTabedUsingUnion(TabsAbstract tabLengts, double toleranceClipper, bool useClipper,bool addlateralCutters, bool doBoolean,bool corner=false)
        {
            DataTree<Curve> all = new DataTree<Curve>();
            DataTree<Curve> lefts = new DataTree<Curve>();
            DataTree<Plane> planes = new DataTree<Plane>();
            // Cube-corner flags are indexed by vertex Number.
            bool[] vertEx = AreVertexOnCubeCorners();
            bool[] cornersDealt = new bool[AllVertices.Count];
            // When corner is false, every vertex counts as already handled, so useLastLateralTabs
            // is never set.
            if (!corner)
            {
                for (int i = 0;i< AllVertices.Count; i++)
                    cornersDealt[i] = true;
            }
            for (int i = 0; i < AllFaces.Count; i++)
            {
                FaceTabs face = AllFaces[i];
                List<Curve> cutters = new List<Curve>();
                List<Curve> lateralCutters = new List<Curve>();
                // The boundary itself is part of the union, so tabs are added to the face instead
                // of replacing it.
                cutters.Add(face.BoundaryCurve);
                foreach (EdgeTabs edge in face.Edges)
                {
                    double length = edge.Length;
                    double angle = edge.GetAngleBetweenFaces();
                    Plane cutPlane = edge.GetPLane(face);
                    Transform transformation = Transform.PlaneToPlane(Plane.WorldXY, cutPlane);
                    // Only edges shared by two faces get cutters. Boundary edges keep the plain
                    // outline.
                    if (edge.RightFace == face && edge.LeftFace != null)
                    {
                        bool useLastLateralTabs = false;
                        // Only the edge's start vertex is checked, so each right-face edge can
                        // settle at most the corner at its own start.
                        int startNumber = edge.Start.Number;
                        if (vertEx[startNumber] && !cornersDealt[startNumber])
                        {
                            useLastLateralTabs = true;
                        }
                        Tuple<List<Curve>, List<Curve>,bool> cutter = tabLengts.GetCuttersOnRightEdge(angle, length, edge.Number, addlateralCutters,useLastLateralTabs);
                        // The tab builder reports whether it used the corner tabs. Marking the
                        // vertex then stops a later edge at the same corner from applying them
                        // again.
                        if (cutter.Item3)
                        {
                            cornersDealt[startNumber] = true;
                        }
                        foreach (Curve crvo in cutter.Item1)
                        {
                            crvo.Transform(transformation);

                            cutters.Add(crvo);
                        }
                        foreach (Curve crvo in cutter.Item2)
                        {
                            crvo.Transform(transformation);

                            lateralCutters.Add(crvo);
                        }
                    }
                    else if (edge.LeftFace == face && edge.RightFace != null)
                    {                       
                        Tuple<List<Curve>, List<Curve>> cutter = tabLengts.GetCuttersOnLeftEdge(angle, length, edge.Number, addlateralCutters);
                        foreach (Curve crvo in cutter.Item1)
                        {
                            crvo.Transform(transformation);

                            cutters.Add(crvo);
                        }
                        foreach (Curve crvo in cutter.Item2)
                        {
                            crvo.Transform(transformation);

                            lateralCutters.Add(crvo);
                        }
                    }
                }
                if (doBoolean)
                {
                    if (!useClipper)
                    {
                        // The union is reduced to its largest curve before the lateral cutters are
                        // subtracted. Any separate islands are dropped at each step.
                        var crv = CurveTools.MaximumAreaCurve(Curve.CreateBooleanUnion(cutters, toleranceClipper / 10), toleranceClipper / 10);
                        if (crv != null)
                        {
                            crv = CurveTools.MaximumAreaCurve(Curve.CreateBooleanDifference(crv, lateralCutters, toleranceClipper / 10), toleranceClipper / 10);
                            all.Add(crv, new GH_Path(i));
                        }
                    }
                    else
                    {
                        // The Clipper path does the union and difference in one call in the face
                        // plane. Its result is reduced to the largest curve using a tenth of the
                        // tolerance.
                        var crv=CurveTools.MaximumAreaCurve(Clipper2Rhino.BooleanDifference(cutters, lateralCutters, face.Plane, toleranceClipper), toleranceClipper / 10);
                        if (crv != null)
                        {                          
                            all.Add(crv, new GH_Path(i));
                        }
                    }
                }
                else
                {
                    all.AddRange(cutters, new GH_Path(i));
                    
                    lefts.AddRange(lateralCutters, new GH_Path(i));
                }
                planes.Add(face.Plane, new GH_Path(i));
            }
            return new Tuple<DataTree<Curve>, DataTree<Plane>, DataTree<Curve>>(all, planes, lefts);
        }
    }

    /// <summary>
    /// Représente un sommet (unique) dans la structure multi-face.
    /// On ne stocke pas de liste de faces directe,
    /// mais une liste d’edges incidents, via IncidentEdges.
    /// </summary>
    public class VertexTabs
    {
        /// <summary>
        /// Coordonnée 3D physique du vertex
        /// </summary>
        public Point3d Position { get; }
        public int Number { get; set; }

        /// <summary>
        /// Liste des EdgeTabs qui partent ou arrivent sur ce sommet.
        /// Cela suffit pour reconstituer toutes les faces (via EdgeTabs).
        /// </summary>
        public List<EdgeTabs> IncidentEdges { get; } = new List<EdgeTabs>();

        /// <summary>
        /// Incident edges are added by the EdgeTabs constructor, so this starts with none.
        /// </summary>
        public VertexTabs(Point3d position)
        {
            Position = position;
        }
        /// <summary>
        /// Retourne l'EdgeTabs qui connecte ce vertex (this) à otherVertex,
        /// ou null si aucun edge n'existe entre les deux.
        /// </summary>
        public EdgeTabs GetEdgeTabs(VertexTabs otherVertex)
        {
            EdgeTabs found = null;
            foreach (var edge in IncidentEdges)
            {
                // Les edges incidents touchent déjà (this) :
                // il suffit de vérifier que l'autre bout est otherVertex.
                if (edge.Start == otherVertex || edge.End == otherVertex)
                {
                    found = edge;
                    break;
                }
            }
            return found;
        }

        /// <summary>
        /// Reconstitue la liste des faces en parcourant chaque EdgeTabs incident 
        /// pour récupérer LeftFace / RightFace.
        /// </summary>
        public List<FaceTabs> GetFaces()
        {
            // On utilise un HashSet<FaceTabs> pour éviter les doublons
            // si une même face apparaît via différentes edges.
            HashSet<FaceTabs> facesSet = new HashSet<FaceTabs>();

            foreach (var e in IncidentEdges)
            {
                if (e.LeftFace != null) facesSet.Add(e.LeftFace);
                if (e.RightFace != null) facesSet.Add(e.RightFace);
            }

            return facesSet.ToList();
        }

        public override string ToString()
        {
            return $"VertexTabs({Position})";
        }
    }

    /// <summary>
    /// Représente une arête (segment) qui relie exactement deux VertexTabs (start, end).
    /// On y stocke également les faces (gauche / droite) si elle appartient à 2 faces.
    /// </summary>
    public class EdgeTabs
    {
        /// <summary>
        /// Vertex de départ (unique dans l’ensemble).
        /// </summary>
        public VertexTabs Start { get; }

        /// <summary>
        /// Vertex d’arrivée (unique dans l’ensemble).
        /// </summary>
        public VertexTabs End { get; }
        public int Number { get; set; }

        /// <summary>
        /// The direction is End to Start, used for the face that is not the edge's RightFace.
        /// </summary>
        public Vector3d GetLeftDirection() { Vector3d f = Start.Position - End.Position; f.Unitize(); return f; }
        /// <summary>
        /// This builds a plane on the edge facing into the given face. For RightFace, the origin is
        /// Start with X along Start→End. Otherwise the origin is End with X along End→Start. Y is
        /// the face normal crossed with X. Each face therefore walks the shared edge in its own
        /// direction.
        /// </summary>
        public Plane GetPLane(FaceTabs face) 
        { 
            Point3d corigin = Point3d.Unset;
            Vector3d yAxis = Vector3d.Unset;
            if (RightFace == face)
            {
                corigin = Start.Position;
                yAxis = GetRightDirection();
            }
            else
            {
                corigin = End.Position;
                yAxis = GetLeftDirection();
            }

            Vector3d xAxis = Vector3d.CrossProduct(face.Plane.ZAxis, yAxis);
            return new Plane(corigin, yAxis, xAxis);
        }
        public Vector3d GetRightDirection() { Vector3d f = End.Position - Start.Position; f.Unitize(); return f; }
        /// <summary>
        /// La face située à gauche (si l’edge appartient à au moins 1 face).
        /// Null si l’edge n’a pas de face "left" (bord).
        /// </summary>
        public FaceTabs LeftFace { get; internal set; }

        /// <summary>
        /// La face située à droite (si l’edge appartient à au moins 2 faces).
        /// Null sinon.
        /// </summary>
        public FaceTabs RightFace { get; internal set; }

        /// <summary>
        /// Constructeur "bas niveau" : on crée l’edge si on ne l’a pas encore trouvé dans la map.
        /// Normalement on ne l’appelle pas directement, on passe par la méthode statique GetOrCreateEdge.
        /// </summary>
        public EdgeTabs(VertexTabs start, VertexTabs end)
        {
            Start = start;
            End = end;
            // On l’ajoute dans la liste IncidentEdges de chaque vertex
            Start.IncidentEdges.Add(this);
            End.IncidentEdges.Add(this);
        }

        /// <summary>
        /// Méthode statique "centrale" : 
        /// - si un EdgeTabs reliant 'start' et 'end' existe déjà, on le retourne,
        /// - sinon on le crée et on le retourne.
        /// 
        /// Cela garantit l'unicité (un edge = un seul objet EdgeTabs) et qu'il pointe
        /// toujours sur les mêmes Start/End.
        /// </summary>
        public static EdgeTabs GetOrCreateEdge(VertexTabs start, VertexTabs end, ref bool exist)
        {
            exist = false;
            // On vérifie d’abord s’il existe déjà dans start.IncidentEdges
            EdgeTabs existing = start.GetEdgeTabs(end);
            if (existing != null)
            {
                exist = true;
                return existing;
            }

            // Sinon, on en crée un nouveau.
            return new EdgeTabs(start, end);
        }

        /// <summary>
        /// Retourne la ligne reliant Start à End.
        /// </summary>
        public Line GetEdgeAsLine()
        {
            return new Line(Start.Position, End.Position);
        }
        /// <summary>
        /// Retourne la ligne de l'edge, orientée depuis le vertex donné.
        /// </summary>
        public Line GetEdgeAsLine(VertexTabs startPosition)
        {
            Line line= new Line(End.Position, Start.Position);
            if (startPosition == Start)
                line = new Line(Start.Position, End.Position);

            return line;
        }
        /// <summary>
        /// This is the signed angle from the LeftFace normal to the RightFace normal around the
        /// Start→End axis, mapped from [0, 2π] to (-π, π]. For example, 3π/2 becomes -π/2. It is 0
        /// unless two different faces are set.
        /// </summary>
        public double GetAngleBetweenFaces()
        {
            double ang = 0;
            if (LeftFace != null && RightFace != null && LeftFace!= RightFace)
            {
                ang = Vector3d.VectorAngle(LeftFace.Plane.ZAxis, RightFace.Plane.ZAxis, End.Position - Start.Position);
                if (ang > Math.PI)
                {
                    ang -= 2*Math.PI;
                }
            }

            return ang;

        }
        public double Length
        {
            get { return Start.Position.DistanceTo(End.Position); }

        }
        public override string ToString()
        {
            return $"EdgeTabs({Start.Position} -> {End.Position})";
        }
        
    }

    /// <summary>
    /// Représente une face plane fermée d’un polyèdre (ex. faces d’un cube).
    /// La face est définie par sa courbe fermée, ses EdgeTabs et ses VertexTabs ordonnés.
    /// </summary>
    public class FaceTabs
    {
        /// <summary>
        /// Courbe fermée et planaire (dans le plan Plane).
        /// </summary>
        public Curve BoundaryCurve { get; }
        public int Number { get; set; }

        /// <summary>
        /// Plan associé à la face (dérivé de la courbe).
        /// </summary>
        public Plane Plane { get; private set; }

        /// <summary>
        /// Aire de la face, calculée via AreaMassProperties.
        /// </summary>
        public double Area { get; private set; }

        /// <summary>
        /// Centroïde de la face (calculé via AreaMassProperties).
        /// </summary>
        public Point3d Center { get; private set; }

        /// <summary>
        /// Edges (segments) appartenant à cette face, dans l’ordre.
        /// </summary>
        public List<EdgeTabs> Edges { get; } = new List<EdgeTabs>();

        /// <summary>
        /// Sommets (vertices) de la face, dans l’ordre.
        /// </summary>
        public List<VertexTabs> Vertices { get; } = new List<VertexTabs>();

        // -------------------------------------------------------
        //                CONSTRUCTEUR
        // -------------------------------------------------------
        /// <summary>
        /// Construit une face en se basant sur une courbe fermée et planaire.
        /// </summary>
        /// <param name="closedPlanarCurve">La courbe fermée (polyline ou autre) planaire.</param>
        /// <param name="tolerance">Tolérance utilisée pour vérifier la planarité.</param>
        public FaceTabs(Curve closedPlanarCurve, double tolerance)
        {
            // The message includes closure and bounding box to identify the failing input.
            // Non-planar or open curves stop the whole structure from being built.
            if (!closedPlanarCurve.IsClosed || !closedPlanarCurve.IsPlanar(tolerance))
                throw new ArgumentException("Curve must be closed and planar IsCurveClosed:" + closedPlanarCurve.IsClosed+" curve BoundingBox="+ closedPlanarCurve.GetBoundingBox(true));
            
            // The duplicate keeps this face independent of later changes to the caller's curve.
            BoundaryCurve = closedPlanarCurve.DuplicateCurve();

            closedPlanarCurve.TryGetPlane(out Plane p);
            // PlaneOrientOnMainAxis may re-orient the fitted plane. The normal's sign used by
            // angles, cube corners and edge planes comes from this plane, not from the curve's
            // winding.
            Plane = PlaneTools.PlaneOrientOnMainAxis(p, 0.01);
            // Calcul de l’aire et du centroïde
            var mp = AreaMassProperties.Compute(closedPlanarCurve);
            Area = mp.Area;
            Center = mp.Centroid;
        }

        // -------------------------------------------------------
        //         CONSTRUCTION DES EdgeTabs ET VertexTabs
        // -------------------------------------------------------
        /// <summary>
        /// Extrait les sommets (Vertex) de la Curve (fermée et planaire),
        /// construit/relie des EdgeTabs et les stocke dans Vertices et Edges.
        /// La logique d’ajout en face gauche / droite est déterminée par l’ordre de parcours :
        /// si l’edge existe déjà, on l’affecte à la face "Right", sinon "Left".
        /// </summary>
        public void BuildEdgesAndVertices(Dictionary<Point3d, VertexTabs> vertexMap, double tolerance = 1e-6)
        {
            // On extrait un tableau de points
            BoundaryCurve.TryGetPolyline(out Polyline poly);
            // A closed polyline repeats its first point at the end. That last point is dropped so
            // the wraparound index below makes the closing edge. Curves that are not polylines
            // give no usable points.
            Point3d[] pts = poly.ToArray();
            Point3d[] ptsO = new Point3d[pts.Length - 1];

            for (int i = 0; i < pts.Length-1; i++)            
                ptsO[i] = pts[i];
            
            if (ptsO.Length < 3)
                throw new InvalidOperationException("FaceTabs must have at least 3 vertices.");
            Vertices.Clear();
            Edges.Clear();

            // Pour chaque segment [i .. i+1]
            for (int i = 0; i < ptsO.Length; i++)
            {
                // On crée / récupère les VertexTabs pour ces 2 points
                var pStart = ptsO[i];
                var pEnd = ptsO[(i + 1) % ptsO.Length];

                // The end vertex is looked up again for the next segment. The shared tolerance
                // merge makes both lookups return the same object.
                var sV = GetOrCreateVertex(pStart, vertexMap, tolerance);
                var eV = GetOrCreateVertex(pEnd, vertexMap, tolerance);

                // On ajoute sV à la liste "Vertices" de la face
                Vertices.Add(sV);

                // On crée / récupère l’EdgeTabs (start->end)
                bool addFaceSet = false;
                var edge = EdgeTabs.GetOrCreateEdge(sV, eV, ref addFaceSet);
                if (!addFaceSet)
                {
                    edge.LeftFace = this;
                }
                else
                {
                    edge.RightFace = this;
                }

                // On ajoute l’edge à la liste des edges de la face
                Edges.Add(edge);
            }
        }

        
        /// <summary>
        /// For a simple polygon, each vertex touches exactly two of the face's edges. The corner
        /// methods depend on getting both of them.
        /// </summary>
        public List<EdgeTabs> GetEdgesOnVertex(VertexTabs vert)
        {
            List<EdgeTabs> result = new List<EdgeTabs>();            
            foreach (var e in Edges)
            {
                if (e.Start==vert|| e.End == vert)
                {
                    result.Add(e);
                }
            }         
            return result;
        }
        // -------------------------------------------------------
        // Méthode utilitaire quasi-globale pour VertexTabs
        // -------------------------------------------------------
        private static VertexTabs GetOrCreateVertex(
             Point3d pt,
             Dictionary<Point3d, VertexTabs> map,
             double tol)
        {
            // Recherche "approx" : on parcourt tous les vertices existants
            // et on compare la distance à la tolérance.
            foreach (var kvp in map)
            {
                if (kvp.Key.DistanceTo(pt) <= tol)
                    return kvp.Value;
            }

            // Sinon on crée un nouveau
            var newVertex = new VertexTabs(pt);
            map[pt] = newVertex;
            return newVertex;
        }
        /// <summary>
        /// Retourne la normale (Plane.ZAxis) de la face sous forme de ligne RhinoCommon.
        /// </summary>
        public Line GetOrientationAsLine(double lengthOfLine)
        {
            return new Line(Center, Center + (Plane.ZAxis * lengthOfLine));
        }

        public override string ToString()
        {
            return $"FaceTabs({Edges.Count} edges, Area={Area:F3})";
        }
    }
}
