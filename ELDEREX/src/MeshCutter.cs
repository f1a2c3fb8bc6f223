/*
 * Wraps a triangulated Rhino mesh with one TriangleLD per face and uses them for three jobs. The
 * first is tracing polylines over the surface, following either a per-vertex vector field or each
 * face's drain direction. The second is cutting the faces with other meshes and regrouping the
 * resulting pieces. The third is classifying shared edges as ridges or valleys. The walks move
 * face to face through each triangle's UV frame, where (0,0), (1,0) and (0,1) are its first,
 * second and third vertex, and GetFacesIndex supplies the faces touching a UV exit point. Cutting
 * state lives inside the shared Triangles array: AddCutter adds lines, SplitTriangle builds parts,
 * and the IsTaken flags on those parts drive the grouping in GetSplittedMeshes.
 */
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Grasshopper.Kernel;
using Rhino;

namespace ELDEREX
{
	/// <summary>
	/// Every method looks up per-face data as Triangles[faceIndex], so face indices of MainMesh and
	/// positions in Triangles must stay in step; the mesh is not re-triangulated after
	/// construction.
	/// </summary>
	public class MeshCutter
	{
		/// <summary>
		/// The mesh passed in, changed in place by the constructor: quads are split, normals are
		/// rebuilt when missing and then unified.
		/// </summary>
		public readonly Mesh MainMesh;
		public readonly TriangleLD[] Triangles;
		/// <summary>
		/// Tolerance used both as a distance (has a step moved?) and in UV (is a point on a vertex
		/// or edge?); it is also handed to every TriangleLD built here and in AddCutter.
		/// </summary>
		public double Epsilon;

		public MeshCutter (Mesh arg_mainMesh, double arg_epsilon)
		{
			MainMesh = arg_mainMesh;
			// Runs before Faces.Count is read below, so each face index maps to exactly one
			// triangle.
			MainMesh.Faces.ConvertQuadsToTriangles ();
			Epsilon = arg_epsilon;

			// Rebuild normals if necessary
			if  ((MainMesh.Normals == null) || (MainMesh.Normals.Count < MainMesh.Vertices.Count))
				MainMesh.RebuildNormals();
			// Makes face orientations consistent so neighbouring TriangleLD frames agree on which
			// side is up.
			MainMesh.UnifyNormals();

			// Sized before the parallel loop; each iteration writes only its own slot i, so no
			// locking is needed.
			Triangles = new TriangleLD[MainMesh.Faces.Count];
			Parallel.For (0, MainMesh.Faces.Count, i =>
			              {
				              Triangles [i] = new TriangleLD (MainMesh, i, Epsilon);
			              });
		}

		/// <summary>
		/// Curve following field extended where you can use a different number of pts to define the vector of a given face.
		/// </summary>
		public List<Point3d> CurveFollowingFieldExt (Vector3d[] tab_vectorsOnVertices, Point3d arg_departurePoint, double dMax, int arg_numberOfItterations, int nSteps, double stepSize, bool simplifiedOutput)
		{
			// Walks face by face: GetNextPointUV traces pts across the current face and returns
			// the UV exit point; the neighbour whose own trial step from that exit goes farthest
			// (more than Epsilon) becomes the next face. The walk ends when the step fails, no
			// neighbour moves, or arg_numberOfItterations faces were visited. With
			// simplifiedOutput each face adds only the first and last of its pts.
			List<Point3d> toReturn = new List<Point3d> ();
			MeshPoint departure = null;
			
			// No departure point, or none within dMax of the mesh, leaves departure null and the
			// empty list is returned.
			if (arg_departurePoint != Point3d.Unset)
				departure = MainMesh.ClosestMeshPoint (arg_departurePoint, dMax);
			if (departure != null)
			{
				List<Point3d> pts;
				Point3d hold;

				// Chooses among the faces around the departure point the one whose first trial
				// step travels farthest, instead of just the closest face.
				int faceIndex = GetGoodFirstFace (arg_departurePoint, tab_vectorsOnVertices, dMax, nSteps, stepSize);
				if (faceIndex >= 0)
				{
					List<int> faces = new List<int> { faceIndex };
					int i = 0;
					TriangleLD tr;
					// Kept in world coordinates; each face converts it into its own UV frame at
					// the top of the loop.
					Point3d previousPoint = departure.Point;
					Point3d uv_newCoordinate, nextPtUV_Param, nextPtUV;
					Point3d previousPtXYZ = Point3d.Unset;
					int pickedFace;
					do
					{
						tr = Triangles [faceIndex];
						uv_newCoordinate = tr.GetUVZcoordinates (previousPoint);

						// varying number of points
						nextPtUV = tr.GetNextPointUV (uv_newCoordinate, tab_vectorsOnVertices, MainMesh, out pts, out hold, nSteps, stepSize);

                        // Reset every iteration so a face only counts as the next face if it was
                        // found in this iteration.
                        nextPtUV_Param = Point3d.Unset;
						faces.Clear ();
						pickedFace = -1;
						if (nextPtUV != Point3d.Unset) // Stop the loop if the next point is not correctly calculated
						{
							previousPtXYZ = tr.GetPoint3dfromUV (nextPtUV);
							// A move of Epsilon or less counts as no progress: no neighbour is
							// searched, so the else branch below appends this face's pts and hold
							// and ends the walk.
							if (previousPtXYZ.DistanceTo (previousPoint) > Epsilon)
							{
								if (simplifiedOutput)
								{
									toReturn.Add (pts.FirstOrDefault());
									toReturn.Add(pts.LastOrDefault());
								}
								else
								{
									toReturn.AddRange (pts);
								}
								// Faces sharing the vertex or edge the exit point lies on; the
								// current face alone when the exit is strictly inside it.
								faces = GetFacesIndex (nextPtUV, tr);

								// The winner must move more than Epsilon; on equal distances the
								// earlier face in the list is kept.
								double dmax = Epsilon;
								hold = Point3d.Unset;
								// After the search pts and hold hold the output of the last
								// neighbour tried, not of the picked one. If the walk then stops,
								// the else branch appends those values; they are empty and Unset
								// when no neighbour was tried.
								pts = new List<Point3d>();
								foreach (int numberOfTheFace in faces)
								{
									// GetFacesIndex includes the current face, which is skipped
									// here.
									if (numberOfTheFace != faceIndex)
									{
										TriangleLD t = Triangles [numberOfTheFace];
										// Same world point re-expressed in the neighbour's UV
										// frame, so its own step starts exactly at the shared
										// exit.
										Point3d coor = t.GetUVZcoordinates (previousPtXYZ);
										Point3d tempNexPt = t.GetNextPointUV (coor, tab_vectorsOnVertices, MainMesh, out pts, out hold, nSteps, stepSize);
										if (tempNexPt != Point3d.Unset)
										{
											Point3d pt3d = t.GetPoint3dfromUV (tempNexPt);
											if (pt3d.DistanceTo (previousPtXYZ) > dmax)
											{
												dmax = pt3d.DistanceTo (previousPtXYZ);
												nextPtUV_Param = tempNexPt;
												pickedFace = numberOfTheFace;
											}
										}
									}
								}
							}
						}
						uv_newCoordinate = Point3d.Unset;
						// All three must hold to continue: a neighbour was picked, its step is
						// set, and the last step on this face moved more than Epsilon.
						if (pickedFace != -1 && nextPtUV_Param != Point3d.Unset && (previousPoint.DistanceTo (previousPtXYZ) > Epsilon))
						{
							faceIndex = pickedFace;
							uv_newCoordinate = nextPtUV;
						}
						else
						{
							// The walk stops here, so the remaining traced points and the hold
							// point are flushed to the output.
							if (pts.Count > 0)
							{
								if (simplifiedOutput)
								{
									toReturn.Add (pts.FirstOrDefault());
									toReturn.Add(pts.LastOrDefault());
								}
								else
								{
									toReturn.AddRange (pts);
								}
								if (hold!=Point3d.Unset)
								{
									toReturn.Add (hold);
								}
							}
							faceIndex = -1;
						}
						// When the step failed, previousPtXYZ still holds the previous exit point;
						// faceIndex is already -1 in that case, so the loop ends.
						previousPoint = previousPtXYZ;
						
						i++;
					}
					while (faceIndex >= 0 && i < arg_numberOfItterations);
				}
			}
			return toReturn;
		}

