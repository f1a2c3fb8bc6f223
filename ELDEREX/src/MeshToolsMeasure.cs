using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Clipper2Lib;
using Grasshopper;
using MathNet.Numerics.LinearAlgebra.Double;
using Plankton;
using Rhino;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using ELDEREX;

namespace ELDEREX
{
    public static class MeshToolsMeasure
    {

        /// <summary>
        /// Calcule la déformation isotrope locale de chaque sommet d'un maillage 3D par rapport à un maillage 2D.
        /// </summary>
        /// <param name="mesh3D">Maillage original 3D</param>
        /// <param name="mesh2D">Maillage déformé 2D (même topologie que mesh3D)</param>
        /// <param name="isotropicFaceDeforms">Tableau des ratios isotropiques (aire locale 2D / aire locale 3D)</param>
        /// <param name="globalAreaRatio">Ratio global des aires (2D/3D)</param>
        public static void ComputeFacesDeformations(
            Rhino.Geometry.Mesh mesh3D,
            Rhino.Geometry.Mesh mesh2D,
            out double[] isotropicFaceDeforms,
            out double globalAreaRatio)
        {
            if (mesh3D == null || mesh2D == null
                || mesh3D.Vertices.Count != mesh2D.Vertices.Count
                || mesh3D.Faces.Count != mesh2D.Faces.Count)
            {
                throw new ArgumentException("Meshes must have identical vertex and face counts.");
            }

            int vertexCount = mesh3D.Vertices.Count;
            // The array is indexed by vertex, not by face. Each entry is the area ratio of the
            // faces around that vertex.
            isotropicFaceDeforms = new double[vertexCount];

            // Aire totale ratio global
            double totalArea3D = MeshArea(mesh3D);
            double totalArea2D = MeshArea(mesh2D);
            // If the 3D mesh has zero area, this gives Infinity, or NaN when both meshes have zero
            // area.
            globalAreaRatio = totalArea2D / totalArea3D;

            var faceAreas3D = MeshFacesArea(mesh3D);
            var faceAreas2D = MeshFacesArea(mesh2D);

            // The code expects every vertex index from 0 to Count−1 to be a key in the dictionary.
            // A missing key throws KeyNotFoundException rather than reaching the empty check
            // below.
            var vertexFaces = MeshTools.FastGetVertexFaces(mesh3D); // Dictionnaire vertex > [faces adjacentes]

            for (int v = 0; v < vertexCount; v++)
            {
                var adjacentFaces = vertexFaces[v].ToArray();
                // A vertex with no faces keeps the neutral ratio of 1.0, so unused vertices do not
                // look stretched or compressed.
                if (adjacentFaces == null || adjacentFaces.Length == 0)
                {
                    isotropicFaceDeforms[v] = 1.0;
                    continue;
                }

                double sumArea3D = 0.0, sumArea2D = 0.0;
                foreach (int f in adjacentFaces)
                {
                    sumArea3D += faceAreas3D[f];
                    sumArea2D += faceAreas2D[f];
                }

                // Summing the areas before dividing weights large faces more heavily than a mean
                // of per-face ratios would. For example, faces with 3D areas 1 and 3 and 2D areas
                // 2 and 3 give 5/4 = 1.25, not 1.5. When every adjacent face has zero 3D area, the
                // result is Infinity or NaN.
                isotropicFaceDeforms[v] = sumArea2D / sumArea3D;
            }
        }

