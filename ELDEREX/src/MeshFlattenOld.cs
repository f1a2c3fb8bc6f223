/*
 * Unrolls a mesh into the world XY plane and maps 3D points on it to their unrolled positions. The
 * constructor triangulates two copies of the input and pins the first edge of face 0 on the Y
 * axis. It then grows the layout face by face from a queue, placing each face's missing vertex
 * from its 3D edge length and corner angle, so each placed triangle keeps its shape. The
 * flat-marker arrays and the queue are shared by PutThirdPoint and PutAdjacentFacesEdges during
 * that walk. Afterwards FlattenPoint carries a point on a face of the original onto the same face
 * of the unrolled mesh, and GetProjectedCurve and GetLineIntersection feed it points found on the
 * original.
 */
using System.Collections.Generic;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

using Rhino;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace ELDEREX {
    public class MeshFlattenOld {
        Mesh meshFrom;
        /// <summary>
        /// Vertices are overwritten with flat positions as faces are placed; a vertex the walk
        /// never reaches keeps its 3D coordinates.
        /// </summary>
        Mesh meshFlattened;
        bool [] isFaceFlat;
        bool[] isPointFlat;
        /// <summary>
        /// Faces waiting to be placed, consumed from index 0; each entry shares an edge with a
        /// placed face, so two of its vertices are already flat.
        /// </summary>
        List<int> faceToFlatten;

        public MeshFlattenOld(Mesh mesh) {
            meshFrom = mesh.DuplicateMesh();
            meshFrom.Faces.ConvertQuadsToTriangles();
            // PutThirdPoint needs these face normals to pick the side on which the third vertex
            // lands.
            meshFrom.FaceNormals.ComputeFaceNormals();
            // FlattenPoint reads meshFlattened vertices through meshFrom faces, so both copies are
            // made and triangulated the same way to keep one vertex and face numbering.
            meshFlattened = mesh.DuplicateMesh();
            meshFlattened.Faces.ConvertQuadsToTriangles();


            isFaceFlat = new bool[meshFrom.Faces.Count];
            isPointFlat = new bool[meshFrom.Vertices.Count];

            for (int i = 0; i < isFaceFlat.Length; i++) { isFaceFlat[i] = false; }
            for (int i = 0; i < isPointFlat.Length; i++) { isPointFlat[i] = false; }

            faceToFlatten = new List<int>();

            //start
            int p0, p1, p2;
            double d;
            p0 = meshFrom.Faces[0].A;
            p1 = meshFrom.Faces[0].B;
            p2 = meshFrom.Faces[0].C;

            // The first edge keeps its 3D length; for an edge of length 2, A goes to (0,0,0) and B
            // to (0,2,0).
            d = meshFrom.Vertices[p0].DistanceTo(meshFrom.Vertices[p1]);

            meshFlattened.Vertices[p0] = new Point3f(0,0,0);
            meshFlattened.Vertices[p1] = new Point3f(0, (float)d, 0);

            isPointFlat[p0] = true;
            isPointFlat[p1] = true;

            PutThirdPoint(0);
            PutAdjacentFacesEdges(0);

            // This is a queue worked from the front. A face is queued only once, since
            // faces already waiting in it are skipped. The 50000 cap bounds the loop.
            for (int i = 0; i < 50000 && faceToFlatten.Count > 0; i++) {
                PutThirdPoint(faceToFlatten[0]);
                PutAdjacentFacesEdges(faceToFlatten[0]);
                faceToFlatten.RemoveAt(0);
            }

            meshFlattened.FaceNormals.ComputeFaceNormals();
            meshFlattened.Normals.ComputeNormals();
        }

        /// <summary>
        /// Pulls the curve onto the original mesh, then snaps each polyline vertex to its closest
        /// face and maps it onto the flat mesh; a vertex farther than 2.0 from the mesh gets a
        /// negative face index and is dropped, so the result can have fewer points than the pulled
        /// curve.
        /// </summary>
        public PolylineCurve GetProjectedCurve(Curve curve, double tolerance) {
            PolylineCurve pCurve = curve.PullToMesh(meshFrom, tolerance);
            List<Point3d> lst_pt = new List<Point3d>();
            for (int i = 0; i < pCurve.PointCount; i++) {
                Point3d closestPoint;
                int findex = meshFrom.ClosestPoint(pCurve.Point(i), out closestPoint, 2.0);
                if (findex >= 0) {
                    lst_pt.Add(FlattenPoint(findex, closestPoint));
                }
            }

            return new PolylineCurve(lst_pt);
        }

        /// <summary>
        /// Uses only the first hit in the array Intersection.MeshLine returns; Point3d.Unset comes
        /// back when the line misses the mesh.
        /// </summary>
        public Point3d GetLineIntersection(Line line) {
            int[] meshfaces;
            Point3d[] lineintersections = Intersection.MeshLine(meshFrom, line, out meshfaces);
            Point3d ptFlattened = Point3d.Unset;
            if (lineintersections != null && lineintersections.Length > 0) {
                ptFlattened = FlattenPoint(meshfaces[0], lineintersections[0]);

            }

            return ptFlattened;
        }

        /// <summary>
        /// Builds a plane on the 3D face and one on its flat copy, each with origin at vertex A and
        /// X axis toward B. Mapping the point into the first plane's local coordinates and out of
        /// the second keeps its position relative to the triangle, which holds because the flat
        /// triangle has the same edge lengths and angles; a point off the face keeps its offset
        /// along the flat plane's normal.
        /// </summary>
        public Point3d FlattenPoint(int face, Point3d point) {
            
            Point3d ptFlat = new Point3d(point);

            Plane p1 = new Plane(meshFrom.Vertices[meshFrom.Faces[face].A], meshFrom.Vertices[meshFrom.Faces[face].B], meshFrom.Vertices[meshFrom.Faces[face].C]);
            Plane p2 = new Plane(meshFlattened.Vertices[meshFrom.Faces[face].A], meshFlattened.Vertices[meshFrom.Faces[face].B], meshFlattened.Vertices[meshFrom.Faces[face].C]);

            ptFlat.Transform(Transform.PlaneToPlane(p1, Plane.WorldXY));
            ptFlat.Transform(Transform.PlaneToPlane(Plane.WorldXY, p2));

            return ptFlat;
        }

        /// <summary>
        /// Uses a linear 3x3 map: the columns of matFrom and matTo are the face vertices as
        /// position vectors, so matTo times the inverted matFrom sends each original vertex to its
        /// flat one. Invert works on matFrom itself; when it fails within 0.00001, for example when
        /// the face's plane passes through the world origin, Point3d.Unset is returned.
        /// </summary>
        public Point3d FlattenPointObsolete(int face, Point3d point) {

            Matrix matFrom = new Matrix(3, 3);
            matFrom[0, 0] = meshFrom.Vertices[meshFrom.Faces[face].A].X;
            matFrom[1, 0] = meshFrom.Vertices[meshFrom.Faces[face].A].Y;
            matFrom[2, 0] = meshFrom.Vertices[meshFrom.Faces[face].A].Z;
            matFrom[0, 1] = meshFrom.Vertices[meshFrom.Faces[face].B].X;
            matFrom[1, 1] = meshFrom.Vertices[meshFrom.Faces[face].B].Y;
            matFrom[2, 1] = meshFrom.Vertices[meshFrom.Faces[face].B].Z;
            matFrom[0, 2] = meshFrom.Vertices[meshFrom.Faces[face].C].X;
            matFrom[1, 2] = meshFrom.Vertices[meshFrom.Faces[face].C].Y;
            matFrom[2, 2] = meshFrom.Vertices[meshFrom.Faces[face].C].Z;

            Matrix matTo = new Matrix(3, 3);
            matTo[0, 0] = meshFlattened.Vertices[meshFlattened.Faces[face].A].X;
            matTo[1, 0] = meshFlattened.Vertices[meshFlattened.Faces[face].A].Y;
            matTo[2, 0] = meshFlattened.Vertices[meshFlattened.Faces[face].A].Z;
            matTo[0, 1] = meshFlattened.Vertices[meshFlattened.Faces[face].B].X;
            matTo[1, 1] = meshFlattened.Vertices[meshFlattened.Faces[face].B].Y;
            matTo[2, 1] = meshFlattened.Vertices[meshFlattened.Faces[face].B].Z;
            matTo[0, 2] = meshFlattened.Vertices[meshFlattened.Faces[face].C].X;
            matTo[1, 2] = meshFlattened.Vertices[meshFlattened.Faces[face].C].Y;
            matTo[2, 2] = meshFlattened.Vertices[meshFlattened.Faces[face].C].Z;

            if( matFrom.Invert(0.00001)) {
                Matrix matPoint = new Matrix(3, 1);
                matPoint[0, 0] = point.X;
                matPoint[1, 0] = point.Y;
                matPoint[2, 0] = point.Z;

                matPoint = matTo * matFrom * matPoint;
                
                return new Point3d(matPoint[0, 0], matPoint[1, 0], matPoint[2, 0]);

            }
            
            return Point3d.Unset;
        }

        /// <summary>
        /// Places the one vertex of a face that is not flat yet, assuming the other two are. Only A
        /// and B are tested: if both are flat, C is placed; if A is flat and B is not, C is taken
        /// as flat and B is placed; if A is not flat, B and C are taken as flat and A is placed.
        /// pFaceA is then the flat vertex holding the corner angle, pB the other flat vertex and pC
        /// the one to place.
        /// </summary>
        void PutThirdPoint(int faceIndex) {
            int pFaceA, pA, pB, pC;
            pA = meshFrom.Faces[faceIndex].A;
            pB = meshFrom.Faces[faceIndex].B;
            pC = meshFrom.Faces[faceIndex].C;

            if (isPointFlat[pA]) {
                pFaceA = pA;
                if (isPointFlat[pB]) {
                    //pA flat
                    //pB flat
                }
                else {
                    //pA flat
                    //pC flat
                    int tmp = pB;
                    pB = pC;
                    pC = tmp;
                }
            }
            else {
                //pB flat
                //pC flat
                pFaceA = pB;
                pB = pC;
                pC = pA;
            }

            //Get Distance between meshFlat (distTri) and targetout where vertices +c are FlatPoints
            double distFlatC = meshFrom.Vertices[pFaceA].DistanceTo(meshFrom.Vertices[pC]);

            //Get vector between points in mesh
            Vector3d vFromFace = new Vector3d(meshFrom.Vertices[pB] - meshFrom.Vertices[pFaceA]);
            vFromFace.Unitize();
            Vector3d vFlatFace = new Vector3d(meshFlattened.Vertices[pB] - meshFlattened.Vertices[pFaceA]);
            vFlatFace.Unitize();
            Vector3d vFromFaceB = new Vector3d(meshFrom.Vertices[pC] - meshFrom.Vertices[pFaceA]);
            vFromFaceB.Unitize();

            //GET Angle between vector
            double d = Vector3d.VectorAngle(vFromFace, vFromFaceB);

            //Get normal of newFace
            double normSens = Vector3d.CrossProduct(vFromFace, vFromFaceB) * meshFrom.FaceNormals[faceIndex];

            Point3d ptFlatBSave;

            // The two candidates are the flat edge direction rotated by +d and by -d, scaled to
            // distFlatC and offset from the flat pFaceA, giving mirror images across the flat
            // edge.
            ptFlatBSave = new Point3d(Point3dTools.RotatePointOnXYPlane(new Point3d(vFlatFace), d) * distFlatC + meshFlattened.Vertices[pFaceA]);
            
            Vector3d vPickedNewFlat = new Vector3d(ptFlatBSave - meshFlattened.Vertices[pFaceA]);

            Point3d ptOtherFlatBSave = Point3dTools.RotatePointOnXYPlane(new Point3d(vFlatFace), -d) * distFlatC + meshFlattened.Vertices[pFaceA];

            //Check Rotation between Flat Rotation (Cross product) and normal orientation
            if (Vector3d.CrossProduct(vFlatFace, vPickedNewFlat) * Vector3d.ZAxis * normSens > 0) {

                meshFlattened.Vertices[pC] = (Point3f)ptFlatBSave;
            }
            else {
                meshFlattened.Vertices[pC] = (Point3f)ptOtherFlatBSave;
            }

            isPointFlat[pC] = true;

            isFaceFlat[faceIndex] = true;
        }


        /// <summary>
        /// Queues every not-yet-flat, not-yet-queued face that shares an edge with this face. Its
        /// own index is skipped because it was just marked flat.
        /// </summary>
        void PutAdjacentFacesEdges(int faceIndex) {
            int[] edgeIndices = meshFrom.TopologyEdges.GetEdgesForFace(faceIndex);
            foreach (int edge in edgeIndices) {
                int[] adjacentFaces = meshFrom.TopologyEdges.GetConnectedFaces(edge);
                foreach (int face in adjacentFaces) {
                    if (!isFaceFlat[face] && !faceToFlatten.Contains(face)) {
                        faceToFlatten.Add(face);
                    }
                }
            }
        }

        void PutAdjacentFacesOld(int faceIndex) {
            int[] FaceIndices = meshFrom.Faces.AdjacentFaces(faceIndex);

            foreach (int face in FaceIndices) {
                if (!isFaceFlat[face]) {
                    faceToFlatten.Add(face);
                }
            }
        }

        /// <summary>
        /// Returns the instance FlattenPoint reads, not a copy, so edits to it change later
        /// flattened points.
        /// </summary>
        public Mesh GetmeshFlattened() { return meshFlattened; }
    }
}
