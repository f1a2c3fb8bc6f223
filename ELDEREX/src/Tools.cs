// General helpers that the library and the components call as Tools.X: trees from lists, index
// searches, random directions, list padding and shuffling, image and vertex inputs, file names.
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;

namespace ELDEREX
{
    public static class Tools
    {
        #region Trees
        /// <summary>
        /// Branch {i} holds list i; empty lists give empty branches.
        /// </summary>
        public static DataTree<T> ListOfListsToDataTree<T>(this List<List<T>> lists)
        {
            DataTree<T> tree = new DataTree<T>();
            for (int i = 0; i < lists.Count; i++) tree.AddRange(lists[i], new GH_Path(i));
            return tree;
        }

        /// <summary>
        /// Branch {i} holds item i, so it lines up with a tree made by ListOfListsToDataTree.
        /// </summary>
        public static DataTree<T> ListToDataTree<T>(this List<T> list)
        {
            DataTree<T> tree = new DataTree<T>();
            for (int i = 0; i < list.Count; i++) tree.Add(list[i], new GH_Path(i));
            return tree;
        }

        public static DataTree<T> TabOfListToDataTree<T>(List<T>[] tab)
        {
            DataTree<T> tree = new DataTree<T>();
            for (int i = 0; i < tab.Length; i++) tree.AddRange(tab[i], new GH_Path(i));
            return tree;
        }

        public static DataTree<int> ListOfIndexPairToDataTree(List<IndexPair> pairs)
        {
            DataTree<int> tree = new DataTree<int>();
            for (int i = 0; i < pairs.Count; i++) tree.AddRange(new int[] { pairs[i].I, pairs[i].J }, new GH_Path(i));
            return tree;
        }
        #endregion

        #region Indexes and lists
        public static List<int> AllTrueIndexes(bool[] tab)
        {
            List<int> result = new List<int>();
            for (int i = 0; i < tab.Length; i++) if (tab[i]) result.Add(i);
            return result;
        }

        public static List<int> AllFalseIndexes(bool[] tab)
        {
            List<int> result = new List<int>();
            for (int i = 0; i < tab.Length; i++) if (!tab[i]) result.Add(i);
            return result;
        }

        public static bool NextFreeIndex(bool[] taken, ref int index) => TopologyTools.GetNextFalse(taken, ref index);

        /// <summary>
        /// Twin of TopologyTools.GetNextFalse: first index holding a negative value, index left
        /// unchanged when there is none.
        /// </summary>
        public static bool NextNegative(this int[] tab, ref int index)
        {
            for (int i = 0; i < tab.Length; i++)
            {
                if (tab[i] < 0) { index = i; return true; }
            }
            return false;
        }

        /// <summary>
        /// Pads with value up to count items; a longer list is kept as it is.
        /// </summary>
        public static List<T> FillListRepeat<T>(List<T> list, int count, T value)
        {
            List<T> result = new List<T>(list);
            while (result.Count < count) result.Add(value);
            return result;
        }

        /// <summary>
        /// Pads with the last item up to count items, or with value when the list is empty.
        /// </summary>
        public static List<T> FillListRepeatLast<T>(List<T> list, int count, T value)
        {
            List<T> result = new List<T>(list);
            T last = result.Count > 0 ? result[result.Count - 1] : value;
            while (result.Count < count) result.Add(last);
            return result;
        }

        /// <summary>
        /// Item i of the result is item i + n of the list, wrapping round; n may be negative.
        /// </summary>
        public static List<T> Shift<T>(this List<T> list, int n)
        {
            List<T> result = new List<T>(list.Count);
            for (int i = 0; i < list.Count; i++) result.Add(list[(((i + n) % list.Count) + list.Count) % list.Count]);
            return result;
        }

        public static void Shuffle<T>(this List<T> list) => Shuffle(list, new Random());

        /// <summary>
        /// Fisher–Yates shuffle in place.
        /// </summary>
        public static void Shuffle<T>(this List<T> list, Random random)
        {
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = random.Next(i + 1);
                T tmp = list[i]; list[i] = list[j]; list[j] = tmp;
            }
        }

