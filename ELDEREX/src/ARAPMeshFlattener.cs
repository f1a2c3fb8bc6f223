using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Rhino;
using MathNet.Numerics.LinearAlgebra;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using System.Linq;


namespace ELDEREX
{
    /// <summary>
    /// ARAP (As-Rigid-As-Possible) 메시 펼침 알고리즘
    /// </summary>
    public class ARAPMeshFlattener
    {
      
        /// <summary>
        /// ARAP 방식으로 3D 메시를 2D로 펼치는 메서드
        /// </summary>
        /// <param name="inputMesh">펼치려는 3D 삼각형 메시</param>
        /// <param name="plane">UV 맵 생성을 위한 2D Map 평면</param>
        /// <param name="iterations">최적화 반복 횟수</param>
        /// <param name="tolerance">수렴 정밀도</param>
        /// <param name="fixBoundary">경계 정점 고정 여부</param>
        /// <returns>평면화된 2D 메시</returns>
        public static Mesh FlattenMeshARAP(Mesh inputMesh, Plane plane, int iterations = 50, double tolerance = 0.01, bool fixBoundary = true)
        {
            // Non-triangle faces are rejected because every later step reads only A, B and C of
            // each face, so a quad's fourth vertex would be dropped silently.
            if (!inputMesh.IsValid || inputMesh.Faces.Any(f => !f.IsTriangle))
            {
                throw new ArgumentException("Input mesh must be valid and consist of triangles only.");
            }

            Mesh flatMesh = inputMesh.DuplicateMesh();
            int vertexCount = flatMesh.Vertices.Count;
            Point3d[] vertices = flatMesh.Vertices.ToPoint3dArray();
            List<(int, int, int)> triangles = flatMesh.Faces.Select(f => (f.A, f.B, f.C)).ToList();
            // The start layout is the orthogonal projection onto the plane, taken in the plane's
            // own X/Y coordinates rather than world coordinates.
            Vector2d[] initialUV = vertices.Select(v => { plane.ClosestParameter(v, out double s, out double t); return new Vector2d(s, t); }).ToArray();
            Point3d[] previousPoints = vertices.Select(v => plane.ClosestPoint(v)).ToArray();

            // 경계 정점 식별
            HashSet<int> boundaryVertices = GetBoundaryVertices(flatMesh); 

            // 엣지 길이 맵 생성
            Dictionary<(int, int), double> originalEdgeLengths = GetEdgeLengths(inputMesh);

            // 반복적 최적화
            for (int iter = 0; iter < iterations; iter++)
            {
                // Rotations are refit each pass from the current layout, then the global solve
                // uses them; running the two steps in the other order would fit the layout to
                // stale rotations.
                Dictionary<int, Matrix<double>> localRotations = ComputeLocalRotations(vertices, initialUV, triangles);
                initialUV = SolveGlobalStep(vertices, initialUV, triangles, localRotations, boundaryVertices, fixBoundary, originalEdgeLengths);

                // Convergence is measured in 3D: each vertex's new position on the plane is
                // compared with its previous position, and that position becomes the reference for
                // the next pass.
                double maxDisplacement = 0;
                for (int i = 0; i < vertexCount; i++)
                {
                    Point3d uvPoint = plane.PointAt(initialUV[i].X, initialUV[i].Y);
                    maxDisplacement = Math.Max(maxDisplacement, (uvPoint - previousPoints[i]).Length);
                    previousPoints[i] = uvPoint;
                }

                // If the loop runs out of iterations first, the last layout is kept without any
                // warning.
                if (maxDisplacement < tolerance) break; // 수렴 조건
            }

            // 결과 반영
            for (int i = 0; i < flatMesh.Vertices.Count; i++)
            {
                // Vertices are overwritten in place with the flattened points, so the mesh's
                // vertex order and indices stay the same as the input's.
                flatMesh.Vertices[i] = (Point3f)plane.PointAt(initialUV[i].X, initialUV[i].Y);
            }

            AssignUVCoordinates(flatMesh, initialUV);

            // 경계가 겹치는 문제가 발생할 가능성 체크
            if (HasSelfIntersections(flatMesh))
            {
                RhinoApp.WriteLine("Warning: Flattened mesh contains self-intersections.");
            }

            flatMesh.Normals.ComputeNormals();
            // Compact runs after the UV assignment; it removes only unused vertices, so the UV
            // list stays aligned with the vertices.
            flatMesh.Compact();

            return flatMesh;
        }
        
