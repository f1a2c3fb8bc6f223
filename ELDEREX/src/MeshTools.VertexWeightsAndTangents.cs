using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rhino;
using Rhino.Geometry;
using Rhino.Geometry.Collections;

namespace ELDEREX
{
	public static partial class MeshTools
	{
		public static Rhino.Geometry.Point3d MiddlePointNormalized(
			Rhino.Geometry.Point3d A,
			Rhino.Geometry.Point3d B
		)
		{
			Rhino.Geometry.Point3d pt_out = new Rhino.Geometry.Point3d();

			pt_out.X = (A.X + B.X) / 2;
			pt_out.Y = (A.Y + B.Y) / 2;
			pt_out.Z = (A.Z + B.Z) / 2;

			// The midpoint is scaled to unit length, putting it on the unit sphere around the
			// origin; the norm is cast to float, so the result has single precision, and a
			// midpoint at the origin gives a zero norm.
			float norm = (float)System.Math.Sqrt((pt_out.X * pt_out.X) + (pt_out.Y * pt_out.Y) + (pt_out.Z * pt_out.Z));
			pt_out.X = pt_out.X / norm;
			pt_out.Y = pt_out.Y / norm;
			pt_out.Z = pt_out.Z / norm;

			return pt_out;
		}

		/// <summary>
		/// Each face becomes its own mesh with copied vertices, so the pieces share nothing with
		/// the input and can be moved independently.
		/// </summary>
		public static List<Rhino.Geometry.Mesh> ExplodeMeshSimple(Rhino.Geometry.Mesh arg_mesh)
		{
			List<Rhino.Geometry.Mesh> lst_mesh = new List<Rhino.Geometry.Mesh>();
			for (int i = 0; i < arg_mesh.Faces.Count; i++)
			{
				Mesh faceMesh = new Mesh();
				faceMesh.Vertices.Add(arg_mesh.Vertices[arg_mesh.Faces[i].A]);
				faceMesh.Vertices.Add(arg_mesh.Vertices[arg_mesh.Faces[i].B]);
				faceMesh.Vertices.Add(arg_mesh.Vertices[arg_mesh.Faces[i].C]);

				if (arg_mesh.Faces[i].IsQuad)
				{
					faceMesh.Vertices.Add(arg_mesh.Vertices[arg_mesh.Faces[i].D]);
				}

				// A face is either triangle or quad, so exactly one of these two branches adds a
				// face.
				if (arg_mesh.Faces[i].IsTriangle)
				{
					faceMesh.Faces.AddFace(0, 1, 2);
				}

				if (arg_mesh.Faces[i].IsQuad)
				{
					faceMesh.Faces.AddFace(0, 1, 2, 3);
				}

				faceMesh.RebuildNormals();

				lst_mesh.Add(faceMesh);
			}

			return lst_mesh;
		}

		public static Rhino.Geometry.Mesh HealMesh(Rhino.Geometry.Mesh mesh)
		{
			Mesh healedMesh = mesh.DuplicateMesh();
			// Identical vertices are merged first so later culling and orientation see the mesh as
			// connected.
			healedMesh.Vertices.CombineIdentical(true, true);
			healedMesh.Vertices.CullUnused();
			healedMesh.Faces.CullDegenerateFaces();
			healedMesh.RebuildNormals();
			healedMesh.UnifyNormals();

			// A closed mesh facing inward has a negative signed volume and is turned outward; open
			// meshes are left as they are.
			if (healedMesh.IsSolid && VolumeMassProperties.Compute(healedMesh, true, false, false, false)?.Volume < 0)
			{
				healedMesh.Flip(true, true, true);
			}

			healedMesh.Compact();
			return healedMesh;
		}

