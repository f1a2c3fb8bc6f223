/*
 * Scatters points over a mesh surface with a spacing driven by a scalar field, and can then
 * rebuild a triangle mesh from such points. PoissonDiskSamplingObject snaps every seed and
 * candidate to the closest mesh point and stores that point's mesh normal along with a radius
 * mapped from the field. A point is accepted only if it lies at least the sum of the two radii
 * away from every other point. A spatial hash with cells as large as the biggest radius limits the
 * spacing test to a 5 by 5 by 5 block. Generate returns positions, normals and radii as parallel
 * lists and leaves the oriented points in weightedPoints. ScalarMeshBuilder links each point to
 * neighbours within its radius whose normals agree, and emits oriented triangles from pairs of
 * those neighbours.
 */
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using ELDEREX.Cloud;
using Clipper2Lib;
using ELDEREX;
using Rhino.Display;
using Nautilus;


namespace ELDEREX.Cloud
{
    public class PoissonDiskSamplingObject
    {
        private readonly BoundingBox bbox;
        /// <summary>
        /// A private copy, so later edits to the caller's mesh do not change the sampling surface.
        /// </summary>
        private readonly Mesh mesh;
        private readonly double cellSize;
        /// <summary>
        /// Replaced on each Generate call; its element type is the one that
        /// ScalarMeshBuilder.BuildMeshFromScalarField takes.
        /// </summary>
        public List<WeightedPointOriented> weightedPoints;
        private readonly Random rand = new Random();
        private readonly Func<Point3d, double> scalarField;
        Interval fieldInterval;
        Interval radiusInterval;

        public PoissonDiskSamplingObject(Mesh _mesh, Func<Point3d, double> _scalarField, Interval _fieldInterval, Interval _radiusInterval)
        {
            mesh = _mesh.DuplicateMesh();
            // Passing true asks for an accurate box; this box bounds the seeds and the
            // IsPointInside test.
            bbox = mesh.GetBoundingBox(true);
            scalarField = _scalarField;
            fieldInterval = _fieldInterval;
            radiusInterval = _radiusInterval;

            // Cells are the largest radius, so the two-cell search reaches twice
            // radiusInterval.Max, the largest possible sum of two radii.
            cellSize = radiusInterval.Max;
        }

        /// <summary>
        /// Clamps the field value into fieldInterval and maps its position there linearly onto
        /// radiusInterval; e.g. a field of [0, 1] and radii of [0.5, 1.5] give 1.0 for a value of
        /// 0.5, and 0.5 for any value at or below 0.
        /// </summary>
        public double GetRadius(Point3d pt)
        {
 
            double baseField = Math.Max(fieldInterval.Min, Math.Min(fieldInterval.Max, scalarField(pt)));
            return radiusInterval.ParameterAt(fieldInterval.NormalizedParameterAt(baseField));
        }