        /// <summary>
        /// 메시의 모든 에지(pair of vertices)에 대한 길이를 계산하여 Dictionary로 반환합니다.
        /// (v1, v2)와 (v2, v1)은 동일한 에지로 처리됩니다.
        /// </summary>
        /// <param name="mesh">에지 길이를 추출할 메시</param>
        /// <returns>(vid_i, vid_j)를 Key로, 에지 길이를 Value로 갖는 Dictionary</returns>
        private static Dictionary<(int, int), double> GetEdgeLengths(Mesh mesh)
        {
            var edgeLengths = new Dictionary<(int, int), double>();

            // 모든 면을 순회하며 에지를 추출
            foreach (MeshFace face in mesh.Faces)
            {
                // 면의 세 에지를 처리
                AddEdgeLength(ref edgeLengths, mesh.Vertices[face.A], mesh.Vertices[face.B], face.A, face.B);
                AddEdgeLength(ref edgeLengths, mesh.Vertices[face.B], mesh.Vertices[face.C], face.B, face.C);
                AddEdgeLength(ref edgeLengths, mesh.Vertices[face.C], mesh.Vertices[face.A], face.C, face.A);
            }

            return edgeLengths;
        }

        /// <summary>
        /// 에지 길이를 Dictionary에 추가하는 헬퍼 함수
        /// </summary>
        private static void AddEdgeLength(ref Dictionary<(int, int), double> edgeLengths, Point3f v1, Point3f v2, int i1, int i2)
        {
            // Dictionary 키는 항상 (작은 인덱스, 큰 인덱스) 튜플로 정규화하여 (v1, v2)와 (v2, v1)를 동일하게 처리
            (int, int) edgeKey = (i1 < i2) ? (i1, i2) : (i2, i1);

            // A shared edge is met once from each adjacent face, and only the first length is
            // kept; both readings give the same length.
            if (!edgeLengths.ContainsKey(edgeKey))
            {
                edgeLengths[edgeKey] = v1.DistanceTo(v2);
            }
        }


        // 경계 정점 식별 (여기서는 단순 Topology 기반)
        private static HashSet<int> GetBoundaryVertices(Mesh mesh)
        {
            HashSet<int> boundaryVertices = new HashSet<int>();
            Dictionary<(int, int), int> edgeCount = new Dictionary<(int, int), int>();

            foreach (var face in mesh.Faces)
            {
                // 에지 키는 항상 작은 인덱스(p1)가 큰 인덱스(p2)보다 작도록 정렬 (p1 < p2)
                (int, int) edge1 = (face.A < face.B) ? (face.A, face.B) : (face.B, face.A);
                (int, int) edge2 = (face.B < face.C) ? (face.B, face.C) : (face.C, face.B);
                (int, int) edge3 = (face.C < face.A) ? (face.C, face.A) : (face.A, face.C);

                // 에지 횟수 증가
                edgeCount[edge1] = edgeCount.ContainsKey(edge1) ? edgeCount[edge1] + 1 : 1;
                edgeCount[edge2] = edgeCount.ContainsKey(edge2) ? edgeCount[edge2] + 1 : 1;
                edgeCount[edge3] = edgeCount.ContainsKey(edge3) ? edgeCount[edge3] + 1 : 1;
            }

            foreach (var edge in edgeCount)
            {
                // An edge used by just one face lies on an open border, so both of its ends count
                // as boundary vertices; a closed mesh yields an empty set.
                if (edge.Value == 1) // 경계 에지 판별 (1회만 등장)
                {
                    boundaryVertices.Add(edge.Key.Item1);
                    boundaryVertices.Add(edge.Key.Item2);
                }
            }

            return boundaryVertices;
        }
        // 로컬 회전 행렬 계산
        private static Dictionary<int, Matrix<double>> ComputeLocalRotations(Point3d[] vertices, Vector2d[] uv, List<(int, int, int)> triangles)
        {
            Dictionary<int, Matrix<double>> rotations = new Dictionary<int, Matrix<double>>();

            // triangles[i]는 (vid0, vid1, vid2) 튜플이므로, 이를 index로 저장
            for (int i = 0; i < triangles.Count; i++)
            {
                // triangles[i] 튜플에서 정점 ID를 안전하게 추출 (ValueTuple Decomposition)
                (int vid0, int vid1, int vid2) = triangles[i];

                // 원본 3D 삼각형의 엣지 벡터 (vid0을 기준)
                Vector3d v01 = vertices[vid1] - vertices[vid0];
                Vector3d v02 = vertices[vid2] - vertices[vid0];

                // UV 평면 레이아웃의 엣지 벡터 (vid0을 기준)
                Vector2d uv01 = uv[vid1] - uv[vid0];
                Vector2d uv02 = uv[vid2] - uv[vid0];

                // 2x2 공분산 행렬 (Cross-covariance matrix)
                Matrix<double> covariance = Matrix<double>.Build.Dense(2, 2);
                // The 3D edges are written in the triangle's own in-plane frame, so the fit holds
                // for any triangle orientation.
                Vector3d e1 = v01;
                e1.Unitize();
                Vector3d e2 = Vector3d.CrossProduct(Vector3d.CrossProduct(v01, v02), e1);
                e2.Unitize();
                Vector2d l01 = new Vector2d(v01 * e1, v01 * e2);
                Vector2d l02 = new Vector2d(v02 * e1, v02 * e2);
                covariance[0, 0] = uv01.X * l01.X + uv02.X * l02.X;
                covariance[0, 1] = uv01.X * l01.Y + uv02.X * l02.Y;
                covariance[1, 0] = uv01.Y * l01.X + uv02.Y * l02.X;
                covariance[1, 1] = uv01.Y * l01.Y + uv02.Y * l02.Y;

                // SVD 분해 (U * S * V^T)
                var svd = covariance.Svd(true);

                // R = U * V^T가 최적의 회전 행렬
                Matrix<double> R = svd.U * svd.VT;

                // 회전 행렬이 반사(Reflection)를 유도하지 않도록(Det=-1) 보정
                if (R.Determinant() < 0)
                {
                    // Flipping the sign of the second row of V^T flips the smaller singular
                    // direction, turning the reflection into the nearest proper rotation.
                    Matrix<double> corrected = svd.VT;
                    corrected[1, 0] *= -1;
                    corrected[1, 1] *= -1;
                    R = svd.U * corrected;
                }

                // Dictionary의 Key는 List 인덱스(i)를 사용
                rotations[i] = R * Matrix<double>.Build.DenseOfArray(new double[,] { { e1.X, e1.Y, e1.Z }, { e2.X, e2.Y, e2.Z } }); // 삼각형 i에 대한 최적 회전 행렬 R을 저장
            }

            return rotations;
        }