		public static int RemoveNonManifoldElements(Rhino.Geometry.Mesh mesh)
		{
			if (mesh == null)
			{
				return 0;
			}

			var facesToDelete = new System.Collections.Generic.HashSet<int>();
			MeshTopologyEdgeList topologyEdges = mesh.TopologyEdges;
			MeshTopologyVertexList topologyVertices = mesh.TopologyVertices;

			for (int i = 0; i < topologyEdges.Count; i++)
			{
				int[] connectedFaces = topologyEdges.GetConnectedFaces(i);
				// An edge shared by more than two faces is non-manifold; all faces on it are
				// removed, not just the extra ones.
				if (connectedFaces != null && connectedFaces.Length > 2)
				{
					foreach (int faceIndex in connectedFaces)
					{
						facesToDelete.Add(faceIndex);
					}
				}
			}

			for (int i = 0; i < topologyVertices.Count; i++)
			{
				int[] connectedEdges = topologyVertices.ConnectedEdges(i);
				if (connectedEdges != null)
				{
					int boundaryCount = 0;
					foreach (int edgeIndex in connectedEdges)
					{
						// A naked edge has exactly one face; more than two naked edges at one
						// vertex means several open sheets touch there.
						if (topologyEdges.GetConnectedFaces(edgeIndex).Length == 1)
						{
							boundaryCount++;
						}
					}

					if (boundaryCount > 2)
					{
						int[] connectedFaces = topologyVertices.ConnectedFaces(i);
						if (connectedFaces != null)
						{
							foreach (int faceIndex in connectedFaces)
							{
								facesToDelete.Add(faceIndex);
							}
						}
					}
				}
			}

			if (facesToDelete.Count == 0)
			{
				return 0;
			}

			// Indices are gathered in a set first, so a face found by both checks is deleted once
			// and the count returned is of distinct faces.
			mesh.Faces.DeleteFaces(facesToDelete);
			// Compact drops vertices orphaned by the deletion, so vertex indices held before this
			// call may no longer be valid.
			mesh.Compact();
			mesh.Normals.ComputeNormals();
			return facesToDelete.Count;
		}
		public static int RemoveFacesConnectedToNonManifoldVertex(Rhino.Geometry.Mesh mesh)
		{
			if (mesh == null)
			{
				return 0;
			}

			var facesToDelete = new System.Collections.Generic.HashSet<int>();
			MeshTopologyVertexList topologyVertices = mesh.TopologyVertices;
			MeshTopologyEdgeList topologyEdges = mesh.TopologyEdges;

			for (int i = 0; i < topologyVertices.Count; i++)
			{
				int[] connectedEdges = topologyVertices.ConnectedEdges(i);
				if (connectedEdges != null)
				{
					int boundaryCount = 0;
					foreach (int edgeIndex in connectedEdges)
					{
						// Count only naked (boundary) edges
						if (topologyEdges.GetConnectedFaces(edgeIndex).Length == 1)
						{
							boundaryCount++;
						}
					}

					// More than 2 boundary edges means it's a non-manifold node
					if (boundaryCount > 2)
					{
						int[] connectedFaces = topologyVertices.ConnectedFaces(i);
						if (connectedFaces != null)
						{
							foreach (int faceIndex in connectedFaces)
							{
								facesToDelete.Add(faceIndex);
							}
						}
					}
				}
			}

			if (facesToDelete.Count == 0)
			{
				return 0;
			}

			mesh.Faces.DeleteFaces(facesToDelete);
			mesh.Compact();
			mesh.Normals.ComputeNormals();
			return facesToDelete.Count;
		}
		public static int RemoveFacesConnectedToNonManifoldEdges(Rhino.Geometry.Mesh mesh)
		{
			if (mesh == null)
			{
				return 0;
			}

			var facesToDelete = new System.Collections.Generic.HashSet<int>();
			MeshTopologyEdgeList topologyEdges = mesh.TopologyEdges;

			for (int i = 0; i < topologyEdges.Count; i++)
			{
				int[] connectedFaces = topologyEdges.GetConnectedFaces(i);

				// In a standard manifold mesh, an edge connects either 1 (boundary) or 2 (interior) faces.
				// If it connects more than 2, it represents a non-manifold junction.
				if (connectedFaces != null && connectedFaces.Length > 2)
				{
					foreach (int faceIndex in connectedFaces)
					{
						facesToDelete.Add(faceIndex);
					}
				}
			}

			if (facesToDelete.Count == 0)
			{
				return 0;
			}

			mesh.Faces.DeleteFaces(facesToDelete);
			mesh.Compact();
			mesh.Normals.ComputeNormals();
			return facesToDelete.Count;
		}

		public static void TangentsOnMeshVertexFromCurves(Rhino.Geometry.Mesh arg_mesh, List<Curve> arg_lst_curves, out Rhino.Geometry.Vector3d[] out_tab_tangents, out double[] out_tab_distances)
		{
			int vertexCount = arg_mesh.Vertices.Count;

			// Allouer les tableaux de résultats
			Vector3d[] tangents_in = new Vector3d[vertexCount];
			double[] distances_in = new double[vertexCount];

			for (int i = 0; i < vertexCount; i++)
			{
				tangents_in[i] = new Vector3d(0, 0, 0);
			}

			// S'assurer que les normales existent avant de lancer le parallélisme (pour éviter les accès concurrents)
			if (arg_mesh.Normals == null || arg_mesh.Normals.Count < arg_mesh.Vertices.Count)
			{
				arg_mesh.RebuildNormals();
			}

			// Boucle parallèle
			Parallel.For(0, vertexCount, i =>
			{
				// Notez le passage des arrays en 'ref'
				MeshTools.TangentOnVerticeMesh(arg_mesh, i, arg_lst_curves, ref tangents_in, ref distances_in);
			});

			// Assignation des résultats aux paramètres de sortie
			out_tab_tangents = tangents_in;
			out_tab_distances = distances_in;
		}

