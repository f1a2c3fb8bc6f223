/*
 * Steering strategies for the depth-first maze walk. Each driver receives the current face and
 * parallel lists of candidate edges and neighbour faces, and returns an index into them. Reset is
 * called when the walk reaches a dead end. The random driver picks uniformly, and the zigzag
 * driver alternates between the last and first candidates. The direction and turn drivers steer
 * with probability directionality by scoring candidates against a short history of chosen
 * headings: one against the per-vertex direction field, the other by how long the summed heading
 * becomes.
 */
using System;
using System.Collections.Generic;
using Rhino;
using Rhino.Geometry;
using System.Linq;
using Rhino.Geometry.Collections;

namespace ELDEREX
{
    public abstract class LDDriver
    {
        public Mesh mesh;
        public List<Vector3d> directionsAtVertices;
        public Random rnd;
        public abstract int Next(LDFace faceFrom, List<int> possibleEdges, List<int> possibleFaces);
        public abstract void Reset();
        /// <summary>
        /// Every driver holds the caller's Random, so its choices depend on the same seed as the
        /// rest of the maze.
        /// </summary>
        protected void Init(Mesh _mesh, List<Vector3d> _directionsAtVertices, Random _rnd)
        {
            mesh = _mesh;
            directionsAtVertices = _directionsAtVertices;
            rnd = _rnd;
        }
    }

    public class LDDriverRandom : LDDriver
    {
        public LDDriverRandom(Mesh _mesh, List<Vector3d> _directionsAtVertices, Random _rnd)
        {
            Init(_mesh, _directionsAtVertices, _rnd);
        }
        public override int Next(LDFace faceFrom, List<int> possibleEdges, List<int> possibleFaces)
        {
            return rnd.Next(possibleFaces.Count);
        }
        public override void Reset() { }
    }

    /// <summary>
    /// Prefers the neighbour whose heading, smoothed by recent headings, best lines up with the
    /// direction field on the edge being crossed.
    /// </summary>
    public class LDDriverDirection : LDDriver
    {
        double directionality;
        int NumberOfDirectionStored;
        MeshTopologyVertexList vertexTop;
        List<Vector3d> directions;
        public LDDriverDirection(Mesh _mesh, List<Vector3d> _directionsAtVertices, Random _rnd, double _directionality, int _numberOfDirectionStored)
        {
            directionality = _directionality;
            Init(_mesh, _directionsAtVertices, _rnd);
            vertexTop = mesh.TopologyVertices;
            directions = new List<Vector3d>();
            NumberOfDirectionStored = _numberOfDirectionStored;
        }
        public override void Reset() { directions.Clear(); }
        public override int Next(LDFace faceFrom, List<int> possibleEdges, List<int> possibleFaces)
        {
            if (rnd.NextDouble() > directionality)
            {
                return rnd.Next(possibleFaces.Count);
            }
            // Starting mean at 1 means only scores below 1 replace the default. If no candidate
            // scores lower, index 0 is returned and a zero vector enters the history.
            double mean = 1;
            int c = 0;
            Vector3d t = new Vector3d(0, 0, 0);
            for (int i = 0; i < possibleEdges.Count; i++)
            {
                Vector3d new_dir = MeshToolsMeasure.FaceCenter(mesh, possibleFaces[i]) - MeshToolsMeasure.FaceCenter(mesh, faceFrom.faceNumberOnMesh);
                new_dir.Unitize();

                Vector3d direction = new Vector3d(new_dir);

                for (int j = 0; j < directions.Count; j++)
                {
                    direction += directions[j];
                }
                direction.Unitize();
                IndexPair edgeVertexTopology = mesh.TopologyEdges.GetTopologyVertices(possibleEdges[i]);
                int indexVertexOnMesh0 = vertexTop.MeshVertexIndices(edgeVertexTopology.I)[0];
                int indexVertexOnMesh1 = vertexTop.MeshVertexIndices(edgeVertexTopology.J)[0];

                Vector3d edgeDirection = directionsAtVertices[indexVertexOnMesh0] + directionsAtVertices[indexVertexOnMesh1];
                edgeDirection.Unitize();

                // The score is the absolute triple product of edge direction, blended heading and
                // face normal, which is 0 when the two directions are parallel. Example: field X
                // with heading X scores 0, while heading Y on a face with normal Z scores 1 and is
                // never picked.
                double val = Math.Abs(Vector3d.CrossProduct(edgeDirection, direction) * (Vector3d)mesh.FaceNormals[possibleFaces[i]]);

                if ( val < mean)
                {
                    t = new Vector3d(new_dir);
                    mean = val;
                    c = i;
                }
            }
            directions.Add(t);
            // The history holds at most NumberOfDirectionStored headings. With 0, each new heading
            // is removed at once.
            if (directions.Count > NumberOfDirectionStored) { directions.RemoveAt(0); }

            return c;
        }
    }

