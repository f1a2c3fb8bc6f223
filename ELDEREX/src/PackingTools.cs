/*
 * Lays geometry out on a rectangular grid of cells, one cell per branch or list item, filled row
 * by row from the origin. Each method first collects bounding boxes and then picks a cell size:
 * either the largest footprint plus an offset, or a unit cell after every branch is scaled to a
 * unit footprint. It then sizes the grid so that its overall width over height is close to the
 * ratio argument. Each placed branch gets one transform that moves its box's minimum corner to its
 * cell corner and its base to Z = 0. Geometry is duplicated before moving, and the tree versions
 * keep each branch's path on the outputs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using Grasshopper.Kernel;
using Grasshopper;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Geometry;
using Grasshopper.Kernel.Parameters.Hints;
using static Grasshopper.Kernel.GH_StandardTagNames;
using Grasshopper.GUI;
using Rhino.NodeInCode;
using Grasshopper.Kernel.Parameters;

namespace ELDEREX
{
    public static class PackingTools
    {
        /// <summary>
        /// Scales each branch uniformly so its larger horizontal extent becomes 1, optionally sorts
        /// branches by height over footprint, places them in cells 1 + offset wide, then scales the
        /// whole layout by arg_gridScale about the origin. Besides the moved geometry it returns
        /// one square outline and one transform per branch, and the number of columns and rows
        /// actually filled.
        /// </summary>
        public static void PackOnUnitGridIGH_GeometricGoo(double arg_gridScale,
            DataTree<IGH_GeometricGoo> arg_dt_geometries, double arg_offset, double arg_ratio, bool arg_centered, bool arg_sorted,
            out DataTree<IGH_GeometricGoo> out_dt_geometries,
            out DataTree<IGH_GeometricGoo> out_dt_grids,
            out DataTree<Transform> out_dt_transforms,
            out int nxOut,
            out int nyOut)
        {
            DataTree<BoundingBox> dt_boundingBoxes = new DataTree<BoundingBox>();
            double nX = 1.0;
            double nY = 1.0;
            for (int i = 0; i < arg_dt_geometries.BranchCount; i++)
            {
                // An empty box unioned with each non-null item gives the branch's overall box;
                // null items are ignored.
                BoundingBox bbox = BoundingBox.Empty;
                foreach (IGH_GeometricGoo item in arg_dt_geometries.Branch(i))
                {
                    if (item != null)
                        bbox.Union(item.Boundingbox);
                }
                // One box per branch, stored under the branch's own path so Branch(i)[0] later
                // retrieves it.
                dt_boundingBoxes.Add(bbox, arg_dt_geometries.Path(i));
            }
            double[] keys = new double[arg_dt_geometries.BranchCount];
            int[] index = new int[arg_dt_geometries.BranchCount];
            for (int i = 0; i < arg_dt_geometries.BranchCount; i++)
            {
                BoundingBox bbox = dt_boundingBoxes.Branch(i)[0];
                // max is the larger of width and depth and becomes the divisor for unit scaling.
                double max = Math.Max(bbox.Diagonal.X, bbox.Diagonal.Y);
                // A zero footprint, such as a single point or a vertical line, would divide by
                // zero, so such a branch keeps its size. The placement loop repeats this guard.
                if (max == 0)
                    max = 1.0;
                // Key is height over footprint. Example: a 2 x 4 x 1 box gives 1 / 4 = 0.25.
                keys[i] = bbox.Diagonal.Z / max;
                index[i] = i;
            }
            // Sorting keys carries index along, so index[k] is the original branch placed in the
            // k-th cell, flattest first; unsorted, index stays in branch order.
            if (arg_sorted)
                Array.Sort(keys, index);
            // Every branch is unit-sized after scaling, so each cell is 1 + offset on a side.
            nX += arg_offset;
            nY += arg_offset;
            // Columns times cell width equals sqrt(ratio * area) and rows times cell height equals
            // sqrt(area / ratio), so width over height is ratio before rounding up. Example: 10
            // branches, offset 0.5, ratio 1 give area 22.5 and nxDouble of about 3.16, so a 4 x 4
            // grid, of which 3 rows hold the 10 branches.
            double area = (nX * nY * arg_dt_geometries.BranchCount);
            double nxDouble = Math.Sqrt(arg_ratio * area) / nX;
            double nyDouble = nxDouble * nX / (nY * arg_ratio);
            int nx = (int)Math.Ceiling(nxDouble);
            int ny = (int)Math.Ceiling(nyDouble);
            nxOut = 0;
            nyOut = 0;
            // centered is 0 or 1 and multiplies the centring term, so false leaves each box at its
            // cell's lower-left corner.
            double centered = 0.0;
            if (arg_centered)
                centered = 1.0;
            out_dt_geometries = new DataTree<IGH_GeometricGoo>();
            out_dt_grids = new DataTree<IGH_GeometricGoo>();
            out_dt_transforms = new DataTree<Transform>();
            for (int i = 0; i < ny; i++)
            {
                for (int j = 0; j < nx; j++)
                {
                    // Row-major fill; cells past the branch count stay empty.
                    int index_current = i * nx + j;
                    if (index_current < arg_dt_geometries.BranchCount)
                    {
                        // Tracks the columns and rows actually reached, which can be fewer than nx
                        // and ny.
                        nxOut = Math.Max((j + 1), nxOut);
                        nyOut = Math.Max((i + 1), nyOut);
                        BoundingBox bbox = dt_boundingBoxes.Branch(index[index_current])[0];
                        double max = Math.Max(bbox.Diagonal.X, bbox.Diagonal.Y);
                        if (max == 0)
                            max = 1.0;
                        // Scaling about the minimum corner keeps that corner fixed, so the
                        // translation below can use the unscaled corner.
                        Transform unitScaling = Transform.Scale(bbox.Corner(true, true, true), 1.0 / (max));

                        // Moves the corner to the cell origin (j * nX, i * nY); centring adds half
                        // the cell width left over after scaling. Example: cell 1.5 and scaled
                        // width 0.5 add 0.5.
                        double transX = j * nX - bbox.Corner(true, true, true).X + centered * (nX - (bbox.Diagonal.X / max)) / 2;
                        double transY = i * nY - bbox.Corner(true, true, true).Y + centered * (nY - (bbox.Diagonal.Y / max)) / 2;
                        // The bottom of every branch lands on Z = 0.
                        double transZ = -bbox.Corner(true, true, true).Z;
                        Transform translation = Transform.Translation(new Vector3d(transX, transY, transZ));
                        // The product applies right to left: unit scaling first, then placement,
                        // then the grid scale about the origin.
                        Transform transform = Transform.Scale(Point3d.Origin, arg_gridScale) * translation * unitScaling;
                        // The transform and outline are added for each placed branch even when all
                        // of its items are null.
                        out_dt_transforms.Add(transform, dt_boundingBoxes.Path(index[index_current]));
                        // A square of side max around the box centre, on a plane at the centre's
                        // height; after the transform its side is arg_gridScale.
                        Rectangle3d grid = new Rectangle3d(new Plane(bbox.Center, Vector3d.ZAxis), new Interval(-max / 2, max / 2), new Interval(-max / 2, max / 2));
                        grid.Transform(transform);
                        out_dt_grids.Add(GH_Convert.ToGeometricGoo(grid), dt_boundingBoxes.Path(index[index_current]));

                        // Items are duplicated before transforming so the inputs stay untouched;
                        // null items are skipped.
                        foreach (IGH_GeometricGoo goo in arg_dt_geometries.Branch(index[index_current]))
                        {
                            if (goo != null)
                            {
                                IGH_GeometricGoo newGoo = goo.DuplicateGeometry();
                                newGoo.Transform(transform);
                                out_dt_geometries.Add(newGoo, dt_boundingBoxes.Path(index[index_current]));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Places branches unscaled and in input order, on cells sized by the largest width and the
        /// largest depth over all branches plus offset. It also returns each branch's footprint
        /// rectangle and the number of columns and rows filled.
        /// </summary>
        public static void PackOnGridIGH_GeometricGoo(
            DataTree<IGH_GeometricGoo> arg_dt_geometries, double arg_offset, double arg_ratio, bool arg_centered,
            out DataTree<IGH_GeometricGoo> out_dt_geometries,
            out DataTree<IGH_GeometricGoo> out_dt_grids,
            out DataTree<Transform> out_dt_transforms,
            out int nXobtained,
            out int nYobtained)
        {
            DataTree<BoundingBox> dt_boundingBoxes = new DataTree<BoundingBox>();
            double nX = 0.0;
            double nY = 0.0;
            for (int i = 0; i < arg_dt_geometries.BranchCount; i++)
            {
                BoundingBox bbox = BoundingBox.Empty;
                foreach (IGH_GeometricGoo item in arg_dt_geometries.Branch(i))
                {
                    if (item != null)
                        bbox.Union(item.Boundingbox);
                }
                // Width and depth maxima are taken separately, so a cell can be larger than any
                // single branch. Example: boxes 3 x 1 and 1 x 2 give a 3 x 2 cell before the
                // offset.
                nX = Math.Max(nX, bbox.Diagonal.X);
                nY = Math.Max(nY, bbox.Diagonal.Y);
                dt_boundingBoxes.Add(bbox, arg_dt_geometries.Path(i));
            }
            nX += arg_offset;
            nY += arg_offset;
            // Same ratio-driven grid sizing as the unit-grid method, with the cell size taken from
            // the data instead of 1.
            double area = (nX * nY * arg_dt_geometries.BranchCount);
            double nxDouble = Math.Sqrt(arg_ratio * area) / nX;
            double nyDouble = nxDouble * nX / (nY * arg_ratio);
            int nx = (int)Math.Ceiling(nxDouble);
            int ny = (int)Math.Ceiling(nyDouble);
            double centered = 0.0;
            if (arg_centered)
                centered = 1.0;
            int index = 0;
            out_dt_geometries = new DataTree<IGH_GeometricGoo>();
            out_dt_grids = new DataTree<IGH_GeometricGoo>();
            out_dt_transforms = new DataTree<Transform>();
            nXobtained = 0;
            nYobtained = 0;
            for (int i = 0; i < ny; i++)
            {
                for (int j = 0; j < nx; j++)
                {
                    index = i * nx + j;
                    if (index < arg_dt_geometries.BranchCount)
                    {
                        nXobtained = Math.Max(j + 1, nXobtained);
                        nYobtained = Math.Max(i + 1, nYobtained);
                        BoundingBox bbox = dt_boundingBoxes.Branch(index)[0];
                        // Moves the box's minimum corner to its cell corner; centring adds half
                        // the unused cell space in x and y.
                        double transX = j * nX - bbox.Corner(true, true, true).X + centered * (nX - bbox.Diagonal.X) / 2;
                        double transY = i * nY - bbox.Corner(true, true, true).Y + centered * (nY - bbox.Diagonal.Y) / 2;
                        double transZ = -bbox.Corner(true, true, true).Z;
                        Transform transform = Transform.Translation(new Vector3d(transX, transY, transZ));
                        out_dt_transforms.Add(transform, dt_boundingBoxes.Path(index));
                        // Rectangle matching the box footprint at the box's bottom height, so
                        // after the transform it lies on Z = 0 under the placed geometry.
                        Rectangle3d grid = new Rectangle3d(new Plane(bbox.Corner(true, true, true), Vector3d.ZAxis), bbox.Diagonal.X, bbox.Diagonal.Y);
                        grid.Transform(transform);
                        out_dt_grids.Add(GH_Convert.ToGeometricGoo(grid), dt_boundingBoxes.Path(index));

                        foreach (IGH_GeometricGoo goo in arg_dt_geometries.Branch(index))
                        {
                            if (goo != null)
                            {
                                IGH_GeometricGoo newGoo = goo.DuplicateGeometry();
                                newGoo.Transform(transform);
                                out_dt_geometries.Add(newGoo, dt_boundingBoxes.Path(index));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Tree version for plain geometry: same cell sizing and placement as
        /// PackOnGridIGH_GeometricGoo, but it returns no outlines and no counts.
        /// </summary>
        public static void PackOnGridGeometries(
            DataTree<GeometryBase> arg_dt_geometries, double arg_offset, double arg_ratio, bool arg_centered,
            out DataTree<GeometryBase> out_dt_geometries,
            out DataTree<Transform> out_dt_transforms)
        {
            DataTree<BoundingBox> dt_boundingBoxes = new DataTree<BoundingBox>();
            double nX = 0.0;
            double nY = 0.0;
            for (int i = 0; i < arg_dt_geometries.BranchCount; i++)
            {
                BoundingBox bbox = BoundingBox.Empty;
                foreach (GeometryBase item in arg_dt_geometries.Branch(i))
                {
                    // GetBoundingBox(true) requests accurate boxes rather than fast estimates.
                    bbox.Union(item.GetBoundingBox(true));
                }
                nX = Math.Max(nX, bbox.Diagonal.X);
                nY = Math.Max(nY, bbox.Diagonal.Y);
                dt_boundingBoxes.Add(bbox, arg_dt_geometries.Path(i));
            }
            nX += arg_offset;
            nY += arg_offset;
            double area = (nX * nY * arg_dt_geometries.BranchCount);
            double nxDouble = Math.Sqrt(arg_ratio * area) / nX;
            double nyDouble = nxDouble * nX / (nY * arg_ratio);
            int nx = (int)Math.Ceiling(nxDouble);
            int ny = (int)Math.Ceiling(nyDouble);
            double centered = 0.0;
            if (arg_centered)
                centered = 1.0;
            int index = 0;
            out_dt_geometries = new DataTree<GeometryBase>();
            out_dt_transforms = new DataTree<Transform>();
            for (int i = 0; i < ny; i++)
            {
                for (int j = 0; j < nx; j++)
                {
                    index = i * nx + j;
                    if (index < arg_dt_geometries.BranchCount)
                    {
                        BoundingBox bbox = dt_boundingBoxes.Branch(index)[0];
                        double transX = j * nX - bbox.Corner(true, true, true).X + centered * (nX - bbox.Diagonal.X) / 2;
                        double transY = i * nY - bbox.Corner(true, true, true).Y + centered * (nY - bbox.Diagonal.Y) / 2;
                        double transZ = -bbox.Corner(true, true, true).Z;
                        Transform transform = Transform.Translation(new Vector3d(transX, transY, transZ));
                        // One transform per branch under the branch's path, applied to every item
                        // in that branch.
                        out_dt_transforms.Add(transform, dt_boundingBoxes.Path(index));
                        foreach (GeometryBase goo in arg_dt_geometries.Branch(index))
                        {
                            GeometryBase newGoo = goo.Duplicate();
                            newGoo.Transform(transform);
                            out_dt_geometries.Add(newGoo, dt_boundingBoxes.Path(index));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// List version: each item is its own cell, placed in list order with the same sizing and
        /// offsets as the tree versions.
        /// </summary>
        public static void PackOnGridGeometries(
            List<GeometryBase> arg_lst_geometries, double arg_offset, double arg_ratio, bool arg_centered,
            out List<GeometryBase> out_lst_geometries,
            out List<Transform> out_lst_transforms)
        {
            List<BoundingBox> lst_boundingBoxes = new List<BoundingBox>();
            double nX = 0.0;
            double nY = 0.0;
            foreach (GeometryBase item in arg_lst_geometries)
            {
                // A null item takes an empty box; the placement loop below skips it.
                BoundingBox bbox = item == null ? BoundingBox.Empty : item.GetBoundingBox(true);
                // Boxes stay index-aligned with the input, including the empty boxes for null
                // items.
                lst_boundingBoxes.Add(bbox);
                nX = Math.Max(nX, bbox.Diagonal.X);
                nY = Math.Max(nY, bbox.Diagonal.Y);
            }
            nX += arg_offset;
            nY += arg_offset;
            double area = (nX * nY * arg_lst_geometries.Count);
            double nxDouble = Math.Sqrt(arg_ratio * area) / nX;
            double nyDouble = nxDouble * nX / (nY * arg_ratio);
            int nx = (int)Math.Ceiling(nxDouble);
            int ny = (int)Math.Ceiling(nyDouble);
            out_lst_transforms = new List<Transform>();
            out_lst_geometries = new List<GeometryBase>();
            double centered = 0.0;
            if (arg_centered)
                centered = 1.0;
            int index = 0;
            for (int i = 0; i < ny; i++)
            {
                for (int j = 0; j < nx; j++)
                {
                    index = i * nx + j;
                    if (index < arg_lst_geometries.Count)
                    {
                        BoundingBox bbox = lst_boundingBoxes[index];
                        double transX = j * nX - bbox.Corner(true, true, true).X + centered * (nX - bbox.Diagonal.X) / 2;
                        double transY = i * nY - bbox.Corner(true, true, true).Y + centered * (nY - bbox.Diagonal.Y) / 2;
                        double transZ = -bbox.Corner(true, true, true).Z;
                        Transform transform = Transform.Translation(new Vector3d(transX, transY, transZ));
                        // A transform is added for every placed index, null or not, but geometry
                        // only for non-null items. When nulls are present the two outputs differ
                        // in length, and only out_lst_transforms stays aligned with the input.
                        out_lst_transforms.Add(transform);
                        if (arg_lst_geometries[index] != null)
                        {
                            GeometryBase goo = arg_lst_geometries[index].Duplicate();
                            goo.Transform(transform);
                            out_lst_geometries.Add(goo);
                        }
                    }
                }
            }
        }
    }
}