        /// <summary>
        /// Calcule la déformation isotrope locale de chaque sommet d'un maillage 3D par rapport à un maillage 2D.
        /// La déformation isotrope est définie comme la moyenne des ratios de longueur d'arêtes autour de chaque sommet.
        /// </summary>
        /// <param name="mesh3D">Maillage original 3D</param>
        /// <param name="mesh2D">Maillage déformé 2D (même topologie que mesh3D)</param>
        /// <param name="isotropicDeforms">Tableau des ratios isotropes (1.0 = pas de déformation, >1.0 = extension, &lt;1.0 = compression)</param>
        public static void ComputeEdgesDeformations(
            Rhino.Geometry.Mesh mesh3D,
            Rhino.Geometry.Mesh mesh2D,
            out double[] isotropicDeforms,
            out double[] xDeforms,
            out double[] yDeforms,
            out double globalAverageIsotropic)
        {
            if (mesh3D == null || mesh2D == null
        || mesh3D.Vertices.Count != mesh2D.Vertices.Count
        || mesh3D.Faces.Count != mesh2D.Faces.Count)
            {
                throw new ArgumentException("Meshes must have identical vertex and face counts.");
            }

            int vertexCount = mesh3D.Vertices.Count;
            isotropicDeforms = new double[vertexCount];
            xDeforms = new double[vertexCount];
            yDeforms = new double[vertexCount];

            var vertexFaces = MeshTools.FastGetVertexFaces(mesh3D);

            for (int v = 0; v < vertexCount; v++)
            {
                var faces = vertexFaces[v].ToArray();
                if (faces == null || faces.Length == 0)
                {
                    isotropicDeforms[v] = 1.0;
                    xDeforms[v] = 1.0;
                    yDeforms[v] = 1.0;
                    continue;
                }

                // Collecter tous les vertices connectés à v
                var connectedVertices = new HashSet<int>();
                foreach (int faceIdx in faces)
                {
                    var face = mesh3D.Faces[faceIdx];
                    // The connected set holds every other vertex of the adjacent faces. For a
                    // quad, this includes the diagonal vertex, so it is more than the edge
                    // neighbors.
                    var faceVertices = new List<int> { face.A, face.B, face.C };
                    if (face.IsQuad) faceVertices.Add(face.D);

                    foreach (int vIdx in faceVertices)
                    {
                        if (vIdx != v) connectedVertices.Add(vIdx);
                    }
                }

                if (connectedVertices.Count == 0)
                {
                    isotropicDeforms[v] = 1.0;
                    xDeforms[v] = 1.0;
                    yDeforms[v] = 1.0;
                    continue;
                }

                Point3d pos3D = (Point3d)mesh3D.Vertices[v];
                Point3d pos2D = (Point3d)mesh2D.Vertices[v];

                double sumIsotropicRatio = 0.0;
                double sumWeightedX = 0.0, totalWeightX = 0.0;
                double sumWeightedY = 0.0, totalWeightY = 0.0;
                int validCount = 0;

                foreach (int vConnected in connectedVertices)
                {
                    Point3d pos3D_connected = (Point3d)mesh3D.Vertices[vConnected];
                    Point3d pos2D_connected = (Point3d)mesh2D.Vertices[vConnected];

                    double length3D = pos3D.DistanceTo(pos3D_connected);
                    double length2D = pos2D.DistanceTo(pos2D_connected);

                    // Pairs that coincide in 3D have no defined ratio, so they are left out of the
                    // average and the weights.
                    if (length3D < 1e-8) continue;

                    double ratio = length2D / length3D;
                    sumIsotropicRatio += ratio;
                    validCount++;

                    double dx = pos2D_connected.X - pos2D.X;
                    double dy = pos2D_connected.Y - pos2D.Y;
                    double lengthProj = Math.Sqrt(dx * dx + dy * dy);

                    // The 2D direction uses only X and Y. The mesh2D is assumed to lie in the XY
                    // plane, and Z is ignored for the directional split.
                    if (lengthProj > 1e-8)
                    {
                        // Each neighbor's ratio is weighted by the absolute cosine of its 2D
                        // direction with each axis. For example, an edge at 60° from X adds ratio
                        // × 0.5 to X and ratio × 0.866 to Y.
                        double cosX = Math.Abs(dx) / lengthProj;
                        double cosY = Math.Abs(dy) / lengthProj;

                        sumWeightedX += ratio * cosX;
                        totalWeightX += cosX;

                        sumWeightedY += ratio * cosY;
                        totalWeightY += cosY;
                    }
                }

                isotropicDeforms[v] = validCount > 0 ? sumIsotropicRatio / validCount : 1.0;
                // If no neighbor has a usable 2D projection, the directional values fall back to
                // the isotropic one.
                xDeforms[v] = totalWeightX > 1e-8 ? sumWeightedX / totalWeightX : isotropicDeforms[v];
                yDeforms[v] = totalWeightY > 1e-8 ? sumWeightedY / totalWeightY : isotropicDeforms[v];
            }

            double globalSum = 0.0;
            foreach (double val in isotropicDeforms) globalSum += val;
            // This is an unweighted mean over all vertices. The neutral 1.0 of isolated vertices
            // is included, and an empty mesh gives NaN.
            globalAverageIsotropic = globalSum / vertexCount;
        }

        public static double CalculateRepresentativeEdgeLength(Mesh mesh)
        {
            if (mesh.TopologyEdges.Count == 0) return 0.001; // Valeur par défaut

            // Moyenne des longueurs d'arêtes
            double totalLength = 0.0;
            // At most 100 edges are sampled, drawn with replacement. The result varies from call
            // to call.
            int sampleCount = Math.Min(mesh.TopologyEdges.Count, 100); // Échantillonnage pour performance

            // Échantillonnage aléatoire pour éviter les arêtes extrêmes
            Random rnd = new Random();
            for (int i = 0; i < sampleCount; i++)
            {
                int index = i;
                index = rnd.Next(0, mesh.TopologyEdges.Count);
                totalLength += mesh.TopologyEdges.EdgeLine(index).Length;
            }
            // The floor of 0.001 keeps a mesh of tiny or zero-length edges from giving a zero
            // offset length.
            return Math.Max(0.001, totalLength / sampleCount); // Évite les zéros
        }

        /// <summary>
        /// Projection les vertices du maillage considéré depuis un objet 3d vers le maillage 3d
        /// </summary>
        public static Point3d[] GetAllVerticesProjectedOnVisiblePartOfMesh(Mesh mesh, Vector3d direction)
        {
            // This changes the mesh passed in: its quads stay triangles after the call.
            mesh.Faces.ConvertQuadsToTriangles();
            Point3d[] List_PointsAjust = new Point3d[mesh.TopologyVertices.Count];
            BoundingBox BB = mesh.GetBoundingBox(false);
            direction.Unitize();
            // Each ray starts one bounding-box diagonal back along -direction, so it starts
            // outside the mesh. It then hits the first visible face above the vertex.
            Vector3d offset = -direction * BB.Diagonal.Length;
            for (int i = 0; i < mesh.TopologyVertices.Count; i++)
            {
                List_PointsAjust[i] = mesh.TopologyVertices[i];
                Ray3d Rayon = new Ray3d(List_PointsAjust[i] + offset, direction);
                double t = Intersection.MeshRay(mesh, Rayon);
                // When MeshRay misses, t is negative, and the vertex keeps its own position.
                if (t >= 0) List_PointsAjust[i] = Rayon.PointAt(t);
            }
            return List_PointsAjust;
        }

