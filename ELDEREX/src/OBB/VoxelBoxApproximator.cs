using Rhino;
using Rhino.Geometry;
using System;
using System.Collections.Generic;




namespace ELDEREX.OBB
{
    /// <summary>
    /// Fills the mesh bounding box with voxels, keeps the ones whose centre lies inside the mesh,
    /// merges them greedily into boxes and fits an oriented box to each group.
    /// </summary>
    public class VoxelBoxApproximatorPCA
    {
        private readonly Mesh _mesh;
        private readonly double _voxelSize;

        public VoxelBoxApproximatorPCA(Mesh mesh, double voxelSize = 10.0)
        {
            // Works on a copy, so later edits to the caller's mesh do not change the result.
            _mesh = mesh.DuplicateMesh();
            // A voxel size of zero or below falls back to 10 to avoid a division by zero in the
            // grid counts.
            _voxelSize = voxelSize > 0 ? voxelSize : 10.0; // default to 10
        }

        public List<ApproxBox> Compute()
        {
            var bounds = _mesh.GetBoundingBox(true);
            if (!bounds.IsValid)
                return new List<ApproxBox>();

            var origin = bounds.Min;
            var size = bounds.Max - bounds.Min;

            // Rounded up so the grid covers the whole box: a size of 25 with voxels of 10 gives 3
            // cells. A flat side of size 0 gives 0 cells and an empty result.
            int countX = (int)Math.Ceiling(size.X / _voxelSize);
            int countY = (int)Math.Ceiling(size.Y / _voxelSize);
            int countZ = (int)Math.Ceiling(size.Z / _voxelSize);

            var voxels = new bool[countX, countY, countZ];

            for (int x = 0; x < countX; x++)
                for (int y = 0; y < countY; y++)
                    for (int z = 0; z < countZ; z++)
                    {
                        var pt = origin + new Vector3d((x + 0.5) * _voxelSize,
                                                       (y + 0.5) * _voxelSize,
                                                       (z + 0.5) * _voxelSize);
                        // Only the voxel centre is tested, so thin parts narrower than a voxel can
                        // be missed entirely.
                        if (_mesh.IsPointInside(pt, 1e-6, false))
                            voxels[x, y, z] = true;
                    }

            var merged = GreedyMerge(voxels, origin, _voxelSize);
            var result = new List<ApproxBox>();

            foreach (var block in merged)
            {
                var obb = PCATools.ComputeOBBFromPoints(block.points);
                result.Add(new ApproxBox
                {
                    OBB = obb,
                    AABB = block.aabb,
                    VoxelCount = block.points.Count
                });
            }

            return result;
        }

        /// <summary>
        /// Each box grows from its first free voxel along X, then Y, then Z, so the result depends
        /// on this axis order and is not a minimum cover.
        /// </summary>
        private List<(List<Point3d> points, BoundingBox aabb)> GreedyMerge(bool[,,] voxels, Point3d origin, double size)
        {
            int X = voxels.GetLength(0);
            int Y = voxels.GetLength(1);
            int Z = voxels.GetLength(2);

            var visited = new bool[X, Y, Z];
            var results = new List<(List<Point3d>, BoundingBox)>();

            for (int x = 0; x < X; x++)
            {
                for (int y = 0; y < Y; y++)
                {
                    for (int z = 0; z < Z; z++)
                    {
                        if (!voxels[x, y, z] || visited[x, y, z])
                            continue;

                        int x2 = x, y2 = y, z2 = z;

                        // Each step checks the whole new face, so the box contains only filled
                        // voxels that no earlier box has taken.
                        while (x2 + 1 < X && CanExpandX(voxels, visited, x, x2 + 1, y, y2, z, z2))
                            x2++;

                        while (y2 + 1 < Y && CanExpandY(voxels, visited, x, x2, y, y2 + 1, z, z2))
                            y2++;

                        while (z2 + 1 < Z && CanExpandZ(voxels, visited, x, x2, y, y2, z, z2 + 1))
                            z2++;

                        // Marked before the next seed is scanned, so no voxel belongs to two
                        // boxes.
                        for (int i = x; i <= x2; i++)
                            for (int j = y; j <= y2; j++)
                                for (int k = z; k <= z2; k++)
                                    visited[i, j, k] = true;

                        var pts = new List<Point3d>();
                        var min = origin + new Vector3d(x * size, y * size, z * size);
                        // The max corner uses x2+1 because a box covers the far side of its last
                        // voxel. For example, voxels 0..2 of size 10 span 0 to 30.
                        var max = origin + new Vector3d((x2 + 1) * size, (y2 + 1) * size, (z2 + 1) * size);

                        for (int i = x; i <= x2; i++)
                            for (int j = y; j <= y2; j++)
                                for (int k = z; k <= z2; k++)
                                    pts.Add(origin + new Vector3d((i + 0.5) * size, (j + 0.5) * size, (k + 0.5) * size));

                        results.Add((pts, new BoundingBox(min, max)));
                    }
                }
            }

            return results;
        }