        public static void ShufflePoints(List<Point3d> points, int seed) => Shuffle(points, new Random(seed));
        #endregion

        #region Maths
        public static double Clamp(double x, double xmin, double xmax) => MathTools.Clamp(x, xmin, xmax);

        public static bool DoBoundingBoxesOverlap(BoundingBox bb1, BoundingBox bb2) => MeshCutter.BoundingBoxClash(bb1, bb2);

        /// <summary>
        /// Product of the first two rows of a 3×3 matrix with the vector; Z of the result is 0.
        /// </summary>
        public static Vector3d MatrixMultiplyVectorFastNoZ(Matrix m, Vector3d v)
        {
            return new Vector3d(m[0, 0] * v.X + m[0, 1] * v.Y + m[0, 2] * v.Z, m[1, 0] * v.X + m[1, 1] * v.Y + m[1, 2] * v.Z, 0);
        }

        /// <summary>
        /// A unit vector perpendicular to v.
        /// </summary>
        public static Vector3d LateralUnitVector(Vector3d v)
        {
            Vector3d lateral = Vector3d.XAxis;
            lateral.PerpendicularTo(v);
            lateral.Unitize();
            return lateral;
        }

        /// <summary>
        /// Draws 2n uniform numbers at once; the lock lets several threads share one Random.
        /// </summary>
        private static double[] NextDoubles(Random random, int n)
        {
            double[] values = new double[2 * n];
            lock (random) { for (int i = 0; i < values.Length; i++) values[i] = random.NextDouble(); }
            return values;
        }

        /// <summary>
        /// n unit vectors spread uniformly on the sphere.
        /// </summary>
        public static Vector3d[] RandomVectorsOnSphere(int n, Random random)
        {
            return RandomVectorsSun(Vector3d.XAxis, Vector3d.YAxis, Vector3d.ZAxis, Math.PI, n, random);
        }

        /// <summary>
        /// n unit vectors spread uniformly on the hemisphere around normal.
        /// </summary>
        public static Vector3d[] RandomVectorsAlongVectorOnHemisphere(Vector3d normal, int n, Random random)
        {
            normal.Unitize();
            Vector3d x = LateralUnitVector(normal);
            return RandomVectorsSun(x, Vector3d.CrossProduct(normal, x), normal, Math.PI / 2, n, random);
        }

        /// <summary>
        /// n unit vectors spread uniformly in the cone of half angle (radians) around Z of the
        /// frame X, Y, Z; π gives the whole sphere.
        /// </summary>
        public static Vector3d[] RandomVectorsSun(Vector3d X, Vector3d Y, Vector3d Z, double angle, int n, Random random)
        {
            double[] u = NextDoubles(random, n);
            double cosMax = Math.Cos(angle);
            Vector3d[] vectors = new Vector3d[n];
            for (int i = 0; i < n; i++)
            {
                double cos = 1 - u[2 * i] * (1 - cosMax);
                double sin = Math.Sqrt(Math.Max(0, 1 - cos * cos));
                double phi = 2 * Math.PI * u[2 * i + 1];
                vectors[i] = X * (sin * Math.Cos(phi)) + Y * (sin * Math.Sin(phi)) + Z * cos;
            }
            return vectors;
        }

        /// <summary>
        /// Plane at the centre of a closed rectangle, X along its first side and normal from the
        /// given plane, with the lengths of the first and second sides.
        /// </summary>
        public static (Plane plane, double lengthX, double lengthY) FitPlaneFromPolylineRectangle(Polyline rectangle, Plane plane)
        {
            if (rectangle == null || rectangle.Count < 4) return (plane, 0, 0);
            Point3d center = (rectangle[0] + rectangle[1] + rectangle[2] + rectangle[3]) / 4;
            Vector3d x = rectangle[1] - rectangle[0];
            Plane result = new Plane(center, plane.XAxis, plane.YAxis);
            if (x.Unitize()) result = new Plane(center, x, Vector3d.CrossProduct(plane.ZAxis, x));
            return (result, rectangle[0].DistanceTo(rectangle[1]), rectangle[1].DistanceTo(rectangle[2]));
        }
        #endregion