        /// <summary>
        /// Calcul de l'occlusion ambiante d'un maillage hémisphérique en chaque sommet du maillage
        /// </summary>
        /// <param name="mesh">Le maillage pour lequel les occlusions sont calculées</param>
        /// <param name="numberOfShots">Le nombre de rayons pour calculer une occlusion </param>
        public static double[] MeshAmbientOcclusionHemisphere(Mesh mesh, int numberOfShots)
        {
            Random rnd = new Random();
            double[] tab_occlusionValues = new double[mesh.Vertices.Count];

            // Vérification des normales
            if (mesh.Normals == null || mesh.Normals.Count < mesh.Vertices.Count)
                mesh.RebuildNormals();

            // Longueur représentative = longueur moyenne d'une arête du maillage
            double lengthEdge = CalculateRepresentativeEdgeLength(mesh);

            // Only meshes with more than 1000 vertices run in parallel. Both branches compute the
            // same thing.
            if (mesh.Vertices.Count > 1000)
            {
                Parallel.For(0, mesh.Vertices.Count, i => {

                    // The shared Random is called from several threads. System.Random is not
                    // thread-safe for concurrent use, so calls to it are serialized.
                    Vector3d[] dirTest;
                    lock (rnd) dirTest = Tools.RandomVectorsAlongVectorOnHemisphere(mesh.Normals[i], numberOfShots, rnd); // Recalcule du vecteur normal moyen pour dévier certains vecteurs
                    //Utilisation d'un petit décalage pour éviter les erreurs d'intersection avec les points de rencontre des arêtes et des faces du maillage.
                    Point3d originPoint = mesh.Vertices[i] + mesh.Normals[i] * 0.001 * lengthEdge;
                    double appartenanceSurface = 0;
                    for (int j = 0; j < numberOfShots; j++)
                    {
                        Ray3d rayonAttente = new Ray3d(originPoint, dirTest[j]);
                        // A negative result means the ray hits nothing. The value counts escaping
                        // rays, so 1 means fully open and 0 means fully occluded. If numberOfShots
                        // is 0, the division gives NaN.
                        if (Intersection.MeshRay(mesh, rayonAttente) < 0)
                            appartenanceSurface++;
                    }
                    tab_occlusionValues[i] = appartenanceSurface / numberOfShots;
                    return;
                });
            }
            else
            {

                for (int i = 0; i < mesh.Vertices.Count; i++)
                {
                    Vector3d[] dirTest = Tools.RandomVectorsAlongVectorOnHemisphere(mesh.Normals[i], numberOfShots, rnd); // Recalcule du vecteur normal moyen pour dévier certains vecteurs
                    //Utilisation d'un petit décalage pour éviter les erreurs d'intersection avec les points de rencontre des arêtes et des faces du maillage.
                    Point3d originPoint = mesh.Vertices[i] + mesh.Normals[i] * 0.001 * lengthEdge;
                    double appartenanceSurface = 0;
                    for (int j = 0; j < numberOfShots; j++)
                    {
                        Ray3d rayonAttente = new Ray3d(originPoint, dirTest[j]);
                        if (Intersection.MeshRay(mesh, rayonAttente) < 0)
                            appartenanceSurface++;
                    }
                    tab_occlusionValues[i] = appartenanceSurface / numberOfShots;
                }
            }


            return tab_occlusionValues;
        }


        /// <summary>
        /// Calcul de l'occlusion ambiante d'un maillage en chaque sommet du maillage, avec des rayons dans toutes les directions pour vérifier leur positionnement par rapport au maillage
        /// </summary>
        /// <param name="mesh">Le maillage pour lequel les occlusions sont calculées</param>
        /// <param name="numberOfShots">Le nombre de rayons pour calculer une occlusion </param>
        /// <returns>Valeurs d'occlusions de chaque sommet du maillage</returns>
        public static double[] MeshAmbientOcclusionSphere(Mesh mesh, int numberOfShots)
        {
            Random rnd = new Random();
            double[] tab_occlusionValues = new double[mesh.Vertices.Count];

            // Vérification des normales
            if (mesh.Normals == null || mesh.Normals.Count < mesh.Vertices.Count)
                mesh.RebuildNormals();

            // Longueur représentative = plus courte entre la première et la dernière arête du maillage
            double lengthEdge = Math.Max(0.001, Math.Min(
                mesh.TopologyEdges.EdgeLine(0).Length,
                mesh.TopologyEdges.EdgeLine(mesh.TopologyEdges.Count - 1).Length));

            if (mesh.Vertices.Count > 1000)
            {
                Parallel.For(0, mesh.Vertices.Count, i => {

                    // Rays over the whole sphere include directions into the surface itself, and
                    // those count as hits.
                    Vector3d[] dirTest;
                    lock (rnd) dirTest = Tools.RandomVectorsOnSphere(numberOfShots, rnd); // Directions aléatoires sur la sphère
                    //Utilisation d'un petit décalage pour éviter les erreurs d'intersection avec les points de rencontre des arêtes et des faces du maillage.
                    Point3d originPoint = mesh.Vertices[i] + mesh.Normals[i] * 0.001 * lengthEdge;
                    double appartenanceSurface = 0;
                    for (int j = 0; j < numberOfShots; j++)
                    {
                        Ray3d rayonAttente = new Ray3d(originPoint, dirTest[j]);
                        if (Intersection.MeshRay(mesh, rayonAttente) < 0)
                            appartenanceSurface++;
                    }
                    tab_occlusionValues[i] = appartenanceSurface / numberOfShots;
                    return;
                });
            }
            else
            {

                for (int i = 0; i < mesh.Vertices.Count; i++)
                {
                    Vector3d[] dirTest = Tools.RandomVectorsOnSphere(numberOfShots, rnd); // Directions aléatoires sur la sphère
                    //Utilisation d'un petit décalage pour éviter les erreurs d'intersection avec les points de rencontre des arêtes et des faces du maillage.
                    Point3d originPoint = mesh.Vertices[i] + mesh.Normals[i] * 0.001 * lengthEdge;
                    double appartenanceSurface = 0;
                    for (int j = 0; j < numberOfShots; j++)
                    {
                        Ray3d rayonAttente = new Ray3d(originPoint, dirTest[j]);
                        if (Intersection.MeshRay(mesh, rayonAttente) < 0)
                            appartenanceSurface++;
                    }
                    tab_occlusionValues[i] = appartenanceSurface / numberOfShots;
                }
            }


            return tab_occlusionValues;
        }