        /// <summary>
        /// The three lists are parallel: index i in each of them refers to the same sampled point.
        /// </summary>
        public (List<Point3d> points, List<Vector3d> normals, List<double> radious) Generate(int maxPoints = 10000, int maxAttemptsPerPoint = 30)
        {
            weightedPoints = new List<WeightedPointOriented>();
            Dictionary<(int, int, int), List<WeightedPointOriented>> grid = new Dictionary<(int, int, int), List<WeightedPointOriented>>();
            List<int> activeList = new List<int>();

            WeightedPointOriented firstPoint = GetRandomPointInside();
            // A seed whose projected position is not valid yields three empty lists.
            if (firstPoint.Position.IsValid)
            {
                AddPoint(firstPoint, weightedPoints, grid);
                activeList.Add(0);
            }
            else
            {
                return (new List<Point3d>() , new List<Vector3d>(), new List<double>());
            }

            // maxPoints caps the total; without reaching it, the loop runs until every active
            // point has failed maxAttemptsPerPoint times in a row.
            while (activeList.Count > 0 && weightedPoints.Count < maxPoints)
            {
                int randomIndex = rand.Next(activeList.Count);
                WeightedPointOriented point = weightedPoints[activeList[randomIndex]];
                bool found = false;

                for (int i = 0; i < maxAttemptsPerPoint; i++)
                {
                    var candidate = GenerateCandidateInAnnulus(point);
                    // Positions already lie on the mesh, which keeps them within its box up to
                    // rounding, so IsFarEnough does the spacing check.
                    if (IsPointInside(candidate.Position) && IsFarEnough(candidate, grid))
                    {
                        AddPoint(candidate, weightedPoints, grid);
                        // AddPoint has just appended the candidate, so the last index is the
                        // candidate's.
                        activeList.Add(weightedPoints.Count - 1);
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    // RemoveAt shifts later entries; their order carries no meaning because each
                    // pick is random.
                    activeList.RemoveAt(randomIndex);
                }
            }

            return (WeightedPointOriented.GetListPoint3D(weightedPoints), WeightedPointOriented.GetListNormals(weightedPoints), WeightedPointOriented.GetListRadiuses(weightedPoints));
        }

        /// <summary>
        /// The shell offset is taken in free space and then snapped to the mesh, so the accepted
        /// point may lie closer to the centre than center.Radius; IsFarEnough then rejects it if it
        /// overlaps another point.
        /// </summary>
        private WeightedPointOriented GenerateCandidateInAnnulus(WeightedPointOriented center)
        {
            double z = rand.NextDouble() * 2 - 1;
            double t = rand.NextDouble() * 2 * Math.PI;
            double r = Math.Sqrt(1 - z * z);
            Vector3d direction = new Vector3d(r * Math.Cos(t), r * Math.Sin(t), z);
            double minDist = center.Radius;
            double maxDist = center.Radius * 3;
            double distance = minDist + rand.NextDouble() * (maxDist - minDist);
            Point3d candidate = center.Position + direction * distance;

            // A maximum distance of 0 places no limit on the search, so the closest point anywhere
            // on the mesh is returned.
            MeshPoint mp = mesh.ClosestMeshPoint(candidate, 0);
            Point3d pos = mesh.PointAt(mp);

            // The normal is read from the mesh at the same MeshPoint, and the radius is evaluated
            // at the snapped position rather than at the raw candidate.
            return new WeightedPointOriented(pos, mesh.NormalAt(mp), GetRadius(pos));
        }
       

        /// <summary>
        /// Because cellSize equals radiusInterval.Max, two cells each way cover the largest
        /// possible sum of two radii, so this fixed scan of 125 cells misses no overlap.
        /// </summary>
        private bool IsFarEnough(WeightedPointOriented p, Dictionary<(int, int, int), List<WeightedPointOriented>> grid)
        {
            // Floor keeps negative coordinates in the correct cell, so -0.5 falls in cell -1.
            int cx = (int)Math.Floor(p.Position.X / cellSize);
            int cy = (int)Math.Floor(p.Position.Y / cellSize);
            int cz = (int)Math.Floor(p.Position.Z / cellSize);

            for (int dx = -2; dx <= 2; dx++)
            {
                for (int dy = -2; dy <= 2; dy++)
                {
                    for (int dz = -2; dz <= 2; dz++)
                    {
                        var key = (cx + dx, cy + dy, cz + dz);
                        if (grid.TryGetValue(key, out var neighbors))
                        {
                            foreach (var other in neighbors)
                            {
                                double distSquared = p.Factor(other);
                                // A negative Factor means the centres are closer than the sum of
                                // the radii; e.g. radii 1 and 1 at a distance of 1.5 give (1.5 -
                                // 2) / 2 = -0.25, so the candidate is rejected.
                                if (distSquared < 0) return false;
                            }
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Adds the point to the list and to the bucket of its floored cell, creating the bucket on
        /// first use.
        /// </summary>
        private void AddPoint(WeightedPointOriented p, List<WeightedPointOriented> points, Dictionary<(int, int, int), List<WeightedPointOriented>> grid)
        {
            points.Add(p);
            int cx = (int)Math.Floor(p.Position.X / cellSize);
            int cy = (int)Math.Floor(p.Position.Y / cellSize);
            int cz = (int)Math.Floor(p.Position.Z / cellSize);

            var key = (cx, cy, cz);
            if (!grid.ContainsKey(key))
            {
                grid[key] = new List<WeightedPointOriented>();
            }
            grid[key].Add(p);
        }
        
        /// <summary>
        /// The random box point is snapped to the closest mesh point, so the seed lies on the
        /// surface but is not spread evenly over it.
        /// </summary>
        public WeightedPointOriented GetRandomPointInside()
        {
            double x = bbox.Min.X + rand.NextDouble() * (bbox.Diagonal.X);
            double y = bbox.Min.Y + rand.NextDouble() * (bbox.Diagonal.Y);
            double z = bbox.Min.Z + rand.NextDouble() * (bbox.Diagonal.Z);
            Point3d pt = new Point3d(x, y, z);

            MeshPoint mp = mesh.ClosestMeshPoint(pt, 0);
            Point3d pos = mesh.PointAt(mp);

            return new WeightedPointOriented(pos, mesh.NormalAt(mp), GetRadius(pos));
        }
        
        /// <summary>
        /// Inclusive on all six faces, and only the position is tested.
        /// </summary>
        public bool IsPointInside(Point3d pt)
        {
            if (pt.X < bbox.Min.X || pt.X > bbox.Max.X) return false;
            if (pt.Y < bbox.Min.Y || pt.Y > bbox.Max.Y) return false;
            if (pt.Z < bbox.Min.Z || pt.Z > bbox.Max.Z) return false;
            return true;
        }

        /// <summary>
        /// Takes the plain WeightedPoint type, not WeightedPointOriented, and requires the sphere's
        /// centre to lie at least its radius inside every face of the mesh's box.
        /// </summary>
        public bool IsSphereInside(WeightedPoint wp)
        {
            if (wp.pt.X < bbox.Min.X + wp.radius || wp.pt.X > bbox.Max.X - wp.radius) return false;
            if (wp.pt.Y < bbox.Min.Y + wp.radius || wp.pt.Y > bbox.Max.Y - wp.radius) return false;
            if (wp.pt.Z < bbox.Min.Z + wp.radius || wp.pt.Z > bbox.Max.Z - wp.radius) return false;
            return true;
        }
    }

    /// <summary>
    /// A surface sample made of a position, the mesh normal at that spot, and a spacing radius.
    /// </summary>
    public struct WeightedPointOriented
    {
        public Point3d Position;
        public Vector3d Normal;
        public double Radius;

        public WeightedPointOriented(Point3d p, Vector3d dir, double w)
        {
            Position = p;
            Normal = dir;
            Radius = w;
        }

        public double DistanceTo(WeightedPointOriented pw)
        {
            return pw.Position.DistanceTo(this.Position);
        }
        /// <summary>
        /// Relative gap between two spheres: 0 when they touch, negative when they overlap, and -1
        /// when the centres coincide.
        /// </summary>
        public double Factor(WeightedPointOriented pw)
        {
            double distance = pw.Position.DistanceTo(this.Position);
            double targetDistance = pw.Radius + this.Radius;
            return (distance - targetDistance) / targetDistance;
        }
     
        /// <summary>
        /// Each getter keeps the list order, which is what makes the three lists from Generate line
        /// up.
        /// </summary>
        public static List<Point3d> GetListPoint3D(List<WeightedPointOriented> wps)
        {
            List<Point3d> points = new List<Point3d>(wps.Count);

            foreach (var weightedPoint in wps)
            {
                points.Add(weightedPoint.Position);
            }

            return points;
        }

        public static List<Vector3d> GetListNormals(List<WeightedPointOriented> wps)
        {
            List<Vector3d> normals = new List<Vector3d>(wps.Count);

            foreach (var weightedPoint in wps)
            {
                normals.Add(weightedPoint.Normal);
            }

            return normals;
        }

        public static List<double> GetListRadiuses(List<WeightedPointOriented> wps)
        {
            List<double> radius = new List<double>(wps.Count);

            foreach (var weightedPoint in wps)
            {
                radius.Add(weightedPoint.Radius);
            }

            return radius;
        }

        public static List<Sphere> GetSpheres(List<WeightedPointOriented> wps)
        {
            List<Sphere> spheres = new List<Sphere>(wps.Count);

            foreach (var weightedPoint in wps)
            {
                spheres.Add(new Sphere(weightedPoint.Position, weightedPoint.Radius));
            }

            return spheres;
        }
    }


    /// <summary>
    /// Turns oriented, radius-weighted points into a triangle mesh by a local neighbour search.
    /// </summary>
    public class ScalarMeshBuilder 
    {
        /// <summary>
        /// Every point becomes a vertex, with its normal at the same index. For each point, an
        /// RTree finds the neighbours within that point's own radius whose normals agree, and every
        /// pair of those neighbours lying close to each other forms a triangle with the point.
        /// Duplicate triangles are dropped through a sorted-index key, and the mesh is compacted at
        /// the end. normalThreshold is compared with the raw dot product of the normals; for unit
        /// normals, 0.5 allows an angle of up to 60 degrees.
        /// </summary>
        public static Mesh BuildMeshFromScalarField(List<WeightedPointOriented> scalarPoints, double normalThreshold = 0.5)
        {
            // Create a new mesh to hold all points and faces
            Mesh fullMesh = new Mesh();

            // A null list or one with fewer than three points returns an empty mesh.
            if (scalarPoints == null || scalarPoints.Count < 3)
                return fullMesh;

            // Add all points as vertices and normals to the base mesh
            foreach (var pt in scalarPoints)
            {
                fullMesh.Vertices.Add(pt.Position);
                fullMesh.Normals.Add(pt.Normal);
            }

            // Create a spatial index (RTree) for quick neighbor search
            RTree tree = new RTree();
            for (int i = 0; i < scalarPoints.Count; i++)
            {
                // RTree ids are list indices, so args.Id in the search callback indexes
                // scalarPoints directly.
                tree.Insert(scalarPoints[i].Position, i); // Index point positions
            }

            // Keep track of added triangles to avoid duplicates
            HashSet<string> addedTriangles = new HashSet<string>();

            // Loop through all scalar points
            for (int i = 0; i < scalarPoints.Count; i++)
            {
                var current = scalarPoints[i];

                // List to store indices of neighboring points within the scalar point radius
                List<int> neighbors = new List<int>();

                // Define a search region: a cube around the point with size of scalar radius
                BoundingBox searchBox = new BoundingBox(current.Position - new Vector3d(current.Radius, current.Radius, current.Radius),
                                                        current.Position + new Vector3d(current.Radius, current.Radius, current.Radius));

                // Query the RTree using a lambda event handler for high performance
                tree.Search(searchBox, (sender, args) =>
                {
                    // The cube only narrows the search; the callback then applies the exact
                    // spherical distance and the normal test and excludes the point itself. Only
                    // the current point's radius is used, so j can be a neighbour of i without i
                    // being a neighbour of j.
                    int neighborIndex = args.Id;

                    // Check if this is a valid neighbor
                    if (neighborIndex != i &&
                        current.Position.DistanceTo(scalarPoints[neighborIndex].Position) <= current.Radius &&  // Inside radius
                        current.Normal * scalarPoints[neighborIndex].Normal >= normalThreshold)                  // Normals roughly aligned
                    {
                        neighbors.Add(neighborIndex); // Add as a local neighbor
                    }
                });

                // Only connect neighbors if we have at least 2 (to form a triangle)
                if (neighbors.Count >= 2)
                {
                    // Each unordered pair of neighbours is tried once per centre, so the cost
                    // grows with the square of the neighbour count.
                    for (int j = 0; j < neighbors.Count; j++)
                    {
                        for (int k = j + 1; k < neighbors.Count; k++)
                        {
                            int n1 = neighbors[j];
                            int n2 = neighbors[k];

                            // === Radius proximity check between n1 and n2 ===
                            double maxRadius = Math.Max(scalarPoints[n1].Radius, scalarPoints[n2].Radius);
                            // The pair must also lie within the larger of their two radii of each
                            // other, which keeps the third side of the triangle short.
                            if (scalarPoints[n1].Position.DistanceTo(scalarPoints[n2].Position) > maxRadius)
                                continue; // Skip this triangle because n1 and n2 are too far apart

                            // Create a unique key for this triangle (sorted to avoid duplicates)
                            int[] indices = { i, n1, n2 };
                            Array.Sort(indices);
                            // Sorting makes the key independent of which point found the triangle;
                            // e.g. centre 7 with neighbours 3 and 5 gives "3-5-7", the same key as
                            // centre 3 with neighbours 5 and 7.
                            string key = $"{indices[0]}-{indices[1]}-{indices[2]}";

                            // Only add the triangle if it hasn't been added before
                            if (!addedTriangles.Contains(key))
                            {
                                // Compute triangle winding direction
                                Vector3d edge1 = scalarPoints[n1].Position - current.Position;
                                Vector3d edge2 = scalarPoints[n2].Position - current.Position;
                                // When cross dotted with the centre's normal is zero or positive
                                // the order (i, n1, n2) is kept; otherwise n1 and n2 swap. The
                                // first centre to reach a triangle fixes its winding, and later
                                // finds of the same key are skipped.
                                Vector3d cross = Vector3d.CrossProduct(edge1, edge2);

                                // Flip winding if needed so it matches the current point's normal
                                if (cross * current.Normal >= 0)
                                {
                                    fullMesh.Faces.AddFace(i, n1, n2); // CCW
                                }
                                else
                                {
                                    fullMesh.Faces.AddFace(i, n2, n1); // Flip to CCW
                                }

                                // Record the triangle so we don't add it again
                                addedTriangles.Add(key);
                            }
                        }
                    }
                }
            }

            // Clean up and remove unused vertices/normals
            fullMesh.Compact();

            // Remove any triangles that accidentally have repeated vertices
            fullMesh.Faces.CullDegenerateFaces();

            // Return the triangulated mesh
            return fullMesh;
        }

    }
}
