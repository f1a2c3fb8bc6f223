/*
 * Refines a Rhino mesh by one subdivision step and carries a per-vertex scalar weight map, and in
 * one variant per-vertex fixed flags, onto the refined vertices. The two quad-producing methods
 * build every new point and weight in three passes (face points, then edge points, then
 * repositioned original vertices). Each pass reads the lists filled by the earlier passes. They
 * then concatenate those lists in that order, so a new vertex index is i for face i, F + k for
 * topology edge k, and F + E + v for original vertex v. That layout is what the face-building loop
 * relies on. LoopSubdivideWeights instead splits triangles at edge midpoints and keeps the
 * original vertices in front.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.Geometry;
using ELDEREX;

namespace ELDEREX {

	public static partial class MeshTools {

		/// <summary>
		/// Returns the refined mesh, a fixed flag per new vertex and a weight per new vertex, all
		/// in the face/edge/vertex index order. Fixed flags only change positions, never weights.
		/// </summary>
		public static Tuple<Mesh, List<bool>, List<double>> SubdivideMesh(Mesh arg_mesh, List<bool> arg_lst_fixedVertices, List<double> arg_lst_weights) {

			// A null flag list is replaced by a fresh one; a non-null list is padded in place
			// below, so the caller's list grows to the vertex count. Entries beyond the vertex
			// count are ignored.
			if (arg_lst_fixedVertices == null) {
				arg_lst_fixedVertices = new List<bool>() { false };
			}
			if (arg_lst_fixedVertices.Count == 0) {
				arg_lst_fixedVertices.Add(false);
			}
			if (arg_lst_fixedVertices.Count < arg_mesh.Vertices.Count) {
				for (int i = arg_lst_fixedVertices.Count; i < arg_mesh.Vertices.Count; i++) {
					arg_lst_fixedVertices.Add(false);
				}
			}
			
			// At least one weight per mesh vertex is required; extra weights are ignored.
			if (arg_lst_weights.Count < arg_mesh.Vertices.Count) {
				throw (new Exception("Not enough weights for the SubdivideMeshAndWeightMap in ELDEREX.MeshTools "));
			}


			// The added, edge and moved lists are filled in that order and concatenated later.
			// Edge and vertex passes index into the face lists by face index, and the vertex pass
			// indexes the edge lists by topology edge index.
			List<Point3d> lst_pts_subdivedMeshVertices = new List<Point3d>();

			List<Point3d> lst_addedVertices = new List<Point3d>();
			List<Point3d> lst_pts_edgesCenter = new List<Point3d>();
			List<Point3d> lst_pts_movedVertices = new List<Point3d>();

			List<double> lst_addedVerticesWeights = new List<double>();
			List<double> lst_addedEdgesWeights = new List<double>();
			List<double> lst_subdivedWeights2 = new List<double>();

			List<bool> lst_fixedVertices_Faces = new List<bool>();
			List<bool> lst_fixedVertices_Edges = new List<bool>();
			List<bool> lst_fixedVertices_Vertices = new List<bool>();

			double val_d_weightValue;

			for (int i = 0; i < arg_mesh.Faces.Count; i++) {
				
				//WEIGHTS
				//en 1er ajout les centres des faces
				if (arg_mesh.Faces[i].IsQuad) {
					// Face weight is the plain corner average, e.g. a quad with corner weights 1,
					// 2, 3, 4 gets 10 / 4 = 2.5.
					val_d_weightValue = (arg_lst_weights[arg_mesh.Faces[i].A] + arg_lst_weights[arg_mesh.Faces[i].B] + arg_lst_weights[arg_mesh.Faces[i].C] + arg_lst_weights[arg_mesh.Faces[i].D]) / 4;
				} else {
					val_d_weightValue = (arg_lst_weights[arg_mesh.Faces[i].A] + arg_lst_weights[arg_mesh.Faces[i].B] + arg_lst_weights[arg_mesh.Faces[i].C]) / 3;
				}
				lst_addedVerticesWeights.Add(val_d_weightValue);

				Point3d pt_faceCenter;
				if (arg_mesh.Faces[i].IsQuad) {
				
					pt_faceCenter = ((Point3d)arg_mesh.Vertices[arg_mesh.Faces[i].A] + (Point3d)arg_mesh.Vertices[arg_mesh.Faces[i].B] + (Point3d)arg_mesh.Vertices[arg_mesh.Faces[i].C] + (Point3d)arg_mesh.Vertices[arg_mesh.Faces[i].D]) / 4;

					// A face point is flagged fixed only when every corner of the face is fixed.
					if (arg_lst_fixedVertices[arg_mesh.Faces[i].A]) {
						if (arg_lst_fixedVertices[arg_mesh.Faces[i].B]) {
							if (arg_lst_fixedVertices[arg_mesh.Faces[i].C]) {
								if (arg_lst_fixedVertices[arg_mesh.Faces[i].D]) {
									lst_fixedVertices_Faces.Add(true);
								} else {
									lst_fixedVertices_Faces.Add(false);
								}
							} else {
								lst_fixedVertices_Faces.Add(false);
							}
						} else {
							lst_fixedVertices_Faces.Add(false);
						}
					} else {
						lst_fixedVertices_Faces.Add(false);
					}
				} else {

					pt_faceCenter = ((Point3d)arg_mesh.Vertices[arg_mesh.Faces[i].A] + (Point3d)arg_mesh.Vertices[arg_mesh.Faces[i].B] + (Point3d)arg_mesh.Vertices[arg_mesh.Faces[i].C]) / 3;

					if (arg_lst_fixedVertices[arg_mesh.Faces[i].A]) {
						if (arg_lst_fixedVertices[arg_mesh.Faces[i].B]) {
							if (arg_lst_fixedVertices[arg_mesh.Faces[i].C]) {
								lst_fixedVertices_Faces.Add(true);
							} else {
								lst_fixedVertices_Faces.Add(false);
							}
						} else {
							lst_fixedVertices_Faces.Add(false);
						}
					} else {
						lst_fixedVertices_Faces.Add(false);
					}
				}

				//ajouter les sommets pour la subdivided mesh
				lst_addedVertices.Add(pt_faceCenter);
			}


			//puis pour les bords des faces
			double val_d_divideValue;
			// Edge points are indexed by topology edge, so vertices welded across faces share one
			// edge point.
			for (int i = 0; i < arg_mesh.TopologyEdges.Count; i++){

				//topologie de la mesh
				IndexPair segmentPtsIndex = arg_mesh.TopologyEdges.GetTopologyVertices(i);
				// A topology vertex may map to several mesh vertices; the first one supplies the
				// weight and position.
				int ptControl_0Index = arg_mesh.TopologyVertices.MeshVertexIndices(segmentPtsIndex.I)[0];
				int ptControl_1Index = arg_mesh.TopologyVertices.MeshVertexIndices(segmentPtsIndex.J)[0];

				//WEIGHTS
				val_d_divideValue = 2;

				//moyenne des poids des deux extremites
				val_d_weightValue = arg_lst_weights[ptControl_0Index] + arg_lst_weights[ptControl_1Index];
				//des faces aajcentes si pas bord
				int[] connectedFacesIndex = arg_mesh.TopologyEdges.GetConnectedFaces(i);
				// An edge with two faces averages both endpoint weights and both face-point
				// weights: endpoints 1 and 3 with face weights 2 and 4 give (1 + 3 + 2 + 4) / 4 =
				// 2.5. An edge with any other face count uses only the endpoints: (1 + 3) / 2 = 2.
				if (connectedFacesIndex.Length == 2) {
					val_d_divideValue = 4;
					val_d_weightValue += lst_addedVerticesWeights[connectedFacesIndex[0]] + lst_addedVerticesWeights[connectedFacesIndex[1]];
				}
				val_d_weightValue /= val_d_divideValue;
				lst_addedEdgesWeights.Add(val_d_weightValue);

				//POSITIONS
				bool bln_edgeFixed = false;
				// An edge is fixed when both endpoints are fixed; such an edge keeps its plain
				// midpoint below, so it stays on the original segment.
				if (arg_lst_fixedVertices[ptControl_0Index] && arg_lst_fixedVertices[ptControl_1Index]) {
					lst_fixedVertices_Edges.Add(true);
					bln_edgeFixed = true;
				} else {
					lst_fixedVertices_Edges.Add(false);
				}
				val_d_divideValue = 2;
				// The endpoint sum is divided by 2 for a plain midpoint, or by 4 once the two face
				// points are added.
				Point3d pt_edgeCenter = arg_mesh.Vertices[ptControl_0Index] + arg_mesh.Vertices[ptControl_1Index];
				//l'ajout des faces adjacentes au point 'edge point' seulement si pas bord et pas fixe
				if (connectedFacesIndex.Length == 2 && !bln_edgeFixed) {
                    val_d_divideValue = 4;
					pt_edgeCenter += lst_addedVertices[connectedFacesIndex[0]] + lst_addedVertices[connectedFacesIndex[1]];
				}
				pt_edgeCenter /= val_d_divideValue;

				lst_pts_edgesCenter.Add(pt_edgeCenter);
			}

			//puis pour les sommets
			bool[] lst_bln_edgePtsStatus = arg_mesh.GetNakedEdgePointStatus();

			// Maps each original vertex index to the faces that use it.
			Dictionary<int, List<int>> lst_connectedFaces_Vertices = FastGetVertexFaces(arg_mesh);

			for (int i = 0; i < arg_mesh.Vertices.Count; i++){
				
				//et réactualiser les vertices fixed safeTags
				lst_fixedVertices_Vertices.Add(arg_lst_fixedVertices[i]);

				// Distinct makes a face that lists the same vertex twice count once, so divide
				// below is the number of distinct adjacent faces.
				int[] indexFaces = lst_connectedFaces_Vertices[i].Distinct().ToArray();
				int[] indexEdges = arg_mesh.TopologyVertices.ConnectedEdges(arg_mesh.TopologyVertices.TopologyVertexIndex(i));

				//POSITIONS
				Point3d pt_vertMoved = Point3d.Origin;
				// A fixed vertex keeps its original position, but still receives a smoothed weight
				// below.
				if (arg_lst_fixedVertices[i]) {
					pt_vertMoved = arg_mesh.Vertices[i];
				} else if (lst_bln_edgePtsStatus[i]) { //pour deplacer les points sur les bords du mesh on additionne les points adjacents edges et le point

					// For a boundary vertex each single-face edge contributes its edge point plus
					// the vertex itself. With the usual two boundary edges this gives (E1 + E2 +
					// 2P) / 4.
					for (int k = 0; k < indexEdges.Length; k++) {
						
						if(arg_mesh.TopologyEdges.GetConnectedFaces(indexEdges[k]).Length == 1) {
							pt_vertMoved += lst_pts_edgesCenter[indexEdges[k]] + (Point3d)arg_mesh.Vertices[i];
						}
					}
					pt_vertMoved /= 4;
				} else {
					// N is the distinct face count, while the edge term is averaged over the
					// connected topology edges.
					double divide = indexFaces.Length;
					//on additionne les points des faces adjacentes
					for (int k = 0; k < indexFaces.Length; k++){
						pt_vertMoved += lst_addedVertices[indexFaces[k]] / indexFaces.Length;
					}
					for (int k = 0; k < indexEdges.Length; k++){
						IndexPair segmentPtsIndex = arg_mesh.TopologyEdges.GetTopologyVertices(indexEdges[k]);
						// Each connected edge adds the sum of its two original endpoints, averaged
						// over the edges, so this term is twice the mean edge midpoint.
						pt_vertMoved += ((Point3d)arg_mesh.TopologyVertices[segmentPtsIndex.I] + (Point3d)arg_mesh.TopologyVertices[segmentPtsIndex.J]) / indexEdges.Length;
					}
					//  (N-3)*P
					pt_vertMoved += (Point3d)arg_mesh.Vertices[i] * (divide - 3);
					//  divided by N *P = (F + 2E + (N-3)P)/N
					pt_vertMoved /= divide;
				}
				lst_pts_movedVertices.Add(pt_vertMoved);


				//WEIGHTS
				val_d_weightValue = 0;

				// Boundary weight follows the same pattern as boundary position: edge weights 2
				// and 4 with own weight 3 give (2 + 3 + 4 + 3) / 4 = 3.
				if (lst_bln_edgePtsStatus[i]) {
					for (int j = 0; j < indexEdges.Length; j++) {
						if (arg_mesh.TopologyEdges.GetConnectedFaces(indexEdges[j]).Length == 1) {
							val_d_weightValue += lst_addedEdgesWeights[indexEdges[j]] + arg_lst_weights[i];
						}
					}
					val_d_weightValue /= 4;
				}
				else {
					// Interior weight is (face mean + endpoint-pair mean + (N - 3)·w) / N. With
					// all weights 1 and four faces and edges this is (1 + 2 + 1) / 4 = 1, so a
					// constant map stays constant.
					double divide = indexFaces.Length;

					//le point prend la moyenne des faces autour 
					for (int j = 0; j < indexFaces.Length; j++) {

						val_d_weightValue += lst_addedVerticesWeights[indexFaces[j]] / divide;
					}
					//le poids de sa position + la moyenne des faces = FE
					for (int j = 0; j < indexEdges.Length; j++) {
						IndexPair segmentPtsIndex = arg_mesh.TopologyEdges.GetTopologyVertices(indexEdges[j]);
						val_d_weightValue += (arg_lst_weights[arg_mesh.TopologyVertices.MeshVertexIndices(segmentPtsIndex.I)[0]] + arg_lst_weights[arg_mesh.TopologyVertices.MeshVertexIndices(segmentPtsIndex.J)[0]]) / indexEdges.Length;
					}
					val_d_weightValue += (divide - 3.0) * arg_lst_weights[i];
					val_d_weightValue /= divide;
				}
				lst_subdivedWeights2.Add(val_d_weightValue);
			}


			// Weights are concatenated in the same face, edge, vertex order as the positions, so
			// weight j belongs to new vertex j.
			List<double> temp_weights = new List<double>();

			///on renvois le mesh
			temp_weights.AddRange(lst_addedVerticesWeights);
			temp_weights.AddRange(lst_addedEdgesWeights);
			temp_weights.AddRange(lst_subdivedWeights2);

			lst_pts_subdivedMeshVertices.AddRange(lst_addedVertices);
			lst_pts_subdivedMeshVertices.AddRange(lst_pts_edgesCenter);
			lst_pts_subdivedMeshVertices.AddRange(lst_pts_movedVertices);

			// The face flag list becomes the full flag list by appending edge and vertex flags in
			// that same order.
			lst_fixedVertices_Faces.AddRange(lst_fixedVertices_Edges);
			lst_fixedVertices_Faces.AddRange(lst_fixedVertices_Vertices);

			Mesh tempMesh = new Mesh();
			tempMesh.Vertices.AddVertices(lst_pts_subdivedMeshVertices);

			// Each original face is split around its face point into one quad per corner, using
			// the index layout built above.
			for (int i = 0; i < arg_mesh.Faces.Count; i++) {

				if (arg_mesh.Faces[i].IsQuad) {
					int ptControlId_0 = arg_mesh.TopologyEdges.GetEdgeIndex(arg_mesh.TopologyVertices.TopologyVertexIndex(arg_mesh.Faces[i].A), arg_mesh.TopologyVertices.TopologyVertexIndex(arg_mesh.Faces[i].B));
					int ptControlId_1 = arg_mesh.TopologyEdges.GetEdgeIndex(arg_mesh.TopologyVertices.TopologyVertexIndex(arg_mesh.Faces[i].B), arg_mesh.TopologyVertices.TopologyVertexIndex(arg_mesh.Faces[i].C));
					int ptControlId_2 = arg_mesh.TopologyEdges.GetEdgeIndex(arg_mesh.TopologyVertices.TopologyVertexIndex(arg_mesh.Faces[i].C), arg_mesh.TopologyVertices.TopologyVertexIndex(arg_mesh.Faces[i].D));
					int ptControlId_3 = arg_mesh.TopologyEdges.GetEdgeIndex(arg_mesh.TopologyVertices.TopologyVertexIndex(arg_mesh.Faces[i].D), arg_mesh.TopologyVertices.TopologyVertexIndex(arg_mesh.Faces[i].A));
					
					int ptId_0 = i;
					// Example: a single quad has F = 1 and E = 4, so the face point is 0, edge
					// points are 1 to 4, and corner A maps to 5 + A.
					int ptId_1 = (arg_mesh.Faces.Count) + arg_mesh.TopologyEdges.Count + arg_mesh.Faces[i].A;
					int ptId_2 = (arg_mesh.Faces.Count) + ptControlId_0;
					int ptId_3 = (arg_mesh.Faces.Count) + arg_mesh.TopologyEdges.Count + arg_mesh.Faces[i].B;
					int ptId_4 = (arg_mesh.Faces.Count) + ptControlId_1;
					int ptId_5 = (arg_mesh.Faces.Count) + arg_mesh.TopologyEdges.Count + arg_mesh.Faces[i].C;
					int ptId_6 = (arg_mesh.Faces.Count) + ptControlId_2;
					int ptId_7 = (arg_mesh.Faces.Count) + arg_mesh.TopologyEdges.Count + arg_mesh.Faces[i].D;
					int ptId_8 = (arg_mesh.Faces.Count) + ptControlId_3;

					// Each quad pairs a corner's moved vertex with its two neighbouring edge
					// points and the face point, giving four quads per original quad.
					tempMesh.Faces.AddFace(new MeshFace(ptId_0, ptId_8, ptId_1, ptId_2)); 
					tempMesh.Faces.AddFace(new MeshFace(ptId_0, ptId_6, ptId_7, ptId_8)); 
					tempMesh.Faces.AddFace(new MeshFace(ptId_0, ptId_4, ptId_5, ptId_6));
					tempMesh.Faces.AddFace(new MeshFace(ptId_0, ptId_2, ptId_3, ptId_4));

				}
				else {
					int ptControlId_0 = arg_mesh.TopologyEdges.GetEdgeIndex(arg_mesh.TopologyVertices.TopologyVertexIndex(arg_mesh.Faces[i].A), arg_mesh.TopologyVertices.TopologyVertexIndex(arg_mesh.Faces[i].B));
					int ptControlId_1 = arg_mesh.TopologyEdges.GetEdgeIndex(arg_mesh.TopologyVertices.TopologyVertexIndex(arg_mesh.Faces[i].B), arg_mesh.TopologyVertices.TopologyVertexIndex(arg_mesh.Faces[i].C));
					int ptControlId_2 = arg_mesh.TopologyEdges.GetEdgeIndex(arg_mesh.TopologyVertices.TopologyVertexIndex(arg_mesh.Faces[i].C), arg_mesh.TopologyVertices.TopologyVertexIndex(arg_mesh.Faces[i].A));
			
					int ptId_0 = i;
					int ptId_1 = (arg_mesh.Faces.Count) + arg_mesh.TopologyEdges.Count + arg_mesh.Faces[i].A;
					int ptId_2 = (arg_mesh.Faces.Count) + ptControlId_0;
					int ptId_3 = (arg_mesh.Faces.Count) + arg_mesh.TopologyEdges.Count + arg_mesh.Faces[i].B;
					int ptId_4 = (arg_mesh.Faces.Count) + ptControlId_1;
					int ptId_5 = (arg_mesh.Faces.Count) + arg_mesh.TopologyEdges.Count + arg_mesh.Faces[i].C;
					int ptId_6 = (arg_mesh.Faces.Count) + ptControlId_2;
					
					// A triangle yields three quads, one per corner, in the same pattern.
					tempMesh.Faces.AddFace(new MeshFace(ptId_0, ptId_6, ptId_1, ptId_2)); 
					tempMesh.Faces.AddFace(new MeshFace(ptId_0, ptId_2, ptId_3, ptId_4)); 
					tempMesh.Faces.AddFace(new MeshFace(ptId_0, ptId_4, ptId_5, ptId_6)); 

				}
			}

			tempMesh.RebuildNormals();
			// Weights are passed through SingletonLicence before being returned; the mesh and
			// flags are returned as built.
			return new Tuple<Mesh, List<bool>, List<double>>(tempMesh, lst_fixedVertices_Faces, SingletonLicence.Instance.ApplyLicenceToListDouble(temp_weights, 1));
		}



		/// <summary>
		/// This matches SubdivideMesh without fixed flags. Interior vertices use the raw edge
		/// midpoints and endpoint weights for the 2E term, as in SubdivideMesh.
		/// </summary>
		public static Tuple<Mesh, List<double>> SubdivideMeshAndWeightMap(Mesh arg_mesh, List<double> arg_lst_weights) {

			// At least one weight per vertex is required; extras are ignored.
			if (arg_lst_weights.Count < arg_mesh.Vertices.Count) {
				throw (new Exception("Not enough weights for the SubdivideMeshAndWeightMap in ELDEREX.MeshTools "));
			}


			List<Point3d> lst_addedVertices = new List<Point3d>();
			List<Point3d> lst_addedEdgesVertices = new List<Point3d>();
			List<Point3d> lst_addedVerticeVertices = new List<Point3d>();
			List<double> weightsAddedVertices = new List<double>();
			List<double> weightsAddedEdges = new List<double>();
			List<double> lst_subdivedWeights2 = new List<double>();

			double divideValue;
			double myValue;

			// First pass: one face point and corner-average weight per face, stored by face index.
			for (int i = 0; i < arg_mesh.Faces.Count; i++) {
				
				//WEIGHTS
				//en 1er ajout les centres des faces
				if (arg_mesh.Faces[i].IsQuad) {
					myValue = (arg_lst_weights[arg_mesh.Faces[i].A] + arg_lst_weights[arg_mesh.Faces[i].B] + arg_lst_weights[arg_mesh.Faces[i].C] + arg_lst_weights[arg_mesh.Faces[i].D]) / 4;
				} else {
					myValue = (arg_lst_weights[arg_mesh.Faces[i].A] + arg_lst_weights[arg_mesh.Faces[i].B] + arg_lst_weights[arg_mesh.Faces[i].C]) / 3;
				}
				weightsAddedVertices.Add(myValue);

				Point3d newPt;
				if (arg_mesh.Faces[i].IsQuad) {
					newPt = ((Point3d)arg_mesh.Vertices[arg_mesh.Faces[i].A] + (Point3d)arg_mesh.Vertices[arg_mesh.Faces[i].B] + (Point3d)arg_mesh.Vertices[arg_mesh.Faces[i].C] + (Point3d)arg_mesh.Vertices[arg_mesh.Faces[i].D]) / 4;
				} else {
					newPt = ((Point3d)arg_mesh.Vertices[arg_mesh.Faces[i].A] + (Point3d)arg_mesh.Vertices[arg_mesh.Faces[i].B] + (Point3d)arg_mesh.Vertices[arg_mesh.Faces[i].C]) / 3;
				}
				//ajouter les sommets pour la subdivided mesh
				lst_addedVertices.Add(newPt);
			}


			//puis pour les bords des faces
			for (int i = 0; i < arg_mesh.TopologyEdges.Count; i++){

				//topologie de la mesh
				IndexPair segmentPtsIndex = arg_mesh.TopologyEdges.GetTopologyVertices(i);
				int pt_control_0_Index = arg_mesh.TopologyVertices.MeshVertexIndices(segmentPtsIndex.I)[0];
				int pt_control_1_Index = arg_mesh.TopologyVertices.MeshVertexIndices(segmentPtsIndex.J)[0];

				//WEIGHTS
				divideValue = 2;

				//moyenne des poids des deux extremites
				myValue = arg_lst_weights[pt_control_0_Index] + arg_lst_weights[pt_control_1_Index];
				//des faces aajcentes si pas bord
				int[] connectedFacesIndex = arg_mesh.TopologyEdges.GetConnectedFaces(i);
				// Two-face edges average endpoints and adjacent face points (divide by 4).
				// Single-face edges, and edges with more than two faces, average only the
				// endpoints (divide by 2). The same rule applies to weight and position.
				if (connectedFacesIndex.Length == 2) {
					divideValue = 4;
					myValue += weightsAddedVertices[connectedFacesIndex[0]] + weightsAddedVertices[connectedFacesIndex[1]];
				}
				myValue /= divideValue;
				weightsAddedEdges.Add(myValue);


				//POSITIONS
				Point3d newPt = arg_mesh.Vertices[pt_control_0_Index] + arg_mesh.Vertices[pt_control_1_Index];
				//l'ajout des faces adjacentes au point 'edge point' seulement si pas bord
				if (connectedFacesIndex.Length == 2) {
                    divideValue = 4;
					newPt += lst_addedVertices[connectedFacesIndex[0]] + lst_addedVertices[connectedFacesIndex[1]];
				}
				else {
					divideValue = 2;
				}

				newPt /= divideValue;
				lst_addedEdgesVertices.Add(newPt);
			}

			//puis pour les sommets
			bool[] edgePointStatus = arg_mesh.GetNakedEdgePointStatus();

			// Vertex-to-face adjacency is built inline here without Distinct, so a face naming one
			// vertex twice is counted twice for it.
			Dictionary<int, List<int>> connectedFaces = new Dictionary<int, List<int>>();
			for (int i = 0; i < arg_mesh.Vertices.Count; i++){
				connectedFaces[i] = new List<int>();
			}
			for (int i = 0; i < arg_mesh.Faces.Count; i++){
				connectedFaces[arg_mesh.Faces[i].A].Add(i);
				connectedFaces[arg_mesh.Faces[i].B].Add(i);
				connectedFaces[arg_mesh.Faces[i].C].Add(i);
				if (arg_mesh.Faces[i].IsQuad) {
					connectedFaces[arg_mesh.Faces[i].D].Add(i);
				}
			}
			for (int i = 0; i < arg_mesh.Vertices.Count; i++){
				int[] indexFaces = connectedFaces[i].ToArray();
				int[] indexEdges = arg_mesh.TopologyVertices.ConnectedEdges(arg_mesh.TopologyVertices.TopologyVertexIndex(i));

				//WEIGHTS
				myValue = 0;
				// For boundary vertices the weight sums each single-face edge weight plus the own
				// weight, then divides by 4. The position below follows the same rule.
				if (edgePointStatus[i]) {
					for (int j = 0; j < indexEdges.Length; j++) {
						if (arg_mesh.TopologyEdges.GetConnectedFaces(indexEdges[j]).Length == 1) {
							myValue += weightsAddedEdges[indexEdges[j]] + arg_lst_weights[i];
						}
					}
					myValue /= 4;
				}
				else {
					double divide = indexFaces.Length;

					//le point prend la moyenne des faces autour 
					for (int j = 0; j < indexFaces.Length; j++) {

						myValue += weightsAddedVertices[indexFaces[j]] / divide;
					}
					//le poids des edge points adjacents = 2E
					for (int j = 0; j < indexEdges.Length; j++) {
						// Here 2E is the sum of both endpoint weights per edge, averaged over the edges.
						IndexPair segmentPtsIndex = arg_mesh.TopologyEdges.GetTopologyVertices(indexEdges[j]);
						myValue += (arg_lst_weights[arg_mesh.TopologyVertices.MeshVertexIndices(segmentPtsIndex.I)[0]] + arg_lst_weights[arg_mesh.TopologyVertices.MeshVertexIndices(segmentPtsIndex.J)[0]]) / indexEdges.Length;
					}
					myValue += (divide - 3.0) * arg_lst_weights[i];
					myValue /= divide;
				}
				lst_subdivedWeights2.Add(myValue);


				//POSITIONS
				Point3d newPt = Point3d.Origin;
				// Boundary position is (sum over single-face edges of edge point + P) / 4.
				if (edgePointStatus[i]) { //pour deplacer les points sur les bords du mesh on additionne les points adjacents edges et le point

					for (int j = 0; j < indexEdges.Length; j++) {
						if (arg_mesh.TopologyEdges.GetConnectedFaces(indexEdges[j]).Length == 1) {
							newPt += lst_addedEdgesVertices[indexEdges[j]] + (Point3d)arg_mesh.Vertices[i]; 
						}
					}
					newPt /= 4;
				} else {
					double divide = indexFaces.Length;
					//on additionne les points des faces adjacentes
					for (int j = 0; j < indexFaces.Length; j++){
						newPt += lst_addedVertices[indexFaces[j]] / indexFaces.Length;
					}
					for (int j = 0; j < indexEdges.Length; j++){
                        // Here E is the mean of the original edge midpoints, doubled, as in
                        // SubdivideMesh.
                        IndexPair segmentPtsIndex = arg_mesh.TopologyEdges.GetTopologyVertices(indexEdges[j]);
                        newPt += ((Point3d)arg_mesh.TopologyVertices[segmentPtsIndex.I] + (Point3d)arg_mesh.TopologyVertices[segmentPtsIndex.J]) / indexEdges.Length;
					}
					//  (N-3)*P
					newPt += (Point3d)arg_mesh.Vertices[i] * (divide - 3);
					//  divided by N *P = (F + 2E + (N-3)P)/N
					newPt /= divide;
				}
				lst_addedVerticeVertices.Add(newPt);
			}


			// Weights and vertices are concatenated in the face, edge, vertex order the face loop
			// indexes into.
			List<double> temp_weights = new List<double>();
			///on renvois le mesh
			temp_weights.AddRange(weightsAddedVertices);
			temp_weights.AddRange(weightsAddedEdges);
			temp_weights.AddRange(lst_subdivedWeights2);

			List<Point3d> temp_vertices = new List<Point3d>();
			temp_vertices.AddRange(lst_addedVertices);
			temp_vertices.AddRange(lst_addedEdgesVertices);
			temp_vertices.AddRange(lst_addedVerticeVertices);

			Mesh tempMesh = new Mesh();
			tempMesh.Vertices.AddVertices(temp_vertices);

			// Builds the faces from the same index layout as SubdivideMesh: i for the face point,
			// F + edge, F + E + vertex.
			for (int i = 0; i < arg_mesh.Faces.Count; i++) {

				if (arg_mesh.Faces[i].IsQuad) {
					int ptControlId_0 = arg_mesh.TopologyEdges.GetEdgeIndex(arg_mesh.TopologyVertices.TopologyVertexIndex(arg_mesh.Faces[i].A), arg_mesh.TopologyVertices.TopologyVertexIndex(arg_mesh.Faces[i].B));
					int ptControlId_1 = arg_mesh.TopologyEdges.GetEdgeIndex(arg_mesh.TopologyVertices.TopologyVertexIndex(arg_mesh.Faces[i].B), arg_mesh.TopologyVertices.TopologyVertexIndex(arg_mesh.Faces[i].C));
					int ptControlId_2 = arg_mesh.TopologyEdges.GetEdgeIndex(arg_mesh.TopologyVertices.TopologyVertexIndex(arg_mesh.Faces[i].C), arg_mesh.TopologyVertices.TopologyVertexIndex(arg_mesh.Faces[i].D));
					int ptControlId_3 = arg_mesh.TopologyEdges.GetEdgeIndex(arg_mesh.TopologyVertices.TopologyVertexIndex(arg_mesh.Faces[i].D), arg_mesh.TopologyVertices.TopologyVertexIndex(arg_mesh.Faces[i].A));
					
					int ptId_0 = i;
					int ptId_1 = (arg_mesh.Faces.Count) + arg_mesh.TopologyEdges.Count + arg_mesh.Faces[i].A;
					int ptId_2 = (arg_mesh.Faces.Count) + ptControlId_0;
					int ptId_3 = (arg_mesh.Faces.Count) + arg_mesh.TopologyEdges.Count + arg_mesh.Faces[i].B;
					int ptId_4 = (arg_mesh.Faces.Count) + ptControlId_1;
					int ptId_5 = (arg_mesh.Faces.Count) + arg_mesh.TopologyEdges.Count + arg_mesh.Faces[i].C;
					int ptId_6 = (arg_mesh.Faces.Count) + ptControlId_2;
					int ptId_7 = (arg_mesh.Faces.Count) + arg_mesh.TopologyEdges.Count + arg_mesh.Faces[i].D;
					int ptId_8 = (arg_mesh.Faces.Count) + ptControlId_3;

					tempMesh.Faces.AddFace(new MeshFace(ptId_0, ptId_8, ptId_1, ptId_2)); 
					tempMesh.Faces.AddFace(new MeshFace(ptId_0, ptId_6, ptId_7, ptId_8)); 
					tempMesh.Faces.AddFace(new MeshFace(ptId_0, ptId_4, ptId_5, ptId_6));
					tempMesh.Faces.AddFace(new MeshFace(ptId_0, ptId_2, ptId_3, ptId_4)); 

				} else {
					int ptControlId_0 = arg_mesh.TopologyEdges.GetEdgeIndex(arg_mesh.TopologyVertices.TopologyVertexIndex(arg_mesh.Faces[i].A), arg_mesh.TopologyVertices.TopologyVertexIndex(arg_mesh.Faces[i].B));
					int ptControlId_1 = arg_mesh.TopologyEdges.GetEdgeIndex(arg_mesh.TopologyVertices.TopologyVertexIndex(arg_mesh.Faces[i].B), arg_mesh.TopologyVertices.TopologyVertexIndex(arg_mesh.Faces[i].C));
					int ptControlId_2 = arg_mesh.TopologyEdges.GetEdgeIndex(arg_mesh.TopologyVertices.TopologyVertexIndex(arg_mesh.Faces[i].C), arg_mesh.TopologyVertices.TopologyVertexIndex(arg_mesh.Faces[i].A));
			
					int ptId_0 = i;
					int ptId_1 = (arg_mesh.Faces.Count) + arg_mesh.TopologyEdges.Count + arg_mesh.Faces[i].A;
					int ptId_2 = (arg_mesh.Faces.Count) + ptControlId_0;
					int ptId_3 = (arg_mesh.Faces.Count) + arg_mesh.TopologyEdges.Count + arg_mesh.Faces[i].B;
					int ptId_4 = (arg_mesh.Faces.Count) + ptControlId_1;
					int ptId_5 = (arg_mesh.Faces.Count) + arg_mesh.TopologyEdges.Count + arg_mesh.Faces[i].C;
					int ptId_6 = (arg_mesh.Faces.Count) + ptControlId_2;
					
					tempMesh.Faces.AddFace(new MeshFace(ptId_0, ptId_6, ptId_1, ptId_2)); 
					tempMesh.Faces.AddFace(new MeshFace(ptId_0, ptId_2, ptId_3, ptId_4)); 
					tempMesh.Faces.AddFace(new MeshFace(ptId_0, ptId_4, ptId_5, ptId_6)); 

				}
			}

			tempMesh.RebuildNormals();
			// Weights are returned in new-vertex order without further processing.
			return new Tuple<Mesh, List<double>>(tempMesh, temp_weights);
		}



		/// <summary>
		/// Returns a triangle mesh and a weight array. Indices 0 to numV - 1 are the original
		/// vertices at unchanged positions. Index numV + k is the new point on topology edge k. The
		/// flags switch positions or weights to plain midpoint averaging.
		/// </summary>
		public static Tuple<Mesh, double[]> LoopSubdivideWeights(Mesh mesh, double[] weights, bool linearInterpolation, bool weightLinearInterpolation) {

			// Converts the caller's mesh to triangles in place, so the input mesh is modified. All
			// later counts are taken after conversion.
			mesh.Faces.ConvertQuadsToTriangles();

			// A missing or too-short weight array is replaced by zeros, so every output weight is
			// then 0.
			if (weights == null || weights.Length < mesh.Vertices.Count) {
				weights = new double[mesh.Vertices.Count];
			}

			Mesh output = new Mesh();
			// Vertices are stored in double precision before any are added.
			output.Vertices.UseDoublePrecisionVertices = true;
			output.Vertices.AddVertices(mesh.Vertices);

			List<Point3d> newVertices = new List<Point3d>();
			int numV = mesh.Vertices.Count;
			int numE = mesh.TopologyEdges.Count;
			// Weights share the output vertex layout: original weights copied first, edge weights
			// at numV + edge index.
			double[] subdividedWeights = new double[numV + numE];
			for (int i = 0; i < mesh.Vertices.Count; i++) {
				subdividedWeights[i] = weights[i];
			}

			for (int i = 0; i < mesh.TopologyEdges.Count; i++) {
				List<int> adjacentVertexIndices = AdjacentVertexIndexFromEdge(mesh, i);
				IndexPair segmentPtsIndex = mesh.TopologyEdges.GetTopologyVertices(i);
				int pt_control_0_Index = mesh.TopologyVertices.MeshVertexIndices(segmentPtsIndex.I)[0];
				int pt_control_1_Index = mesh.TopologyVertices.MeshVertexIndices(segmentPtsIndex.J)[0];

				Point3d newPt = ((Point3d)mesh.Vertices[pt_control_0_Index] + (Point3d)mesh.Vertices[pt_control_1_Index]) / 2;
				// For an edge whose adjacency list has two entries, the Loop edge rule weights the
				// endpoints 3/8 each (3/4 of the midpoint) and the two adjacent vertices 1/8 each.
				// Otherwise the plain midpoint is used.
				if (adjacentVertexIndices.Count == 2 && !linearInterpolation) {
					newPt = (3.0 / 4.0) * newPt + (1.0 / 8.0) * ((Point3d)mesh.Vertices[adjacentVertexIndices[0]] + (Point3d)mesh.Vertices[adjacentVertexIndices[1]]);
				}
				newVertices.Add(newPt);

				// Example: endpoint weights 2 and 4 with adjacent weights 0 and 8 give 0.75 + 1.5
				// + 0 + 1 = 3.25. Linear mode or a boundary edge gives (2 + 4) / 2 = 3.
				if (adjacentVertexIndices.Count == 2 && !weightLinearInterpolation) {
					subdividedWeights[mesh.Vertices.Count + i] = (3.0 / 8.0) * weights[pt_control_0_Index] + (3.0 / 8.0) * weights[pt_control_1_Index] + (1.0 / 8.0) * weights[adjacentVertexIndices[0]] + (1.0 / 8.0) * weights[adjacentVertexIndices[1]];
				} else {
					subdividedWeights[mesh.Vertices.Count + i] = (weights[pt_control_0_Index] + weights[pt_control_1_Index]) / 2.0;
				}
			}

			output.Vertices.AddVertices(newVertices);

			// Face edges are collected so entry j is the edge from corner j to corner j + 1.
			for (int i = 0; i < mesh.Faces.Count; i++){
				List<int> faceVertexIndices = new List<int>();
				List<int> faceEdgeIndices = new List<int>();
				faceVertexIndices.Add(mesh.Faces[i].A);
				faceVertexIndices.Add(mesh.Faces[i].B);
				faceVertexIndices.Add(mesh.Faces[i].C);
				if (mesh.Faces[i].IsQuad) {
					faceVertexIndices.Add(mesh.Faces[i].D);
				}
				for (int j = 0; j < faceVertexIndices.Count; j++){
					int p_0_index = faceVertexIndices[j];
					int p_1_index = faceVertexIndices[(j + 1) % faceVertexIndices.Count];

					int edgeIndex = mesh.TopologyEdges.GetEdgeIndex(mesh.TopologyVertices.TopologyVertexIndex(p_0_index), mesh.TopologyVertices.TopologyVertexIndex(p_1_index));
					faceEdgeIndices.Add(edgeIndex);
				}
				// Each corner j gets a triangle of itself, its outgoing edge point and its
				// incoming edge point.
				for (int j = 0; j < faceVertexIndices.Count; j++){
					int p_index = faceVertexIndices[j];
					int e_index = faceEdgeIndices[j] + numV;
					int ePrev_index = faceEdgeIndices[(j - 1 + faceEdgeIndices.Count) % faceEdgeIndices.Count] + numV;
					int eNext_index = faceEdgeIndices[(j + 1) % faceEdgeIndices.Count] + numV;
					output.Faces.AddFace(new MeshFace(p_index, e_index, ePrev_index));
					// With three corners only j = 0 passes, adding the single central triangle of
					// the three edge points. A triangle therefore becomes four triangles.
					if (j < faceVertexIndices.Count - 2) {
						output.Faces.AddFace(new MeshFace(ePrev_index, e_index, eNext_index));
					}
				}
			}
			// The output mesh has no normals rebuilt here, unlike the quad methods.
			return new Tuple<Mesh, double[]>(output, subdividedWeights);
		}



	}
}