        /// <summary>
        /// Calcul de l'occlusion ambiante d'un maillage en chaque sommet du maillage selon une direction préférentielle
        /// </summary>
        /// <param name="mesh">Le maillage pour lequel les occlusions sont calculées</param>
        /// <param name="direction">Direction préférentielle du soleil</param>
        /// <param name="angle">Angle du soleil</param>
        /// <param name="numberOfShots">Le nombre de rayons pour calculer une occlusion </param>
        /// <returns>Valeurs d'occlusions de chaque sommet du maillage</returns>
        public static double[] MeshAmbientOcclusionSun(Mesh mesh, Vector3d direction, double angle, int numberOfShots)
        {
            Random rnd = new Random();
            double[] tab_occlusionValues = new double[mesh.Vertices.Count];

            // Vérification des normales
            if (mesh.Normals == null || mesh.Normals.Count < mesh.Vertices.Count)
                mesh.RebuildNormals();

            // Longueur représentative = plus courte entre la première et la dernière arête du maillage
            double lengthEdge = Math.Max(0.001, Math.Min(
                mesh.TopologyEdges.EdgeLine(0).Length,
                mesh.TopologyEdges.EdgeLine(mesh.TopologyEdges.Count - 1).Length));

            //création d'un repère local pour le soleil
            Vector3d Z = direction;
            Z.Unitize();
            Vector3d X = Tools.LateralUnitVector(direction);
            // X comes from Tools.LateralUnitVector and is not shown here. Y = Z × X completes the
            // frame only if X is a unit vector perpendicular to Z.
            Vector3d Y = Vector3d.CrossProduct(Z, X);


            if (mesh.Vertices.Count > 1000)
            {
                Parallel.For(0, mesh.Vertices.Count, i => {

                    Vector3d[] dirTest;
                    lock (rnd) dirTest = Tools.RandomVectorsSun(X ,Y, Z, angle, numberOfShots, rnd); // Directions aléatoires autour de la direction du soleil
                    //Utilisation d'un petit décalage pour éviter les erreurs d'intersection avec les points de rencontre des arêtes et des faces du maillage.
                    Point3d originPoint = mesh.Vertices[i] + mesh.Normals[i] * 0.001 * lengthEdge;
                    double appartenanceSurface = 0;
                    for (int j = 0; j < numberOfShots; j++)
                    {
                        Ray3d rayonAttente = new Ray3d(originPoint, dirTest[j]);
                        if (Intersection.MeshRay(mesh, rayonAttente) < 0)
                            appartenanceSurface++;
                    }
                    tab_occlusionValues[i] = appartenanceSurface / numberOfShots;
                    return;
                });
            }
            else
            {

                for (int i = 0; i < mesh.Vertices.Count; i++)
                {
                    Vector3d[] dirTest = Tools.RandomVectorsSun(X, Y, Z, angle, numberOfShots, rnd); // Directions aléatoires autour de la direction du soleil
                    //Utilisation d'un petit décalage pour éviter les erreurs d'intersection avec les points de rencontre des arêtes et des faces du maillage.
                    Point3d originPoint = mesh.Vertices[i] + mesh.Normals[i] * 0.001 * lengthEdge;
                    double appartenanceSurface = 0;
                    for (int j = 0; j < numberOfShots; j++)
                    {
                        Ray3d rayonAttente = new Ray3d(originPoint, dirTest[j]);
                        if (Intersection.MeshRay(mesh, rayonAttente) < 0)
                            appartenanceSurface++;
                    }
                    tab_occlusionValues[i] = appartenanceSurface / numberOfShots;
                }
            }
            return tab_occlusionValues;
        }

        public static double[] Calc_Shell_Factor(Mesh arg_mesh)
        {
            // Only the face normals are checked here, and the vertex normals are rebuilt too.
            if (arg_mesh.FaceNormals.Count != arg_mesh.Faces.Count)
                arg_mesh.RebuildNormals();
            double[] tab_areas = MeshFacesArea(arg_mesh);
            double[] tab_shellFactors = new double[arg_mesh.Vertices.Count];
            Dictionary<int, List<int>> Dict_GetVertexFaces = MeshTools.FastGetVertexFaces(arg_mesh);
            Parallel.For(0, arg_mesh.Vertices.Count, vertexIndex =>
            {
                List<int> neighboringFaces = Dict_GetVertexFaces[vertexIndex];
                Vector3d averageNormal = Vector3d.Zero;
                double totalArea = 0;
                foreach (int faceIndex in neighboringFaces)
                {
                    averageNormal += (Vector3d)arg_mesh.FaceNormals[faceIndex] * tab_areas[faceIndex];
                    totalArea += tab_areas[faceIndex];
                }
                // This is an area-weighted average of unit face normals. Its length is 1 on flat
                // regions and shrinks where normals diverge, so 1/length is 1 or more. A vertex
                // with no faces or zero total area gives NaN.
                averageNormal /= totalArea;
                tab_shellFactors[vertexIndex] = 1 / averageNormal.Length;
            });

            return tab_shellFactors;
        }