		/// <summary>
		/// Update one vertex
		/// </summary>
		public static void TangentOnVerticeMesh(
			Rhino.Geometry.Mesh arg_mesh,
			int arg_vertexIndex,
			List<Rhino.Geometry.Curve> arg_lst_curves,
			ref Rhino.Geometry.Vector3d[] ref_tab_tangents,
			ref double[] ref_tab_distances)
		{
			// Without a normal for every vertex the slot is left as is: the zero tangent set by
			// the caller and a distance of 0.
			if (arg_mesh.Normals == null || arg_mesh.Normals.Count < arg_mesh.Vertices.Count)
			{
				return;
			}
			if (arg_lst_curves == null || arg_lst_curves.Count < 1)
			{
				return;
			}

			// compute tangent on this node
			double distance = Double.MaxValue;
			double new_distance = 0;
			double param_on_curve = 0;
			// The default (1,0,0) is used when no curve returns a closest point, and the distance
			// then stays Double.MaxValue.
			Vector3d tangent_node = new Vector3d(1, 0, 0);
			if (arg_lst_curves[0].ClosestPoint(arg_mesh.Vertices[arg_vertexIndex], out param_on_curve))
			{
				distance = new Rhino.Geometry.Point3d(arg_mesh.Vertices[arg_vertexIndex]).DistanceTo(arg_lst_curves[0].PointAt(param_on_curve));
				tangent_node = arg_lst_curves[0].TangentAt(param_on_curve);
			}
			for (int i = 1; i < arg_lst_curves.Count; i++)
			{
				if (arg_lst_curves[i].ClosestPoint(arg_mesh.Vertices[arg_vertexIndex], out param_on_curve))
				{
					new_distance = new Rhino.Geometry.Point3d(arg_mesh.Vertices[arg_vertexIndex]).DistanceTo(arg_lst_curves[i].PointAt(param_on_curve));
					if (new_distance < distance)
					{
						distance = new_distance;
						tangent_node = arg_lst_curves[i].TangentAt(param_on_curve);
					}
				}
			}

			// The double cross product with the normal projects the curve tangent onto the vertex
			// tangent plane; its length shrinks with the sine of the angle, so the result is not
			// unit length.
			ref_tab_tangents[arg_vertexIndex] =
				Vector3d.CrossProduct(
				Vector3d.CrossProduct(
				tangent_node,
				new Vector3d(arg_mesh.Normals[arg_vertexIndex])),
				new Vector3d(arg_mesh.Normals[arg_vertexIndex]));

			// A tangent parallel to the normal projects to zero; X is then set to 1 so the slot
			// never holds a zero vector.
			if (ref_tab_tangents[arg_vertexIndex].Length == 0)
			{
				ref_tab_tangents[arg_vertexIndex].X = 1;
			}
			ref_tab_distances[arg_vertexIndex] = distance;
		}


		public static void TangentsOnMeshEdgesFromCurves(
			Rhino.Geometry.Mesh arg_mesh,
			List<Rhino.Geometry.Curve> arg_lst_curves,
			out Rhino.Geometry.Vector3d[] out_tab_tangentsOnEdges,
			out double[] out_tab_anglesOnEdge)
		{
			int edgeCount = arg_mesh.TopologyEdges.Count;
			Vector3d[] tab_tangents_Edges = new Vector3d[arg_mesh.TopologyEdges.Count];
			double[] tab_anglesEdges = new double[arg_mesh.TopologyEdges.Count];

			// S'assurer que tout existe avant le traitement parallèle
			if (arg_mesh.Normals == null || arg_mesh.Normals.Count < arg_mesh.Vertices.Count)
			{
				arg_mesh.RebuildNormals();
			}

			// Boucle parallèle
			Parallel.For(0, edgeCount, i =>
			{
				MeshTools.TangentOnEdgeMesh(arg_mesh, i, arg_lst_curves, ref tab_tangents_Edges, ref tab_anglesEdges);
			});

			// Assignation aux paramètres de sortie
			out_tab_tangentsOnEdges = tab_tangents_Edges;
			out_tab_anglesOnEdge = tab_anglesEdges;
		}

		public static void TangentOnEdgeMesh(
			 Rhino.Geometry.Mesh arg_mesh,
			 int arg_edgeIndex,
			 List<Rhino.Geometry.Curve> arg_lst_curves,
			 ref Rhino.Geometry.Vector3d[] ref_tab_tangents,
			 ref double[] ref_tab_angles)
		{
			if (arg_mesh.Normals == null || arg_mesh.Normals.Count < arg_mesh.Vertices.Count)
			{
				return;
			}
			if (arg_lst_curves == null || arg_lst_curves.Count < 1)
			{
				return;
			}

			// compute tangent on this edge
			double dist = Double.MaxValue;
			double newDist = 0;
			double paramOnCurve = 0;
			Vector3d tangentEdge = new Vector3d(1, 0, 0);

			Line edgeLine = arg_mesh.TopologyEdges.EdgeLine(arg_edgeIndex);
			// The edge is matched to curves by its midpoint only.
			Rhino.Geometry.Point3d edgeMidpoint = edgeLine.PointAt(0.5);

			double angleOnEdge = 0;
			if (arg_lst_curves[0].ClosestPoint(edgeMidpoint, out paramOnCurve))
			{
				dist = edgeMidpoint.DistanceTo(arg_lst_curves[0].PointAt(paramOnCurve));
				tangentEdge = arg_lst_curves[0].TangentAt(paramOnCurve);

				angleOnEdge = Vector3d.VectorAngle(tangentEdge, edgeLine.Direction);
				// The angle is folded into 0..pi/2 because an edge has no preferred direction; 2.5
				// rad becomes about 0.64 rad.
				if (angleOnEdge > (Math.PI / 2))
				{
					angleOnEdge = Math.PI - angleOnEdge;
				}
			}

			for (int i = 1; i < arg_lst_curves.Count; i++)
			{
				if (arg_lst_curves[i].ClosestPoint(edgeMidpoint, out paramOnCurve))
				{
					newDist = edgeMidpoint.DistanceTo(arg_lst_curves[i].PointAt(paramOnCurve));
					if (newDist < dist)
					{
						dist = newDist;
						tangentEdge = arg_lst_curves[i].TangentAt(paramOnCurve);

						angleOnEdge = Vector3d.VectorAngle(tangentEdge, edgeLine.Direction);
						if (angleOnEdge > (Math.PI / 2))
						{
							angleOnEdge = Math.PI - angleOnEdge;
						}
					}
				}
			}

			ref_tab_tangents[arg_edgeIndex] = tangentEdge;
			ref_tab_angles[arg_edgeIndex] = angleOnEdge;
		}