		/// <summary>
		/// Same face-to-face walk as CurveFollowingFieldExt, always with full point output, and it
		/// also stops once the accumulated travel time reaches time. A segment's time is its
		/// polyline length divided by the mean field length at its first and last point. Example:
		/// length 6 with vector lengths 2 and 4 gives veloc 3 and time 2. If durationTime is
		/// already 4 and time is 5, then 4 + 2 &lt; 5 fails, so ratio = (5 - 4) / 2 = 0.5 is passed
		/// with pts to RatioOfListOfPoint and the loop breaks.
		/// </summary>
		public List<Point3d> CurveFollowingFieldDuringTimeExt (Vector3d[] tab_vectorsOnVertices, Point3d arg_departurePoint, double dMax, int arg_numberOfItterations, int nSteps, double stepSize, double time)
		{
			List<Point3d> toReturn = new List<Point3d> ();

			MeshPoint departure = null;
			
			if (arg_departurePoint != Point3d.Unset)
				departure = MainMesh.ClosestMeshPoint (arg_departurePoint, dMax);

			// meanSize is the time of the current segment; it is reset for each one, so segment
			// times 2 then 3 give durationTime 2 then 5.
			double meanSize=0;
			// Null departure returns an empty list and meanSize stays unused.
			if (departure != null)
			{
				List<Point3d> pts;
				Point3d hold;

				int faceIndex = GetGoodFirstFace (arg_departurePoint, tab_vectorsOnVertices, dMax, nSteps, stepSize);
				if (faceIndex >= 0)
				{
					List<int> faces = new List<int> { faceIndex };
					int i = 0;
					TriangleLD tr;
					Point3d previousPoint = departure.Point;
					Point3d uv_newCoordinate, nextPtUV_Param, nextPtUV;
					Point3d previousPtXYZ = Point3d.Unset;
					int pickedFace;
					double durationTime = 0d;

					do
					{
						tr = Triangles [faceIndex];
						uv_newCoordinate = tr.GetUVZcoordinates (previousPoint);

						// varying number of points
						nextPtUV = tr.GetNextPointUV (uv_newCoordinate, tab_vectorsOnVertices, MainMesh, out pts, out hold, nSteps, stepSize);
						
						nextPtUV_Param = Point3d.Unset;
						faces.Clear ();
						pickedFace = -1;
						if (nextPtUV != Point3d.Unset) // Stop the loop if the next point is not correctly calculated
						{
							previousPtXYZ = tr.GetPoint3dfromUV (nextPtUV);
							if (previousPtXYZ.DistanceTo (previousPoint) > Epsilon)
							{
								// A segment of fewer than two points, or one where the field is
								// zero at both ends, keeps meanSize at 0 and so costs no time.
								meanSize = 0;
								if (pts.Count > 1)
								{
									Vector3d vecStart = MeshTools.VectorOnMesh(MainMesh, tab_vectorsOnVertices, pts[0]);
									Vector3d vecEnd = MeshTools.VectorOnMesh(MainMesh, tab_vectorsOnVertices, pts[pts.Count - 1]);
									// Only the endpoints are sampled, not every point of the
									// segment.
									double veloc = (vecStart.Length + vecEnd.Length) / 2;

									double length = 0;

									for (int j = 0; j < pts.Count - 1; j++)
									{
										length += pts[j+1].DistanceTo(pts[j]);
									}

									// Guards the division; zero speed leaves the segment with no
									// time cost.
									if (veloc > 0)
									{
										meanSize += length / veloc;
									}
								}

                                // Strict comparison: a segment that lands exactly on time goes to
                                // the trimming branch with ratio 1.
                                if (durationTime + meanSize < time)
                                {
                                    toReturn.AddRange(pts);
                                    durationTime += meanSize;
                                }
                                else
                                {
                                    double ratio = (time - durationTime) / meanSize;
                                    toReturn.AddRange(Point3dTools.RatioOfListOfPoint(pts, ratio, 1e-08));
                                    durationTime += meanSize;
                                    // Leaves the do-while at once, skipping the neighbour search
                                    // and the hold point.
                                    break;
                                }

								// From here the neighbour search matches CurveFollowingFieldExt.
								faces = GetFacesIndex (nextPtUV, tr);

								double dmax = Epsilon;
								hold = Point3d.Unset;
								pts = new List<Point3d>();
								foreach (int numberOfTheFace in faces)
								{
									if (numberOfTheFace != faceIndex)
									{
										TriangleLD t = Triangles [numberOfTheFace];
										Point3d coor = t.GetUVZcoordinates (previousPtXYZ);
										Point3d tempNexPt = t.GetNextPointUV (coor, tab_vectorsOnVertices, MainMesh, out pts, out hold, nSteps, stepSize);
										if (tempNexPt != Point3d.Unset)
										{
											Point3d pt3d = t.GetPoint3dfromUV (tempNexPt);
											if (pt3d.DistanceTo (previousPtXYZ) > dmax)
											{
												dmax = pt3d.DistanceTo (previousPtXYZ);
												nextPtUV_Param = tempNexPt;
												pickedFace = numberOfTheFace;
											}
										}
									}
								}
							}
						}
						uv_newCoordinate = Point3d.Unset;
						if (pickedFace != -1 && nextPtUV_Param != Point3d.Unset && (previousPoint.DistanceTo (previousPtXYZ) > Epsilon))
						{
							faceIndex = pickedFace;
							uv_newCoordinate = nextPtUV;
						}
						else
						{
							// Time is accounted for the points left when the walk stops, the same
							// way as above; hold is appended only if the time budget was not used
							// up by them.
							if (pts.Count > 0)
							{
								double length = 0;
								if (pts.Count > 1)
								{
									Vector3d vecStart = MeshTools.VectorOnMesh(MainMesh, tab_vectorsOnVertices, pts[0]);
									Vector3d vecEnd = MeshTools.VectorOnMesh(MainMesh, tab_vectorsOnVertices, pts[pts.Count - 1]);
									double veloc = (vecStart.Length + vecEnd.Length) / 2;

									for (int j = 0; j < pts.Count - 1; j++)
									{
										length += pts[j + 1].DistanceTo(pts[j]);
									}

									if (veloc > 0)
									{
										meanSize += length / veloc;
									}
								}

								if (durationTime + meanSize < time)
								{
									toReturn.AddRange(pts);
									durationTime += meanSize;
								}
								else
								{
									double ratio = (time - durationTime) / meanSize;
									toReturn.AddRange(Point3dTools.RatioOfListOfPoint(pts, ratio, 1e-08));
									durationTime += meanSize;
                                    break;
								}

								if (hold != Point3d.Unset)
								{
									toReturn.Add(hold);
								}
							}
							// Reached only when no break occurred, which ends the walk normally.
							faceIndex = -1;
						}
						previousPoint = previousPtXYZ;

						i++;
					}
					while (faceIndex >= 0 && i < arg_numberOfItterations && durationTime < time);
				}
			}
			return toReturn;
		}
		