        /// <summary>
        /// Cette fonction ne prend en compte que la courbure de la surface formée par ce sommet et sa connectivité. 
        /// Elle ne prend pas en compte l'écart dans l'espace entre les sommets.
        /// Pour prendre en compte l'écart dans l'espace entre les sommets connectés, il faudrait plutôt utiliser une autre méthode.
        /// </summary>
        public static List<double> GetCurvatureOnLateralEdgesOld(Mesh mesh)
        {
            if (mesh == null || !mesh.IsValid)
                throw new ArgumentException("MeshTools.GetCurvatureOnLateralEdges : Mesh is null or invalid.");
            if (mesh.Normals.Count < mesh.Vertices.Count || mesh.FaceNormals.Count < mesh.Faces.Count)
                mesh.RebuildNormals();

            List<double> tab_lateralCurvature = new List<double>();
            for (int i = 0; i < mesh.TopologyEdges.Count; i++)
            {
                IndexPair pair = mesh.TopologyEdges.GetTopologyVertices(i);

                var faceIndex = mesh.TopologyEdges.GetConnectedFaces(i);
                // Boundary edges have one face, and they get a curvature of 0. On non-manifold
                // edges, only the first two faces are compared.
                if (faceIndex.Length < 2)
                {
                    //Edge is not lateral, we just add a curvature of 0
                    tab_lateralCurvature.Add(0);
                }
                else
                {
                    var center1 = GetFaceCenter(mesh, faceIndex[0], 1);
                    var center2 = GetFaceCenter(mesh, faceIndex[1], 1);
                    double angle = Vector3d.VectorAngle(mesh.FaceNormals[faceIndex[0]], mesh.FaceNormals[faceIndex[1]]);

                    // sin of the dihedral angle divided by the distance between centroids. For
                    // example, 90° across a distance of 2 gives 0.5. This value reaches its peak
                    // at 90° and falls back to 0 at 180°. Coincident centroids give Infinity or
                    // NaN here.
                    tab_lateralCurvature.Add(Math.Sin(angle) / center1.DistanceTo(center2));

                }

            }

            return tab_lateralCurvature;
        }

        public static List<double> GetCurvatureOnLateralEdges(Mesh mesh)
        {
            if (mesh == null || !mesh.IsValid)
                throw new ArgumentException("Mesh is null or invalid.");

            if (mesh.Normals.Count < mesh.Vertices.Count || mesh.FaceNormals.Count < mesh.Faces.Count)
                mesh.RebuildNormals();

            List<double> tab_lateralCurvature = new List<double>(mesh.TopologyEdges.Count);

            for (int i = 0; i < mesh.TopologyEdges.Count; i++)
            {
                var faceIndex = mesh.TopologyEdges.GetConnectedFaces(i);

                if (faceIndex.Length < 2)
                {
                    tab_lateralCurvature.Add(0);
                }
                else
                {
                    var center1 = GetFaceCenter(mesh, faceIndex[0], 1);
                    var center2 = GetFaceCenter(mesh, faceIndex[1], 1);

                    double dist = center1.DistanceTo(center2);

                    // Unlike the version above, faces whose centroids coincide get 0 instead of
                    // dividing by zero.
                    if (dist < 1e-12)
                    {
                        tab_lateralCurvature.Add(0);
                        continue;
                    }

                    double angle = Vector3d.VectorAngle(mesh.FaceNormals[faceIndex[0]], mesh.FaceNormals[faceIndex[1]]);

                    tab_lateralCurvature.Add(Math.Sin(angle) / dist);
                }
            }

            return tab_lateralCurvature;
        }




        /// <summary>
        /// Cette fonction ne prend en compte que la courbure de la surface formée par ce sommet et sa connectivité. 
        /// Elle ne prend pas en compte l'écart dans l'espace entre les sommets.
        /// Pour prendre en compte l'écart dans l'espace entre les sommets connectés, il faudrait plutôt utiliser une autre méthode.
        /// </summary>
        public static List<double> GetCurvatureOnEndOfEdges(Mesh mesh)
        {
            List<double> tab_lateralCurvature = new List<double>();
            for (int i = 0; i < mesh.TopologyEdges.Count; i++)
            {
                IndexPair pair = mesh.TopologyEdges.GetTopologyVertices(i);

                //on discrétise d'abord la courbure pour chacun des sommets
                //On sélectionne le premier sommet de chaque arête
                var V1 = mesh.Normals[mesh.TopologyVertices.MeshVertexIndices(pair.I)[0]];
                var V2 = mesh.Normals[mesh.TopologyVertices.MeshVertexIndices(pair.J)[0]];
                double angle = Vector3d.VectorAngle(V1, V2);
                var P1 = (Point3d)mesh.Vertices[mesh.TopologyVertices.MeshVertexIndices(pair.I)[0]];
                var P2 = (Point3d)mesh.Vertices[mesh.TopologyVertices.MeshVertexIndices(pair.J)[0]];


                // Coincident endpoints give Infinity or NaN.
                tab_lateralCurvature.Add(Math.Sin(angle) / P1.DistanceTo(P2));


                var faceIndex = mesh.TopologyEdges.GetConnectedFaces(i);
            }

            return tab_lateralCurvature;
        }

        public static List<double> MeshWeightOnVertexToWeightOnEdge(Mesh mesh, List<double> values, bool remap)
        {
            if (mesh.Vertices.Count != values.Count)
            {
                throw new System.Exception("number of weight must equal the number of vertices");
            }
            List<double> results = new List<double>();
            double max = double.MinValue;
            double min = double.MaxValue;
            for (int i = 0; i < mesh.TopologyEdges.Count; i++)
            {
                IndexPair pair = mesh.TopologyEdges.GetTopologyVertices(i);
                // Each edge gets the mean of its end values, read from the first mesh vertex of
                // each topology vertex.
                double edgeValue = (values[mesh.TopologyVertices.MeshVertexIndices(pair.I)[0]] + values[mesh.TopologyVertices.MeshVertexIndices(pair.J)[0]]) / 2;
                min = Math.Min(min, edgeValue);
                max = Math.Max(max, edgeValue);
                results.Add(edgeValue);
            }
            if (remap)
            {
                List<double> resultRemap = new List<double>();
                foreach (double val in results)
                {
                    // Remapping to [0, 1] divides by max − min. When every edge has the same
                    // value, this gives NaN. With no edges, it is never reached.
                    resultRemap.Add((val - min) / (max - min));
                }
                results = resultRemap;
            }
            return results;

        }