		public static Mesh TwistedTorusMesh(double R1, int nR1, double R2, int nR2, int twist, double coeff, double c2)
		{
			Mesh surface = new Mesh();
			double R3;

			// Vertices
			for (int j = 0; j < nR1; j++)
			{
				for (int i = 0; i < nR2; i++)
				{
					// s runs around the tube and t around the main ring; adding twist*t to s turns
					// the tube section twist times per lap.
					double s = j * System.Math.PI * 2.0 / nR1;
					double t = i * System.Math.PI * 2.0 / nR2;

					// The tube radius varies with s: with coeff=0.2 and c2=3 it goes between
					// 0.8*R2 and 1.2*R2 three times around the section.
					R3 = R2 * (1.0 + coeff * System.Math.Cos(s * c2));

					// Calcul des coordonnées du sommet pour le maillage de forme torique
					double px = (R1 + R3 * Math.Cos(s + (twist * t))) * Math.Cos(t);
					double py = (R1 + R3 * Math.Cos(s + (twist * t))) * Math.Sin(t);
					double pz = R3 * Math.Sin(s + (twist * t));

					// Ajout du sommet
					surface.Vertices.Add(px, py, pz);
				}
			}

			// Faces
			for (int j = 0; j < nR1; j++)
			{
				for (int i = 0; i < nR2; i++)
				{
					int i0 = j * nR2 + i;
					// Indices wrap with modulo so the last row and column join the first, closing
					// the torus without duplicate vertices.
					int i1 = j * nR2 + ((i + 1) % nR2);
					int i2 = ((j + 1) % nR1) * nR2 + i;
					int i3 = ((j + 1) % nR1) * nR2 + ((i + 1) % nR2);

					surface.Faces.AddFace(i0, i1, i3, i2);
				}
			}

			// The weld with zero tolerance merges coincident vertices so normals are smooth across
			// the whole surface.
			surface.Weld(0.0);

			// Recalculer les normales du maillage
			surface.RebuildNormals();

			return surface;
		}

		public static Mesh TwistedTorusMeshWithUV(double R1, int nR1, double R2, int nR2, int twist, double coeff, double c2)
		{
			Mesh surface = new Mesh();
			double R3;

			// Vertices (nR1 + 1) x (nR2 + 1)
			for (int j = 0; j <= nR1; j++)
			{
				for (int i = 0; i <= nR2; i++)
				{
					double s = j * Math.PI * 2.0 / nR1;
					double t = i * Math.PI * 2.0 / nR2;

					R3 = R2 * (1.0 + coeff * Math.Cos(s * c2));

					double px = (R1 + R3 * Math.Cos(s + (twist * t))) * Math.Cos(t);
					double py = (R1 + R3 * Math.Cos(s + (twist * t))) * Math.Sin(t);
					double pz = R3 * Math.Sin(s + (twist * t));

					surface.Vertices.Add(px, py, pz);
				}
			}

			// quad faces
			for (int j = 0; j < nR1; j++)
			{
				for (int i = 0; i < nR2; i++)
				{
					int i0 = j * (nR2 + 1) + i;
					int i1 = j * (nR2 + 1) + (i + 1);
					int i2 = (j + 1) * (nR2 + 1) + i;
					int i3 = (j + 1) * (nR2 + 1) + (i + 1);

					surface.Faces.AddFace(i0, i1, i3, i2);
				}
			}

			// uv (u colonnes, v lignes) right order
			surface.TextureCoordinates.Clear();
			for (int j = 0; j <= nR1; j++)
			{
				for (int i = 0; i <= nR2; i++)
				{
					// One texture coordinate per vertex, added in the same order as the vertices;
					// u follows j and v follows i.
					surface.TextureCoordinates.Add(new Rhino.Geometry.Point2f((float)j / nR1, (float)i / nR2));
				}
			}

			surface.RebuildNormals();
			return surface;
		}

		public static void WeightOnVerticeMeshFromCurve(
			 Rhino.Geometry.Mesh arg_mesh,
			 List<Rhino.Geometry.Curve> arg_lst_curves,
			 List<double> arg_lst_weightsCurve,
			 double maxDistance,
			 out double[] out_tab_weightsVertex,
			 out bool[] out_tab_fixedVertex)
		{
			int vertexCount = arg_mesh.Vertices.Count;

			// Allouer les tableaux de résultats
			double[] ref_tab_weightsVertex = new double[vertexCount];
			bool[] ref_tab_fixedVertex = new bool[vertexCount];

			// Boucle parallèle
			Parallel.For(0, vertexCount, i =>
			{
				// Notez le passage des arrays en 'ref' pour que la méthode les modifie directement
				MeshTools.WeightOnVertexMesh(
					arg_mesh,
					i,
					maxDistance,
					arg_lst_curves,
					arg_lst_weightsCurve,
					ref ref_tab_weightsVertex,
					ref ref_tab_fixedVertex);
			});

			// Assignation des résultats aux paramètres de sortie
			out_tab_weightsVertex = ref_tab_weightsVertex;
			out_tab_fixedVertex = ref_tab_fixedVertex;
		}