		/// <summary>
		/// Set the vectors as Z coordinate on the mesh for Z visualization.
		/// </summary>
		/// <returns><c>true</c>, if weights on mesh was seted, <c>false</c> otherwise.</returns>
		/// <param name="weights">Weights.</param>
		public bool SetWeightsOnMesh (List<double> weights, bool reverse)
		{
			// True only when weights has one value per mesh vertex; in that case each triangle
			// receives the full list.
			bool result = false;
			if (weights.Count == MainMesh.Vertices.Count)
			{
				foreach (var tr in Triangles)
				{
					tr.SetWeights (weights, reverse);
				}
				result = true;
			}
            else if(reverse)
            {
                // With a mismatched count and reverse set, each triangle uses SetWeightsAsZ
                // instead, and false is still returned.
                foreach (var tr in Triangles)
                {
                    tr.SetWeightsAsZ(reverse);
                }
            }
			return result;
		}

		/// <summary>
		/// Get the drains direction.
		/// </summary>
		/// <returns>The drains direction.</returns>
		public List<Vector3d> GetDrainsDirection ()
		{
			// One vector per face, in face order, so entry k belongs to face k.
			List<Vector3d> toReturn = new List<Vector3d> ();
			foreach (var tr in Triangles)
			{
				toReturn.Add (tr.DrainDirection);
			}
			return toReturn;
		}
		
		/// <summary>
		/// Get the drains direction.
		/// </summary>
		/// <returns>The drains direction.</returns>
		public List<Vector3d> GetDrainsDirectionOnVertex ()
		{
            // For each mesh vertex, averages the drain directions of its connected faces weighted
            // by face area (NormalArea.Length). Example: areas 1 and 3 with directions (1,0,0) and
            // (0,1,0) give (0.25, 0.75, 0). The result has one vector per mesh vertex, in vertex
            // order.
            List<Vector3d> toReturn = new List<Vector3d>();
            for (int i = 0; i < MainMesh.Vertices.Count; i++)
            {
                // Mesh vertex indices are mapped to topology vertices first, because connected
                // faces are stored per topology vertex.
                int[] indexes = MainMesh.TopologyVertices.ConnectedFaces(MainMesh.TopologyVertices.TopologyVertexIndex(i));
                double surface = 0;
                Vector3d vec = Vector3d.Zero;
                foreach (int faceIndex in indexes)
                {
                    TriangleLD tr = Triangles[faceIndex];
                    double surf = tr.NormalArea.Length;
                    surface += surf;
                        vec += tr.DrainDirection * surf;
                }
                vec /= surface;
                toReturn.Add (vec);
            }
			return toReturn;
		}
		