        /// <summary>
        /// C'est la somme de l'aire de chaque face du maillage 
        /// </summary>
        public static double MeshArea(Mesh mesh)
        {
            double area = 0.0;
            for (int i = 0; i < mesh.Faces.Count; i++)
            {
                area += MeshFaceArea(i, mesh);
            }
            return area;
        }

        public static double[] MeshFacesArea(Mesh m)
        {
            double[] tab_areas = new double[m.Faces.Count];
            System.Threading.Tasks.Parallel.For(0, m.Faces.Count, i =>
            {
                // Each index is written by exactly one iteration, so the parallel writes do not
                // overlap.
                tab_areas[i] = MeshFaceArea(i, m);
            });
            return tab_areas;
        }


        public static double MeshFaceArea(int meshfaceindex, Mesh m)
        {
            // pt[3] stays at the origin for triangles, and it is only read when the face is a
            // quad.
            Point3d[] pt = new Point3d[4];
            pt[0] = m.Vertices[m.Faces[meshfaceindex].A];
            pt[1] = m.Vertices[m.Faces[meshfaceindex].B];
            pt[2] = m.Vertices[m.Faces[meshfaceindex].C];
            if (m.Faces[meshfaceindex].IsQuad)
                pt[3] = m.Vertices[m.Faces[meshfaceindex].D];
            double Area1;
            double side1 = pt[0].DistanceTo(pt[1]);
            double side2 = pt[1].DistanceTo(pt[2]);
            double side3 = pt[2].DistanceTo(pt[0]);
            double s = 0.5 * (side1 + side2 + side3);
            // This is Heron's formula. Rounding can make the product slightly negative for nearly
            // flat triangles, so it is clamped at 0 before the square root, which keeps NaN out.
            Area1 = Math.Sqrt(Math.Max(s * (s - side1) * (s - side2) * (s - side3), 0));
            double Area2 = 0;
            if (m.Faces[meshfaceindex].IsQuad)
            {
                // A quad is split along the diagonal A–C into triangles ABC and ACD. For a
                // non-planar quad, the area depends on which diagonal is chosen.
                side1 = pt[0].DistanceTo(pt[2]);
                side2 = pt[2].DistanceTo(pt[3]);
                side3 = pt[3].DistanceTo(pt[0]);
                s = 0.5 * (side1 + side2 + side3);
                Area2 = Math.Sqrt(Math.Max(s * (s - side1) * (s - side2) * (s - side3), 0));
            }
            return Area1 + Area2;
        }


        public static Point3d FaceCenter(this Rhino.Geometry.Mesh mesh, int faceIndex)
        {
            Point3d point = new Point3d(0, 0, 0);
            // The vertices are added to the origin one at a time because the sum mixes Point3d and
            // Point3f.
            point = point + mesh.Vertices[mesh.Faces[faceIndex].A] + mesh.Vertices[mesh.Faces[faceIndex].B] + mesh.Vertices[mesh.Faces[faceIndex].C];
            if (mesh.Faces[faceIndex].IsQuad)
            {
                point += mesh.Vertices[mesh.Faces[faceIndex].D];
                point /= 4;
            }
            else
                point /= 3;

            return point;
        }




        public static Point3d FaceCenter2(Rhino.Geometry.Mesh mesh, int face)
        {
            // For a quad, the result is GetFaceCenter. For a triangle, that value is overwritten
            // below.
            Point3d p = mesh.Faces.GetFaceCenter(face);

            if (mesh.Faces[face].IsTriangle) p = p + mesh.Vertices[mesh.Faces[face].A] + mesh.Vertices[mesh.Faces[face].B] + mesh.Vertices[mesh.Faces[face].C];
            if (mesh.Faces[face].IsTriangle)
            {

                double a = mesh.Vertices[mesh.Faces[face].A].DistanceTo(mesh.Vertices[mesh.Faces[face].B]);
                double b = mesh.Vertices[mesh.Faces[face].A].DistanceTo(mesh.Vertices[mesh.Faces[face].C]);
                double c = mesh.Vertices[mesh.Faces[face].B].DistanceTo(mesh.Vertices[mesh.Faces[face].C]);
                // Each weight is (min² + max²) / (2·max²), so it always lies in (0.5, 1]. For
                // example, a = 3 and b = 4 give (9 + 16) / 32 = 0.78125. Equal sides give 1.
                double ta = (Math.Min(a * a, b * b) + Math.Max(a * a, b * b)) / (2 * Math.Max(a * a, b * b));
                double tb = (Math.Min(a * a, c * c) + Math.Max(a * a, c * c)) / (2 * Math.Max(a * a, c * c));
                double tc = (Math.Min(c * c, b * b) + Math.Max(c * c, b * b)) / (2 * Math.Max(c * c, b * b));

                p = new Point3d(mesh.Vertices[mesh.Faces[face].A]) * ta;
                p += new Point3d(mesh.Vertices[mesh.Faces[face].B]) * tb;
                p += new Point3d(mesh.Vertices[mesh.Faces[face].C]) * tc;
                // Dividing by the sum of the weights makes them barycentric, so p stays inside
                // triangle ABC.
                p /= (ta + tb + tc);
            }

            return p;
        }