        private bool CanExpandX(bool[,,] voxels, bool[,,] visited, int x1, int x2, int y1, int y2, int z1, int z2)
        {
            for (int y = y1; y <= y2; y++)
                for (int z = z1; z <= z2; z++)
                    if (!voxels[x2, y, z] || visited[x2, y, z]) return false;
            return true;
        }

        private bool CanExpandY(bool[,,] voxels, bool[,,] visited, int x1, int x2, int y1, int y2, int z1, int z2)
        {
            for (int x = x1; x <= x2; x++)
                for (int z = z1; z <= z2; z++)
                    if (!voxels[x, y2, z] || visited[x, y2, z]) return false;
            return true;
        }

        private bool CanExpandZ(bool[,,] voxels, bool[,,] visited, int x1, int x2, int y1, int y2, int z1, int z2)
        {
            for (int x = x1; x <= x2; x++)
                for (int y = y1; y <= y2; y++)
                    if (!voxels[x, y, z2] || visited[x, y, z2]) return false;
            return true;
        }

        public List<Mesh> ToMeshes(List<ApproxBox> boxes, bool showOBB = true)
        {
            var result = new List<Mesh>();
            foreach (var b in boxes)
            {
                // Each box is meshed with 2 faces per side.
                var mesh = Mesh.CreateFromBox(showOBB ? b.OBB : new Box(b.AABB), 2, 2, 2);
                if (mesh != null) result.Add(mesh);
            }
            return result;
        }

        public class ApproxBox
        {
            public Box OBB { get; set; }
            public BoundingBox AABB { get; set; }
            public int VoxelCount { get; set; }
        }
    }




    /// <summary>
    /// Same voxel and greedy merge as the PCA version, but every box stays aligned to the world
    /// axes.
    /// </summary>
    public class VoxelBoxApproximatorXYZ
    {
        // ------------------------------------------
        // Full Axis-Aligned OBB Approximator
        // ------------------------------------------
        public class ApproxBox
        {
            public Box OBB { get; set; }
            public BoundingBox AABB { get; set; }
        }

        private Mesh _mesh;
        private double _voxelSize;

        public VoxelBoxApproximatorXYZ(Mesh mesh, double voxelSize)
        {
            _mesh = mesh.DuplicateMesh();
            // The size is not checked here: zero gives infinite counts, and a negative size gives
            // negative dimensions that make the array allocation fail.
            _voxelSize = voxelSize;
        }

