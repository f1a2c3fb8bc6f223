/*
 * Turns Grasshopper inputs and data trees into plain RhinoCommon values and back. Three factories
 * each take one goo item and return a delegate: a 1D function, a scalar field over points, or a
 * vector field. Each tries casts in a fixed order, returns on the first success, and otherwise
 * returns a default or null. Geometry helpers compute bounding boxes, move copies away from a
 * shared center, and sample goo into points or cleaned meshes. Tree helpers unwrap GH_Structure
 * branches into typed DataTree objects, some keeping the source paths and some renumbering them by
 * branch order, while the convert helpers wrap nested lists back into goo with list i on path {i}.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ELDEREX
{


    public static class GrasshopperTools
    {


        /// <summary>
        /// Looks only at the first wire feeding the parameter and returns the top-level document
        /// object that owns it, so a graph mapper wired into the parameter is found even though the
        /// goo carries only numbers. A null parameter, no sources, or a null anywhere along the
        /// attribute chain yields null.
        /// </summary>
        private static IGH_DocumentObject GetTopLevelSource(IGH_Param param)
        {
            if (param == null || param.Sources.Count == 0)
                return null;
            return param.Sources[0].Attributes?.GetTopLevel?.DocObject;
        }

        #region <<< GET AGNOSTIC

        /// <summary>
        /// Graph based function. If the goo is not a grapth it takes it parameters as if it was a curve.
        /// </summary>
        public static Func<double, double> GetAgnosticFunctionFromParam(IGH_Param igh_param, IGH_Goo obj, int n = 100)
        {
            // Stays null unless a branch assigns it, so a null return tells the caller that no
            // function could be built from the input.
            Func<double, double> func = null;
            var source = GetTopLevelSource(igh_param);

            // 2) If source is GH_GraphMapper (or other special) -> use directly
            if (source is GH_GraphMapper gm)
            {
                // A mapper with no graph falls through to the goo checks below, so the wired
                // values are used instead.
                if (gm.Graph != null)
                {
                    // The container bounds are read on every call rather than captured once, so
                    // the delegate follows later edits to the mapper's X and Y ranges. Example:
                    // X0=0, X1=10, Y0=2, Y1=4 and t=5 give t_norm=0.5; if the graph returns 0.25
                    // there, the result is 2 + 0.25*2 = 2.5.
                    return (t) =>
                    {
                        var x0 = gm.Container.X0;
                        var x1 = gm.Container.X1;
                        var y0 = gm.Container.Y0;
                        var y1 = gm.Container.Y1;

                        // normaliza t entre x0 y x1
                        var t_norm = (t - x0) / (x1 - x0);

                        // evalúa el graph en [0,1]
                        var y_norm = gm.Graph.ValueAt(t_norm);

                        // re-escala a [Y0, Y1]
                        return y0 + y_norm * (y1 - y0);
                    };
                }
            }

            // 3) Null -> fallback
            if (obj == null)
            {
                // Returns null here, not a zero function, so callers must check the result before
                // invoking it.
                return func; // función nula por defecto;
            }

            // 4) handle constants and functions
            if (obj.CastTo<double>(out double obj_double))
            {
                // A number becomes a constant function; this check runs before the delegate cast,
                // so goo that can become a double is treated as a constant.
                func = (t) => obj_double;
                return func;
            }

            // The out argument overwrites func, and a failed cast leaves it at its default of
            // null; the later branches replace it only when they succeed.
            if (obj.CastTo<Func<double, double>>(out func))
            {
                return func;
            }

            // 5) handle curve samples
            if (obj.CastTo<Curve>(out Curve gh_curve) && gh_curve != null)
            {
                List<double> xs = new List<double>();
                List<double> ys = new List<double>();

                // Samples the curve at n equal-length steps with its ends included; when res comes
                // back null or empty this branch is skipped.
                gh_curve.DivideByCount(n, true, out var res);
                if (res != null && res.Length > 0)
                {
                    // A curve drawn toward decreasing X is read from its other end.
                    if (res[res.Length - 1].X < res[0].X) Array.Reverse(res);
                    // Keeps only points whose X is strictly greater than the last kept X, so the
                    // grid is monotonic even where the curve doubles back or runs vertical.
                    // Example: sample X values 0, 1, 1, 0.8, 2 keep 0, 1, 2, and at each kept X
                    // the Y of the first point reaching it is used.
                    var prev_x = res[0].X;
                    xs.Add(res[0].X);
                    ys.Add(res[0].Y);
                    for (int i = 1; i < res.Length; i++)
                    {
                        var pt = res[i];
                        if (pt.X > prev_x)
                        {
                            xs.Add(pt.X);
                            ys.Add(pt.Y);
                            prev_x = pt.X;
                        }
                    }

                    // Builds a gridded 1D function over the kept samples; the Interpolate and
                    // Extrapolate arguments select linear interpolation between samples and
                    // extrapolation past both ends.
                    var func1d = new Function1Dto1DGridded(xs, ys, Interpolate.Linear, Extrapolate.Both, Output.Infinite);
                    // The samples are taken once, when the delegate is built, so later changes to
                    // the curve object do not alter the grid.
                    func = (t) => func1d.Evaluate(t);
                    return func;
                }
            }

            // 6) handle text functions (expression parser)
            if (obj.CastTo<string>(out string text_function))
            {
                // Parses the text once, with x as the only variable name; each call passes t to
                // the parsed expression.
                var tmp_func = new FunctionFromText(text_function, new List<string> { "x" });
                func = (t) => tmp_func.Evaluate(t);
                return func;
            }

            // fallback no-op
            return func;
        }

        /// <summary>
        /// Factory that converts several types into a Func<Point3d,double>.
        /// </summary>
        public static Func<Point3d, double> GetAgnosticScalarField(IGH_Goo obj, double defaultValue)
        {
            // Used whenever no branch matches, so unmatched goo yields a constant field rather
            // than null, unlike the 1D factory.
            Func<Point3d, double> scalarFunction = (t) => defaultValue;

            if (obj == null)
                return scalarFunction;

            // Checked first, so a goo that already wraps a point-to-number delegate is returned as
            // is.
            if (obj.CastTo<Func<Point3d, double>>(out Func<Point3d, double> function))
            {
                return function;
            }

            if (obj.CastTo<double>(out double obj_double))
            {
                // Constant field: every point maps to the same number.
                return (t) => obj_double;
            }

            // handle expression string
            if (obj.CastTo<string>(out string text_function) && !string.IsNullOrWhiteSpace(text_function))
            {
                try
                {
                    // The expression variables are x, y and z, and the whole point is passed to
                    // Evaluate. Empty or whitespace text skips this branch and ends at the
                    // default.
                    var tmp = new FunctionFromText(text_function, new List<string> { "x", "y", "z" });
                    return (pt) => tmp.Evaluate(pt);
                }
                catch
                {
                    // Only errors thrown while building the parser are caught here; errors raised
                    // later inside Evaluate reach whoever calls the delegate.
                    return (t) => defaultValue;
                }
            }

            // handle texturized Mesh -> sample texture coords
            if (obj.CastTo<Mesh>(out Mesh mesh) && mesh.TextureCoordinates != null && mesh.TextureCoordinates.Count == mesh.Vertices.Count)
            {
                // Requires one texture coordinate per vertex, as checked above. The field value at
                // a point is the U texture coordinate at its closest mesh point, not a color read
                // from an image.
                return (point) =>
                {
                    // A maximum distance of 0 sets no limit on the search, so distance does not
                    // exclude any query point.
                    var meshPoint = mesh.ClosestMeshPoint(point, 0.0);
                    // Its X holds defaultValue, so when no mesh point is found the delegate
                    // returns the default.
                    Point3d texturedPoint = new Point3d(defaultValue, 0.0, 0.0);
                    if (meshPoint != null)
                    {
                        // Corner vertex indices of the hit face; for a triangle, D repeats C.
                        var fi = mesh.Faces[meshPoint.FaceIndex].A;
                        var fj = mesh.Faces[meshPoint.FaceIndex].B;
                        var fk = mesh.Faces[meshPoint.FaceIndex].C;
                        var fl = mesh.Faces[meshPoint.FaceIndex].D;

                        // Only U and V are taken, and they pass through Point3f to Point3d so the
                        // corners can be weighted and summed as points.
                        var a3d = (Point3d)new Point3f((float)mesh.TextureCoordinates[fi].X, (float)mesh.TextureCoordinates[fi].Y, 0f);
                        var b3d = (Point3d)new Point3f((float)mesh.TextureCoordinates[fj].X, (float)mesh.TextureCoordinates[fj].Y, 0f);
                        var c3d = (Point3d)new Point3f((float)mesh.TextureCoordinates[fk].X, (float)mesh.TextureCoordinates[fk].Y, 0f);
                        var d3d = (Point3d)new Point3f((float)mesh.TextureCoordinates[fl].X, (float)mesh.TextureCoordinates[fl].Y, 0f);

                        // T holds the barycentric weights of the four corners. Example: T=(0.5,
                        // 0.5, 0, 0) with corner U values 0.2 and 0.6 gives U = 0.4.
                        texturedPoint = a3d * meshPoint.T[0] + b3d * meshPoint.T[1] + c3d * meshPoint.T[2] + d3d * meshPoint.T[3];
                    }
                    // Only U is returned; the blended V is dropped.
                    return texturedPoint.X;
                };
            }

            return scalarFunction; // fallback no-op
        }

        /// <summary>
        /// Factory that converts goo obects into vector functions.
        /// </summary>
        public static Func<Point3d, Vector3d> GetAgnosticVectorField(IGH_Goo obj, Vector3d defaultVector3d)
        {
            // Default constant vector, returned when obj is null or no later branch matches.
            var vectorFunction = new Func<Point3d, Vector3d>((t) => defaultVector3d);
            if (obj == null)
                return vectorFunction;

            // A goo that already holds a point-to-vector delegate is returned unchanged.
            if (obj.CastTo<Func<Point3d, Vector3d>>(out Func<Point3d, Vector3d> castFunction))
            {
                return castFunction;
            }

            // Returning the method group binds TensorAt to this field instance, so the delegate
            // evaluates that field at each query point.
            if (obj is GH_Field ghGoo)
            {
                return ghGoo.TensorAt;
            }

            // Covers a field stored inside a generic object wrapper, which the type test above
            // does not match.
            var ObjectWrapper = obj as GH_ObjectWrapper;
            if (ObjectWrapper != null)
            {
                var tmp = ObjectWrapper.Value as GH_Field;
                if (tmp != null)
                {
                    return tmp.TensorAt;
                }
            }
            // Last attempt to reach a field, this time through the goo's own cast.
            if (obj != null && obj.CastTo<GH_Field>(out GH_Field ghField))
            {
                return ghField.TensorAt;
            }
            // A field element contributes its Force method as the vector function.
            if (obj.CastTo<GH_FieldElement>(out GH_FieldElement ghFieldElement))
            {
                vectorFunction = ghFieldElement.Force;
                return vectorFunction;
            }

            // A plain vector becomes a constant field.
            if (obj.CastTo<Vector3d>(out Vector3d vector))
            {
                vectorFunction = (t) => vector;
                return vectorFunction;
            }
            return vectorFunction;
        }

        #endregion

        #region <<< IGH_GEOMETRY

        /// <summary>
        /// Adds one box for each item that is non-null and valid. Skipped items leave no
        /// placeholder, so indexes can drift from the input.
        /// </summary>
        public static List<BoundingBox> GetBoundingBoxFromIGH_geometry(List<IGH_GeometricGoo> lst_geometries)
        {
            var lst_exploded_boundingboxes = new List<BoundingBox>();
            foreach (IGH_GeometricGoo geometry in lst_geometries)
            {
                if (geometry != null && geometry.IsValid)
                {
                    lst_exploded_boundingboxes.Add(geometry.Boundingbox);
                }
            }
            return lst_exploded_boundingboxes;
        }

        /// <summary>
        /// Returns the moved copies and the translation applied to each, in matching order; both
        /// lists skip null or invalid input items.
        /// </summary>
        public static Tuple<List<IGH_GeometricGoo>, List<Transform>> ExplodeIGH_geometry(List<IGH_GeometricGoo> lst_geometries, double factor, Point3d relativeCenter)
        {
            var lst_exploded_boundingboxes = GetBoundingBoxFromIGH_geometry(lst_geometries);

            // Starts unset and grows by union with each valid item box, ending as one box around
            // all valid input.
            var global_bbox = BoundingBox.Unset;
            foreach (BoundingBox bbox in lst_exploded_boundingboxes)
            {
                if (bbox.IsValid)
                {
                    global_bbox.Union(bbox);
                }
            }
            var bbox_center = global_bbox.Center;
            // relativeCenter scales half the diagonal on each axis, so (0,0,0) is the box center,
            // (1,1,1) the max corner and (-1,-1,-1) the min corner.
            var relative_bbox_center = bbox_center + new Vector3d(
                                                    (global_bbox.Diagonal.X * relativeCenter.X) / 2,
                                                    (global_bbox.Diagonal.Y * relativeCenter.Y) / 2,
                                                    (global_bbox.Diagonal.Z * relativeCenter.Z) / 2);


            var exploded_geometries = new List<IGH_GeometricGoo>();
            var transforms = new List<Transform>();

            foreach (IGH_GeometricGoo geo in lst_geometries)
            {
                if (geo != null && geo.IsValid)
                {
                    // Works on a duplicate so the input goo is not moved.
                    var duplicated_geo = geo.DuplicateGeometry();
                    var bbox = geo.Boundingbox;
                    // Each item moves along the direction from the reference point to its own box
                    // center, scaled by factor. Example: box center (10,0,0), reference (0,0,0)
                    // and factor 0.5 give a translation of (5,0,0); factor 0 gives no movement.
                    Transform xform = Transform.Translation((bbox.Center - relative_bbox_center) * factor);
                    exploded_geometries.Add(duplicated_geo.Transform(xform));
                    transforms.Add(xform);
                }
            }
            return new Tuple<List<IGH_GeometricGoo>, List<Transform>>(exploded_geometries, transforms);
        }

        #region <<< IGH_GEOMETRY TO POINTCLOUD

        /// <summary>
        /// Each item contributes through the first conversion that succeeds, tried as curve, then
        /// mesh, then point; an item that converts to none of these adds nothing.
        /// </summary>
        public static List<Point3d> GetPointsFromIGH_geometry(List<IGH_GeometricGoo> lst_geometries, double tolerance)
        {
            var points = new List<Point3d>();
            for (int i = 0; i < lst_geometries.Count; i++)
            {
                if (lst_geometries[i] != null)
                {
                    Curve curve = null;
                    if (GH_Convert.ToCurve(lst_geometries[i], ref curve, GH_Conversion.Both))
                    {
                        // The arguments are tolerance, angle tolerance in radians, minimum segment
                        // length and maximum segment length, with the maximum set to the whole
                        // curve length. Example: tolerance 0.01 gives a minimum segment length of
                        // 0.1.
                        PolylineCurve polylineCurve = curve.ToPolyline(tolerance, 0.01, tolerance * 10, curve.GetLength());
                        // Adds every vertex of the resulting polyline.
                        points.AddRange(polylineCurve.ToPolyline());
                    }
                    else
                    {
                        Mesh mesh = null;
                        if (GH_Convert.ToMesh(lst_geometries[i], ref mesh, GH_Conversion.Both))
                        {
                            // Adds the mesh vertices only, with no face centers or extra samples.
                            points.AddRange(mesh.Vertices.ToPoint3dArray());
                        }
                        else
                        {
                            // Unset is replaced only when the conversion succeeds.
                            Point3d point = Point3d.Unset;
                            if (GH_Convert.ToPoint3d(lst_geometries[i], ref point, GH_Conversion.Both))
                            {
                                points.Add(point);
                            }

                        }
                    }
                }
            }
            return points;
        }

        #endregion

        #region <<< IGH_GEOMETRY TO MESHCLOUD

        /// <summary>
        /// Each item that converts to a mesh is cleaned in place before it is added; items that do
        /// not convert are dropped.
        /// </summary>
        public static List<Mesh> GetMeshesFromIGH_geometry(List<IGH_GeometricGoo> lst_geometries, double tolerance)
        {
            var meshes = new List<Mesh>();
            for (int i = 0; i < lst_geometries.Count; i++)
            {
                Mesh me = null;
                if (GH_Convert.ToMesh(lst_geometries[i], ref me, GH_Conversion.Both))
                {
                    // Snaps vertices that lie within tolerance of each other to a common location,
                    // which has to happen before the face and normal steps.
                    me.Vertices.Align(tolerance, null);
                    // Removes faces that collapsed, including any created by the alignment step,
                    // which is why this runs after Align.
                    me.Faces.CullDegenerateFaces();
                    // Makes face normals point consistently across the mesh.
                    me.UnifyNormals();
                    meshes.Add(me);
                }
            }
            return meshes;
        }

        #endregion

        #endregion

        #region <<< DATA_TREE CONVERT/CAST GH_Structure

        /// <summary>
        /// Converts a GH data structure into a tree
        /// </summary>
        /// <param name="gh_int"> Grasshopper raw DataStructure</param>
        /// <returns> tree</returns>
        public static DataTree<IGH_Goo> GH_Structure_IGH_GOO_to_DataTree(GH_Structure<IGH_Goo> gh_int)
        {
            // Paths are renumbered, with branch i in storage order going to {i} whatever its
            // original path. Example: branches {0;2} and {0;5} become {0} and {1}. An empty branch
            // adds nothing, so its path is absent from the result.
            var dataTree = new DataTree<IGH_Goo>();
            var lst_raw_values = gh_int.Branches;
            for (int i = 0; i < lst_raw_values.Count; i++)
            {
                var tree_path = new GH_Path(i);
                foreach (var value in lst_raw_values[i])
                {
                    dataTree.Add(value, tree_path);
                }
            }
            return dataTree;
        }
        /// <summary>
        /// Keeps each source path; a null structure gives an empty tree.
        /// </summary>
        public static DataTree<int> ConvertToDataTree(GH_Structure<GH_Integer> ghStructure)
        {
            if (ghStructure == null)
            {
                return new DataTree<int>();
            }

            DataTree<int> dataTree = new DataTree<int>();

            foreach (GH_Path path in ghStructure.Paths)
            {
                // 1) Obtenemos la lista (branch) como objeto genérico
                var rawBranch = ghStructure.get_Branch(path);
                // get_Branch returns an untyped list, hence the IList cast below.
                if (rawBranch == null) continue;

                // 2) Iteramos sobre ella: cada elemento debería ser GH_Integer
                foreach (var obj in (System.Collections.IList)rawBranch)
                {
                    // Items that are null or not GH_Integer are skipped, so a branch can end up
                    // shorter or missing entirely.
                    if (obj is GH_Integer ghInt)
                    {
                        // Extraemos el .Value (int)
                        dataTree.Add(ghInt.Value, path);
                    }
                }
            }

            return dataTree;
        }

        /// <summary>
        /// Converts a GH data structure into a typed ghint tree and cast it always into a GhInt
        /// </summary>
        /// <param name="gh_int"> Grasshopper raw DataStructure</param>
        /// <returns> tree</returns>
        public static DataTree<int> GH_Structure_Int_to_DataTree(GH_Structure<GH_Integer> gh_int, bool addNullItems)
        {
            // Paths are renumbered to {i} by branch order, and items that do not cast to int are
            // dropped.
            var dataTree = new DataTree<int>();
            var lst_raw_values = gh_int.Branches;
            for (int i = 0; i < lst_raw_values.Count; i++)
            {
                var tree_path = new GH_Path(i);
                foreach (var value in lst_raw_values[i])
                {
                    if (value.CastTo<int>(out int value_int))
                    {
                        dataTree.Add(value_int, tree_path);
                    }
                }
                // An empty branch receives its own index i as its single value, so it stays
                // present in the tree. Example: branches [5] and [] give {0}:5 and {1}:1.
                if (addNullItems && lst_raw_values[i].Count == 0)
                {
                    dataTree.Add(i, tree_path);
                }
            }
            return dataTree;
        }

        /// <summary>
        /// Converts a GH data structure into a typed mesh tree
        /// </summary>
        /// <param name="gh_int"> Grasshopper raw DataStructure</param>
        /// <returns> tree</returns>
        public static DataTree<Mesh> GH_Structure_Mesh_to_DataTree(GH_Structure<GH_Mesh> gh_int)
        {
            var dataTree = new DataTree<Mesh>();
            // Keeps each source path, reading the paths by index.
            for (int i = 0; i < gh_int.PathCount; i++)
            {
                GH_Path path = gh_int.get_Path(i);
                foreach (GH_Mesh value in gh_int.get_Branch(path))
                {
                    // Adds each item's wrapped mesh directly, without a cast.
                    dataTree.Add(value.Value, path);
                }
            }
            return dataTree;
        }



        /// <summary>
        /// Converts a GH data structure into a typed mesh tree and cast it always into a mesh
        /// </summary>
        /// <param name="gh_int"> Grasshopper raw DataStructure</param>
        /// <returns> tree</returns>
        public static DataTree<Mesh> GH_Structure_Mesh_to_DataTreeOld(GH_Structure<GH_Mesh> gh_int, bool addNullItems)
        {
            // Paths are renumbered to {i} by branch order, and only items that cast to Mesh are
            // kept.
            var dataTree = new DataTree<Mesh>();
            var lst_raw_values = gh_int.Branches;
            for (int i = 0; i < lst_raw_values.Count; i++)
            {
                var tree_path = new GH_Path(i);
                foreach (var value in lst_raw_values[i])
                {
                    if (value.CastTo<Mesh>(out Mesh value_int))
                    {
                        dataTree.Add(value_int, tree_path);
                    }
                }
            }
            return dataTree;
        }

        /// <summary>
        /// Converts a GH data structure into a typed geometry tree and cast it always into IGH_geometry
        /// </summary>
        /// <param name="gh_geometry"> Grasshopper raw DataStructure</param>
        /// <returns> tree</returns>
        public static DataTree<IGH_GeometricGoo> GH_Structure_GeometricGoo_to_DataTree(GH_Structure<IGH_GeometricGoo> gh_geometry)
        {
            // Copies items unchanged, nulls included, but renumbers paths to {i} by branch order.
            var dataTree = new DataTree<IGH_GeometricGoo>();
            var lst_raw_values = gh_geometry.Branches;
            for (int i = 0; i < lst_raw_values.Count; i++)
            {
                var tree_path = new GH_Path(i);
                foreach (var value in lst_raw_values[i])
                {
                    dataTree.Add(value, tree_path);
                }
            }
            return dataTree;
        }

        public static DataTree<GeometryBase> GH_Structure_GeomtryBase_to_DataTree(GH_Structure<IGH_GeometricGoo> gh_geometry)
        {
            // Renumbers paths to {i} and keeps only the items that cast to GeometryBase.
            var dataTree = new DataTree<GeometryBase>();
            var lst_raw_values = gh_geometry.Branches;
            for (int i = 0; i < lst_raw_values.Count; i++)
            {
                var tree_path = new GH_Path(i);
                foreach (var value in lst_raw_values[i])
                {
                    if (value.CastTo<GeometryBase>(out GeometryBase geometrybase))
                    {
                        dataTree.Add(geometrybase, tree_path);
                    }

                }
            }
            return dataTree;
        }

        public static DataTree<Point3d> GH_Structure_Point_to_DataTree(GH_Structure<GH_Point> gh_points)
        {
            // Renumbers paths to {i}; items that fail to cast to Point3d are dropped.
            var dataTree = new DataTree<Point3d>();
            var lst_raw_values = gh_points.Branches;
            for (int i = 0; i < lst_raw_values.Count; i++)
            {
                var tree_path = new GH_Path(i);
                foreach (var value in lst_raw_values[i])
                {
                    if (value.CastTo<Point3d>(out Point3d point3d))
                    {
                        dataTree.Add(point3d, tree_path);
                    }
                }
            }
            return dataTree;
        }

        /// <summary>
        /// Converts a GH data structure into a typed line tree
        /// </summary>
        /// <param name="gh_int"> Grasshopper raw DataStructure</param>
        /// <returns> tree</returns>
        public static DataTree<Line> GH_Structure_Line_to_DataTree(GH_Structure<GH_Line> gh_int)
        {
            // Renumbers paths to {i}; items that fail to cast to Line are dropped.
            var dataTree = new DataTree<Line>();
            var lst_raw_values = gh_int.Branches;
            for (int i = 0; i < lst_raw_values.Count; i++)
            {
                var tree_path = new GH_Path(i);
                foreach (var value in lst_raw_values[i])
                {
                    if (value.CastTo<Line>(out Line value_line))
                    {
                        dataTree.Add(value_line, tree_path);
                    }
                }
            }
            return dataTree;
        }

        public static DataTree<Curve> GH_Structure_Curve_to_DataTree(GH_Structure<GH_Curve> gh_curve)
        {
            // Unlike the renumbering helpers, this keeps each source path; null or non-curve items
            // are skipped.
            var dataTree = new DataTree<Curve>();
            foreach (var branchPath in gh_curve.Paths)
            {
                var raWValues = gh_curve.get_Branch(branchPath);

                foreach (IGH_Goo value in raWValues)
                {
                    if (value != null && value.CastTo<Curve>(out Curve value_curve))
                    {
                        dataTree.Add(value_curve, branchPath);
                    }
                }
            }
            return dataTree;
        }

        public static DataTree<Brep> GH_Structure_Brep_to_DataTree(GH_Structure<GH_Brep> gh_curve)
        {
            // Keeps each source path; null items and items that do not cast to Brep are skipped.
            var dataTree = new DataTree<Brep>();
            foreach (var branchPath in gh_curve.Paths)
            {
                var raWValues = gh_curve.get_Branch(branchPath);

                foreach (IGH_Goo value in raWValues)
                {
                    if (value != null && value.CastTo<Brep>(out Brep value_curve))
                    {
                        dataTree.Add(value_curve, branchPath);
                    }
                }
            }
            return dataTree;
        }


        #endregion

        #region <<< CONVERT DATA

        public static GH_Structure<IGH_Goo> ConvertToGHDataStructure(List<List<int>> conversionData)
        {
            // Inner list i becomes branch {i}, holding integer goo typed as IGH_Goo.
            var gh_int = new GH_Structure<IGH_Goo>();
            for (int i = 0; i < conversionData.Count; i++)
            {
                var gh_objs = ConvertTOGHIntegerList(conversionData[i]);
                gh_int.AppendRange(gh_objs, new GH_Path(i));
            }
            return gh_int;
        }

        public static GH_Structure<IGH_Goo> ConvertToGHDataStructure(List<List<Point3d>> conversionData)
        {
            // Same layout as the integer overload, filled with point goo.
            var gh_geometry = new GH_Structure<IGH_Goo>();
            for (int i = 0; i < conversionData.Count; i++)
            {
                var gh_objs = ConvertTOGHPTList(conversionData[i]);
                gh_geometry.AppendRange(gh_objs, new GH_Path(i));
            }
            return gh_geometry;
        }

        public static GH_Structure<IGH_Goo> ConvertToGHDataStructure(List<List<Line>> conversionData)
        {
            // Same layout as the integer overload, filled with line goo.
            var gh_geometry = new GH_Structure<IGH_Goo>();
            for (int i = 0; i < conversionData.Count; i++)
            {
                var gh_objs = ConvertTOGHLineList(conversionData[i]);
                gh_geometry.AppendRange(gh_objs, new GH_Path(i));
            }
            return gh_geometry;
        }

        public static GH_Structure<IGH_Goo> ConvertToGHDataStructure(List<List<Circle>> conversionData)
        {
            // Same layout as the integer overload, filled with circle goo.
            var gh_geometry = new GH_Structure<IGH_Goo>();
            for (int i = 0; i < conversionData.Count; i++)
            {
                var gh_objs = ConvertTOGHCircleList(conversionData[i]);
                gh_geometry.AppendRange(gh_objs, new GH_Path(i));
            }
            return gh_geometry;
        }

        public static GH_Structure<IGH_Goo> ConvertToGHDataStructure(List<List<Polyline>> conversionData)
        {
            // Polylines are stored as GH_Curve goo, one branch per inner list.
            var gh_geometry = new GH_Structure<IGH_Goo>();
            for (int i = 0; i < conversionData.Count; i++)
            {
                var gh_objs = ConvertTOGHCurveList(conversionData[i]);
                gh_geometry.AppendRange(gh_objs, new GH_Path(i));
            }
            return gh_geometry;
        }


        /// <summary>
        /// Converts nested point lists into a tree of points
        /// </summary>
        /// <param name="conversionData">nested list representing a tree without path</param>
        /// <returns>valid tree</returns>
        public static DataTree<Point3d> ConvertToGHDataTree(List<List<Point3d>> conversionData)
        {
            // Inner list i goes to path {i}; the values are added as plain points, without
            // wrapping them into goo.
            var tree = new DataTree<Point3d>();
            for (int i = 0; i < conversionData.Count; i++)
            {
                tree.AddRange(conversionData[i], new GH_Path(i));
            }
            return tree;
        }

        /// <summary>
        /// Converts nested line lists into a tree of lines
        /// </summary>
        /// <param name="conversionData">nested list representing a tree without path</param>
        /// <returns>valid tree</returns>
        public static DataTree<Line> ConvertToGHDataTree(List<List<Line>> conversionData)
        {
            // Inner list i goes to path {i}; the values are added as plain lines.
            var tree = new DataTree<Line>();
            for (int i = 0; i < conversionData.Count; i++)
            {
                tree.AddRange(conversionData[i], new GH_Path(i));
            }
            return tree;
        }

        /// <summary>
        /// Converts any integer into a ghint
        /// </summary>
        /// <param name="integer">integer</param>
        /// <returns>valid ghint</returns>
        public static GH_Integer ConvertToGHInteger(int integer)
        {
            return new GH_Integer(integer);
        }

        /// <summary>
        /// Converts any notype to a ghpt
        /// </summary>
        /// <param name="pt">point3d</param>
        /// <returns>valid ghpt</returns>
        public static GH_Point ConvertToGHPoint(Point3d pt)
        {
            // The conversion's boolean result is not checked; the method returns whatever instance
            // the ref argument holds after the call.
            GH_Point gh_pt = new GH_Point();
            GH_Convert.ToGHPoint(pt, GH_Conversion.Both, ref gh_pt);
            return gh_pt;
        }

        /// <summary>
        /// Converts any notype to a ghedge
        /// </summary>
        /// <param name="line">line</param>
        /// <returns> valid ghline </returns>
        public static GH_Line ConvertToGHLine(Line line)
        {
            GH_Line gh_line = new GH_Line();
            // As with points, the instance held by the ref argument after the call is returned
            // without checking the result.
            GH_Convert.ToGHLine(line, GH_Conversion.Both, ref gh_line);
            return gh_line;
        }

        /// <summary>
        /// Converts any notype to a ghCircle
        /// </summary>
        /// <param name="circle">circle</param>
        /// <returns> valid ghCircle </returns>
        public static GH_Circle ConvertToGHCircle(Circle circle)
        {
            GH_Circle gh_circle = new GH_Circle();
            // Returns the circle goo held by the ref argument after the conversion, whose result
            // is not checked.
            GH_Convert.ToGHCircle(circle, GH_Conversion.Both, ref gh_circle);
            return gh_circle;
        }

        /// <summary>
        /// Converts any notype to a ghCurve
        /// </summary>
        /// <param name="pline">pline</param>
        /// <returns> valid ghcurve </returns>
        public static GH_Curve ConvertToGHCurve(Polyline pline)
        {
            GH_Curve gh_pline = new GH_Curve();
            // The polyline is converted into curve goo through the ref argument; the result flag
            // is ignored.
            GH_Convert.ToGHCurve(pline, GH_Conversion.Both, ref gh_pline);
            return gh_pline;
        }

        /// <summary>
        /// Converts any notype to a ghmesh
        /// </summary>
        /// <param name="mesh">mesh</param>
        /// <returns> valid ghmesh </returns>
        public static GH_Mesh ConvertToGHCurve(Mesh mesh)
        {
            // Wraps the mesh in a new GH_Mesh; ConvertTOGHCMeshList calls this for each item.
            return new GH_Mesh(mesh);
        }

        /// <summary>
        /// Converts list of int into GH_Integer
        /// </summary>
        /// <param name="intList">list of int</param>
        /// <returns> valid </returns>
        public static List<GH_Integer> ConvertTOGHIntegerList(List<int> intList)
        {
            // Output order and count match the input list.
            var gh_int = new List<GH_Integer>();
            foreach (var value in intList)
            {
                gh_int.Add(ConvertToGHInteger(value));
            }
            return gh_int;
        }

        /// <summary>
        /// Converts a list of point3d into a list of GH_Point
        /// </summary>
        /// <param name="ptList">List of Point3d</param>
        /// <returns> valid pt list </returns>
        public static List<GH_Point> ConvertTOGHPTList(List<Point3d> ptList)
        {
            // One point goo per input point, in input order.
            var gh_points = new List<GH_Point>();
            foreach (var value in ptList)
            {
                gh_points.Add(ConvertToGHPoint(value));
            }
            return gh_points;
        }

        /// <summary>
        /// Converts a list of line into a list of GH_Line
        /// </summary>
        /// <param name="edgeList">List of Line</param>
        /// <returns> valid ghedge list </returns>
        public static List<GH_Line> ConvertTOGHLineList(List<Line> edgeList)
        {
            // One line goo per input line, in input order.
            var gh_lines = new List<GH_Line>();
            foreach (var value in edgeList)
            {
                gh_lines.Add(ConvertToGHLine(value));
            }
            return gh_lines;
        }

        /// <summary>
        /// Converts a list of circles into a list of GH_Circle
        /// </summary>
        /// <param name="circles">List of Circle</param>
        /// <returns> valid ghcircle list </returns>
        public static List<GH_Circle> ConvertTOGHCircleList(List<Circle> circles)
        {
            // One circle goo per input circle, in input order.
            var gh_circles = new List<GH_Circle>();
            foreach (var value in circles)
            {
                gh_circles.Add(ConvertToGHCircle(value));
            }
            return gh_circles;
        }

        /// <summary>
        /// Converts a list of polylines into a GH_Curve
        /// </summary>
        /// <param name="edgeList">List of pline</param>
        /// <returns> valid ghcurve list </returns>
        public static List<GH_Curve> ConvertTOGHCurveList(List<Polyline> edgeList)
        {
            // One curve goo per input polyline, in input order.
            var gh_curves = new List<GH_Curve>();
            foreach (var value in edgeList)
            {
                gh_curves.Add(ConvertToGHCurve(value));
            }
            return gh_curves;
        }

        /// <summary>
        /// Converts a list of mesh into a GH_Mesh
        /// </summary>
        /// <param name="meshList">List of mesh</param>
        /// <returns> valid GH_mesh list </returns>
        public static List<GH_Mesh> ConvertTOGHCMeshList(List<Mesh> meshList)
        {
            // Each mesh goes through the Mesh overload of ConvertToGHCurve, which returns GH_Mesh.
            var gh_meshes = new List<GH_Mesh>();
            foreach (var value in meshList)
            {
                gh_meshes.Add(ConvertToGHCurve(value));
            }
            return gh_meshes;
        }

        #endregion


    }
}