		public static void WeightOnVertexMesh(
			Rhino.Geometry.Mesh arg_mesh,
			int arg_vertexIndex,
			double maxDistance,
			List<Rhino.Geometry.Curve> arg_lst_curves,
			List<double> arg_lst_weightsCurve,
			ref double[] ref_tab_weightsVertex,
			ref bool[] ref_tab_fixedVertex)
		{
			double distance = Double.MaxValue;
			double new_distance = 0;
			double param_on_curve = 0;

			for (int i = 0; i < arg_lst_curves.Count; i++)
			{
				if (arg_lst_curves[i].ClosestPoint(arg_mesh.Vertices[arg_vertexIndex], out param_on_curve))
				{
					new_distance = new Rhino.Geometry.Point3d(arg_mesh.Vertices[arg_vertexIndex]).DistanceTo(arg_lst_curves[i].PointAt(param_on_curve));
					// A vertex is weighted only by curves within maxDistance; the closest such
					// curve wins, and vertices out of reach stay at weight 0 and not fixed.
					if (new_distance < maxDistance && new_distance < distance)
					{
						distance = new_distance;
						ref_tab_weightsVertex[arg_vertexIndex] = arg_lst_weightsCurve[i];
						ref_tab_fixedVertex[arg_vertexIndex] = true;
					}
				}
			}
		}

		public static void WeightOnVerticeMeshFromPoints(
			Rhino.Geometry.Mesh arg_mesh,
			List<Rhino.Geometry.Point3d> arg_lst_points,
			List<double> arg_lst_weightsPoints,
			double maxDistance,
			out double[] out_tab_weightsVertex,
			out bool[] out_tab_fixedVertex)
		{
			int vertexCount = arg_mesh.Vertices.Count;

			out_tab_weightsVertex = new double[vertexCount];
			out_tab_fixedVertex = new bool[vertexCount];

			// Parcourt chaque point et trouve le vertex de mesh le plus proche
			for (int i = 0; i < arg_lst_points.Count; i++)
			{
				// ClosestMeshPoint returns null when nothing lies within maxDistance, and that
				// point is skipped.
				MeshPoint closestMeshPoint = arg_mesh.ClosestMeshPoint(arg_lst_points[i], maxDistance);

				if( closestMeshPoint == null )
				{
					continue;
				}

				// Détermine lequel des sommets de la face est le plus proche du point
				int closestVert = -1;
				Rhino.Geometry.Point3f pt = (Rhino.Geometry.Point3f)arg_mesh.PointAt(closestMeshPoint);

				double smallestDist = double.MaxValue;
				double d = arg_mesh.Vertices[arg_mesh.Faces[closestMeshPoint.FaceIndex].A].DistanceTo(pt);
				if (d < smallestDist) { closestVert = arg_mesh.Faces[closestMeshPoint.FaceIndex].A; smallestDist = d; }
				d = arg_mesh.Vertices[arg_mesh.Faces[closestMeshPoint.FaceIndex].B].DistanceTo(pt);
				if (d < smallestDist) { closestVert = arg_mesh.Faces[closestMeshPoint.FaceIndex].B; smallestDist = d; }
				d = arg_mesh.Vertices[arg_mesh.Faces[closestMeshPoint.FaceIndex].C].DistanceTo(pt);
				if (d < smallestDist) { closestVert = arg_mesh.Faces[closestMeshPoint.FaceIndex].C; smallestDist = d; }
				// D is read for triangles too; there it repeats C, so the comparison still picks
				// one of the three corners.
				d = arg_mesh.Vertices[arg_mesh.Faces[closestMeshPoint.FaceIndex].D].DistanceTo(pt);
				if (d < smallestDist) { closestVert = arg_mesh.Faces[closestMeshPoint.FaceIndex].D; }

				if (closestVert >= 0)
				{
					// Several points landing on one vertex overwrite each other; the last point in
					// the list wins.
					out_tab_weightsVertex[closestVert] = arg_lst_weightsPoints[i];
					out_tab_fixedVertex[closestVert] = true;
				}
			}
		}