        public static Point3d GetFaceCenter(Mesh mesh, int faceNumber, int type, bool pointOnFace)
        {
            Point3d point;
            switch (type)
            {
                case 1:
                    point = GetFaceCentroid(mesh, faceNumber);
                    break;
                case 2:
                    point = GetIncenter(mesh, faceNumber);
                    break;
                default:
                    point = GetCircumcenter(mesh, faceNumber, pointOnFace);
                    break;
            }
            return point;
        }

        public static Point3d GetFaceCenter(Rhino.Geometry.Mesh mesh, int faceNumber, int type)
        {
            Point3d point;
            switch (type)
            {
                case 1:
                    point = GetFaceCentroid(mesh, faceNumber);
                    break;
                case 2:
                    point = GetIncenter(mesh, faceNumber);
                    break;
                default:
                    point = GetCircumcenter(mesh.Vertices[mesh.Faces[faceNumber].A], mesh.Vertices[mesh.Faces[faceNumber].B], mesh.Vertices[mesh.Faces[faceNumber].C]);
                    break;
            }
            return point;
        }



        public static Point3d GetCircumcenter(Rhino.Geometry.Mesh mesh, int faceNumber)
        {
            // The check compares the count with faceNumber, so faceNumber == Count passes this
            // test. If FaceNormals is null, building the message itself throws first.
            if(mesh.FaceNormals == null || mesh.FaceNormals.Count < faceNumber)
            {
                throw new IndexOutOfRangeException("Not enough faces count=" + mesh.FaceNormals.Count + " faces=" + faceNumber);
            }
            Vector3d mid1 = new Vector3d(mesh.Vertices[mesh.Faces[faceNumber].A] + mesh.Vertices[mesh.Faces[faceNumber].B]);
            mid1 /= 2;
            Vector3d dir1 = new Vector3d(mesh.Vertices[mesh.Faces[faceNumber].A] - mesh.Vertices[mesh.Faces[faceNumber].B]);
            // This is the normal crossed with the edge AB, which gives the in-plane bisector of
            // AB. It only holds when the face normal is up to date with the vertices. Only A, B
            // and C are used, so a quad is treated as triangle ABC.
            Vector3d unit1 = Vector3d.CrossProduct(mesh.FaceNormals[faceNumber], dir1);

            Line A = new Line((Point3d)mid1, unit1);

            Vector3d mid2 = new Vector3d(mesh.Vertices[mesh.Faces[faceNumber].A] + mesh.Vertices[mesh.Faces[faceNumber].C]);
            mid2 /= 2;
            Vector3d dir2 = new Vector3d(mesh.Vertices[mesh.Faces[faceNumber].A] - mesh.Vertices[mesh.Faces[faceNumber].C]);
            Vector3d unit2 = Vector3d.CrossProduct(mesh.FaceNormals[faceNumber], dir2);
            Line B = new Line((Point3d)mid2, unit2);
            double paramA, paramB;
            // The return value of LineLine is ignored. For parallel bisectors, which means a
            // degenerate face, paramA is whatever the call leaves there.
            Rhino.Geometry.Intersect.Intersection.LineLine(A, B, out paramA, out paramB);
            return A.PointAt(paramA);
        }


        public static Point3d GetCircumcenter(Point3d a, Point3d b, Point3d c)
        {
            Vector3d ac = c - a;
            Vector3d ab = b - a;
            Vector3d abXac = Vector3d.CrossProduct(ab, ac);

            // this is the vector from a TO the circumsphere center
            double den = abXac.SquareLength;

            Point3d c1;
            // den is |ab × ac|². It is zero only when the three points are collinear or coincide.
            // In that case no circle exists, and the midpoint of the longest side is used instead.
            if (den > 0)
            {
                // This is the closed form of the circumcenter of three points in 3D, measured from
                // a. For a right triangle with a at (0,0,0), b at (2,0,0) and c at (0,2,0), den is
                // 16 and the offset is (1,1,0), which is the midpoint of the hypotenuse.
                Vector3d todo = (Vector3d.CrossProduct(abXac, ab) * ac.SquareLength +
                            Vector3d.CrossProduct(ac, abXac) * ab.SquareLength) /
                           (2 * den);

                c1 = a + todo;
            }
            else
            {
                Vector3d todo = (c - b);
                if (todo.SquareLength > ac.SquareLength && todo.SquareLength > ab.SquareLength)
                {
                    c1 = b + todo / 2;
                }
                else if (ac.SquareLength > todo.SquareLength && ac.SquareLength > ab.SquareLength)//angle at b is the greatest, and two x and z
                {
                    c1 = a + ac / 2;
                }
                else//angle at c is the greatest
                {
                    c1 = a + ab / 2;
                }
            }

            return c1;
        }

        public static Point3d GetCircumcenter(Point3d a, Point3d b, Point3d c, ref double circumsphereRadius)
        {
            Vector3d ac = c - a;
            Vector3d ab = b - a;
            Vector3d abXac = Vector3d.CrossProduct(ab, ac);

            // todo is vector from a TO the circumsphere center
            double den = abXac.SquareLength;

            // This makes the radius zero before either branch runs, so the ref value is always
            // written.
            circumsphereRadius = 0;//dirty

            Point3d c1;
            if (den > 0)
            {
                Vector3d todo = (Vector3d.CrossProduct(abXac, ab) * ac.SquareLength +
                            Vector3d.CrossProduct(ac, abXac) * ab.SquareLength) /
                           (2 * den);

                circumsphereRadius = todo.Length;
                c1 = a + todo;
            }
            else
            {
                Vector3d todo = (c - b);
                if (todo.SquareLength > ac.SquareLength && todo.SquareLength > ab.SquareLength)
                {
                    c1 = b + todo / 2;
                    // In the collinear case, the radius is half of the longest side.
                    circumsphereRadius = c1.DistanceTo(b);
                }
                else if (ac.SquareLength > todo.SquareLength && ac.SquareLength > ab.SquareLength)//angle at b is the greatest, and two x and z
                {
                    c1 = a + ac / 2;
                    circumsphereRadius = c1.DistanceTo(a);
                }
                else//angle at c is the greatest
                {
                    c1 = a + ab / 2;
                    circumsphereRadius = c1.DistanceTo(a);
                }
            }

            return c1;
        }

