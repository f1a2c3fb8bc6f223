/*
 * Splits a mesh whose faces carry integer material indices into one mesh per material, extracts
 * the curves where two materials meet and the naked border curves, and refines the mesh by
 * subdivision while each face keeps its material. Every constructor fills the face-aligned
 * material list and then calls CalculateMeshParts. That method builds one MeshPart per material,
 * averages edge length, sorts topology edges into frontier and coast segments, joins them, and
 * orients each frontier toward its lower material index. The Get… methods read those cached
 * dictionaries into Grasshopper data trees. The subdivision methods return new instances, and each
 * new instance computes its own curves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using Color = System.Drawing.Color;
using Rhino.Geometry;
using Grasshopper;
using Grasshopper.Kernel.Data;
using Rhino;
using Rhino.Geometry.Collections;
using Grasshopper.GUI.Gradient;

namespace ELDEREX
{
	public class MeshMultiMaterial
	{
		Mesh mesh;
		/// <summary>
		/// One material index per face, aligned with mesh.Faces by position; every loop that
		/// indexes it with a face index relies on that length match, which each constructor sets up
		/// before CalculateMeshParts runs.
		/// </summary>
		List<int> lst_materialsIndex;
		/// <summary>
		/// When true, subdivision keeps naked (border) vertices at their original positions; when
		/// false they are averaged with the edge points of neighbouring naked edges.
		/// </summary>
		public bool fixedBorder;
		/// <summary>
		/// Average length of all topology edges, set by CalculateMeshParts; OrientCurve uses it as
		/// the probe distance off a frontier and half of it as the hit threshold.
		/// </summary>
		double meanEdgeLength;
		MeshPart[] tab_meshParts;
		/// <summary>
		/// Join tolerance passed to Curve.JoinCurves when chaining edge segments into continuous
		/// curves.
		/// </summary>
		private double tolerance;
		/// <summary>
		/// Number of samples OrientCurve takes along each frontier curve.
		/// </summary>
		private int nPointsForTestingSide;

		/// <summary>
		/// Frontier curves keyed by a (smaller, larger) material pair, each oriented by OrientCurve
		/// against material I.
		/// </summary>
		Dictionary<IndexPair, List<Curve>> dict_indexPair_curve_frontiers;
		/// <summary>
		/// Joined naked-border curves keyed by the material of the single face that owns each edge.
		/// </summary>
		Dictionary<int, List<Curve>> dict_index_curve_coast;



		/// <summary>
		/// Rebuilds all cached geometry from mesh and lst_materialsIndex: first the per-material
		/// parts, then one pass over topology edges that sums edge lengths and sorts each edge into
		/// a frontier bucket (two faces of different materials) or a coast bucket (one face), then
		/// joining and orientation. The parts and meanEdgeLength must be ready before the
		/// orientation step, since OrientCurve reads both.
		/// </summary>
		private void CalculateMeshParts()
		{
			this.GetNumberOfMaterials();
			this.tab_meshParts = new MeshPart[GetNumberOfMaterials()];
			List<Mesh> meshes = this.GetSeparateMeshes();
			this.meanEdgeLength = 0.0;
			int n=0;

			if (meshes.Count != this.tab_meshParts.Length)
			{
				throw new Exception("MeshMultiMaterial : less meshes than expected meshes.Count=" + meshes.Count.ToString()+" tab_meshParts.Length="+this.tab_meshParts.Length.ToString());
			}
			for (int i = 0; i < this.tab_meshParts.Length; i++)
			{
				// Part i is built from the sub mesh of material i, so array position equals
				// material index.
				this.tab_meshParts[i] =	new MeshPart(this, meshes[i], i);
			}

			// on parcourt les arêtes du mesh
			Dictionary<IndexPair, List<Curve>> dict_indexPair_curve = new Dictionary<IndexPair, List<Curve>>();
			Dictionary<int, List<Curve>>	   dict_index_curve = new Dictionary<int, List<Curve>>();
			
			// Edges with three or more faces match neither branch below and become neither
			// frontier nor coast.
			for (int i = 0; i < mesh.TopologyEdges.Count; i++)
			{
				int[] connectedFaces = this.mesh.TopologyEdges.GetConnectedFaces(i);
				IndexPair indexPair2 = this.mesh.TopologyEdges.GetTopologyVertices(i);
				Line iLine = this.mesh.TopologyEdges.EdgeLine(i);
				this.meanEdgeLength += iLine.Length;
				n++;
				if (connectedFaces.Length == 2) // l'edge est partagée entre deux faces
				{
					// on stocke un segment à la frontiere entre deux materiaux

					if (lst_materialsIndex[connectedFaces[0]] != lst_materialsIndex[connectedFaces[1]])
					{
						// Ordering the pair as (min, max) sends an edge to the same bucket
						// whichever face is listed first; faces of materials 3 and 1 give key (1,
						// 3).
						int index1= Math.Min(lst_materialsIndex[connectedFaces[0]], lst_materialsIndex[connectedFaces[1]]);
						int index2= Math.Max(lst_materialsIndex[connectedFaces[0]], lst_materialsIndex[connectedFaces[1]]);
						IndexPair ip = new IndexPair(index1,index2);
						if (lst_materialsIndex[connectedFaces[0]] > tab_meshParts.Length)
						{
							throw new Exception("lst_materialsIndex[connectedFaces[0]]=" + lst_materialsIndex[connectedFaces[0]].ToString()+"  > tab_meshParts.Length=" + tab_meshParts.Length.ToString());
						}
						if (lst_materialsIndex[connectedFaces[1]] > tab_meshParts.Length)
						{
							throw new Exception("lst_materialsIndex[connectedFaces[1]]=" + lst_materialsIndex[connectedFaces[1]].ToString() + "  > tab_meshParts.Length=" + tab_meshParts.Length.ToString());
						}

						if (!dict_indexPair_curve.ContainsKey(ip))
						{
							dict_indexPair_curve[ip] = new List<Curve>();
						}
						dict_indexPair_curve[ip].Add(iLine.ToNurbsCurve());
					}
				}
				else if (connectedFaces.Length == 1)
				{
					// on stocke un segment de bordure
					int index = lst_materialsIndex[connectedFaces[0]];
					if (!dict_index_curve.ContainsKey(index))
					{
						dict_index_curve[index] = new List<Curve>();
					}
					dict_index_curve[index].Add(iLine.ToNurbsCurve());
				}
			}

			// Averaged over every topology edge, frontier or not; this must happen before the
			// orientation loop below, which steps by meanEdgeLength.
			this.meanEdgeLength /= n;
			
			this.dict_indexPair_curve_frontiers = new Dictionary<IndexPair, List<Curve>>();
			this.dict_index_curve_coast = new Dictionary<int, List<Curve>>();
			foreach (IndexPair ip in dict_indexPair_curve.Keys)
			{
				// on joint les segments de courbe pour obtenir des curbes continues
				Curve[] joined = Curve.JoinCurves(dict_indexPair_curve[ip], this.tolerance);

				// on les oriente
				List<Curve> lst_front = new List<Curve>();
				// JoinCurves can return several curves for one pair when the shared border falls
				// into separate runs; each is oriented on its own.
				foreach (Curve curve in joined)
				{
					// on fait le test sur plusieurs points de chaque courbe
					lst_front.Add(this.OrientCurve(curve, ip.I, this.nPointsForTestingSide));
				}
				this.dict_indexPair_curve_frontiers.Add(ip,lst_front);
			}
			foreach (int k in dict_index_curve.Keys)
			{
				// on joint les segments de courbe pour obtenir des curbes continues
				Curve[] joined = Curve.JoinCurves(dict_index_curve[k], this.tolerance);

				// Coast curves are only joined, not oriented.
				this.dict_index_curve_coast.Add(k, joined.ToList<Curve>());
			}
		}


		/// <summary>
		/// Returns a copy of arg_curve, reversed when fewer than half of nPoints samples find
		/// material indexOfMaterial on the tangent × normal side. Samples sit at the centres of
		/// nPoints equal-length spans: for length 10 and nPoints 5 they lie at 1, 3, 5, 7 and 9.
		/// With nPoints 0 the loop is skipped, factorSide stays 0 and the copy is always reversed.
		/// </summary>
		public Curve OrientCurve(Curve arg_curve,int indexOfMaterial, int nPoints)
		{
			double length = arg_curve.GetLength();
			double factorSide = 0.0;
			double factorSideBase = 1.0 / nPoints;
			// The input curve is left as it is; only this duplicate may be reversed.
			Curve curveToTest = arg_curve.DuplicateCurve();
			
			for (int i = 0; i < nPoints; i++)
			{
				// point sur la courbe
				double lengthOffCurve = (length / (nPoints*2.0) + (i * length) / nPoints);
				Point3d p0 = arg_curve.PointAtLength(lengthOffCurve);
			
				// tangente de la courbe
				double t;
				// TangentAt needs a curve parameter, so the arc length is turned into a normalized
				// length fraction and then into t.
				arg_curve.NormalizedLengthParameter(lengthOffCurve/length, out t);
				Vector3d tgt = arg_curve.TangentAt(t);

				// point sur le mesh - normale et point
				MeshPoint closestPointOnMesh = mesh.ClosestMeshPoint(p0, 0.0);
				Vector3d n = mesh.NormalAt(closestPointOnMesh);
				// The tangent crossed with the mesh normal gives a direction lying in the surface
				// and across the curve; its sign flips with the curve direction, which is exactly
				// what the test measures.
				Vector3d perp = Vector3d.CrossProduct(tgt, n);
				
				perp.Unitize();
				// Probe one mean edge length sideways; if the material's own sub mesh has a point
				// within half that distance, this sample counts as landing in the material.
				Point3d p1 = p0 + perp * meanEdgeLength;
				Point3d p2 = tab_meshParts[indexOfMaterial].mesh.ClosestPoint(p1);
				if (p1.DistanceTo(p2) < meanEdgeLength / 2.0)
				{
					factorSide += factorSideBase;
				}
			}
			// Exactly half passes: with 4 samples and 2 hits factorSide is 0.5 and the curve keeps
			// its direction.
			if (factorSide < 0.5)
			{
				// on retourne la courbe
				curveToTest.Reverse();
			}
			return curveToTest;
		}
		
		public DataTree<Curve> GetFrontiersNew()
		{
			DataTree<Curve> frontiers = new DataTree<Curve>();
			foreach (IndexPair ip in this.dict_indexPair_curve_frontiers.Keys)
			{
				frontiers.AddRange(dict_indexPair_curve_frontiers[ip],new GH_Path(ip.I));
				foreach(Curve curve in dict_indexPair_curve_frontiers[ip])
				{
					Curve innerCurve = curve.DuplicateCurve();
					innerCurve.Reverse();
					frontiers.Add(innerCurve,new GH_Path(ip.J));
				}
			}
			return frontiers;
		}

		/// <summary>
		/// Places frames along each frontier curve, keeping arg_distanceFromEnd clear at both ends.
		/// nPoint is floor((L − 2d) / s) + 1, spread evenly from d to L − d: for L = 10, d = 1 and
		/// s = 3 that gives 3 frames at lengths 1, 5 and 9. When only one fits and the curve is at
		/// least d long, a single frame goes at mid-length; otherwise the curve gets none.
		/// </summary>
		public DataTree<Plane> GetPlanesOnFrontier(Mesh meshForNormals, double arg_distanceFromEnd, double arg_minDistanceBetweenPoints)
		{
			DataTree<Plane> frontiers = new DataTree<Plane>();
			foreach (IndexPair ip in this.dict_indexPair_curve_frontiers.Keys)
			{
                List<Curve> tempLst = dict_indexPair_curve_frontiers[ip];

                List<Plane> planesI = new List<Plane>();
				List<Plane> planesJ = new List<Plane>();
				foreach (Curve curve in tempLst)
				{
					double length = curve.GetLength();
					// Clamped at zero so curves shorter than 2d still give nPoint 1 instead of a
					// negative count.
					double lengthForPoints = Math.Max(0, length - 2 * arg_distanceFromEnd);
					int nPoint = (int)Math.Floor(lengthForPoints / arg_minDistanceBetweenPoints) + 1;
					double t;
					if (nPoint > 1)
					{
						for (int i = 0; i < nPoint; i++)
						{
							double curveLength = (arg_distanceFromEnd + i * lengthForPoints / (nPoint - 1));
							Point3d p = curve.PointAtLength(curveLength);

							// tangente de la courbe
							
							curve.NormalizedLengthParameter(curveLength / length, out t);

							Vector3d tgt = curve.TangentAt(t);

							// point sur le mesh - normale et point
							MeshPoint closestPointOnMesh = meshForNormals.ClosestMeshPoint(p, arg_minDistanceBetweenPoints);
							// A point with no mesh within arg_minDistanceBetweenPoints gets no
							// frame, so a curve can yield fewer frames than nPoint.
							if (closestPointOnMesh == null) continue;
							Vector3d n = meshForNormals.NormalAt(closestPointOnMesh);
							// perp is normal × tangent, the reverse order of OrientCurve's tangent
							// × normal. Each frame's Z axis, tgt × perp, follows the surface
							// normal; the J frame negates both in-plane axes, so it shares that Z
							// axis but runs against the curve.
							Vector3d perp = Vector3d.CrossProduct(n, tgt);
							
							
							planesI.Add(new Plane(p,tgt, perp));
							planesJ.Add(new Plane(p, -tgt, -perp));
						}
					}
					else if (nPoint == 1 && length >= arg_distanceFromEnd)
					{
						Point3d p = curve.PointAtLength(length / 2.0);
                        curve.NormalizedLengthParameter(0.5, out t);

                        Vector3d tgt = curve.TangentAt(t);

                        // point sur le mesh - normale et point
                        MeshPoint closestPointOnMesh = meshForNormals.ClosestMeshPoint(p, arg_minDistanceBetweenPoints);
                        if (closestPointOnMesh == null) continue;
                        Vector3d n = meshForNormals.NormalAt(closestPointOnMesh);
                        Vector3d perp = Vector3d.CrossProduct(n, tgt);
						
						
						planesI.Add(new Plane(p, tgt, perp));
						planesJ.Add(new Plane(p, -tgt, -perp));
					}
				}
				// Frames of a pair go to both material branches, so a material bordering several
				// others collects frames from all its frontiers in one branch.
				frontiers.AddRange(planesI,new GH_Path(ip.I));
				frontiers.AddRange(planesJ,new GH_Path(ip.J));
			}
			return frontiers;
		}

		 /// <summary>
		 /// Returns the joined border curves with one branch per material; materials without naked
		 /// edges get no branch.
		 /// </summary>
		 public DataTree<Curve> GetCoastsNew()
		{
			DataTree<Curve> coasts = new DataTree<Curve>();
			foreach (int i in this.dict_index_curve_coast.Keys)
			{
				coasts.AddRange(dict_index_curve_coast[i], new GH_Path(i));
			}
			return coasts;
		}

		/// <summary>
		/// Treats the whole mesh as material 0, so no edge separates two materials and only coast
		/// curves are produced.
		/// </summary>
		public MeshMultiMaterial(Mesh arg_mesh, double arg_tolerance, int arg_nPointsForTestingSide)
		{
			fixedBorder = true;
			// Working on a duplicate leaves the caller's mesh unchanged.
			this.mesh = arg_mesh.DuplicateMesh();
			this.tolerance = arg_tolerance;
			this.nPointsForTestingSide = arg_nPointsForTestingSide;
			this.lst_materialsIndex = new List<int>();
			for (int i = 0; i < mesh.Faces.Count; i++)
			{
				this.lst_materialsIndex.Add(0);
			}
			this.CalculateMeshParts();
		}

		/// <summary>
		/// Merges several meshes into one, giving each non-null mesh the next material index; null
		/// entries are skipped without using up an index, so meshes {A, null, B} get materials 0
		/// and 1.
		/// </summary>
		public MeshMultiMaterial(List<Mesh> meshes, double arg_tolerance, int arg_nPointsForTestingSide)
		{
			fixedBorder = true;
			this.mesh = new Mesh();
			this.tolerance = arg_tolerance;
			this.nPointsForTestingSide = arg_nPointsForTestingSide;
			this.lst_materialsIndex = new List<int>();
			int offset = 0;
			int n = 0;

			
			foreach (Mesh aMesh in meshes)
			{
				if (aMesh != null)
				{
					this.mesh.Vertices.AddVertices(aMesh.Vertices);
					foreach (MeshFace aFace in aMesh.Faces)
					{
						// Face indices are shifted by the vertices already added. A triangle has D
						// equal to C, so D + offset still equals C + offset and the face stays a
						// triangle.
						MeshFace face = new MeshFace(aFace.A + offset, aFace.B + offset, aFace.C + offset, aFace.D + offset);
						this.mesh.Faces.AddFace(face);
						this.lst_materialsIndex.Add(n);
					}
					n++;
					offset = this.mesh.Vertices.Count;
				}
			}
			// Welding coincident vertices links the parts, so an edge shared by two input meshes
			// becomes one topology edge with two faces and is found as a frontier; without it
			// those edges would stay naked and count as coasts.
			this.mesh.Vertices.CombineIdentical(true, true);
			this.mesh.RebuildNormals();
			this.mesh.UnifyNormals();
			

			this.CalculateMeshParts();
		}

		/// <summary>
		/// Construction of the class
		/// </summary>
		/// <param name="arg_mesh">mesh of the object (with vertex, edge, faces)</param>
		/// <param name="arg_lst_materialsIndex">list of indices of materials for each face of the mesh (face[0] is material number materialIndex[0] )</param>
		public MeshMultiMaterial(Mesh arg_mesh, List<int> arg_lst_materialsIndex, bool arg_fixedBorder, double arg_tolerance, int arg_nPointsForTestingSide)
		{
			this.fixedBorder = arg_fixedBorder;
			this.mesh = arg_mesh.DuplicateMesh();
			this.tolerance = arg_tolerance;
			this.nPointsForTestingSide = arg_nPointsForTestingSide;
			this.lst_materialsIndex = new List<int>();
			for (int i = 0; i < this.mesh.Faces.Count; i++)
			{
				// The material list is cycled over the faces: entries {0, 1} on five faces give 0,
				// 1, 0, 1, 0. An empty list makes the modulo divide by zero and throws.
				this.lst_materialsIndex.Add(arg_lst_materialsIndex[i% arg_lst_materialsIndex.Count]);
			}
			this.CalculateMeshParts();
		}

		/// <summary>
		/// Returns the list held by this instance, not a copy; editing it does not rebuild the
		/// frontier and coast curves cached by CalculateMeshParts.
		/// </summary>
		public List<int> GetMaterials()
		{
			return lst_materialsIndex;
		}

        /// <summary>
        /// Same split as GetSeparateMeshes(), but paints each part one flat colour taken from the
        /// gradient instead of copying vertex colours.
        /// </summary>
        public List<Mesh> GetSeparateMeshes(GH_Gradient gradient)
        {
            //populate sub meshes for each material
            int nMaterials = GetNumberOfMaterials();
            Mesh[] meshes = new Mesh[GetNumberOfMaterials()];
            for (int i = 0; i < nMaterials; ++i)
            {
                meshes[i] = new Mesh();
                meshes[i].Vertices.UseDoublePrecisionVertices = true;
                // Each part starts with the full vertex list in the same order, so the original
                // face indices stay valid unchanged; Compact later drops the vertices a part does
                // not use.
                meshes[i].Vertices.AddVertices(this.mesh.Vertices.ToPoint3dArray());
                if (this.mesh.TextureCoordinates != null && this.mesh.TextureCoordinates.Count > 0)
                {
                    meshes[i].TextureCoordinates.AddRange(this.mesh.TextureCoordinates.ToArray());
                }

                double indexColor = 0.0;
                if (nMaterials > 1)
                {
                    // Materials are spread from 0 to 1 along the gradient: with 3 materials the
                    // parts take 0, 0.5 and 1. A single material takes 0, which also avoids
                    // dividing by zero.
                    indexColor = (double)i / (nMaterials - 1);
                }

                Color color = gradient.ColourAt(indexColor);

                Color[] tabColors = new Color[meshes[i].Vertices.Count];
                for(int j=0;j< meshes[i].Vertices.Count; j++)
                {
                    tabColors[j] = color;
                }
                meshes[i].VertexColors.AppendColors(tabColors);
            }
            for (int i = 0; i < mesh.Faces.Count; ++i)
            {
                // Negative material indices are folded into part 0.
                meshes[Math.Max(this.lst_materialsIndex[i], 0)].Faces.AddFace(this.mesh.Faces[i]);
            }
            for (int i = 0; i < nMaterials; ++i)
            {
                meshes[i].Compact();
                meshes[i].RebuildNormals();
            }

            return meshes.ToList<Mesh>();
        }



        /// <summary>
        /// Splits the mesh into one mesh per index from 0 to GetNumberOfMaterials() − 1; an index
        /// with no faces still yields an empty part, which keeps list position equal to material
        /// index.
        /// </summary>
        public List<Mesh> GetSeparateMeshes()
		{
			//populate sub meshes for each material
			int nMaterials = this.GetNumberOfMaterials();
			var meshes = new Mesh[this.GetNumberOfMaterials()];
			for (int i = 0; i < nMaterials; ++i)
			{
				meshes[i] = new Mesh();
				meshes[i].Vertices.UseDoublePrecisionVertices = true;
				meshes[i].Vertices.AddVertices(this.mesh.Vertices.ToPoint3dArray());
				if (this.mesh.TextureCoordinates != null && this.mesh.TextureCoordinates.Count > 0)
				{
					meshes[i].TextureCoordinates.AddRange(this.mesh.TextureCoordinates.ToArray());
				}
				if (this.mesh.VertexColors != null && this.mesh.VertexColors.Count > 0)
				{
					meshes[i].VertexColors.AppendColors(this.mesh.VertexColors.ToArray());
				}
			}
			for (int i = 0; i < this.mesh.Faces.Count; ++i)
			{
				meshes[Math.Max(this.lst_materialsIndex[i], 0)].Faces.AddFace(this.mesh.Faces[i]);
			}
			for (int i = 0; i < nMaterials; ++i)
			{
				meshes[i].Compact();
				meshes[i].RebuildNormals();
			}

			return meshes.ToList<Mesh>();
		}

		/// <summary>
		/// Builds unjoined, unoriented per-edge frontier segments; the pair keeps the faces' order,
		/// so the same two materials can appear as (1, 3) on one edge and (3, 1) on another.
		/// </summary>
		public FrontierCollection GetFrontiersOld()
		{
			FrontierCollection frontiers = new FrontierCollection();
			for (int i = 0; i < this.mesh.TopologyEdges.Count; i++)
			{
				int[] connectedFaces = this.mesh.TopologyEdges.GetConnectedFaces(i);
				IndexPair indexPair2 = this.mesh.TopologyEdges.GetTopologyVertices(i);
				if ((connectedFaces.Length == 2) && (lst_materialsIndex[connectedFaces[0]] != lst_materialsIndex[connectedFaces[1]]))
				{
					IndexPair ip = new IndexPair(lst_materialsIndex[connectedFaces[0]], lst_materialsIndex[connectedFaces[1]]);
					frontiers.AddFrontier(ip, this.mesh.TopologyEdges.EdgeLine(i).ToNurbsCurve());
				}
			}
			return frontiers;
		}

		/// <summary>
		/// Returns the largest index plus one, at least 1: indices {0, 2} give 3 even though 1 is
		/// unused, and an empty list gives 1.
		/// </summary>
		public int GetNumberOfMaterials()
		{
			int nMaterials = 1;
			foreach (int i in this.lst_materialsIndex)
			{
				nMaterials = Math.Max(nMaterials, i + 1);
			}
			return nMaterials;
		}

		/// <summary>
		/// Returns the internal mesh itself; changing its faces would break the alignment with
		/// lst_materialsIndex.
		/// </summary>
		public Mesh GetMesh()
		{
			return this.mesh;
		}

		/// <summary>
		/// Runs the parameterless subdivision arg_interations times in a chain; a count of zero or
		/// less returns this same instance, not a copy.
		/// </summary>
		public MeshMultiMaterial GetSubdividedMesh(int arg_interations)
		{
			MeshMultiMaterial outMesh=this;
			int nIterations = 1;
			if (arg_interations >= 1)
			{
				nIterations = arg_interations;
			}
			if(arg_interations > 0)
			{
				outMesh = this.GetSubdividedMesh();
				for (int i = 1; i < nIterations; i++)
				{
					outMesh = outMesh.GetSubdividedMesh();
				}
			}
			return outMesh;
		}

		/// <summary>
		/// Same chaining, using the weighted GetSubdividedMesh(double) at each step.
		/// </summary>
		public MeshMultiMaterial GetSubdividedMesh(int arg_interations, double arg_factor)
		{
			MeshMultiMaterial outMesh = this;
			int nIterations = 1;
			if (arg_interations >= 1)
			{
				nIterations = arg_interations;
			}
			if (arg_interations > 0)
			{
				outMesh = this.GetSubdividedMesh(arg_factor);
				for (int i = 1; i < nIterations; i++)
				{
					outMesh = outMesh.GetSubdividedMesh(arg_factor);
				}
			}
			return outMesh;
		}
		/// <summary>
		/// Weighted form of GetSubdividedMesh(), where factor scales the pull of face centres and
		/// edge points. With factor 1 the edge-point rule matches the unweighted one. With factor 0
		/// edge points become plain midpoints, and every vertex keeps its position.
		/// </summary>
		public MeshMultiMaterial GetSubdividedMesh(double factor)
		{
			int[][] connectedVertices = MeshTools.MeshVertexConnectedVertices(this.mesh);
			Dictionary<int, List<int>> ipfaFaces = MeshTools.FastGetVertexFaces(mesh);

			// 1ierement nous calculons les centres des faces
			List<Point3d> centralPointsOfFaces = new List<Point3d>();
			for (int i = 0; i < this.mesh.Faces.Count; i++)
			{
				centralPointsOfFaces.Add(this.mesh.Faces.GetFaceCenter(i));
			}

			// 2iement nous calculons les points qui sont calculés en fonction des arêtes
			List<Point3d> pointsOnEdges = new List<Point3d>();
			for (int i = 0; i < this.mesh.TopologyEdges.Count; i++)
			{
				int[] connectedFaces = this.mesh.TopologyEdges.GetConnectedFaces(i);
				IndexPair indexPair2 = this.mesh.TopologyEdges.GetTopologyVertices(i);
				bool isEdgeAFrontier = false;
				if ((connectedFaces.Length == 2) && (lst_materialsIndex[connectedFaces[0]] != lst_materialsIndex[connectedFaces[1]]))
				{
					isEdgeAFrontier = true;
				}
				Point3d middleEdgePoint = Point3d.Origin;
				if (connectedFaces.Length == 1)
				{
					middleEdgePoint = this.mesh.TopologyVertices[indexPair2.I] + this.mesh.TopologyVertices[indexPair2.J];
					middleEdgePoint /= 2.0;
				}
				if (connectedFaces.Length == 2)
				{
					if (isEdgeAFrontier)
					{
						middleEdgePoint = this.mesh.TopologyVertices[indexPair2.I] + this.mesh.TopologyVertices[indexPair2.J];
						// Interior edges, frontier or not, use (A + B + f·(C0 + C1)) / (2 + 2f):
						// for f = 0.5 the endpoints weigh 1 each and each adjacent face centre
						// 0.5, out of 3.
						middleEdgePoint += factor * (centralPointsOfFaces[connectedFaces[0]] + centralPointsOfFaces[connectedFaces[1]]);
						middleEdgePoint /= 2.0 + 2.0 * factor;
					}
					else
					{
						middleEdgePoint = this.mesh.TopologyVertices[indexPair2.I] + this.mesh.TopologyVertices[indexPair2.J];
						middleEdgePoint += factor * (centralPointsOfFaces[connectedFaces[0]] + centralPointsOfFaces[connectedFaces[1]]);
						middleEdgePoint /= 2.0 + 2.0 * factor;
					}
				}
				pointsOnEdges.Add(middleEdgePoint);
			}

			// enfin on calcul les points des sommets
			List<Point3d> pointsOfVertice = new List<Point3d>();
			bool[] isVertexNaked = this.mesh.GetNakedEdgePointStatus();
			for (int i = 0; i < this.mesh.Vertices.Count; i++)
			{
				Point3d pt = Point3d.Origin;
				if (isVertexNaked[i])
				{
					if (fixedBorder)
					{
						pt = this.mesh.Vertices[i];
					}
					else
					{
						int[] connectVertices2 = connectedVertices[i];
						int index = this.mesh.TopologyVertices.TopologyVertexIndex(i);
						int nNaked = 0;
						foreach (int j in connectVertices2)
						{
							if (isVertexNaked[j])
							{
								nNaked += 1;
								int index2 = this.mesh.TopologyVertices.TopologyVertexIndex(j);
								int indexEdge = this.mesh.TopologyEdges.GetEdgeIndex(index, index2);
								// Each naked neighbour adds V + f·E, so the result is (V + f·mean
								// E) / (1 + f) taken over the naked edges.
								pt += this.mesh.Vertices[i] + factor * pointsOnEdges[indexEdge];
							}
						}
						pt = pt / (nNaked * (1.0 + factor));
					}
				}
				else
				{
					int index3 = this.mesh.TopologyVertices.TopologyVertexIndex(i);
					int[] connectVertices3 = connectedVertices[i];
					// on regarde si le sommet est sur une frontiere
					if (IsVertexOnFrontier(i))
					{
						int ifaces = 0;
						foreach (int j in connectVertices3)
						{
							int index2 = this.mesh.TopologyVertices.TopologyVertexIndex(j);
							int indexEdge = this.mesh.TopologyEdges.GetEdgeIndex(index3, index2);
							int[] edgeConnectedFaces = this.mesh.TopologyEdges.GetConnectedFaces(indexEdge);
							if ((edgeConnectedFaces.Length == 2) && (lst_materialsIndex[edgeConnectedFaces[0]] != lst_materialsIndex[edgeConnectedFaces[1]]))
							{
								pt += this.mesh.Vertices[i] + factor * pointsOnEdges[indexEdge];
								pt += factor * (centralPointsOfFaces[edgeConnectedFaces[0]] + centralPointsOfFaces[edgeConnectedFaces[1]]);
								ifaces += 1;
							}
						}
						// Only frontier edges contribute, each adding V + f·E + f·(C0 + C1); the
						// divisor ifaces·(1 + 3f) is the sum of those weights.
						pt = pt / (ifaces * (1.0 + 3.0 * factor));
					}
					else
					{
						// sommet dans la surface
						int[] connectedFaces2 = ipfaFaces[i].Distinct().ToArray();
						double n1 = connectedFaces2.Length;
						foreach (int j in connectedFaces2)
						{
							pt = pt + (centralPointsOfFaces[j] * factor);
						}
						double n = connectVertices3.Length;
						foreach (int j in connectVertices3)
						{
							int index2 = this.mesh.TopologyVertices.TopologyVertexIndex(j);
							int indexEdge = this.mesh.TopologyEdges.GetEdgeIndex(index3, index2);
							pt = pt + (pointsOnEdges[indexEdge] * (double)(float)(2.0 * factor));
						}
						pt = pt + (Point3d)(this.mesh.Vertices[i] * (float)n1);
						// Interior rule: (f·ΣC + 2f·ΣE + n1·V) / (n1 + f·(n1 + 2n)), with n1
						// adjacent faces and n neighbours; the divisor equals the total weight, so
						// f = 0 returns V. The float casts round these weights to single
						// precision.
						pt = pt / (double)(float)(n1 + factor * (n1 + 2.0 * n));
					}
				}
				pointsOfVertice.Add(pt);
			}
			// generation du mesh subdivisée en 3 par triangle
			Mesh newMesh = new Mesh();
			// New vertex order is vertex points, then edge points, then face centres; face indices
			// below offset into these blocks by pointsOfVertice.Count and pointsOnEdges.Count, and
			// old vertex indices address the first block directly.
			newMesh.Vertices.AddVertices(pointsOfVertice);
			newMesh.Vertices.AddVertices(pointsOnEdges);
			newMesh.Vertices.AddVertices(centralPointsOfFaces);
			List<int> materialsIndex = new List<int>();
			for (int k = 0; k < this.mesh.Faces.Count; k++)
			{
				MeshFace face = this.mesh.Faces[k];

				List<int> points = new List<int>();
				points.Add(face.A);
				points.Add(face.B);
				points.Add(face.C);
				if (face.IsQuad)
				{
					points.Add(face.D);
				}
				for (int i = 0; i < points.Count; i++)
				{
					int indexOfEdgeA = this.mesh.TopologyEdges.GetEdgeIndex(this.mesh.TopologyVertices.TopologyVertexIndex(points[i]), this.mesh.TopologyVertices.TopologyVertexIndex(points[(i + 1) % points.Count]));
					int indexOfEdgeB = this.mesh.TopologyEdges.GetEdgeIndex(this.mesh.TopologyVertices.TopologyVertexIndex(points[(i + 1) % points.Count]), this.mesh.TopologyVertices.TopologyVertexIndex(points[(i + 2) % points.Count]));

					// Each corner of the old face becomes one quad: the edge point before it, the
					// corner itself, the edge point after it and the face centre. A triangle gives
					// 3 quads and a quad 4, each inheriting the parent's material.
					newMesh.Faces.AddFace(pointsOfVertice.Count + indexOfEdgeA, points[(i + 1) % points.Count], pointsOfVertice.Count + indexOfEdgeB, pointsOfVertice.Count + pointsOnEdges.Count + k);
					materialsIndex.Add(this.lst_materialsIndex[k]);
				}
			}
			newMesh.RebuildNormals();
			// The result uses tolerance 0.01 and 5 side-test points whatever this instance was
			// built with, and computes its own frontiers.
			return new MeshMultiMaterial(newMesh, materialsIndex, fixedBorder, 0.01, 5);
		}

		/// <summary>
		/// Unweighted subdivision in three stages: face centres, edge points, then moved original
		/// vertices. Each face is then split into quads around its centre. Naked, frontier and
		/// interior vertices each get their own averaging rule.
		/// </summary>
		public MeshMultiMaterial GetSubdividedMesh()
		{
			int[][] connectedVertices = MeshTools.MeshVertexConnectedVertices(this.mesh);
			// Built by vertex index rather than topology vertex, so a vertex only sees the faces
			// that refer to that exact index.
			Dictionary<int, List<int>> ipfaFaces = new Dictionary<int, List<int>>();
			for (int i = 0; i < this.mesh.Vertices.Count; i++)
			{
				ipfaFaces[i] = new List<int>();
			}
			
			for (int i = 0; i < this.mesh.Faces.Count; i++)
			{
				// D is added only for quads. For a triangle it equals C, which is already listed.
				ipfaFaces[this.mesh.Faces[i].A].Add(i);
				ipfaFaces[this.mesh.Faces[i].B].Add(i);
				ipfaFaces[this.mesh.Faces[i].C].Add(i);
				if (this.mesh.Faces[i].IsQuad)
				{
					ipfaFaces[this.mesh.Faces[i].D].Add(i);
				}
			}

			// 1ierement nous calculons les centres des faces
			List<Point3d> centralPointsOfFaces = new List<Point3d>();
			for (int i = 0; i < this.mesh.Faces.Count; i++)
			{
				centralPointsOfFaces.Add(this.mesh.Faces.GetFaceCenter(i));
			}

			// 2iement nous calculons les points qui sont calculés en fonction des arêtes
			List<Point3d> pointsOnEdges = new List<Point3d>();
			for (int i = 0; i < this.mesh.TopologyEdges.Count; i++)
			{
				int[] connectedFaces = this.mesh.TopologyEdges.GetConnectedFaces(i);
				IndexPair indexPair2 = this.mesh.TopologyEdges.GetTopologyVertices(i);
				bool isEdgeAFrontier = false;
				if ((connectedFaces.Length == 2) && (lst_materialsIndex[connectedFaces[0]] != lst_materialsIndex[connectedFaces[1]]))
				{
					isEdgeAFrontier = true;
				}
				Point3d middleEdgePoint = Point3d.Origin;
				if (connectedFaces.Length == 1)
				{
					middleEdgePoint = this.mesh.TopologyVertices[indexPair2.I] + this.mesh.TopologyVertices[indexPair2.J];
					middleEdgePoint /= 2.0;
				}
				if (connectedFaces.Length == 2)
				{
					if (isEdgeAFrontier)
					{
						middleEdgePoint = this.mesh.TopologyVertices[indexPair2.I] + this.mesh.TopologyVertices[indexPair2.J];
						middleEdgePoint += centralPointsOfFaces[connectedFaces[0]] + centralPointsOfFaces[connectedFaces[1]];
						// Interior edges average both endpoints and both adjacent face centres: (A
						// + B + C0 + C1) / 4.
						middleEdgePoint /= 4.0;

					}
					else
					{
						middleEdgePoint = this.mesh.TopologyVertices[indexPair2.I] + this.mesh.TopologyVertices[indexPair2.J];
						middleEdgePoint += centralPointsOfFaces[connectedFaces[0]] + centralPointsOfFaces[connectedFaces[1]];
						middleEdgePoint /= 4.0;
					}
				}
				pointsOnEdges.Add(middleEdgePoint);
			}

			// enfin on calcul les points des sommets
			List<Point3d> pointsOfVertice = new List<Point3d>();
			bool[] isVertexNaked = this.mesh.GetNakedEdgePointStatus();
			for (int i = 0; i < this.mesh.Vertices.Count; i++)
			{
				Point3d pt = Point3d.Origin;
				if (isVertexNaked[i])
				{
					if (fixedBorder)
					{
						pt = this.mesh.Vertices[i];
					}
					else
					{
						int[] connectVertices2 = connectedVertices[i];
						int index = this.mesh.TopologyVertices.TopologyVertexIndex(i);
						int nNaked = 0;
						foreach (int j in connectVertices2)
						{
							if (isVertexNaked[j])
							{
								nNaked += 1;
								int index2 = this.mesh.TopologyVertices.TopologyVertexIndex(j);
								int indexEdge = this.mesh.TopologyEdges.GetEdgeIndex(index, index2);
								pt += this.mesh.Vertices[i] + pointsOnEdges[indexEdge];
							}
						}
						// Averages V with each naked neighbour's edge point: (V + mean E) / 2.
						pt = pt / (nNaked*2);
					}
				}
				else
				{
					int index3 = this.mesh.TopologyVertices.TopologyVertexIndex(i);
					int[] connectVertices3 = connectedVertices[i];
					// on regarde si le sommet est sur une frontiere
					if (IsVertexOnFrontier(i))
					{
						int ifaces = 0;
						foreach (int j in connectVertices3)
						{
							int index2 = this.mesh.TopologyVertices.TopologyVertexIndex(j);
							int indexEdge = this.mesh.TopologyEdges.GetEdgeIndex(index3, index2);
							int[] edgeConnectedFaces = this.mesh.TopologyEdges.GetConnectedFaces(indexEdge);
							if ((edgeConnectedFaces.Length == 2) && (lst_materialsIndex[edgeConnectedFaces[0]] != lst_materialsIndex[edgeConnectedFaces[1]]))
							{
								pt += this.mesh.Vertices[i] + pointsOnEdges[indexEdge];
								pt += centralPointsOfFaces[edgeConnectedFaces[0]] + centralPointsOfFaces[edgeConnectedFaces[1]];
								ifaces += 1;
							}
						}
						// Each frontier edge adds four points (V, E, C0, C1), hence the divisor
						// 4·ifaces.
						pt = pt / (ifaces * 4);
					}
					else
					{
						// sommet dans la surface
						int[] connectedFaces2 = ipfaFaces[i].ToArray();
						double n1 = connectedFaces2.Length;
						foreach (int j in connectedFaces2)
						{
							pt = pt + (centralPointsOfFaces[j] / n1);
						}
						double n = connectVertices3.Length;
						foreach (int j in connectVertices3)
						{
							int index2 = this.mesh.TopologyVertices.TopologyVertexIndex(j);
							int indexEdge = this.mesh.TopologyEdges.GetEdgeIndex(index3, index2);
							pt = pt + (pointsOnEdges[indexEdge] * 2.0 / n);
						}
						// Together these give (F + 2R + (n1 − 3)·V) / n1, with F the mean adjacent
						// face centre and R the mean adjacent edge point; for n1 = n = 4 that is
						// (F + 2R + V) / 4.
						pt = pt + (this.mesh.Vertices[i] * (n1 - 3.0));
						pt = pt / n1;
					}
				}
				pointsOfVertice.Add(pt);
			}
			// generation du mesh subdivisée en 3 par triangle
			Mesh newMesh = new Mesh();
			newMesh.Vertices.AddVertices(pointsOfVertice);
			newMesh.Vertices.AddVertices(pointsOnEdges);
			newMesh.Vertices.AddVertices(centralPointsOfFaces);
			List<int> materialsIndex = new List<int>();
			for (int k = 0; k < this.mesh.Faces.Count; k++)
			{
				MeshFace face = this.mesh.Faces[k];

				List<int> points = new List<int>();
				points.Add(face.A);
				points.Add(face.B);
				points.Add(face.C);
				if (face.IsQuad)
				{
					points.Add(face.D);
				}
				for (int i = 0; i < points.Count; i++)
				{
					int indexOfEdgeA = this.mesh.TopologyEdges.GetEdgeIndex(this.mesh.TopologyVertices.TopologyVertexIndex(points[i]), this.mesh.TopologyVertices.TopologyVertexIndex(points[(i + 1) % points.Count]));
					int indexOfEdgeB = this.mesh.TopologyEdges.GetEdgeIndex(this.mesh.TopologyVertices.TopologyVertexIndex(points[(i + 1) % points.Count]), this.mesh.TopologyVertices.TopologyVertexIndex(points[(i + 2) % points.Count]));

					newMesh.Faces.AddFace(pointsOfVertice.Count + indexOfEdgeA, points[(i + 1) % points.Count], pointsOfVertice.Count + indexOfEdgeB, pointsOfVertice.Count + pointsOnEdges.Count + k);
					materialsIndex.Add(this.lst_materialsIndex[k]);
				}
			}
			newMesh.RebuildNormals();
			return new MeshMultiMaterial(newMesh,materialsIndex, fixedBorder, 0.01, 5);
		}

		/// <summary>
		/// True when the faces around the vertex's topology vertex carry more than one material;
		/// going through the topology vertex gathers faces from every coincident vertex copy. A
		/// vertex used by no face leaves connectedFaces empty, and connectedFaces[0] throws.
		/// </summary>
		public bool IsVertexOnFrontier(int vertexIndex)
		{
			bool isOnFrontier = false;
			int index = this.mesh.TopologyVertices.TopologyVertexIndex(vertexIndex);
			int[] connectedFaces = this.mesh.TopologyVertices.ConnectedFaces(index);
			int iMin = lst_materialsIndex[connectedFaces[0]];
			int iMax = lst_materialsIndex[connectedFaces[0]];
			for (int i = 0; i < connectedFaces.Length; i++)
			{
				iMin = Math.Min(iMin, lst_materialsIndex[connectedFaces[i]]);
				iMax = Math.Max(iMax, lst_materialsIndex[connectedFaces[i]]);
			}
			if (iMin != iMax)
			{
				isOnFrontier = true;
			}
			return isOnFrontier;
		}
	}
}