		/// <summary>
		/// Gets the drainage basin. - NEW VERSION
		/// </summary>
		/// <returns>The drainage basin.</returns>
		/// <param name="departurePoint">Departure point.</param>
		public List<Point3d> CurveFollowingDrainDirection (Point3d departurePoint, int number, double dMax)
		{
			// Traces a path downhill along DrainDirection, starting from the closest mesh point
			// within dMax after MoveAwayUvPoint has adjusted it, and records one point per face
			// crossed. At each exit the neighbour with the largest lineStep from
			// GetNextPointUsingDrainUV is taken. The walk stops after number iterations, when the
			// step fails, or when it stops moving.
			List<Point3d> toReturn = new List<Point3d> ();
			MeshPoint departure = MainMesh.ClosestMeshPoint (departurePoint, dMax);
			if (departure != null)
			{
				List<int> faces = new List<int> { departure.FaceIndex };
				int faceIndex = departure.FaceIndex;
				Point3d previousPoint = departure.Point;
				TriangleLD tr = Triangles [faceIndex];
				Point3d uv_newCoordinate = tr.GetUVZcoordinates (previousPoint);
				
				// The departure is adjusted by MoveAwayUvPoint before it becomes the first output
				// point.
				uv_newCoordinate = tr.MoveAwayUvPoint (uv_newCoordinate);
				previousPoint = tr.GetPoint3dfromUV (uv_newCoordinate);
				toReturn.Add (previousPoint);
				int i = 0;
				Point3d nextPtUV, nextPtXYZ;
				Point3d nextPtUV_Param = Point3d.Unset;
				Point3d previousPtXYZ = Point3d.Unset;
				int pickedFace;
				do
				{
					tr = Triangles [faceIndex];
					uv_newCoordinate = tr.GetUVZcoordinates (previousPoint);

					nextPtUV = tr.GetNextPointUsingDrainUV (uv_newCoordinate, out var lineStep);
					
					nextPtUV_Param = Point3d.Unset;
					faces.Clear ();
					// Starting at MinValue means any neighbour with a valid step wins; no distance
					// threshold applies, unlike the field walks.
					double maxStep = double.MinValue;
					pickedFace = -1;
					if (nextPtUV != Point3d.Unset) // Stop the loop if the next point is not correctly calculated
					{
						previousPtXYZ = tr.GetPoint3dfromUV (nextPtUV);
						// Any nonzero move counts here; the continuation test below uses the
						// instance Epsilon instead.
						if (previousPtXYZ.DistanceTo (previousPoint) > double.Epsilon)
						{
							toReturn.Add (previousPtXYZ);
							faces = GetFacesIndex (nextPtUV, tr);
							foreach (int numberOfTheFace in faces)
							{
								if (numberOfTheFace != faceIndex)
								{
									TriangleLD t = Triangles [numberOfTheFace];
									Point3d coor = t.GetUVZcoordinates (previousPtXYZ);
									Point3d tempNexPt = t.GetNextPointUsingDrainUV (coor, out lineStep);
									if (tempNexPt != Point3d.Unset)
									{
										Point3d pt3d = t.GetPoint3dfromUV (tempNexPt);
										if (lineStep > maxStep)
										{
											maxStep = lineStep;
											nextPtUV_Param = tempNexPt;
											pickedFace = numberOfTheFace;
										}
									}
								}
							}
						}
					}
					uv_newCoordinate = Point3d.Unset;
					// nextPtUV_Param is set only together with pickedFace, so faceIndex is a valid
					// face on this branch.
					if (nextPtUV_Param != Point3d.Unset && (previousPoint.DistanceTo (previousPtXYZ) > Epsilon))
					{
						faceIndex = pickedFace;
					}
					else
					{
						faceIndex = -1;
					}
					previousPoint = previousPtXYZ;
					
					i++;
				}
				while (faceIndex >= 0 && i < number);
			}
			return toReturn;
		}
		
		
		
		int GetGoodFirstFace (Point3d arg_departurePoint, Vector3d[] tab_vectorsOnVertices, double dMax, int nSteps, double stepSize)
		{
			// Returns -1 when no mesh point lies within dMax; otherwise at least the closest face.
			int faceIndex = -1;
			MeshPoint departure = MainMesh.ClosestMeshPoint (arg_departurePoint, dMax);
			if (departure != null)
			{
				faceIndex = departure.FaceIndex;
				
				TriangleLD tr = Triangles [faceIndex];
				Point3d previousPoint = departure.Point;
				Point3d uv_newCoordinate = tr.GetUVZcoordinates (previousPoint);
				List<Point3d> pts;
				Point3d hold;
				// Candidates are the faces around the departure's UV position: its vertex fan, its
				// edge pair, or just its own face.
				List<int> faces = GetFacesIndex (uv_newCoordinate, tr);
				// The closest face is added so it is always a candidate; it may appear twice,
				// which only repeats its trial.
				faces.Add (faceIndex);
				// A candidate must move more than zero, and more than any earlier candidate; a
				// candidate producing one point or none is never chosen.
				double max = 0;
				foreach (int numberOfTheFace in faces)
				{
					TriangleLD t = Triangles [numberOfTheFace];
					Point3d coor = t.GetUVZcoordinates (previousPoint);
					Point3d tempNexPt = t.GetNextPointUV (coor, tab_vectorsOnVertices, MainMesh, out pts, out hold, nSteps, stepSize);
					if (pts.Count > 1)
					{
						// Only the last traced point counts, so the score is net displacement, not
						// path length.
						double dist = pts [pts.Count - 1].DistanceTo (previousPoint);
						if (dist > max)
						{
							faceIndex = numberOfTheFace;
							max = dist;
						}
					}
				}
			}
			return faceIndex;
		}
		