		public static void KernelWeightOnVerticeMeshFromPoints(
			Rhino.Geometry.Mesh arg_mesh,
			List<Rhino.Geometry.Point3d> arg_lst_points,
			List<double> lst_kernelRadius,
			int KernelType,
			bool add,
			out double[] out_tab_weightsVertex)
		{
			int vertexCount = arg_mesh.Vertices.Count;

			out_tab_weightsVertex = new double[vertexCount];



			Function1DAbstract kernel = new KernelGaussian();
			// The search radius is the kernel radius times this factor: the Gaussian has unbounded
			// support so it is searched out to 5 radii, while the other kernels use 1.1 radii to
			// take in their full support with some margin.
			double kernelRadMult = 1.1;
			switch (KernelType)
			{
				case 0:
					kernel = new KernelGaussian();
					kernelRadMult = 5.0;
					break;
				case 1:
					kernel = new KernelSquare();
					kernelRadMult = 1.1;
					break;
				case 2:
					kernel = new KernelTriangle();
					kernelRadMult = 1.1;
					break;
				case 3:
					kernel = new KernelEpanechnikov();
					kernelRadMult = 1.1;
					break;
				case 4:
					kernel = new KernelCircle();
					kernelRadMult = 1.1;
					break;
				default:
					kernel = new KernelGaussian();
					kernelRadMult = 5.0;
					break;
			}

			CloudUniquePoints3D cpt3d = new CloudUniquePoints3D(arg_mesh.Vertices.ToList());



			// Parcourt chaque point et trouve les vertex de mesh dans le rayon du kernel
			for (int i = 0; i < arg_lst_points.Count; i++)
			{
				List<int> lstPointIndex = cpt3d.GetIndexes(arg_lst_points[i], lst_kernelRadius[i] * kernelRadMult).ToList();
				foreach (int idx in lstPointIndex)
				{
					// Distance is divided by the kernel radius, so the kernel is evaluated in
					// units of radius; a zero radius makes this infinite or NaN.
					double dist = arg_lst_points[i].DistanceTo(arg_mesh.Vertices[idx]) / lst_kernelRadius[i];

					// add sums contributions from overlapping points; otherwise each vertex keeps
					// the strongest single contribution.
					if (add)
					{
						out_tab_weightsVertex[idx] += kernel.Evaluate(dist);
					}
					else
					{
						out_tab_weightsVertex[idx] = Math.Max(kernel.Evaluate(dist), out_tab_weightsVertex[idx]);
					}
				}
			}
		}