    /// <summary>
    /// Alternates between runs of turning and runs of going straight, switching whenever the
    /// heading history grows past numberOfDirections.
    /// </summary>
    public class LDDriverTurn : LDDriver
    {
        MeshTopologyVertexList vertexTop;
        double directionality;
        List<Vector3d> directions;
        int numberOfDirections;
        double sens;
        public LDDriverTurn(Mesh _mesh, List<Vector3d> _directionsAtVertices, Random _rnd, double _directionality, int _numberOfDirections)
        {
            directionality = _directionality;
            Init(_mesh, _directionsAtVertices, _rnd);
            vertexTop = mesh.TopologyVertices;
            directions = new List<Vector3d>();
            numberOfDirections = _numberOfDirections;
            sens = 1;
        }
        public override void Reset() { directions.Clear(); }
        public override int Next(LDFace faceFrom, List<int> possibleEdges, List<int> possibleFaces)
        {
            if (rnd.NextDouble() > directionality)
            {
                return rnd.Next(possibleFaces.Count);
            }
            double mean = 100000;
            int c = 0;
            Vector3d t = new Vector3d(0, 0, 0);

            // The history is cleared and sens flipped before scoring, so the next run starts fresh
            // in the opposite mode.
            if (directions.Count > numberOfDirections)
            {
                directions.Clear();
                sens *= -1;
            }
            for (int i = 0; i < possibleEdges.Count; i++)
            {
                Vector3d new_dir = MeshToolsMeasure.FaceCenter(mesh, possibleFaces[i]) - MeshToolsMeasure.FaceCenter(mesh, faceFrom.faceNumberOnMesh);
                new_dir.Unitize();

                Vector3d direction = new Vector3d(new_dir);

                for (int j = 0; j < directions.Count; j++)
                {
                    direction += directions[j];
                }

                // i == 0 always seeds the choice. With sens 1 the shortest summed heading wins
                // (turn), and with −1 the longest wins (straight). Example: history X with
                // candidates X and Y gives lengths 2 and about 1.41, so sens 1 picks Y and −1
                // picks X.
                if (i == 0 || sens * direction.Length < sens * mean)
                {
                    t = new Vector3d(new_dir);
                    mean = direction.Length;
                    c = i;
                }
            }
            directions.Add(t);

            return c;
        }
    }

    /// <summary>
    /// Ignores geometry and randomness and alternates between the last and first candidate on each
    /// call. Reset does nothing, so the alternation carries on across dead ends.
    /// </summary>
    public class LDDriverZigZag : LDDriver
    {
        int last;
        public LDDriverZigZag(Mesh _mesh, List<Vector3d> _directionsAtVertices, Random _rnd)
        {
            Init(_mesh, _directionsAtVertices, _rnd);
            last = -1;
        }
        public override int Next(LDFace faceFrom, List<int> possibleEdges, List<int> possibleFaces)
        {
            if (last < 0)
            {
                last = 1;
                return possibleFaces.Count - 1;
            }
            else
            {
                last = -1;
                return 0;
            }

        }
        public override void Reset() { }
    }
}
