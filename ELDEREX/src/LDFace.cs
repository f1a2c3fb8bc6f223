/*
 * Grows one node of a maze tree over the faces of a Rhino mesh. The constructor links the node
 * under its parent and marks its face, and the edge crossed to reach it, in the caller's visited
 * lists. ToMesh later builds wall and floor pieces for each edge, depending on whether a tree
 * neighbour lies across it.
 */
using Rhino.Geometry;
using System.Collections.Generic;


namespace ELDEREX
{
	public class LDFace
	{
		public int faceNumberOnMesh;
		public Point3d center;

		/// <summary>
		/// Children are added by SetFace when each child's constructor runs. faceFrom is null only
		/// for the root face.
		/// </summary>
		public List<LDFace> facesTo;
		public LDFace faceFrom;

		public void SetFace(LDFace face)
		{
			facesTo.Add(face);
		}

		public LDFace(Mesh m, int face, int edge,
			LDFace face_from,
			ref List<bool> visited_edges, ref List<bool> visited_faces)
		{
			this.faceNumberOnMesh = face;
			this.faceFrom = face_from;

			// Only the parent's facesTo is touched here, so it does not matter that this node's
			// own list is created afterwards.
			if (faceFrom != null) { faceFrom.SetFace(this); }

			facesTo = new List<LDFace>();

			center = new Point3d(MeshToolsMeasure.FaceCenter(m, face));
			// The root is built with edge -1 because it is reached without crossing any edge.
			if (edge >= 0) { visited_edges[edge] = true; }
			visited_faces[face] = true;
		}

		public void ToMesh(Mesh meshFrom, ref Mesh meshTo, double height, double relative)
        {
			int[] edges = meshFrom.TopologyEdges.GetEdgesForFace(this.faceNumberOnMesh);

			for (int i = 0; i < edges.Length; i++)
			{
				// An edge stays closed unless the parent or a child face lies across it. Closed
				// edges get the full-width wall from MeshOnEdgeNotClosed, and shared edges get the
				// gapped version from MeshOnEdgeClosed.
				bool closed = true;
				int i_edge = edges[i];
				int[] edgeFace = meshFrom.TopologyEdges.GetConnectedFaces(i_edge);

				if(this.faceFrom != null)
                {
					if(System.Array.IndexOf(edgeFace, this.faceFrom.faceNumberOnMesh) > -1)
                    {
						closed = false;
                    }
                }

				for (int j = 0; j < this.facesTo.Count; j++)
				{
					if (System.Array.IndexOf(edgeFace, this.facesTo[j].faceNumberOnMesh) > -1)
					{
						closed = false;
					}
				}

				if (closed)
				{
					MazeTools.MeshOnEdgeNotClosed(meshFrom, ref meshTo, height, relative, i_edge, center);
				}
				else
				{
					MazeTools.MeshOnEdgeClosed(meshFrom, ref meshTo, height, relative, i_edge, center);
				}
			}
		}
	}
}