		/// <summary>
		/// Splits a scalar field mesh into multiple sub-meshes based on an interval.
		/// Version with optional parallelism and interpolated iso-boundary vertices.
		/// </summary>
		/// <param name="mesh">The input mesh containing the scalar field.</param>
		/// <param name="values">The scalar values at each vertex of the mesh.</param>
		/// <param name="isoValues"> is an ordered list of x values representing boundaries (e.g. 0,10,20 for 2 subdivisions).</param>
		/// <param name="tolerance">Geometric tolerance for vertex welding.</param>
		/// <param name="parallel">True to enable multithreading (recommended for large meshes).</param>
		/// <returns>An array of meshes representing the intervals: [x0,x1], [x1,x2], ..., [xn-1,xn]. A single iso-value outside the field range returns a copy of the mesh.</returns>
		public static Mesh[] MeshIsoSplitting_GeminiImproved(Mesh mesh, IReadOnlyList<double> values, List<double> isoValues, double tolerance, bool parallel = true)
		{
			// --- Step 1: Input Validation ---
			if (mesh == null || !mesh.IsValid)
			{
				throw new ArgumentException("Provided mesh is null or invalid.", nameof(mesh));
			}
			// Extra values past the vertex count are accepted, but the single-iso min and max also
			// read those extra entries.
			if (values == null || values.Count < mesh.Vertices.Count)
			{
				throw new ArgumentException("Values list size must match or exceed vertex count.", nameof(values));
			}
			if (isoValues == null || isoValues.Count == 0)
			{
				throw new ArgumentException("At least one iso-value is required.", nameof(isoValues));
			}

			var isos = new List<double>(isoValues);

			// Handle the edge case: if only one iso-value is provided, we must verify if it actually belongs to the mesh domain.
			if (isos.Count == 1)
			{
				double fieldMin = values.Min();
				double fieldMax = values.Max();
				if (isos[0] > fieldMin && isos[0] < fieldMax)
				{
					isos.Insert(0, fieldMin);
					isos.Add(fieldMax);
				}
				else
				{
					// The field does not intersect the provided single iso-value (e.g. fully above or below).
					// We return a clone of the mesh as a single chunk since it resides entirely in one interval if we extended it.
					return new Mesh[] { mesh.DuplicateMesh() };
				}
			}

			// N iso values give N-1 bands; isos are used in the given order, so an unsorted list
			// gives intervals whose ends are swapped.
			int intervalCount = isos.Count - 1;
			Mesh[] subMeshes = new Mesh[intervalCount];

			// --- Step 2: Execution Engine ---
			Action<int> computeRegionStrategy = (i) =>
			{
				// Each task writes only its own slot and reads the mesh and values, so bands can
				// run in parallel.
				subMeshes[i] = ExtractIsoMeshBand(mesh, values, isos[i], isos[i + 1], tolerance);
			};

			if (parallel)
			{
				// Topology is built lazily, so it is built here once before the bands read it.
				int topologyVertexCount = mesh.TopologyVertices.Count;
				int topologyEdgeCount = mesh.TopologyEdges.Count;
				Parallel.For(0, intervalCount, computeRegionStrategy);
			}
			else
			{
				for (int i = 0; i < intervalCount; i++)
				{
					computeRegionStrategy(i);
				}
			}

			return subMeshes;
		}
		public static Mesh ExtractIsoMeshBand(Mesh mesh, IReadOnlyList<double> values, double minValue, double maxValue, double tolerance)
		{
			// Interval.IncludesParameter is inclusive of both ends, so a vertex whose value equals
			// a shared iso goes into both neighbouring bands.
			var interval = new Interval(minValue, maxValue);
			Mesh outputMesh = new Mesh();

			int vertexCounter = -1;
			// Maps input vertex index to output index, -1 meaning not yet in the output; snapped
			// boundary vertices are added later through the same map.
			int[] meshVertexToOutputIndex = new int[mesh.Vertices.Count];
			for (int i = 0; i < meshVertexToOutputIndex.Length; i++)
			{
				meshVertexToOutputIndex[i] = -1;
			}

			// Vertices Included in the Field Range
			for (int i = 0; i < mesh.Vertices.Count; i++)
			{
				if (interval.IncludesParameter(values[i]))
				{
					outputMesh.Vertices.Add(mesh.Vertices[i]);
					meshVertexToOutputIndex[i] = ++vertexCounter;
				}
			}

			// --- Step 2: Pre-compute Interpolated Boundary Vertices ---
			int edgeCount = mesh.TopologyEdges.Count;
			int[] edgeMinIsoVertexIndex = new int[edgeCount];
			int[] edgeMaxIsoVertexIndex = new int[edgeCount];
			for (int i = 0; i < edgeCount; i++)
			{
				edgeMinIsoVertexIndex[i] = -1;
				edgeMaxIsoVertexIndex[i] = -1;
			}

			for (int edgeIdx = 0; edgeIdx < edgeCount; edgeIdx++)
			{
				IndexPair vPair = mesh.TopologyEdges.GetTopologyVertices(edgeIdx);
				// Only the first mesh vertex of each topology vertex is used, so values on
				// coincident unwelded vertices are assumed to match.
				int idxA = mesh.TopologyVertices.MeshVertexIndices(vPair.I)[0];
				int idxB = mesh.TopologyVertices.MeshVertexIndices(vPair.J)[0];

				double valA = values[idxA];
				double valB = values[idxB];

				Interval edgeSpan = new Interval(valA, valB);

				// An edge yields a lower-iso vertex only if the iso lies within its value span
				// inclusive of the ends and the ends differ, so flat edges never divide by zero in
				// t.
				if (edgeSpan.IncludesParameter(minValue, true) && Math.Abs(valA - valB) > double.Epsilon)
				{
					// Linear interpolation of the field along the edge: with valA=2, valB=6 and
					// minValue=3, t=0.25, so the point lies a quarter of the way from A to B.
					double t = (minValue - valA) / (valB - valA);
					Point3d intersectPt = (Point3d)mesh.Vertices[idxA] + (t * ((Point3d)mesh.Vertices[idxB] - (Point3d)mesh.Vertices[idxA]));

					double distA = intersectPt.DistanceTo(mesh.Vertices[idxA]);
					double distB = intersectPt.DistanceTo(mesh.Vertices[idxB]);

					// An interpolated point is kept only if it is more than tolerance from both
					// ends; otherwise the nearer end vertex stands in, so no sliver vertex sits
					// next to an existing one.
					if (distA > tolerance && distB > tolerance) // Non-welded, clean interpolated vertex
					{
						outputMesh.Vertices.Add(intersectPt);
						edgeMinIsoVertexIndex[edgeIdx] = ++vertexCounter;
					}
					else // Welded: Snap to the closer existing mesh vertex in our output subset
					{
						// The snapped end vertex is added to the output even if its value is
						// outside the interval, so faces can still close onto the boundary there.
						int snappedMeshIdx = (distA <= tolerance) ? idxA : idxB;
						if (meshVertexToOutputIndex[snappedMeshIdx] == -1)
						{
							outputMesh.Vertices.Add(mesh.Vertices[snappedMeshIdx]);
							meshVertexToOutputIndex[snappedMeshIdx] = ++vertexCounter;
						}
					}
				}

				// Same rule as the lower iso, applied to maxValue; one edge can hold both iso
				// vertices when its span covers the whole interval.
				if (edgeSpan.IncludesParameter(maxValue, true) && Math.Abs(valA - valB) > double.Epsilon)
				{
					double t = (maxValue - valA) / (valB - valA);
					Point3d intersectPt = (Point3d)mesh.Vertices[idxA] + (t * ((Point3d)mesh.Vertices[idxB] - (Point3d)mesh.Vertices[idxA]));

					double distA = intersectPt.DistanceTo(mesh.Vertices[idxA]);
					double distB = intersectPt.DistanceTo(mesh.Vertices[idxB]);

					if (distA > tolerance && distB > tolerance)
					{
						outputMesh.Vertices.Add(intersectPt);
						edgeMaxIsoVertexIndex[edgeIdx] = ++vertexCounter;
					}
					else
					{
						int snappedMeshIdx = (distA <= tolerance) ? idxA : idxB;
						if (meshVertexToOutputIndex[snappedMeshIdx] == -1)
						{
							outputMesh.Vertices.Add(mesh.Vertices[snappedMeshIdx]);
							meshVertexToOutputIndex[snappedMeshIdx] = ++vertexCounter;
						}
					}
				}
			}

			// --- Step 3: Optimized Topology Filling Loop ---
			List<int> faceLocalIndices = new List<int>(8);
			List<int> cleanFaceIndices = new List<int>(8);

			for (int faceIdx = 0; faceIdx < mesh.Faces.Count; faceIdx++)
			{
				int[] faceEdges = mesh.TopologyEdges.GetEdgesForFace(faceIdx, out bool[] edgeIsAligned);

				faceLocalIndices.Clear();
				cleanFaceIndices.Clear();

				for (int i = 0; i < faceEdges.Length; i++)
				{
					int eIdx = faceEdges[i];
					IndexPair vPair = mesh.TopologyEdges.GetTopologyVertices(eIdx);

					int vLocalI = vPair.I;
					int vLocalJ = vPair.J;
					if (!edgeIsAligned[i])
					{
						int tmp = vLocalI; vLocalI = vLocalJ; vLocalJ = tmp;
					}

					int origMeshIdxI = mesh.TopologyVertices.MeshVertexIndices(vLocalI)[0];
					int origMeshIdxJ = mesh.TopologyVertices.MeshVertexIndices(vLocalJ)[0];

					// Contribution: The end vertex if it falls in our interval
					if (meshVertexToOutputIndex[origMeshIdxI] > -1)
					{
						faceLocalIndices.Add(meshVertexToOutputIndex[origMeshIdxI]);
					}

					// Contribution: Iso-vertices generated by this edge crossing
					bool isGoingUp = values[origMeshIdxI] < values[origMeshIdxJ];
					int isoFirst = isGoingUp ? edgeMinIsoVertexIndex[eIdx] : edgeMaxIsoVertexIndex[eIdx];
					int isoSecond = isGoingUp ? edgeMaxIsoVertexIndex[eIdx] : edgeMinIsoVertexIndex[eIdx];

					if (isoFirst > -1)
					{
						faceLocalIndices.Add(isoFirst);
					}
					if (isoSecond > -1)
					{
						faceLocalIndices.Add(isoSecond);
					}
				}

				// Clean duplicates or adjacent indices that share the EXACT same vertex footprint
				// We preserve legitimate duplications for separate geometric topological corners
				for (int i = 0; i < faceLocalIndices.Count; i++)
				{
					int currentIdx = faceLocalIndices[i];
					// Only filter out adjacent topological overlaps to preserve tessellation sanity
					if (cleanFaceIndices.Count == 0 || (cleanFaceIndices[cleanFaceIndices.Count - 1] != currentIdx))
					{
						cleanFaceIndices.Add(currentIdx);
					}
				}

				// The polygon is cyclic, so a last index equal to the first closes on itself and
				// is dropped.
				if (cleanFaceIndices.Count > 1 && cleanFaceIndices[0] == cleanFaceIndices[cleanFaceIndices.Count - 1])
				{
					cleanFaceIndices.RemoveAt(cleanFaceIndices.Count - 1);
				}

				// Standard Fan Triangulation (safe for N-gons and complex quad strips)
				if (cleanFaceIndices.Count >= 3)
				{
					// Fan triangulation from the first index; a clipped polygon with k vertices
					// gives k-2 triangles, e.g. a clipped quad with 5 vertices gives 3.
					for (int n = 0; n < cleanFaceIndices.Count - 2; n++)
					{
						outputMesh.Faces.AddFace(
							cleanFaceIndices[0],
							cleanFaceIndices[n + 1],
							cleanFaceIndices[n + 2]
						);
					}
				}
			}

			// --- Step 4: Post-Processing ---
			outputMesh.Vertices.CombineIdentical(true, true);
			outputMesh.Faces.CullDegenerateFaces();
			outputMesh.Vertices.CullUnused();
			outputMesh.RebuildNormals();
			outputMesh.Compact();

			return outputMesh;
		}