		/// <summary>
		/// Curve following field.
		/// </summary>
		/// <param name="departurePoint">Departure point.</param>
		/// <param name="number">Number.</param>
		public List<Point3d> CurveFollowingField (Vector3d[] tab_vectorsOnVertices, Point3d arg_departurePoint, double dMax, int arg_numberOfItterations, int nSteps, double stepSize)
		{
			// Simpler field walk: one step per face via GetNexPointUV, using the field vector
			// interpolated at the current UV point, with one output point per face. There is no
			// else branch here, so faceIndex keeps its value when no neighbour qualifies and the
			// loop runs until arg_numberOfItterations.
			List<Point3d> toReturn = new List<Point3d> ();
			
			MeshPoint departure = MainMesh.ClosestMeshPoint (arg_departurePoint, dMax);
			if (departure != null)
			{
				int faceIndex = GetGoodFirstFace (arg_departurePoint, tab_vectorsOnVertices, dMax, nSteps, stepSize);
				if (faceIndex >= 0)
				{
					List<int> faces = new List<int> { faceIndex };
					TriangleLD tr = Triangles [faceIndex];
					Point3d previousPoint = departure.Point;
					Point3d uv_newCoordinate = tr.GetUVZcoordinates (previousPoint);
					
					// The departure point itself starts the output, which the Ext walks do not
					// add.
					toReturn.Add (previousPoint);
					int i = 0;
					Point3d nextPtUV, nextPtXYZ;
					Point3d nextPtUV_Param = Point3d.Unset;
					Point3d previousPtXYZ = Point3d.Unset;
					int pickedFace;
					do
					{
						tr = Triangles [faceIndex];
						uv_newCoordinate = tr.GetUVZcoordinates (previousPoint);
	
						nextPtUV = tr.GetNexPointUV (uv_newCoordinate, tr.GetVectorUV 
				                                                               (tr.GetVectorFromVertorOnVertices 
				                                                               (tab_vectorsOnVertices, uv_newCoordinate, MainMesh)));
						
						nextPtUV_Param = Point3d.Unset;
						faces.Clear ();
						// A neighbour must move more than Epsilon to be picked, as in
						// CurveFollowingFieldExt.
						double dmax = Epsilon;
						pickedFace = -1;
						if (nextPtUV != Point3d.Unset) // Stop the loop if the next point is not correctly calculated
						{
							previousPtXYZ = tr.GetPoint3dfromUV (nextPtUV);
							if (previousPtXYZ.DistanceTo (previousPoint) > Epsilon)
							{
								toReturn.Add (previousPtXYZ);
								faces = GetFacesIndex (nextPtUV, tr);
								foreach (int numberOfTheFace in faces)
								{
									if (numberOfTheFace != faceIndex)
									{
										TriangleLD t = Triangles [numberOfTheFace];
										Point3d coor = t.GetUVZcoordinates (previousPtXYZ);
										Point3d tempNexPt = t.GetNexPointUV (coor, t.GetVectorUV 
				                                                                   (t.GetVectorFromVertorOnVertices 
				                                                                    (tab_vectorsOnVertices, coor, MainMesh)));
										if (tempNexPt != Point3d.Unset)
										{
											Point3d pt3d = t.GetPoint3dfromUV (tempNexPt);
											if (pt3d.DistanceTo (previousPtXYZ) > dmax)
											{
												dmax = pt3d.DistanceTo (previousPtXYZ);
												nextPtUV_Param = tempNexPt;
												pickedFace = numberOfTheFace;
											}
										}
									}
								}
							}
						}
						uv_newCoordinate = Point3d.Unset;
						if (nextPtUV_Param != Point3d.Unset && (previousPoint.DistanceTo (previousPtXYZ) > Epsilon))
						{
							faceIndex = pickedFace;
							uv_newCoordinate = nextPtUV;
						}
						previousPoint = previousPtXYZ;
						
						i++;
					}
					while (faceIndex >= 0 && i < arg_numberOfItterations);
				}
			}
			return toReturn;
		}
		
		/// <summary>
		/// Gets the mesh and vectors corresponding to the face index
		/// </summary>
		/// <returns>The vector on face.</returns>
		/// <param name="faceIndex">Face index.</param>
		public Tuple<List<Point3d>, List<Vector3d>> GetVectorOnFace (Vector3d[] tab_vectorsOnVertices, int faceIndex)
		{
			// Returns the face's three corners in vertex order together with the field vectors at
			// those vertices, each passed through ProjectVector with its vertex normal; faceIndex
			// must be a valid face and the vector array must be indexed by vertex.
			TriangleLD tr = Triangles [faceIndex];
			List<Point3d> points = new List<Point3d> ();
			points.Add ((Point3d)MainMesh.Vertices [tr.IndexVertex1]);
			points.Add ((Point3d)MainMesh.Vertices [tr.IndexVertex2]);
			points.Add ((Point3d)MainMesh.Vertices [tr.IndexVertex3]);
			List<Vector3d> vecs = new List<Vector3d> ();
			vecs.Add (tr.ProjectVector(tab_vectorsOnVertices [tr.IndexVertex1], (Vector3d)MainMesh.Normals [tr.IndexVertex1]));
			vecs.Add (tr.ProjectVector(tab_vectorsOnVertices [tr.IndexVertex2], (Vector3d)MainMesh.Normals [tr.IndexVertex2]));
			vecs.Add (tr.ProjectVector(tab_vectorsOnVertices [tr.IndexVertex3], (Vector3d)MainMesh.Normals [tr.IndexVertex3]));
			return new Tuple<List<Point3d>, List<Vector3d>> (points, vecs);
		}
		
		/// <summary>
		/// Gets the ridges and the valley lines
		/// </summary>
		/// <returns>The valleys and ridges.</returns>
		public Tuple<List<Line>, List<Line>> GetValleysAndRidges ()
		{
			List<Line> ridges = new List<Line> ();
			List<Line> valleys = new List<Line> ();
			// Only edges with exactly two faces are classified; border and non-manifold edges are
			// never listed.
			for (int i = 0; i < MainMesh.TopologyEdges.Count; i++)
			{
				MainMesh.TopologyEdges.GetTopologyVertices (i);
				int[] lst_faces = MainMesh.TopologyEdges.GetConnectedFaces (i);
				if (lst_faces.Length == 2)
				{
					Line l = MainMesh.TopologyEdges.EdgeLine (i);
					// With false the closest point is taken on the infinite line through the edge,
					// so vec1 is the perpendicular from the face centre towards the edge.
					var cp1 = l.ClosestPoint(Triangles[lst_faces[0]].GetCenter(), false);
					var vec1 = cp1 - Triangles[lst_faces[0]].GetCenter();
					
					var cp2 = l.ClosestPoint(Triangles[lst_faces[1]].GetCenter(), false);
					var vec2 = cp2 - Triangles[lst_faces[1]].GetCenter();
					
					// A negative dot product means the face drains away from the edge. Both
					// negative gives a ridge and both non-negative gives a valley. Mixed signs are
					// neither.
					double d1 = vec1*Triangles[lst_faces[0]].DrainDirection;
					double d2 = vec2*Triangles[lst_faces[1]].DrainDirection;
					if (d1 < 0 && d2 < 0)
						ridges.Add (l);
						
					if (d1 >= 0 && d2 >= 0)
						valleys.Add (l);
				}
			}
			return new Tuple<List<Line>, List<Line>> (ridges, valleys);
		}
		
