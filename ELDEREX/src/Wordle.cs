/*
 * Greedily nests small meshes into the free area of a larger mesh on an XY grid. The target mesh
 * becomes a boolean grid whose true cells are still free, and each piece or piece variant gets its
 * own grid. The cell size is the target box's shorter side divided by the division count. A
 * placement loop picks a free point and a piece, then tests whether every filled piece cell lands
 * on a free target cell. On a fit it records the translation, clears those cells in the shared
 * target grid and drops the point from the free list; the nesting methods differ only in how a
 * variant is chosen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Grasshopper.Kernel.Types;
using Rhino.Geometry.Intersect;

namespace ELDEREX
{
    /// <summary>
    /// Holds no state of its own; the nesting methods pass the target grid and free-point list to
    /// the helpers, which change the grid in place.
    /// </summary>
    public static class Wordle
    {
        /// <returns>List of points, list of mesh index, list of rotation index, PicturePoints</returns>
        public static System.Tuple<List<Rhino.Geometry.Point3d>, List<int>, List<int>, List<Rhino.Geometry.Point3d>> WordleNestingHeightMap(
            Grasshopper.DataTree<Rhino.Geometry.Mesh> dt_meshes,
            Rhino.Geometry.Mesh bigMesh,
            Rhino.Geometry.Mesh heightMap,
            Rhino.Geometry.Interval domainHeight,

            int numOfRuns,
            bool randomPlacement,
            bool randomMesh,
            int seed,
            int divisions)
        {
            Rhino.Geometry.BoundingBox bounds = bigMesh.GetBoundingBox(false);
            // The shorter side sets the cell size: a 100 x 50 target with 25 divisions gives
            // 2-unit cells and a 50 x 25 grid.
            double piexlSize = (Math.Min(bounds.Diagonal.X, bounds.Diagonal.Y)) / divisions;

            Grasshopper.DataTree<bool[,]> dt_boolParams = new Grasshopper.DataTree<bool[,]>();
            Grasshopper.DataTree<Rhino.Geometry.Point3d> dt_pointParams = new Grasshopper.DataTree<Rhino.Geometry.Point3d>();

            // The largest branch size, used later as the modulus for the chosen item; reading
            // Branch(0) requires at least one branch.
            int numberOfRotations = dt_meshes.Branch(0).Count;
            for ( int i = 0; i < dt_meshes.BranchCount;  i++)
            {
                numberOfRotations = Math.Max(dt_meshes.Branch(i).Count, numberOfRotations); 
            }
            SingletonLog.Instance.AddLog("WordleNesting Height Map has " + dt_meshes.BranchCount.ToString() + " objects and a maximum of" + numberOfRotations.ToString() + " objects in a branch");

            for (int i = 0; i < dt_meshes.BranchCount; i++)
            {
                List<bool[,]> arrays = new List<bool[,]>();
                List<Rhino.Geometry.Point3d> points = new List<Rhino.Geometry.Point3d>();
                for (int j = 0; j < dt_meshes.Branch(i).Count ; j++)
                {
                   // Pieces use the multi-sample raster, which marks a cell when any sample within
                   // half a cell hits the mesh, so a piece grid covers at least the cells the
                   // piece touches.
                   var bools = GetPixelArrayFromMeshFine(dt_meshes.Branch(i)[j], piexlSize);
                    arrays.Add(bools);

                    Rhino.Geometry.BoundingBox bb = dt_meshes.Branch(i)[j].GetBoundingBox(false);
                    // The box's minimum corner, on which cell (0,0) of the piece grid sits;
                    // subtracting it later turns a grid point into a translation.
                    var point = (bb.Center - (bb.Diagonal) / 2);
                    points.Add(point);
                }
                // Branch i of both trees holds the grids and corners of the items of input branch
                // i in the same order, so one index addresses both.
                dt_boolParams.AddRange(arrays, new Grasshopper.Kernel.Data.GH_Path(i));
                dt_pointParams.AddRange(points, new Grasshopper.Kernel.Data.GH_Path(i));
            }

            // The target uses the single-ray raster, one sample at each cell's corner point; true
            // means the cell still counts as free.
            bool[,] boolsBig = GetPixelArrayFromMesh(bigMesh, piexlSize);
            // Free points sit at the corner points of the true cells, at z = 0, and this list
            // shrinks as pieces are placed.
            List<Rhino.Geometry.Point3d> picturePoints = GetPoints(boolsBig, bigMesh, piexlSize);
            List<Rhino.Geometry.Point3d> points_output = new List<Rhino.Geometry.Point3d>();
            List<int> ints_indexMesh_output = new List<int>();
            List<int> ints_indexRot_output = new List<int>();


            // One generator serves both point and mesh choice, so a given seed and input reproduce
            // the same sequence of draws.
            Random rnd = new Random(seed);
            int ixS = 0;    // it's because of how i'm doing these loops in inverse from y cordinate first onwards
            int iyS = 0;    // 0
            // In sequential mode this is advanced before use, so the first point tried is at index
            // 1 when there are two or more points.
            int pointIndex = 0; //0 
            int meshIndex = 0;  //0
            // Tells sequential mesh choice to move to the next branch: set after a placement or
            // when the point index wraps to 0, cleared after a failed try.
            bool tookGeo = false;

            //GetNormalizedHeightsFromMesh
            var bigMeshIndexArray = GetNormalizedHeightsFromMesh(bounds, piexlSize, numberOfRotations, heightMap, domainHeight, seed);
            // The height grid is built over the same bounds and cell size and is read with the
            // same cell indices as the target grid, so a size mismatch stops the method.
            if (bigMeshIndexArray.GetLength(0) != boolsBig.GetLength(0))
                { throw new Exception("indexOfGeometryOnEachPoint.GetLength(0) != boolsBig.GetLength(0)" + bigMeshIndexArray.GetLength(0).ToString() + " != " + boolsBig.GetLength(0).ToString()); }
            if (bigMeshIndexArray.GetLength(1) != boolsBig.GetLength(1))
                { throw new Exception("indexOfGeometryOnEachPoint.GetLength(1) != boolsBig.GetLength(1)" + bigMeshIndexArray.GetLength(1).ToString() + " != " + boolsBig.GetLength(1).ToString()); }

            // Each run tries one point with one item, so numOfRuns bounds attempts, not
            // placements. A free point must remain: with none left, the modulo by zero or the
            // index into the empty list throws.
            for (int i = 0; i < numOfRuns; i++)
            {
                // find a point 
                if (randomPlacement)
                {
                    pointIndex = rnd.Next(0, picturePoints.Count);
                }
                else
                {
                    pointIndex += 1;
                    pointIndex %= picturePoints.Count;
                    if (pointIndex == 0) { tookGeo = true; }
                }

                // finds a mesh
                if (randomMesh)
                    meshIndex = rnd.Next(0, dt_pointParams.BranchCount);
                else if (tookGeo)
                    meshIndex += 1;
                // Keeps the index inside the branch count after a sequential step past the last
                // branch.
                meshIndex = meshIndex % dt_pointParams.BranchCount;

                // translate the point into the pixel matrix
                GetIxIyCoordinate(bounds, picturePoints[pointIndex], piexlSize, ref ixS, ref iyS);
                // Height fraction times branch size picks the item: a fraction of 0.6 in a branch
                // of 5 gives floor(3.0) = 3. A cell whose height ray misses has fraction 0 and
                // takes item 0.
                int indexMesh = (int)Math.Floor(bigMeshIndexArray[ixS, iyS] * dt_pointParams.Branch(meshIndex).Count);
                // A height at or above the top of the domain gives Count or more, and one below it
                // a negative index, so it is pulled back to the first or last item.
                indexMesh = Math.Max(0, Math.Min(indexMesh, dt_pointParams.Branch(meshIndex).Count - 1));
                indexMesh = indexMesh % numberOfRotations;




                //try to place a matrix in the place of the second
                if (IsMatrixInOtherMatrix(dt_boolParams.Branch(meshIndex)[indexMesh], boolsBig, ixS, iyS))
                {
                    // Free point minus corner is the move that brings the item's minimum corner
                    // onto the point, matching the cell offset used by the fit test and by
                    // PlaceMatrixInMatrix.
                    points_output.Add( (Rhino.Geometry.Point3d) ( picturePoints[pointIndex] - dt_pointParams.Branch(meshIndex)[indexMesh]));
                    ints_indexMesh_output.Add(meshIndex);
                    ints_indexRot_output.Add(indexMesh);
                    // Clearing the covered cells is what keeps later pieces from overlapping this
                    // one; points under the piece stay in the list but fail for any piece whose
                    // cell (0,0) is filled.
                    PlaceMatrixInMatrix(dt_boolParams.Branch(meshIndex)[indexMesh], boolsBig, ixS, iyS);
                    // Removed so the same point cannot be chosen again.
                    picturePoints.RemoveAt(pointIndex);
                    tookGeo = true;
                    continue;
                }
                // After a failed try the sequential mesh index stays put until a placement or a
                // wrap of the point index.
                tookGeo = false;
            }
            // The fourth list is rebuilt from the updated grid, so it holds the cells still free
            // after all placements.
            return new Tuple<List<Rhino.Geometry.Point3d>, List<int>, List<int>, List<Rhino.Geometry.Point3d>>(points_output, ints_indexMesh_output, ints_indexRot_output, GetPoints(boolsBig, bigMesh, piexlSize));
        }


        /// <summary>
        /// Same placement loop as the height-map version, but the item in each branch is the
        /// rotation index read from the direction of field at the point, and every branch must have
        /// the same number of items. The fifth list is the whole rotation-index grid, flattened
        /// with y varying fastest.
        /// </summary>
        public static System.Tuple<List<Rhino.Geometry.Point3d>, List<int>, List<int>, List<Rhino.Geometry.Point3d>, List<int>> WordleNesting(
            Grasshopper.DataTree<Rhino.Geometry.Mesh> dt_meshes,
            Rhino.Geometry.Mesh bigMesh,
            GH_Field field,
            int numOfRuns,
            bool randomPlacement,
            bool randomMesh,
            int seed,
            int divisions)
        {
            Rhino.Geometry.BoundingBox bounds = bigMesh.GetBoundingBox(false);
            double piexlSize = (Math.Min(bounds.Diagonal.X, bounds.Diagonal.Y)) / divisions;

            Grasshopper.DataTree<bool[,]> dt_boolParams = new Grasshopper.DataTree<bool[,]>();
            Grasshopper.DataTree<Rhino.Geometry.Point3d> dt_pointParams = new Grasshopper.DataTree<Rhino.Geometry.Point3d>();

            int numberOfRotations = dt_meshes.Branch(0).Count;
            for ( int i = 0; i < dt_meshes.BranchCount;  i++)
            {
                // A branch of another size is logged and the method throws before any rasterising.
                if (dt_meshes.Branch(i).Count != numberOfRotations)
                {
                    SingletonLog.Instance.AddLog("WordleNesting(DataTree<Mesh> dt_meshes, Mesh bigMesh, GH_Field field, ... Not all branches have the same numbof indexes, must have " + numberOfRotations.ToString() + " indexes  but has " + dt_meshes.Branch(i).Count.ToString() + " index on branc " + i.ToString());
                    throw new Exception("WordleNesting(DataTree<Mesh> dt_meshes, Mesh bigMesh, GH_Field field, ... Not all branches have the same numbof indexes, must have " + numberOfRotations.ToString() + " indexes  but has " + dt_meshes.Branch(i).Count.ToString() + " index on branc " + i.ToString());
                }
            }
            SingletonLog.Instance.AddLog("WordleNesting Field has " + dt_meshes.BranchCount.ToString() + " objects and " + numberOfRotations.ToString() + " rotations");

            for (int i = 0; i < dt_meshes.BranchCount; i++)
            {
                List<bool[,]> arrays = new List<bool[,]>();
                List<Rhino.Geometry.Point3d> points = new List<Rhino.Geometry.Point3d>();
                // Runs to numberOfRotations, which the check above makes equal to every branch's
                // size.
                for (int j = 0; j < numberOfRotations; j++)
                {
                   var bools = GetPixelArrayFromMeshFine(dt_meshes.Branch(i)[j], piexlSize);
                    arrays.Add(bools);

                    Rhino.Geometry.BoundingBox bb = dt_meshes.Branch(i)[j].GetBoundingBox(false);
                    var point = (bb.Center - (bb.Diagonal) / 2);
                    points.Add(point);
                }
                dt_boolParams.AddRange(arrays, new Grasshopper.Kernel.Data.GH_Path(i));
                dt_pointParams.AddRange(points, new Grasshopper.Kernel.Data.GH_Path(i));
            }

            bool[,] boolsBig = GetPixelArrayFromMesh(bigMesh, piexlSize);
            List<Rhino.Geometry.Point3d> picturePoints = GetPoints(boolsBig, bigMesh, piexlSize);
            List<Rhino.Geometry.Point3d> points_output = new List<Rhino.Geometry.Point3d>();
            List<int> ints_indexMesh_output = new List<int>();
            List<int> ints_indexRot_output = new List<int>();


            Random rnd = new Random(seed);
            int ixS = 0;    // it's because of how i'm doing these loops in inverse from y cordinate first onwards
            int iyS = 0;    // 0
            int pointIndex = 0; //0 
            int meshIndex = 0;  //0
            bool tookGeo = false;

            // One rotation index per target cell, from 0 to numberOfRotations - 1, over the same
            // bounds and cell size as the target grid.
            var indexOfGeometryOnEachPoint = GetAngleIndexArrayFromMesh(bounds, piexlSize, numberOfRotations, field, seed);
            // Both grids are read with the same cell indices, so their sizes must agree.
            if (indexOfGeometryOnEachPoint.GetLength(0) != boolsBig.GetLength(0))
                { throw new Exception("indexOfGeometryOnEachPoint.GetLength(0) != boolsBig.GetLength(0)" + indexOfGeometryOnEachPoint.GetLength(0).ToString() + " != " + boolsBig.GetLength(0).ToString()); }
            if (indexOfGeometryOnEachPoint.GetLength(1) != boolsBig.GetLength(1))
                { throw new Exception("indexOfGeometryOnEachPoint.GetLength(1) != boolsBig.GetLength(1)" + indexOfGeometryOnEachPoint.GetLength(1).ToString() + " != " + boolsBig.GetLength(1).ToString()); }

            // As in the height-map version, each run makes one attempt and needs at least one free
            // point left.
            for (int i = 0; i < numOfRuns; i++)
            {
                // find a point 
                if (randomPlacement)
                {
                    pointIndex = rnd.Next(0, picturePoints.Count);
                }
                else
                {
                    pointIndex += 1;
                    pointIndex %= picturePoints.Count;
                    if (pointIndex == 0) { tookGeo = true; }
                }

                // finds a mesh
                if (randomMesh)
                    meshIndex = rnd.Next(0, dt_pointParams.BranchCount);
                else if (tookGeo)
                    meshIndex += 1;
                meshIndex = meshIndex % dt_pointParams.BranchCount;

                // translate the point into the pixel matrix
                GetIxIyCoordinate(bounds, picturePoints[pointIndex], piexlSize, ref ixS, ref iyS);
                // The index comes straight from the direction grid; the modulo below keeps it
                // inside the branch.
                int indexMesh = indexOfGeometryOnEachPoint[ixS, iyS];
                indexMesh = indexMesh % numberOfRotations;

                //try to place a matrix in the place of the second
                if (IsMatrixInOtherMatrix(dt_boolParams.Branch(meshIndex)[indexMesh], boolsBig, ixS, iyS))
                {
                    // Translation from the rotated item's minimum corner to the free point.
                    points_output.Add( (Rhino.Geometry.Point3d) ( picturePoints[pointIndex] - dt_pointParams.Branch(meshIndex)[indexMesh]));
                    ints_indexMesh_output.Add(meshIndex);
                    ints_indexRot_output.Add(indexMesh);
                    PlaceMatrixInMatrix(dt_boolParams.Branch(meshIndex)[indexMesh], boolsBig, ixS, iyS);
                    picturePoints.RemoveAt(pointIndex);
                    tookGeo = true;
                    continue;
                }
                tookGeo = false;
            }
            // Cell (i, j) of the direction grid lands at position i * height + j of the flattened
            // list.
            return new Tuple<List<Rhino.Geometry.Point3d>, List<int>, List<int>, List<Rhino.Geometry.Point3d>, List<int>>(points_output, ints_indexMesh_output, ints_indexRot_output, GetPoints(boolsBig, bigMesh, piexlSize), GetIndexes(indexOfGeometryOnEachPoint));
        }





        /// <summary>
        /// Packs a flat list of meshes, each at most once, trying nRotations evenly spaced
        /// rotations of each at every chosen point. Returns the translation vectors, the rotation
        /// transform of each placement, the mesh index, and the points still free. A placed copy is
        /// meshes[index] rotated by its transform and then moved by its vector.
        /// </summary>
        public static System.Tuple<List<Rhino.Geometry.Point3d>, List<Rhino.Geometry.Transform>, List<int>, List<Rhino.Geometry.Point3d>> Packing(
            List<Rhino.Geometry.Mesh> meshes,
            Rhino.Geometry.Mesh bigMesh,
            int nRotations,
            int numOfRuns,
            bool randomPlacement,
            bool randomMesh,
            int seed,
            int divisions)
        {
            Rhino.Geometry.BoundingBox bounds = bigMesh.GetBoundingBox(false);
            double piexlSize = (Math.Min(bounds.Diagonal.X, bounds.Diagonal.Y)) / divisions;

            Grasshopper.DataTree<bool[,]> dt_boolParams = new Grasshopper.DataTree<bool[,]>();
            Grasshopper.DataTree<Rhino.Geometry.Point3d> dt_pointParams = new Grasshopper.DataTree<Rhino.Geometry.Point3d>();
            Grasshopper.DataTree<Rhino.Geometry.Transform> dt_transforms = new Grasshopper.DataTree<Rhino.Geometry.Transform>();
            
            // Each mesh may be placed at most once. A flag is set when it is used or given up.
            bool[] tab_isGeometryTaken = new bool[meshes.Count]; //all are false

            // rotating the geomtries
            for (int i = 0; i < meshes.Count; i++)
            {
                // One branch per input mesh, holding its rotations in order.
                Grasshopper.Kernel.Data.GH_Path path = new Grasshopper.Kernel.Data.GH_Path(i);

                for (int j = 0; j < nRotations; j++)
                {
                    // Rotation j turns by j / nRotations of a full turn: with 4 rotations, 0, 90,
                    // 180 and 270 degrees.
                    var turn = j * 2 * Math.PI / nRotations;
                    var mesh = meshes[i].DuplicateMesh();
                    // The turn is about the world origin, and the raster and corner are taken
                    // after it, so the stored translation fits only a mesh that is rotated first.
                    var tfm = Rhino.Geometry.Transform.Rotation(turn, Rhino.Geometry.Point3d.Origin);
                    mesh.Transform(tfm);

                    var bools = GetPixelArrayFromMeshFine(mesh, piexlSize);
                    Rhino.Geometry.BoundingBox bb = mesh.GetBoundingBox(false);
                    dt_transforms.Add(tfm, path);
                    dt_boolParams.Add(bools, path);
                    Rhino.Geometry.Point3d minCorner = bb.Center - (bb.Diagonal) / 2;
                    dt_pointParams.Add(minCorner, path);
                }
            }


            bool[,] boolsBig = GetPixelArrayFromMesh(bigMesh, piexlSize);
            List<Rhino.Geometry.Point3d> picturePoints = GetPoints(boolsBig, bigMesh, piexlSize);
            List<Rhino.Geometry.Point3d> points_output = new List<Rhino.Geometry.Point3d>();
            List<Rhino.Geometry.Transform> transforms_output = new List<Rhino.Geometry.Transform>();
            List<int> ints_indexMesh_output = new List<int>();



            Random rnd = new Random(seed);
            int ixS = 0;    // it's because of how i'm doing these loops in inverse from y cordinate first onwards
            int iyS = 0;    // 0
            int pointIndex = 0; //0 
            int meshIndex = 0;  //0
            bool tookGeo = false;
            // Consecutive failed runs with the current mesh; any placement resets it.
            int misses = 0;
            for (int i = 0; i < numOfRuns; i++)
            {
                // find a point 
                if (randomPlacement)
                {
                    // A random point may be drawn again on later runs until it is used.
                    pointIndex = rnd.Next(0, picturePoints.Count);
                }
                else
                {
                    pointIndex += 1;
                    pointIndex %= picturePoints.Count;
                }

                // finds a mesh
                if (randomMesh)
                    meshIndex = GetNextFalseRandom(tab_isGeometryTaken, rnd);
                else if (tookGeo)
                    meshIndex = GetNextFalse(tab_isGeometryTaken);
                // -1 means every mesh is taken or given up, so no later run could place anything.
                if (meshIndex < 0 ) { break; }
                
                // translate the point into the pixel matrix
                GetIxIyCoordinate(bounds, picturePoints[pointIndex], piexlSize, ref ixS, ref iyS);
                // Rotations are tried in order and the first fit wins, so rotation 0 is used
                // whenever it fits.
                for (int j = 0; j < nRotations; j++)
                {
                //try to place a matrix in the place of the second
                    if (IsMatrixInOtherMatrix(dt_boolParams.Branch(meshIndex)[j], boolsBig, ixS, iyS))
                    {
                        points_output.Add( (Rhino.Geometry.Point3d) ( picturePoints[pointIndex]- dt_pointParams.Branch(meshIndex)[j]));
                        transforms_output.Add( dt_transforms.Branch(meshIndex)[j]);
                        ints_indexMesh_output.Add( meshIndex);
                        PlaceMatrixInMatrix(dt_boolParams.Branch(meshIndex)[j], boolsBig, ixS, iyS);
                        picturePoints.RemoveAt(pointIndex);
                        // Marked meshes are skipped from now on by both GetNextFalse and
                        // GetNextFalseRandom.
                        tab_isGeometryTaken[meshIndex] = true;
                        tookGeo = true;
                        break;
                    }
                    tookGeo = false;
                }
                // A mesh that has failed as many times as there are free points is given up, so
                // the sequential choice moves on to the next one.
                misses = tookGeo ? 0 : misses + 1;
                // With 12 free points left, the twelfth miss in a row marks the mesh and sets
                // tookGeo so the next run asks GetNextFalse for another. Random mesh choice keeps
                // drawing among untaken meshes instead.
                if (!randomMesh && misses >= picturePoints.Count) { tab_isGeometryTaken[meshIndex] = true; tookGeo = true; misses = 0; }
            }
            return new Tuple<List<Rhino.Geometry.Point3d>, List<Rhino.Geometry.Transform>, List<int>, List<Rhino.Geometry.Point3d>>(points_output, transforms_output, ints_indexMesh_output, GetPoints(boolsBig, bigMesh, piexlSize));
        }


        /// <summary>
        /// Picks a random untaken index: startIndex is drawn over the full array length and untaken
        /// entries are counted in cyclic order until that count is reached. With flags [T, F, T, F]
        /// and startIndex 3, the finds are 1, 3, 1, 3, so 3 is returned. Length squared steps
        /// suffice when one entry is false, since each pass finds at least one. Returns -1 when
        /// every entry is taken or the array is empty.
        /// </summary>
        public static int GetNextFalseRandom(bool[] tab_isGeometryTaken, Random rnd)
        {
            int startIndex = rnd.Next(0, tab_isGeometryTaken.Length);
            int foundCounter = 0;
            int output = -1;
            for (int i = 0; i < tab_isGeometryTaken.Length * tab_isGeometryTaken.Length; i++)
            {
                int index = i % (tab_isGeometryTaken.Length);
                if (tab_isGeometryTaken[index]==false)
                {
                    if (foundCounter == startIndex)
                    {
                        output = index;
                        break;
                    }
                    foundCounter += 1;
                }
            }
            return output;
        }

        /// <summary>
        /// Lowest untaken index, or -1 when every entry is taken, so sequential packing follows the
        /// input order.
        /// </summary>
        public static int GetNextFalse(bool[] tab_isGeometryTaken)
        {
            int output = -1;
            for (int i = 0; i < tab_isGeometryTaken.Length; i++)
            {
                int index = (i) % (tab_isGeometryTaken.Length);
                if (tab_isGeometryTaken[index]==false)
                {
                    output = index;
                    break;
                }
            }
            return output;
        }


        /// <summary>
        /// Nests single meshes with no variants; any mesh may be placed many times. Returns the
        /// translations, the mesh indices and the points still free.
        /// </summary>
        public static System.Tuple<List<Rhino.Geometry.Point3d>, List<int>, List<Rhino.Geometry.Point3d>> WordleNesting(
            List<Rhino.Geometry.Mesh> meshes, 
            Rhino.Geometry.Mesh bigMesh, 
            int numOfRuns, 
            bool randomPlacement, 
            bool randomMesh,
            int seed, 
            int divisions)
        {
            Rhino.Geometry.BoundingBox bounds = bigMesh.GetBoundingBox(false);
            double piexlSize = (Math.Min(bounds.Diagonal.X, bounds.Diagonal.Y)) / divisions;
            List<bool[,]> bools_params = new List<bool[,]>();
            List<Rhino.Geometry.Point3d> point_params = new List<Rhino.Geometry.Point3d>();

            //convert meshes into pixele arrays
            for (int i = 0; i < meshes.Count; i++)
            {
                // Each mesh gets the multi-sample raster at the target's cell size, so one piece
                // cell matches one target cell.
                var bools = GetPixelArrayFromMeshFine(meshes[i], piexlSize);
                bools_params.Add(bools);

                Rhino.Geometry.BoundingBox bb = meshes[i].GetBoundingBox(false);
                // The minimum corner on which the piece grid's cell (0,0) sits.
                var  point = bb.Center - (bb.Diagonal)/2 ;
                point_params.Add(point);
            }

            bool[,] boolsBig = GetPixelArrayFromMesh(bigMesh, piexlSize);
            List<Rhino.Geometry.Point3d> picturePoints = GetPoints(boolsBig, bigMesh, piexlSize);
            List<Rhino.Geometry.Point3d> points_output = new List<Rhino.Geometry.Point3d>();
            List<int> ints_indexMesh_output = new List<int>();



            Random rnd = new Random(seed);
            int ixS = 0;    // it's because of how i'm doing these loops in inverse from y cordinate first onwards
            int iyS = 0;    // 0
            int pointIndex = 0; //0 
            int meshIndex = 0;  //0
            bool tookGeo = false;
            // Works like the branch versions, except that the modulo after the sequential mesh
            // step is its own statement outside the else-if, so it runs on every pass.
            for (int i = 0; i < numOfRuns; i++)
            {
                // find a point 
                if (randomPlacement)
                {
                    pointIndex = rnd.Next(0, picturePoints.Count);
                }
                else
                {
                    pointIndex += 1;
                    pointIndex %= picturePoints.Count;
                    // A wrap of the point index moves sequential choice to the next mesh even
                    // without a placement.
                    if(pointIndex ==0) { tookGeo=true; }
                }

                // finds a mesh
                if (randomMesh)
                    meshIndex = rnd.Next(0, bools_params.Count);
                else if (tookGeo)
                    meshIndex+=1; meshIndex %=bools_params.Count;

                // translate the point into the pixel matrix
                GetIxIyCoordinate(bounds, picturePoints[pointIndex], piexlSize, ref ixS, ref iyS);

                //try to place a matrix in the place of the second
                if (IsMatrixInOtherMatrix(bools_params[meshIndex], boolsBig, ixS, iyS))
                {
                    // Translation from the mesh's minimum corner to the free point.
                    points_output.Add(  (Rhino.Geometry.Point3d) (picturePoints[pointIndex] - point_params[meshIndex] ));
                    ints_indexMesh_output.Add(meshIndex);
                    PlaceMatrixInMatrix(bools_params[meshIndex], boolsBig, ixS, iyS);
                    picturePoints.RemoveAt(pointIndex);
                    tookGeo = true;
                    continue;
                }
                tookGeo = false;
            }
            return new Tuple<List<Rhino.Geometry.Point3d>, List<int>, List<Rhino.Geometry.Point3d>>(points_output, ints_indexMesh_output, GetPoints(boolsBig, bigMesh, piexlSize));
        }

        /// <summary>
        /// Marks the piece's filled cells as occupied in the target grid, with piece cell (i, j)
        /// landing on (ix + i, iy + j). A placement that would pass any edge of the target changes
        /// nothing, and empty piece cells leave the target as it was. In this file each call
        /// follows a true result from IsMatrixInOtherMatrix.
        /// </summary>
        public static void PlaceMatrixInMatrix(bool[,] minMatrix, bool[,] maxMatrix, int ix, int iy)
        {
            int minMatrixWidth = minMatrix.GetLength(0);
            int minMatrixHeight= minMatrix.GetLength(1);

            int maxMatrixWidth = maxMatrix.GetLength(0);
            int maxMatrixHeight= maxMatrix.GetLength(1);

            if (ix + minMatrixWidth > maxMatrixWidth || iy + minMatrixHeight > maxMatrixHeight || ix < 0 || iy < 0)
                return;


            for (int i = 0; i < (minMatrixWidth); i++)
            {
                for (int j = 0; j < (minMatrixHeight); j++)
                {
                    if (minMatrix[i, j])
                    { maxMatrix[ix + i, iy + j] = false; }
                }
            }
        }

        /// <summary>
        /// Flattens a 2D index grid with the second index varying fastest: a 2 x 3 grid gives
        /// [0,0], [0,1], [0,2], [1,0] and so on.
        /// </summary>
        public static List<int> GetIndexes(int[,] tab_indexes)
        {
            List<int> indexes = new List<int>();
            int width = tab_indexes.GetLength(0);
            int height = tab_indexes.GetLength(1);

            for (int i = 0; i < width; i++)
            {
                for (int j = 0; j < height; j++)
                {
                    indexes.Add(tab_indexes[i, j]);
                }
            }
            return indexes;
        }


        /// <summary>
        /// Turns each true cell into a point at z = 0, at the box's minimum corner plus i and j
        /// cell sizes, scanning with j fastest. The mesh must be the one the grid was built from so
        /// the corner matches.
        /// </summary>
        public static List<Rhino.Geometry.Point3d> GetPoints(bool[,] bools, Rhino.Geometry.Mesh mesh, double pixelSize)
        {
            List<Rhino.Geometry.Point3d> points = new List<Rhino.Geometry.Point3d>();
            int width = bools.GetLength(0);
            int height = bools.GetLength(1);
            Rhino.Geometry.BoundingBox bb = mesh.GetBoundingBox(false);
            Rhino.Geometry.Point3d point = bb.Center - (bb.Diagonal) / 2;
            for (int i = 0; i < width; i++)
            {
                for (int j = 0; j < height; j++)
                {
                    if (bools[i, j])
                    {
                        points.Add(new Rhino.Geometry.Point3d(point.X + (i * pixelSize), point.Y + (j * pixelSize), 0));
                    }
                }
            }

            return points;
        }
       
        /// <summary>
        /// Inverse of GetPoints: the offset from the box's minimum corner is rounded in cell units,
        /// so a point made from cell (i, j) maps back to (i, j) despite floating-point error.
        /// </summary>
        public static void GetIxIyCoordinate(Rhino.Geometry.BoundingBox bb, Rhino.Geometry.Point3d point, double pixelSize, ref int ix, ref int iy)
        {
            Rhino.Geometry.Point3d corner = bb.Center - (bb.Diagonal) / 2;
            ix = (int)Math.Round((point.X - corner.X) / pixelSize);
            iy = (int)Math.Round((point.Y - corner.Y) / pixelSize);
        }


        /// <summary>
        /// True only when the piece lies fully inside the target grid at (ix, iy) and every filled
        /// piece cell lands on a free target cell; empty piece cells impose nothing.
        /// </summary>
        public static bool IsMatrixInOtherMatrix(bool[,] minMatrix, bool[,] maxMatrix, int ix, int iy)
        {
            int minMatrixWidth = minMatrix.GetLength(0);
            int minMatrixHeight = minMatrix.GetLength(1);

            int maxMatrixWidth = maxMatrix.GetLength(0);
            int maxMatrixHeight = maxMatrix.GetLength(1);
            bool output = true;

            // Anchors that are negative or let the piece pass an edge fail at once.
            if (ix + minMatrixWidth > maxMatrixWidth || iy + minMatrixHeight > maxMatrixHeight || ix < 0 || iy < 0)
            {   return false;   }

            for (int i = 0; i < (minMatrixWidth); i++)
            {
                // Stops the outer scan after the first conflict found by the inner loop.
                if (output == false) { break; }
                for (int j = 0; j < (minMatrixHeight); j++)
                {
                    if (minMatrix[i, j] && !(maxMatrix[ix + i, iy + j]))
                    { output = false; break; }
                }               
            }
            return output;
        }


        /// <summary>
        /// One vertical ray per cell, started at z = -10 at the cell's corner point and aimed up
        /// +Z; the cell is true when MeshRay reports a positive parameter. The grid has ceil(width
        /// / size) by ceil(depth / size) cells.
        /// </summary>
        public static bool[,] GetPixelArrayFromMesh(Rhino.Geometry.Mesh mesh, double size)
        {
            Rhino.Geometry.BoundingBox bb = mesh.GetBoundingBox(false);
            int ixCount = (int)Math.Ceiling(bb.Diagonal.X / size);
            int iyCount = (int)Math.Ceiling(bb.Diagonal.Y / size);
            Rhino.Geometry.Point3d point = ( bb.Center - (bb.Diagonal)/2 );
            bool[,] bools = new bool[ixCount, iyCount];
            for (int i = 0; i < ixCount; i++)
            {
                for (int j = 0; j < iyCount; j++)
                {
                    var p = new Rhino.Geometry.Point3d(point.X + (i * size), point.Y + (j * size), -10);
                    if (Rhino.Geometry.Intersect.Intersection.MeshRay(mesh, new Rhino.Geometry.Ray3d(p, Rhino.Geometry.Vector3d.ZAxis)) > 0)
                        bools[i, j] = true;
                    else
                        bools[i, j] = false;
                }
            }
            return bools;
        }

        /// <summary>
        /// Like GetPixelArrayFromMesh but casts a square of sample rays around each cell point and
        /// marks the cell when any of them hits. Grid counts are raised to at least 1.
        /// </summary>
        public static bool[,] GetPixelArrayFromMeshFine(Rhino.Geometry.Mesh mesh, double size)
        {

            // The accurate bounding box, so the grid hugs the mesh itself.
            Rhino.Geometry.BoundingBox bb = mesh.GetBoundingBox(true);
            int ixCount = (int) Math.Ceiling(bb.Diagonal.X / size);
            int iyCount = (int) Math.Ceiling(bb.Diagonal.Y / size);

            double fineSize = Math.Min(bb.Diagonal.X, bb.Diagonal.Y) /1000;
                ixCount = Math.Max(1, ixCount);
                iyCount = Math.Max(1, iyCount);
            // divide the pixel size into fine squares
            var divisions = Math.Round(size/fineSize);
            double divisionMax = 4;
            double divisionMin = 2;
            // size / fineSize is about a thousand cell sizes per short side of the piece, so it
            // reaches the cap of 4 unless cells are tiny. A piece with zero X or Y extent gives
            // fineSize 0, an infinite ratio, and also 4.
            if (divisions < 1) { divisions = 1; }
            if (divisions > divisionMax) { divisions = divisionMax; }

            Rhino.Geometry.Point3d point = ( bb.Center - (bb.Diagonal)/2 );
            bool[,] bools = new bool[ixCount, iyCount];
            for (double i = 0; i < ixCount; i = i+1.0)
            {
                for (double j = 0; j < iyCount; j=j+1.0)
                {
                    bool found = false;
                    // Offsets run from -divisions to +divisions in steps of 1 / (2 * divisions) of
                    // a cell, so samples stay within half a cell of the cell point: with 4
                    // divisions, 81 rays at eighths of a cell from -0.5 to +0.5.
                    for (double k = -divisions; k <= divisions; k++)
                    {
                        // The first hit ends both sample loops.
                        if (found) { break; }
                        for (double l = -divisions; l <= divisions; l++)
                        {
                            var p = new Rhino.Geometry.Point3d(point.X + (i + (k/(divisions*divisionMin))) * size, point.Y + (j + l/(divisions*divisionMin)) * size, -10);
                            if (Rhino.Geometry.Intersect.Intersection.MeshRay(mesh, new Rhino.Geometry.Ray3d(p, Rhino.Geometry.Vector3d.ZAxis)) >0)
                            { found = true; break; }
                        }
                    }
                    bools[(int)i,(int)j] = found;
                }               
            }
            return bools;
        }

        /// <summary>
        /// Builds one value per target cell from a ray dropped from the top of the height-map mesh
        /// at the cell's corner point, with the hit height normalised in interval.
        /// </summary>
        public static double[,] GetNormalizedHeightsFromMesh(
            Rhino.Geometry.BoundingBox bb, 
            double size,
            int numberOfTurns,
            Rhino.Geometry.Mesh meshForHeightMap, 
            Rhino.Geometry.Interval interval,
            int seed)
        {
            Rhino.Geometry.BoundingBox heightMapBoundingBox = meshForHeightMap.GetBoundingBox(true);

            double highest = heightMapBoundingBox.Max.Z;

            // Same count rule as the target grid so the caller can check the sizes; counts below 1
            // are raised to 1.
            int ixCount = (int)Math.Ceiling(bb.Diagonal.X / size);
            int iyCount = (int)Math.Ceiling(bb.Diagonal.Y / size);
                    ixCount = Math.Max(1, ixCount);
                    iyCount = Math.Max(1, iyCount);


            double stepAngle = 2*(Math.PI) / numberOfTurns;
            Rhino.Geometry.Point3d corner = bb.Center - bb.Diagonal / 2;

            double[,] output = new double[ixCount, iyCount];
            Random rnd = new Random(seed);

            // Each parallel iteration owns one ix column, so no two iterations write the same
            // cell.
            System.Threading.Tasks.Parallel.For(0, ixCount, ix =>
            {
                for (double iy = 0; iy < iyCount; iy = iy + 1.0)
                {
                    Rhino.Geometry.Point3d point = new Rhino.Geometry.Point3d(corner.X + ix * size, corner.Y + iy * size, highest);
                    Rhino.Geometry.Ray3d ray = new Rhino.Geometry.Ray3d(point, -Rhino.Geometry.Vector3d.ZAxis);
                    // MeshRay gives a negative parameter on a miss, which leaves the value at 0.
                    double r_parameter = Rhino.Geometry.Intersect.Intersection.MeshRay(meshForHeightMap, ray);
                    double normalizedHeight = 0;

                    if (r_parameter >=0)
                    {
                        // Interval start maps to 0 and end to 1: with interval 0 to 10, a hit at z
                        // = 2.5 gives 0.25. Heights outside the interval fall outside 0..1.
                        normalizedHeight = interval.NormalizedParameterAt(ray.PointAt(r_parameter).Z);
                    }
                    output[ix, (int)iy] = normalizedHeight;
                }
            } );
            return output;

        }

        /// <summary>
        /// Builds one rotation index per target cell from the direction of field at the cell's
        /// corner point on z = 0; a cell where the field has no XY component gets a seeded random
        /// index.
        /// </summary>
        public static int[,] GetAngleIndexArrayFromMesh(
            Rhino.Geometry.BoundingBox bb, 
            double size,
            int numberOfTurns,
            GH_Field field, 
            int seed)
        {
            int ixCount = (int)Math.Ceiling(bb.Diagonal.X / size);
            int iyCount = (int)Math.Ceiling(bb.Diagonal.Y / size);
                    ixCount = Math.Max(1, ixCount);
                    iyCount = Math.Max(1, iyCount);


            double stepAngle = 2*(Math.PI) / numberOfTurns;
            Rhino.Geometry.Point3d corner = bb.Center - bb.Diagonal / 2;

            int[,] output = new int[ixCount, iyCount];
            Random rnd = new Random(seed);
            // The random turns are drawn in order before the parallel loop, so the same seed gives
            // the same turns.
            int[,] randomTurns = new int[ixCount, iyCount];
            // Each draw lies from 0 to numberOfTurns - 1.
            for (int x = 0; x < ixCount; x++) for (int y = 0; y < iyCount; y++) randomTurns[x, y] = rnd.Next(numberOfTurns);

            System.Threading.Tasks.Parallel.For(0, ixCount, ix =>
            {
                for (double iy = 0; iy < iyCount; iy = iy + 1.0)
                {
                    Rhino.Geometry.Point3d point = new Rhino.Geometry.Point3d(corner.X + ix * size, corner.Y + iy * size, 0);
                    Rhino.Geometry.Vector3d vector = field.TensorAt(point);
                    // Only the XY part of the field counts; a purely vertical value becomes a zero
                    // vector and takes the random index.
                    vector.Z = 0;
                    if (vector.Length < double.Epsilon)
                    {
                        output[ix, (int)iy] = randomTurns[ix, (int)iy];
                    }
                    else
                    {
                        // The angle from +X in WorldXY, shifted by half a step so each rotation
                        // takes the sector centred on it: with 4 turns, an angle of 0.1 gives 0.
                        int index = (int)Math.Floor((Rhino.Geometry.Vector3d.VectorAngle(Rhino.Geometry.Vector3d.XAxis, vector, Rhino.Geometry.Plane.WorldXY) + stepAngle / 2 + 2 * Math.PI) / stepAngle);
                        // With 4 turns an angle of pi/2 gives floor(5.5) = 5, and 5 mod 4 is 1.
                        index = index % numberOfTurns;
                        output[ix, (int)iy] = index;
                    }
                }
            } );
            return output;

        }

        /// <summary>
        /// Five rays per cell, at the cell point and at four points half a cell away diagonally;
        /// the cell is true when any of them hits. Uses the loose bounding box and does not raise
        /// counts to 1.
        /// </summary>
        public static bool[,] GetPixelArrayFromMeshFineOld(Rhino.Geometry.Mesh mesh, double size)
        {

            Rhino.Geometry.BoundingBox bb = mesh.GetBoundingBox(false);
            int ixCount = (int) Math.Ceiling(bb.Diagonal.X / size);
            int iyCount = (int) Math.Ceiling(bb.Diagonal.Y / size);
            Rhino.Geometry.Point3d point = ( bb.Center - (bb.Diagonal)/2 );
            bool[,] bools = new bool[ixCount, iyCount];
            for (double i = 0; i < ixCount; i++)
            {
                for (double j = 0; j < iyCount; j++)
                {
                    
                    var p1 = new Rhino.Geometry.Point3d(point.X + (i - 0.5) * size, point.Y + (j + 0.5) * size, -10);
                    var p2 = new Rhino.Geometry.Point3d(point.X + (i + 0.5) * size, point.Y + (j + 0.5) * size, -10);
                    var p3 = new Rhino.Geometry.Point3d(point.X + (i - 0.5) * size, point.Y + (j - 0.5) * size, -10);
                    var p4 = new Rhino.Geometry.Point3d(point.X + (i + 0.5) * size, point.Y + (j - 0.5) * size, -10);
                    var p = new Rhino.Geometry.Point3d(point.X + (i) * size, point.Y + (j) * size, -10);

                    double n1 = Rhino.Geometry.Intersect.Intersection.MeshRay(mesh, new Rhino.Geometry.Ray3d(p1, Rhino.Geometry.Vector3d.ZAxis));
                    double n2 = Rhino.Geometry.Intersect.Intersection.MeshRay(mesh, new Rhino.Geometry.Ray3d(p2, Rhino.Geometry.Vector3d.ZAxis));
                    double n3 = Rhino.Geometry.Intersect.Intersection.MeshRay(mesh, new Rhino.Geometry.Ray3d(p3, Rhino.Geometry.Vector3d.ZAxis));
                    double n4 = Rhino.Geometry.Intersect.Intersection.MeshRay(mesh, new Rhino.Geometry.Ray3d(p4, Rhino.Geometry.Vector3d.ZAxis));
                    double n =  Rhino.Geometry.Intersect.Intersection.MeshRay(mesh, new Rhino.Geometry.Ray3d(p, Rhino.Geometry.Vector3d.ZAxis));
                    if (n1 > 0 || n2 > 0 || n3 > 0 || n4 > 0 || n > 0)
                        bools[(int)i, (int)j] = true;
                    else
                        bools[(int)i, (int)j] = false;
                }
            }
            return bools;
        }

    }


}