		public static Mesh[] MeshIsoSplitting_GeminiImproved_old(Mesh mesh, IReadOnlyList<double> values, List<double> isoValues, double tolerance, bool parallel = true)
		{
			// --- Step 1: Input Validation ---
			if (mesh == null || !mesh.IsValid)
			{
				throw new ArgumentException("Provided mesh is null or invalid.", nameof(mesh));
			}
			if (values == null || values.Count < mesh.Vertices.Count)
			{
				throw new ArgumentException("Values list size must match or exceed vertex count.", nameof(values));
			}
			if (isoValues == null || isoValues.Count == 0)
			{
				throw new ArgumentException("At least one iso-value is required.", nameof(isoValues));
			}

			var isos = new List<double>(isoValues);

			// Handle the edge case: if only one iso-value is provided, we must verify if it actually belongs to the mesh domain.
			if (isos.Count == 1)
			{
				double fieldMin = values.Min();
				double fieldMax = values.Max();
				if (isos[0] > fieldMin && isos[0] < fieldMax)
				{
					isos.Insert(0, fieldMin);
					isos.Add(fieldMax);
				}
				else
				{
					// The field does not intersect the provided single iso-value (e.g. fully above or below).
					// We return a clone of the mesh as a single chunk since it resides entirely in one interval if we extended it.
					return new Mesh[] { mesh.DuplicateMesh() };
				}
			}

			int intervalCount = isos.Count - 1;
			Mesh[] subMeshes = new Mesh[intervalCount];

			// --- Step 2: Execution Engine ---
			Action<int> computeRegionStrategy = (i) =>
			{
				subMeshes[i] = ExtractIsoMeshBand(mesh, values, isos[i], isos[i + 1], tolerance);
			};

			if (parallel)
			{
				// Topology is built lazily, so it is built here once before the bands read it.
				int topologyVertexCount = mesh.TopologyVertices.Count;
				int topologyEdgeCount = mesh.TopologyEdges.Count;
				Parallel.For(0, intervalCount, computeRegionStrategy);
			}
			else
			{
				for (int i = 0; i < intervalCount; i++)
				{
					computeRegionStrategy(i);
				}
			}

			return subMeshes;
		}

	}

}