        // 전역 최적화 단계
        private static Vector2d[] SolveGlobalStep(
            Point3d[] vertices,
            Vector2d[] uv,
            List<(int, int, int)> triangles,
            Dictionary<int, Matrix<double>> rotations,
            HashSet<int> boundaryVertices,
            bool fixBoundary,
            Dictionary<(int, int), double> originalEdgeLengths)
        {
            int vertexCount = vertices.Length;

            // 희소 행렬
            Matrix<double> A = Matrix<double>.Build.Sparse(vertexCount * 2, vertexCount * 2);
            Vector<double> b = Vector<double>.Build.Dense(vertexCount * 2);

            double[] weights = new double[vertexCount];
            Vector<double> solution;
            Vector2d[] result;

            // 1. 구성 요소(Constraints) 추가 루프
            // triangles: List<(int, int, int)> 타입을 순회합니다.
            foreach ((int vid0, int vid1, int vid2) in triangles) // 튜플 분해 사용
            {
                // 엣지별 가중치 (균일 1.0)
                double w0 = 1.0;

                // 삼각형 인덱스로 회전 행렬 조회
                Matrix<double> R1 = rotations[triangles.IndexOf((vid0, vid1, vid2))];

                // 엣지 (0, 1) 및 (1, 0) 추가
                AddEdgeConstraints(A, b, vid0, vid1, w0, R1, vertices, uv);
                AddEdgeConstraints(A, b, vid1, vid0, w0, R1, vertices, uv);
                // Each directed edge pair adds 1 to the weight of both ends, so a vertex's weight
                // is twice its number of incident triangles.
                weights[vid0] += w0; weights[vid1] += w0;

                // 엣지 (1, 2) 및 (2, 1) 추가
                AddEdgeConstraints(A, b, vid1, vid2, w0, R1, vertices, uv);
                AddEdgeConstraints(A, b, vid2, vid1, w0, R1, vertices, uv);
                weights[vid1] += w0; weights[vid2] += w0;

                // 엣지 (2, 0) 및 (0, 2) 추가
                AddEdgeConstraints(A, b, vid2, vid0, w0, R1, vertices, uv);
                AddEdgeConstraints(A, b, vid0, vid2, w0, R1, vertices, uv);
                weights[vid2] += w0; weights[vid0] += w0;
            }


            // 2. 경계 조건(Boundary Conditions) 추가 루프
            for (int i = 0; i < vertexCount; i++)
            {
                if ((fixBoundary && boundaryVertices.Contains(i)) || (i == 0 && (!fixBoundary || boundaryVertices.Count == 0)))
                {
                    // A pinned vertex gets a unit diagonal and its current UV as the right side,
                    // and its off-diagonal entries from the edge loop are cleared.
                    A.ClearRow(i);
                    A.ClearRow(i + vertexCount);
                    A[i, i] = 1.0;
                    A[i + vertexCount, i + vertexCount] = 1.0;
                    b[i] = uv[i].X;
                    b[i + vertexCount] = uv[i].Y;
                }
                else
                {
                    // The diagonal is replaced here, not added to, so it discards the diagonal
                    // terms that AddEdgeConstraints built up.
                    A[i, i] = weights[i];
                    A[i + vertexCount, i + vertexCount] = weights[i];
                }
            }

            // 3. 선형 시스템 풀기
            solution = A.Solve(b);
            result = new Vector2d[vertexCount];

            // 4. 결과 추출
            for (int i = 0; i < vertexCount; i++)
            {
                result[i] = new Vector2d(solution[i], solution[i + vertexCount]);
            }

            return result;
        }