		/// <summary>
		/// Classifies a UV point against tr using tolerance Epsilon and returns the faces that
		/// could continue a walk from it. The three corners are tested before the edges, since a
		/// corner also passes two of the edge tests. Example: (0, 0) gives the fan of vertex 1,
		/// (0.5, 0) the faces of edge 1-2, (0.4, 0.6) those of edge 2-3, and (0.2, 0.2) just
		/// tr.FaceIndex. Vertex and edge results include tr itself.
		/// </summary>
		public List<int> GetFacesIndex (Point3d nextPtUV, TriangleLD tr)
		{
			List<int> faces = new List<int> ();
			double u = nextPtUV.X;
			double v = nextPtUV.Y;
			if (Math.Abs (u) < Epsilon && Math.Abs (v) < Epsilon)
			{
				faces.AddRange (MainMesh.TopologyVertices.ConnectedFaces (tr.TopologyIndexVertex1).ToList ());
			}
			else if (Math.Abs (u - 1) < Epsilon && Math.Abs (v) < Epsilon)
			{
				faces.AddRange (MainMesh.TopologyVertices.ConnectedFaces (tr.TopologyIndexVertex2).ToList ());
			}
			else if (Math.Abs (u) < Epsilon && Math.Abs (v - 1) < Epsilon)
			{
				faces.AddRange (MainMesh.TopologyVertices.ConnectedFaces (tr.TopologyIndexVertex3).ToList ());
			}
			else if (Math.Abs (u) < Epsilon)
			{
				faces.AddRange (MainMesh.TopologyEdges.GetConnectedFaces (tr.EdgeIndex_1_3).ToList ());
			}
			else if (Math.Abs (v) < Epsilon)
			{
				faces.AddRange (MainMesh.TopologyEdges.GetConnectedFaces (tr.EdgeIndex_1_2).ToList ());
			}
			else if (Math.Abs (u + v - 1) < Epsilon)
			{
				faces.AddRange (MainMesh.TopologyEdges.GetConnectedFaces (tr.EdgeIndex_2_3).ToList ());
			}
			else
			{
				faces.Add (tr.FaceIndex);
			}
			return faces;
		}

		/// <summary>
		/// Gets the splitted faces.
		/// </summary>
		/// <returns>The splitted faces.</returns>
		public List<Mesh> GetSplittedFaces (double tolerance)
		{
			// Splits each triangle with tolerance and returns every part as its own mesh; nothing
			// is merged.
			List<Mesh> meshes = new List<Mesh> ();
			foreach (var tr in Triangles)
			{
				tr.SplitTriangle (tolerance);
				meshes.AddRange (tr.GetParts ());
			}
			return meshes;
		}
		
		/// <summary>
		/// Splits every triangle, then repeatedly takes an untaken part and flood-fills its
		/// connected parts into one mesh, until no free part remains. The IsTaken flags on the
		/// parts hold the progress, and 1,000,000 caps the number of groups.
		/// </summary>
		public List<Mesh> GetSplittedMeshes (double relativeTolerance, double tolerance)
		{
			List<Mesh> meshes = new List<Mesh> ();
			foreach (var tri in Triangles)
			{
				tri.SplitTriangle (relativeTolerance);
			}
			PartOfTriangle partTriangle = GetFreeTrianglePart ();
			int its = 0;
			while (partTriangle != null && its < 1000000)
			{
				Mesh splitMesh = GetMesh(partTriangle, relativeTolerance, tolerance);
				if (splitMesh != null)
				{
					meshes.Add (splitMesh);
				}
				partTriangle = GetFreeTrianglePart ();
				its++;
			}
			return meshes;
		}
		
		/// <summary>
		/// Breadth-first grouping: marks the seed as taken, then collects MeshContour from each
		/// layer of connected parts until a layer is empty. GetConnectedParts marks parts as it
		/// returns them, so each part appears in one layer only. The pieces are appended into one
		/// mesh and cleaned.
		/// </summary>
		Mesh GetMesh (PartOfTriangle partTriangle, double relativeTolerance, double tolerance)
		{
			List<Mesh> meshes = new List<Mesh> ();
			if (partTriangle.MeshContour != null)
			{
				meshes.Add (partTriangle.MeshContour);
			}
			partTriangle.IsTaken = true;
			List<PartOfTriangle> connectedParts = GetConnectedParts (partTriangle);
			int its = 0;
			while (connectedParts.Count > 0 && its < 1000000)
			{
				foreach (var item in connectedParts)
				{
					if (item.MeshContour != null)
					{
						meshes.Add (item.MeshContour);
					}
				}
				List<PartOfTriangle> parts = new List<PartOfTriangle>();
				foreach (var item in connectedParts)
				{
					parts.AddRange(GetConnectedParts (item));
				}
				connectedParts = parts;
				its++;
			}
			Mesh mesh = new Mesh ();
			mesh.Append (meshes);
			if (mesh.Vertices.Count > 0 && mesh.Faces.Count > 0)
			{
				// Snaps vertices closer than tolerance together, so CombineIdentical can weld
				// pieces from neighbouring triangles into one connected mesh.
				mesh.Vertices.Align (tolerance);
				mesh.Faces.CullDegenerateFaces ();
				mesh.Vertices.CullUnused ();
				mesh.Vertices.CombineIdentical (true, true);
				mesh.Vertices.CullUnused ();  
				mesh.Faces.CullDegenerateFaces ();
				mesh.RebuildNormals();
			}
			return mesh;
		}
		