        #region Inputs
        /// <summary>
        /// Reads an image from a file path, an image, or a mesh made by ImageGreyScale.GetMesh
        /// (one coloured vertex per pixel, row after row).
        /// </summary>
        public static bool ObjectToImage(IGH_Goo goo, ref Image image, ref string error)
        {
            object value = goo?.ScriptVariable();
            if (value is string path)
            {
                if (!File.Exists(path)) { error = "Image file not found: " + path; return false; }
                image = Image.FromStream(new MemoryStream(File.ReadAllBytes(path)));
                return true;
            }
            if (value is Image img) { image = img; return true; }
            if (value is Mesh mesh)
            {
                // The first face of the grid is (0, 1, w + 1, w), so its D corner gives the width.
                int w = mesh.Faces.Count > 0 ? mesh.Faces[0].D : 0;
                if (w < 2 || mesh.VertexColors.Count != mesh.Vertices.Count || mesh.Vertices.Count % w != 0)
                {
                    error = "The mesh is not an image mesh (a grid with one coloured vertex per pixel)";
                    return false;
                }
                Bitmap bitmap = new Bitmap(w, mesh.Vertices.Count / w);
                for (int j = 0; j < bitmap.Height; j++)
                    for (int i = 0; i < bitmap.Width; i++)
                        bitmap.SetPixel(i, j, mesh.VertexColors[i + j * w]);
                image = bitmap;
                return true;
            }
            error = "Input must be an image file path, an image or a mesh from an image";
            return false;
        }

        /// <summary>
        /// Vertex indexes from an index, a point (its closest vertex) or a curve (the closest
        /// vertex of points taken about one mean edge length apart); points farther than delta
        /// from every vertex give nothing.
        /// </summary>
        public static bool ObjectToVertexIndex(IGH_Goo goo, Mesh mesh, double delta, ref List<int> indexes, ref string error)
        {
            indexes = new List<int>();
            object value = goo?.ScriptVariable();
            if (value is int index) { indexes.Add(index); return true; }
            if (value is double number) { indexes.Add((int)number); return true; }
            if (value is Line line) value = new LineCurve(line);
            List<Point3d> points = new List<Point3d>();
            if (value is Point3d point) points.Add(point);
            else if (value is Curve curve)
            {
                double edge = 0;
                for (int i = 0; i < mesh.TopologyEdges.Count; i++) edge += mesh.TopologyEdges.EdgeLine(i).Length;
                edge /= Math.Max(1, mesh.TopologyEdges.Count);
                int count = Math.Max(1, (int)Math.Ceiling(curve.GetLength() / Math.Max(edge, RhinoMath.ZeroTolerance)));
                curve.DivideByCount(count, true, out Point3d[] divisions);
                if (divisions != null) points.AddRange(divisions);
            }
            else
            {
                error = "Vertex input must be an index, a point or a curve";
                return false;
            }
            Point3d[] vertices = mesh.Vertices.ToPoint3dArray();
            foreach (Point3d p in points)
            {
                int best = -1;
                double bestDistance = delta * delta;
                for (int i = 0; i < vertices.Length; i++)
                {
                    double d = p.DistanceToSquared(vertices[i]);
                    if (d <= bestDistance) { bestDistance = d; best = i; }
                }
                if (best >= 0 && !indexes.Contains(best)) indexes.Add(best);
            }
            return true;
        }
        #endregion

        #region Images and files
        public static Bitmap BoolsToBitmap(bool[,] tab) => (Bitmap)ImageThinner1.Bool2Image(tab);

        private static readonly Random randomForNames = new Random();

        public static string RandomString(int n)
        {
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
            lock (randomForNames) return new string(Enumerable.Range(0, n).Select(i => chars[randomForNames.Next(chars.Length)]).ToArray());
        }

        public static string NautilusComponentFilename(GH_Component component, int n) => component.Name.Replace(" ", "") + "_" + component.InstanceGuid.ToString("N").Substring(0, n);
        #endregion
    }
}