        // 엣지 기반 A 행렬 및 b 벡터 채우기 헬퍼 함수
        private static void AddEdgeConstraints(Matrix<double> A, Vector<double> rhsVector, int i, int j, double w, Matrix<double> R, Point3d[] vertices, Vector2d[] uv)
        {
            // 3D 엣지 벡터 계산
            Vector3d edgeVector = vertices[j] - vertices[i];

            // 2D로 투영된 엣지 벡터 (R 적용)
            Vector2d projected = new Vector2d(
                R[0, 0] * edgeVector.X + R[0, 1] * edgeVector.Y + R[0, 2] * edgeVector.Z,
                R[1, 0] * edgeVector.X + R[1, 1] * edgeVector.Y + R[1, 2] * edgeVector.Z
            );

            int vertexCount = vertices.Length;

            // A 행렬 채우기 (가중치 w를 2x2 블록에 적용)
            A[i, j] -= w;
            A[i + vertexCount, j + vertexCount] -= w;

            A[i, i] += w;
            A[i + vertexCount, i + vertexCount] += w;

            // b 벡터 채우기 (RHS)
            // b = w * R * (v_i - v_j)
            rhsVector[i] -= w * projected.X;
            rhsVector[i + vertexCount] -= w * projected.Y;
        }

        // UV 좌표 확정
        private static void AssignUVCoordinates(Mesh mesh, Vector2d[] uv)
        {
            Point2f[] uvCoords = uv.Select(v => new Point2f((float)v.X, (float)v.Y)).ToArray();

            // The coordinate list is rebuilt from scratch so that it holds exactly one UV per
            // vertex, in vertex order.
            mesh.TextureCoordinates.Clear(); // 기존 UV 데이터 초기화
            for (int i = 0; i < uvCoords.Length; i++)
            {
                mesh.TextureCoordinates.Add(uvCoords[i]);
            }
        }

        // 자가 교차 여부 확인
        private static bool HasSelfIntersections(Mesh mesh)
        {
            for (int i = 0; i < mesh.Faces.Count; i++)
            {
                // Every pair of faces is tested, which is quadratic in the face count.
                for (int j = i + 1; j < mesh.Faces.Count; j++)
                {
                    var tri1 = mesh.Faces[i];
                    var tri2 = mesh.Faces[j];

                    if (TriangleIntersects(mesh, tri1, tri2))
                        return true;
                }
            }
            return false;
        }

        // 삼각형 교차 체크 함수
        private static bool TriangleIntersects(Mesh mesh, MeshFace tri1, MeshFace tri2)
        {
            HashSet<int> tri1Set = new HashSet<int> { tri1.A, tri1.B, tri1.C };
            HashSet<int> tri2Set = new HashSet<int> { tri2.A, tri2.B, tri2.C };

            // This tests only whether the two faces share a vertex index, not whether they overlap
            // geometrically.
            return tri1Set.Intersect(tri2Set).Any();
        }
    }
}