        public List<ApproxBox> ComputeApproximation()
        {
            // As in the PCA version, an invalid bounding box gives an empty result.
            var bbox = _mesh.GetBoundingBox(true);
            if (!bbox.IsValid)
                return new List<ApproxBox>();
            var size = bbox.Max - bbox.Min;

            int xCount = (int)Math.Ceiling(size.X / _voxelSize);
            int yCount = (int)Math.Ceiling(size.Y / _voxelSize);
            int zCount = (int)Math.Ceiling(size.Z / _voxelSize);

            var voxels = new bool[xCount, yCount, zCount];
            var origin = bbox.Min;

            for (int x = 0; x < xCount; x++)
                for (int y = 0; y < yCount; y++)
                    for (int z = 0; z < zCount; z++)
                    {
                        var p = origin + new Vector3d((x + 0.5) * _voxelSize,
                                                     (y + 0.5) * _voxelSize,
                                                     (z + 0.5) * _voxelSize);
                        if (_mesh.IsPointInside(p, 1e-6, strictlyInside: false))
                            voxels[x, y, z] = true;
                    }

            var merged = GreedyMergeVoxels(voxels, origin, _voxelSize);
            var result = new List<ApproxBox>();

            foreach (var (min, max) in merged)
            {
                var aabb = new BoundingBox(min, max);
                var obb = ComputeLocalOBB(aabb);
                result.Add(new ApproxBox { OBB = obb, AABB = aabb });
            }

            return result;
        }

        private List<(Point3d, Point3d)> GreedyMergeVoxels(bool[,,] voxels, Point3d origin, double size)
        {
            int X = voxels.GetLength(0), Y = voxels.GetLength(1), Z = voxels.GetLength(2);
            var visited = new bool[X, Y, Z];
            var boxes = new List<(Point3d, Point3d)>();

            for (int x = 0; x < X; x++)
                for (int y = 0; y < Y; y++)
                    for (int z = 0; z < Z; z++)
                    {
                        if (!voxels[x, y, z] || visited[x, y, z]) continue;

                        int x2 = x, y2 = y, z2 = z;

                        while (x2 + 1 < X && CanExpandX(x, x2 + 1, y, y2, z, z2, voxels, visited)) x2++;
                        while (y2 + 1 < Y && CanExpandY(x, x2, y, y2 + 1, z, z2, voxels, visited)) y2++;
                        while (z2 + 1 < Z && CanExpandZ(x, x2, y, y2, z, z2 + 1, voxels, visited)) z2++;

                        for (int i = x; i <= x2; i++)
                            for (int j = y; j <= y2; j++)
                                for (int k = z; k <= z2; k++)
                                    visited[i, j, k] = true;

                        var min = origin + new Vector3d(x * size, y * size, z * size);
                        var max = origin + new Vector3d((x2 + 1) * size, (y2 + 1) * size, (z2 + 1) * size);
                        boxes.Add((min, max));
                    }

            return boxes;
        }

        private bool CanExpandX(int x1, int x2, int y1, int y2, int z1, int z2, bool[,,] voxels, bool[,,] visited)
        {
            for (int y = y1; y <= y2; y++)
                for (int z = z1; z <= z2; z++)
                    if (!voxels[x2, y, z] || visited[x2, y, z]) return false;
            return true;
        }

        private bool CanExpandY(int x1, int x2, int y1, int y2, int z1, int z2, bool[,,] voxels, bool[,,] visited)
        {
            for (int x = x1; x <= x2; x++)
                for (int z = z1; z <= z2; z++)
                    if (!voxels[x, y2, z] || visited[x, y2, z]) return false;
            return true;
        }

        private bool CanExpandZ(int x1, int x2, int y1, int y2, int z1, int z2, bool[,,] voxels, bool[,,] visited)
        {
            for (int x = x1; x <= x2; x++)
                for (int y = y1; y <= y2; y++)
                    if (!voxels[x, y, z2] || visited[x, y, z2]) return false;
            return true;
        }

        /// <summary>
        /// The oriented box is just the axis-aligned box, so OBB and AABB describe the same volume.
        /// </summary>
        private Box ComputeLocalOBB(BoundingBox aabb)
        {
            return new Box(aabb);
        }

        public List<Mesh> Visualize(List<VoxelBoxApproximatorXYZ.ApproxBox> boxes)
        {
            var result = new List<Mesh>();
            foreach (var b in boxes)
            {
                var mesh = Mesh.CreateFromBox(b.OBB, 2, 2, 2);
                if (mesh != null) result.Add(mesh);
            }

            return result;
        }


    }
}