		List<PartOfTriangle> GetConnectedParts (PartOfTriangle partTriangle)
		{
			// Spreads across each edge piece of the part that is not flagged SpiltOnEdge, to
			// untaken parts of the faces on that topology edge that share the piece; flagged
			// pieces stop the fill.
			List<PartOfTriangle> parts = new List<PartOfTriangle> ();
			foreach (var ptOnEdge in partTriangle.lst_partOfEdge)
			{
				if (ptOnEdge.SpiltOnEdge == false)
				{
					int[] indexes = MainMesh.TopologyEdges.GetConnectedFaces (ptOnEdge.EdgeTopologyIndex);
					foreach (int id in indexes)
					{
						foreach (var item in Triangles [id].TrianglesParts)
						{
							if (item.IsTaken == false)
							{
								if (item.IsEdgePartOfThisPart (ptOnEdge.Edge))
								{
									parts.Add (item);
									// Marked immediately so the same part is not returned again
									// through another edge or in a later layer.
									item.IsTaken = true;
								}
							}
						}
					}
				}
			}
			return parts;
		}
		
		PartOfTriangle GetFreeTrianglePart ()
		{
			// Scans every part and returns the last untaken one, or null once all are taken, which
			// ends the loop in GetSplittedMeshes.
			PartOfTriangle freeTrianglePart = null;
			foreach (var tri in Triangles)
			{
				foreach (var parTri in tri.TrianglesParts)
				{
					if (parTri.IsTaken == false)
					{
						freeTrianglePart = parTri;
					}
				}
			}
			return freeTrianglePart;
		}
		
		
		public List<Polyline> GetContours (double tolerance)
		{
			// Splits each triangle with tolerance and collects its contour polylines, in face
			// order.
			List<Polyline> polylines = new List<Polyline> ();
			foreach (var tr in Triangles)
			{
				tr.SplitTriangle (tolerance);
				polylines.AddRange (tr.GetContours ());
			}
			return polylines;
		}

		/// <summary>
		/// Adds the cutters.
		/// </summary>
		/// <param name="arg_lst_cuttersMesh">Arg lst cuttersMesh.</param>
		public void AddCutters (List<Mesh> arg_lst_cuttersMesh)
		{
			// Each cutter is intersected and cleaned separately, one after another.
			foreach (var item in arg_lst_cuttersMesh)
			{
				AddCutter (item);
			}
		}

		/// <summary>
		/// Adds the cutter.
		/// </summary>
		/// <param name="arg_cutterMesh">Arg cutter mesh.</param>
		public void AddCutter (Mesh arg_cutterMesh)
		{
			// The cutter mesh is changed in place. Its triangles use this instance's Epsilon, but
			// normals are not rebuilt here as they are in the constructor.
			arg_cutterMesh.Faces.ConvertQuadsToTriangles ();
			arg_cutterMesh.UnifyNormals ();
			List<TriangleLD> cutters = new List<TriangleLD> ();
			for (int i = 0; i < arg_cutterMesh.Faces.Count; i++)
			{
				cutters.Add (new TriangleLD (arg_cutterMesh, i, Epsilon));
			}

			// Tests every main triangle against every cutter triangle, so the cost is the product
			// of the two face counts.
			foreach (var tr in Triangles)
			{
				foreach (var cut in cutters)
				{
					Line l = TriangleLD.GetIntersection (tr, cut);
					if (l != Line.Unset && l.IsValid)
					{
						tr.AddLine (l);
					}
				}
			}
			// Runs only after all lines of this cutter have been added to every triangle.
			foreach (var tr in Triangles)
			{
				tr.CleanUV ();
			}
		}

		/// <summary>
		/// Gets the cutter lines.
		/// </summary>
		/// <returns>The cutter lines.</returns>
		public List<Line> GetCutterLines ()
		{
			// Concatenates the lines stored on all triangles, in face order; it is empty until
			// AddCutter has run.
			List<Line> lines = new List<Line> ();
			foreach (var tr in Triangles)
			{
				lines.AddRange (tr.Lines);
			}
			return lines;
		}

		#region static methods

		/// <summary>
		/// Boundings the box clash.
		/// </summary>
		/// <returns><c>true</c>, if box clash was boundinged, <c>false</c> otherwise.</returns>
		/// <param name="bb1">Bb1.</param>
		/// <param name="bb2">Bb2.</param>
		public static bool BoundingBoxClash (BoundingBox bb1, BoundingBox bb2)
		{
			// Per axis, the two intervals overlap when any endpoint of one lies within the other,
			// bounds included; X, Y and Z must all overlap. Example: X ranges [0, 2] and [2, 5]
			// overlap because 2 lies in [2, 5], so touching boxes count as clashing.
			bool result = false;
			if ((bb1.Min.X >= bb2.Min.X && bb1.Min.X <= bb2.Max.X)
			    || (bb1.Max.X >= bb2.Min.X && bb1.Max.X <= bb2.Max.X)
			    || (bb2.Min.X >= bb1.Min.X && bb2.Min.X <= bb1.Max.X)
			    || (bb2.Max.X >= bb1.Min.X && bb2.Max.X <= bb1.Max.X)
			    )
			{
				if ((bb1.Min.Y >= bb2.Min.Y && bb1.Min.Y <= bb2.Max.Y)
				    || (bb1.Max.Y >= bb2.Min.Y && bb1.Max.Y <= bb2.Max.Y)
				    || (bb2.Min.Y >= bb1.Min.Y && bb2.Min.Y <= bb1.Max.Y)
				    || (bb2.Max.Y >= bb1.Min.Y && bb2.Max.Y <= bb1.Max.Y)
				    )
				{
					if ((bb1.Min.Z >= bb2.Min.Z && bb1.Min.Z <= bb2.Max.Z)
					    || (bb1.Max.Z >= bb2.Min.Z && bb1.Max.Z <= bb2.Max.Z)
					    || (bb2.Min.Z >= bb1.Min.Z && bb2.Min.Z <= bb1.Max.Z)
					    || (bb2.Max.Z >= bb1.Min.Z && bb2.Max.Z <= bb1.Max.Z)
					    )
					{
						result = true;
					}
				}
			}
			return result;
		}
		