        public static Point3d GetCircumcenter(Mesh mesh, int faceNumber, bool centerOnFace)
        {
            if (mesh.FaceNormals == null || mesh.FaceNormals.Count < faceNumber)
            {
                throw new IndexOutOfRangeException("Not enough faces count=" + mesh.FaceNormals.Count + " faces=" + faceNumber);
            }
            Vector3d mid1 = new Vector3d(mesh.Vertices[mesh.Faces[faceNumber].A] + mesh.Vertices[mesh.Faces[faceNumber].B]);
            mid1 /= 2;
            Vector3d dir1 = new Vector3d(mesh.Vertices[mesh.Faces[faceNumber].A] - mesh.Vertices[mesh.Faces[faceNumber].B]);
            Vector3d unit1 = Vector3d.CrossProduct(mesh.FaceNormals[faceNumber], dir1);

            Line A = new Line((Point3d)mid1, unit1);

            Vector3d mid2 = new Vector3d(mesh.Vertices[mesh.Faces[faceNumber].A] + mesh.Vertices[mesh.Faces[faceNumber].C]);
            mid2 /= 2;
            Vector3d dir2 = new Vector3d(mesh.Vertices[mesh.Faces[faceNumber].A] - mesh.Vertices[mesh.Faces[faceNumber].C]);
            Vector3d unit2 = Vector3d.CrossProduct(mesh.FaceNormals[faceNumber], dir2);
            Line B = new Line((Point3d)mid2, unit2);
            double paramA, paramB;
            Rhino.Geometry.Intersect.Intersection.LineLine(A, B, out paramA, out paramB);

            Point3d center = A.PointAt(paramA);

            // sideBC is compared with AB (dir1) and AC (dir2) to find the longest side.
            Vector3d sideBC = new Vector3d(mesh.Vertices[mesh.Faces[faceNumber].B] - mesh.Vertices[mesh.Faces[faceNumber].C]);
            if (centerOnFace)
            {
                // When the circumcenter falls outside the triangle, which happens for an obtuse
                // triangle, the midpoint of the longest side is used instead. This is the side
                // opposite the obtuse angle.
                if (!MeshTools.PointInTriangle(center, mesh.Vertices[mesh.Faces[faceNumber].A], mesh.Vertices[mesh.Faces[faceNumber].B], mesh.Vertices[mesh.Faces[faceNumber].C]))
                {
                    //Edge crossing a triangle
                    if (sideBC.Length > dir2.Length && sideBC.Length > dir1.Length)
                    {
                        //midEdge of side of the triangle, 
                        center = ((Point3d)mesh.Vertices[mesh.Faces[faceNumber].B] + mesh.Vertices[mesh.Faces[faceNumber].C]) / 2;
                    }
                    else if (dir1.Length > dir2.Length && dir1.Length > sideBC.Length)
                    {
                        center = ((Point3d)mesh.Vertices[mesh.Faces[faceNumber].A] + mesh.Vertices[mesh.Faces[faceNumber].B]) / 2;

                    }
                    else
                    {
                        center = ((Point3d)mesh.Vertices[mesh.Faces[faceNumber].A] + mesh.Vertices[mesh.Faces[faceNumber].C]) / 2;

                    }
                }
            }

            return center;
        }

        public static Point3d GetFaceCentroid(Mesh mesh, int faceNumber)
        {
            double type = 3;

            Point3d point = mesh.Vertices[mesh.Faces[faceNumber].A] + mesh.Vertices[mesh.Faces[faceNumber].B] + mesh.Vertices[mesh.Faces[faceNumber].C];
            // A triangle stores C again in D, so C != D marks a quad. This is the same test as
            // IsQuad, written directly. For example, a quad at (0,0), (2,0), (2,2) and (0,2) gives
            // a sum of (4,4) divided by 4, which is (1,1).
            if (mesh.Faces[faceNumber].C != mesh.Faces[faceNumber].D)
            {
                point += mesh.Vertices[mesh.Faces[faceNumber].D];
                type = 4;
            }
            return point / type;
        }

        public static Point3d GetIncenter(Mesh mesh, int faceNumber)
        {
            double lengthA = mesh.Vertices[mesh.Faces[faceNumber].A].DistanceTo(mesh.Vertices[mesh.Faces[faceNumber].B]);
            double lengthB = mesh.Vertices[mesh.Faces[faceNumber].A].DistanceTo(mesh.Vertices[mesh.Faces[faceNumber].C]);
            double lengthC = mesh.Vertices[mesh.Faces[faceNumber].C].DistanceTo(mesh.Vertices[mesh.Faces[faceNumber].B]);
            // The weight on each vertex is the length of the side opposite it: A gets |BC|, B gets
            // |AC|, C gets |AB|. For example, with sides |AB| = 3, |AC| = 4 and |BC| = 5, the
            // weights are 5, 4 and 3, and they are divided by 12. Only A, B and C are used, so for
            // a quad this gives the incenter of triangle ABC. A zero-length perimeter divides by
            // zero.
            return (mesh.Vertices[mesh.Faces[faceNumber].A] * lengthC + mesh.Vertices[mesh.Faces[faceNumber].B] * lengthB + mesh.Vertices[mesh.Faces[faceNumber].C] * lengthA) / (lengthA + lengthB + lengthC);
        }
    }
}