		/// <summary>
		/// Gets the intersection between meshes. static version
		/// </summary>
		/// <returns>The intersection between meshes.</returns>
		public static List<Line> IntersectionBetweenMeshes (Mesh mesh1, Mesh mesh2)
		{
			// Fixed tolerance independent of any instance. Both meshes are changed in place
			// (triangulated and normals unified) and every face pair is tested.
			double epsilon = 0.000000001;
			mesh1.Faces.ConvertQuadsToTriangles();
			mesh1.UnifyNormals();
			List<TriangleLD> lstTriangles1 = new List<TriangleLD> ();
			for (int i = 0; i < mesh1.Faces.Count; i++) 
			{
				lstTriangles1.Add (new TriangleLD (mesh1, i, epsilon));
			}
			mesh2.Faces.ConvertQuadsToTriangles();
			mesh2.UnifyNormals ();
			List<TriangleLD> lstTriangles2 = new List<TriangleLD> ();
			for (int i = 0; i < mesh2.Faces.Count; i++) 
			{
				lstTriangles2.Add (new TriangleLD (mesh2, i, epsilon));
			}
			List<Line> lines = new List<Line> ();
			foreach (TriangleLD tr1 in lstTriangles1)
			{
				foreach (TriangleLD tr2 in lstTriangles2)
				{
					Line l = TriangleLD.GetIntersection (tr1, tr2);
					if (l != Line.Unset && l.IsValid)
					{
						lines.Add (l);
					}
				}
			}
			return lines;
		}
		
		/// <summary>
		/// Gets the intersection of two colinear line.
		/// </summary>
		/// <returns>The intersection of two colinear line.</returns>
		/// <param name="line1">Line1.</param>
		/// <param name="line2">Line2.</param>
		public static Line GetIntersectionOfTwoColinearLine (Line line1, Line line2)
		{
			// Expresses line2's endpoints as parameters on line1 and clips them to line1's own
			// span [0, 1]. Example: line1 from x = 0 to x = 10 and line2 from x = 5 to x = 20 give
			// 0.5 and 2, clipped to [0.5, 1], so the result runs from x = 5 to x = 10. If the
			// intersection is not valid, Line.Unset is returned.
			double t01 = line1.ClosestParameter (line2.From);
			double t11 = line1.ClosestParameter (line2.To);
			Interval dom = new Interval (0, 1);
			Interval seg2 = new Interval (t01, t11);
			Interval intr = Interval.FromIntersection (dom, seg2);
			Line result = Line.Unset;
			if (intr.IsValid)
			{
				result = new Line (line1.PointAt (intr.T0), line1.PointAt (intr.T1));
			}
			return result;
		}
		
		/// <summary>
		/// Gets the index pair of the uv coordinates.
		/// </summary>
		/// <returns>The index pair.</returns>
		/// <param name="uv_coordinate">Uv coordinate.</param>
		/// <param name="tolerance">Tolerance.</param>
		public static IndexPair GetIndexPair (Point3d uv_coordinate, double tolerance)
		{
			// Maps a UV point to a fixed pair, corners first: (0,0) gives (1,2), (1,0) gives
			// (1,3), (0,1) gives (2,3), then u = 0 gives (2,2), v = 0 gives (1,1) and u + v = 1
			// gives (3,3). An interior point keeps (-1,-1). Example: (0, 0.4) gives (2,2).
			IndexPair result = new IndexPair (-1, -1);
			double u = uv_coordinate.X;
			double v = uv_coordinate.Y;

			if (Math.Abs (u) < tolerance && Math.Abs (v) < tolerance)
			{
				result = new IndexPair (1, 2);
			}
			else if (Math.Abs (1 - u) < tolerance && Math.Abs (v) < tolerance)
			{
				result = new IndexPair (1, 3);
			}
			else if (Math.Abs (u) < tolerance && Math.Abs (1 - v) < tolerance)
			{
				result = new IndexPair (2, 3);
			}
			else if (Math.Abs (u) < tolerance)
			{
				result = new IndexPair (2, 2);
			}
			else if (Math.Abs (v) < tolerance)
			{
				result = new IndexPair (1, 1);
			}
			else if (Math.Abs (1 - (u + v)) < tolerance)
			{
				result = new IndexPair (3, 3);
			}
			return result;
		}
		
		public static int IsLineUV (Line line)
		{
			// Reports which pair of UV corners the line touches, within a fixed 1e-6 and ignoring
			// Z: 1 for (0,0) and (1,0), 2 for (0,0) and (0,1), 3 for (1,0) and (0,1), otherwise 0.
			// A corner counts if either endpoint is on it, so a line from (0,0) to (1,0) gives 1.
			int result = 0;
			double tolerance = 0.000001;
			bool uv1 = 
				(Math.Abs (line.From.X - 0) < tolerance && Math.Abs (line.From.Y - 0) < tolerance) ||
					(Math.Abs (line.To.X - 0) < tolerance && Math.Abs (line.To.Y - 0) < tolerance);
			bool uv2 = 
				(Math.Abs (line.From.X - 1) < tolerance && Math.Abs (line.From.Y - 0) < tolerance) ||
					(Math.Abs (line.To.X - 1) < tolerance && Math.Abs (line.To.Y - 0) < tolerance);
			bool uv3 = 
				(Math.Abs (line.From.X - 0) < tolerance && Math.Abs (line.From.Y - 1) < tolerance) ||
					(Math.Abs (line.To.X - 0) < tolerance && Math.Abs (line.To.Y - 1) < tolerance);
			if (uv1 && uv2)
			{
				result = 1;
			}
			else if (uv1 && uv3)
			{
				result = 2;
			}
			else if (uv2 && uv3)
			{
				result = 3;
			}
			else 
			{
				result = 0;
			}
			return result;
		}
		#endregion
	}
}
