/*
 * Builds groove meshes from a quad mesh with vertex normals. Each method samples points across
 * every face by interpolating its corners and moves each sample along the likewise interpolated
 * normal by a displacement scaled by (|u - 0.5| * 2)^factor, full at both u-ends of a face and
 * zero halfway; for n = 5 and factor = 2 the scales are 1, 0.25, 0, 0.25, 1. isOnStrip picks which
 * pair of opposite edges u runs along by rotating the corner order from A,B,C,D to B,C,D,A.
 * GroovesOnQuadMesh samples an n by n grid and merges nearby samples itself, while both
 * SimpleGroovesOnQuadMesh overloads sample the two edges only and rely on welding to join faces.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

namespace ELDEREX {
    public static class MeshGroove {

        /// <summary>
        /// Each face gives n by n samples stored at k*n*n + ki*n + kj. Samples of different faces
        /// lying within tolerance of each other become one vertex before faces are built, so
        /// neighbouring faces share vertices. Corner D and a normal per corner are read for every
        /// face, so meshIN.Normals needs one entry per vertex.
        /// </summary>
        public static Rhino.Geometry.Mesh GroovesOnQuadMesh(Rhino.Geometry.Mesh meshIN, 
            bool isOnStrip, 
            int n, 
            double factor,
            double displacement,
            double tolerance) {
            List<Rhino.Geometry.Point3d> allPoints = new List<Rhino.Geometry.Point3d>();
            List<Rhino.Geometry.Vector3d> allDisplacement = new List<Rhino.Geometry.Vector3d>();
            List<int> newIndex = new List<int>();

            List<List<int>> toAllocate = new List<List<int>>();

            // n is kept in 3 to 11 and factor in 0.1 to 10; n = 3 gives the coarsest grid, with a
            // single middle row.
            if (n < 3) { n = 3; }
            if (n > 11) { n = 11; }
            if (factor < 0.1) { factor = 0.1; }
            if (factor > 10) { factor = 10; }

            Rhino.Geometry.RTree rtree = new Rhino.Geometry.RTree();

            int countPt = 0;

            for (int k = 0; k < meshIN.Faces.Count; k++) {
                Rhino.Geometry.Point3d p0 = meshIN.Vertices[meshIN.Faces[k].A];
                Rhino.Geometry.Point3d p1 = meshIN.Vertices[meshIN.Faces[k].B];
                Rhino.Geometry.Point3d p2 = meshIN.Vertices[meshIN.Faces[k].C];
                Rhino.Geometry.Point3d p3 = meshIN.Vertices[meshIN.Faces[k].D];

                Rhino.Geometry.Vector3d n0 = meshIN.Normals[meshIN.Faces[k].A];
                Rhino.Geometry.Vector3d n1 = meshIN.Normals[meshIN.Faces[k].B];
                Rhino.Geometry.Vector3d n2 = meshIN.Normals[meshIN.Faces[k].C];
                Rhino.Geometry.Vector3d n3 = meshIN.Normals[meshIN.Faces[k].D];

                if (!isOnStrip) {
                    p0 = meshIN.Vertices[meshIN.Faces[k].B];
                    p1 = meshIN.Vertices[meshIN.Faces[k].C];
                    p2 = meshIN.Vertices[meshIN.Faces[k].D];
                    p3 = meshIN.Vertices[meshIN.Faces[k].A];

                    n0 = meshIN.Normals[meshIN.Faces[k].B];
                    n1 = meshIN.Normals[meshIN.Faces[k].C];
                    n2 = meshIN.Normals[meshIN.Faces[k].D];
                    n3 = meshIN.Normals[meshIN.Faces[k].A];
                }

                for (int ki = 0; ki < n; ki++) {
                    // u and v run from 0 to 1 in steps of 1/(n - 1); calcFactor depends on u only,
                    // so displacement varies across u and stays constant along v.
                    double u = ki / (n - 1.0);
                    double calcFactor = Math.Pow(Math.Abs(u - 0.5) * 2, factor);
                    for (int kj = 0; kj < n; kj++) {
                        double v = kj / (n - 1.0);

                        // bot lies on edge p0 to p1, top on edge p3 to p2, and pt between them at
                        // v.
                        Rhino.Geometry.Point3d bot = p0 + (p1 - p0) * u;
                        Rhino.Geometry.Point3d top = p3 + (p2 - p3) * u;
                        Rhino.Geometry.Point3d pt = bot + (top - bot) * v;

                        // The normal is blended the same way and not unitized, so where corner
                        // normals diverge it is shorter and displaces less.
                        Rhino.Geometry.Vector3d dirBot = n0 + (n1 - n0) * u;
                        Rhino.Geometry.Vector3d dirTop = n3 + (n2 - n3) * u;
                        Rhino.Geometry.Vector3d dir = dirBot + (dirTop - dirBot)*v;

                        allPoints.Add(pt);
                        allDisplacement.Add(dir*displacement*calcFactor);

                        rtree.Insert(pt, countPt);

                        // newIndex starts as the identity; after merging, newIndex[j] names the
                        // sample whose position and displacement vertex j takes.
                        newIndex.Add(countPt);
                        countPt++;
                    }
                }
            }

            Rhino.Geometry.Vector3d[] newDir = new Rhino.Geometry.Vector3d[allDisplacement.Count];

            for (int i = 0; i < allPoints.Count; i++) {
                // Only samples not yet claimed start a cluster. The sphere search also returns the
                // sample itself, so each cluster has at least one member. A later cluster can
                // reclaim samples an earlier one took, since newIndex is overwritten without a
                // check.
                if (newIndex[i] == i) {
                    List<Rhino.Geometry.Point3d> closestPoints = new List<Rhino.Geometry.Point3d>();
                    List<int> closestIndices = new List<int>();

                    rtree.Search(new Rhino.Geometry.Sphere(allPoints[i], tolerance),
                        delegate (object sender, Rhino.Geometry.RTreeEventArgs events) {
                            Rhino.Geometry.RTreeEventArgs eventArgs = events;
                            closestPoints.Add(allPoints[eventArgs.Id]);
                            closestIndices.Add(eventArgs.Id);
                        });

                    toAllocate.Add(closestIndices);

                    Rhino.Geometry.Vector3d accm = Rhino.Geometry.Vector3d.Zero;

                    foreach (int indice in closestIndices) {
                        newIndex[indice] = i;
                        accm += allDisplacement[indice];
                    }

                    newDir[i] = accm / closestIndices.Count;

                }
                else {
                    toAllocate.Add(new List<int>());
                }
            }

            Rhino.Geometry.Mesh meshOut = new Rhino.Geometry.Mesh();
            countPt = 0;
            for (int i = 0; i < allPoints.Count; i++) {
                // Vertex i is written at its representative's displaced position, so cluster
                // members land on one spot; vertices no face uses are removed by CullUnused.
                meshOut.Vertices.Add(allPoints[newIndex[i]] + allDisplacement[newIndex[i]]);
            }

            for (int k = 0; k < meshIN.Faces.Count; k++) {
                // Face k's samples start at k*n*n, and each cell joins (ki,kj), (ki+1,kj),
                // (ki+1,kj+1), (ki,kj+1) through newIndex; for n = 3 and k = 1 the first cell uses
                // samples 9, 12, 13 and 10.
                countPt = k * n * n;
                for (int ki = 0; ki < n-1; ki++) {
                    for (int kj = 0; kj < n-1; kj++) {
                        meshOut.Faces.AddFace(newIndex[countPt + ki * n + kj],
                                                newIndex[countPt + (ki+1) * n + kj],
                                                newIndex[countPt + (ki+1) * n + kj + 1],
                                                newIndex[countPt + ki * n + kj + 1]);
                    }
                }
            }

            meshOut.Vertices.CullUnused();
            meshOut.Weld(0);
            meshOut.RebuildNormals();
            return meshOut;
        }

        /// <summary>
        /// Each face becomes n - 1 quads stepping across u, each spanning the whole face in v.
        /// lst_displacement is indexed by input vertex, so it needs an entry for every vertex a
        /// face uses, and its value is blended along the same edge as the point.
        /// </summary>
        public static Rhino.Geometry.Mesh SimpleGroovesOnQuadMesh(Rhino.Geometry.Mesh meshIN,
            bool isOnStrip,
            int n,
            double factor,
            List<double> lst_displacement) {

            // Only lower bounds are enforced; unlike GroovesOnQuadMesh, n and factor have no upper
            // limit.
            if (n < 3) { n = 3; }
            if (factor < 0.1) { factor = 0.1; }

            Rhino.Geometry.Mesh meshOut = new Rhino.Geometry.Mesh();
            int countIndex;

            for (int k = 0; k < meshIN.Faces.Count; k++) {
                Rhino.Geometry.Point3d p0 = meshIN.Vertices[meshIN.Faces[k].A];
                Rhino.Geometry.Point3d p1 = meshIN.Vertices[meshIN.Faces[k].B];
                Rhino.Geometry.Point3d p2 = meshIN.Vertices[meshIN.Faces[k].C];
                Rhino.Geometry.Point3d p3 = meshIN.Vertices[meshIN.Faces[k].D];

                Rhino.Geometry.Vector3d n0 = meshIN.Normals[meshIN.Faces[k].A];
                Rhino.Geometry.Vector3d n1 = meshIN.Normals[meshIN.Faces[k].B];
                Rhino.Geometry.Vector3d n2 = meshIN.Normals[meshIN.Faces[k].C];
                Rhino.Geometry.Vector3d n3 = meshIN.Normals[meshIN.Faces[k].D];

                if (!isOnStrip) {
                    p0 = meshIN.Vertices[meshIN.Faces[k].B];
                    p1 = meshIN.Vertices[meshIN.Faces[k].C];
                    p2 = meshIN.Vertices[meshIN.Faces[k].D];
                    p3 = meshIN.Vertices[meshIN.Faces[k].A];

                    n0 = meshIN.Normals[meshIN.Faces[k].B];
                    n1 = meshIN.Normals[meshIN.Faces[k].C];
                    n2 = meshIN.Normals[meshIN.Faces[k].D];
                    n3 = meshIN.Normals[meshIN.Faces[k].A];
                }

                for (int ki = 0; ki < n; ki++) {
                    double u = ki / (n - 1.0);

                    double calcFactor = Math.Pow(Math.Abs(u -0.5)*2,factor);

                    Rhino.Geometry.Point3d p01 = p0 + (p1 - p0) * u;
                    Rhino.Geometry.Vector3d dir01 = n0 + (n1 - n0) * u;
                    // The lower edge blends A to B; with rotated corners it blends B to C instead,
                    // matching p0 and p1.
                    double displacement01 = lst_displacement[meshIN.Faces[k].A] + (lst_displacement[meshIN.Faces[k].B] - lst_displacement[meshIN.Faces[k].A]) * u;
                    if (!isOnStrip) {
                        displacement01 = lst_displacement[meshIN.Faces[k].B] + (lst_displacement[meshIN.Faces[k].C] - lst_displacement[meshIN.Faces[k].B]) * u;
                    }
                    p01 += dir01 * displacement01 * calcFactor;
                    // Vertices are appended in pairs, lower edge first, so for face k and step ki
                    // they sit at k*2n + 2ki and k*2n + 2ki + 1.
                    meshOut.Vertices.Add(p01);

                    Rhino.Geometry.Point3d p32 = p3 + (p2 - p3) * u;
                    Rhino.Geometry.Vector3d dir32 = n3 + (n2 - n3) * u;
                    // The upper edge blends D to C, or A to D with rotated corners, matching p3
                    // and p2.
                    double displacement32 = lst_displacement[meshIN.Faces[k].D] + (lst_displacement[meshIN.Faces[k].C] - lst_displacement[meshIN.Faces[k].D]) * u;
                    if (!isOnStrip) {
                        displacement32 = lst_displacement[meshIN.Faces[k].A] + (lst_displacement[meshIN.Faces[k].D] - lst_displacement[meshIN.Faces[k].A]) * u;
                    }
                    p32 += dir32 * displacement32 * calcFactor;
                    meshOut.Vertices.Add(p32);
                }
            }

            countIndex = 0;

            for (int k = 0; k < meshIN.Faces.Count; k++) {
                // Each quad joins two consecutive pairs; for n = 3 and k = 0 the faces are (0, 2,
                // 3, 1) and (2, 4, 5, 3).
                countIndex = k * n * 2;
                for (int ki = 0; ki < n-1; ki++) {
                    meshOut.Faces.AddFace(countIndex + ki * 2,
                                    countIndex + ki * 2 + 2,
                                     countIndex + ki * 2 + 3,
                                                countIndex + ki * 2 + 1);
                }
            }
            // Welding at any angle merges the separately added edge points shared by neighbouring
            // faces.
            meshOut.Weld(Math.PI);
            meshOut.RebuildNormals();
            return meshOut;
        }

        /// <summary>
        /// Same construction as the list overload with one displacement for every vertex, so groove
        /// depth is uniform over the mesh.
        /// </summary>
        public static Rhino.Geometry.Mesh SimpleGroovesOnQuadMesh(Rhino.Geometry.Mesh meshIN,
            bool isOnStrip,
            int n,
            double factor,
            double displacement) {
            // Only lower bounds again, with no upper limit on n or factor.
            if (n < 3) { n = 3; }
            if (factor < 0.1) { factor = 0.1; }

            Rhino.Geometry.Mesh meshOut = new Rhino.Geometry.Mesh();
            int countIndex;

            for (int k = 0; k < meshIN.Faces.Count; k++) {
                Rhino.Geometry.Point3d p0 = meshIN.Vertices[meshIN.Faces[k].A];
                Rhino.Geometry.Point3d p1 = meshIN.Vertices[meshIN.Faces[k].B];
                Rhino.Geometry.Point3d p2 = meshIN.Vertices[meshIN.Faces[k].C];
                Rhino.Geometry.Point3d p3 = meshIN.Vertices[meshIN.Faces[k].D];

                Rhino.Geometry.Vector3d n0 = meshIN.Normals[meshIN.Faces[k].A];
                Rhino.Geometry.Vector3d n1 = meshIN.Normals[meshIN.Faces[k].B];
                Rhino.Geometry.Vector3d n2 = meshIN.Normals[meshIN.Faces[k].C];
                Rhino.Geometry.Vector3d n3 = meshIN.Normals[meshIN.Faces[k].D];

                if (!isOnStrip) {
                    p0 = meshIN.Vertices[meshIN.Faces[k].B];
                    p1 = meshIN.Vertices[meshIN.Faces[k].C];
                    p2 = meshIN.Vertices[meshIN.Faces[k].D];
                    p3 = meshIN.Vertices[meshIN.Faces[k].A];

                    n0 = meshIN.Normals[meshIN.Faces[k].B];
                    n1 = meshIN.Normals[meshIN.Faces[k].C];
                    n2 = meshIN.Normals[meshIN.Faces[k].D];
                    n3 = meshIN.Normals[meshIN.Faces[k].A];
                }

                for (int ki = 0; ki < n; ki++) {
                    double u = ki / (n - 1.0);

                    double calcFactor = Math.Pow(Math.Abs(u - 0.5) * 2, factor);

                    Rhino.Geometry.Point3d p01 = p0 + (p1 - p0) * u;
                    Rhino.Geometry.Vector3d dir01 = n0 + (n1 - n0) * u;
                    p01 += dir01 * displacement * calcFactor;
                    meshOut.Vertices.Add(p01);

                    Rhino.Geometry.Point3d p32 = p3 + (p2 - p3) * u;
                    Rhino.Geometry.Vector3d dir32 = n3 + (n2 - n3) * u;
                    p32 += dir32 * displacement * calcFactor;
                    meshOut.Vertices.Add(p32);
                }
            }

            countIndex = 0;

            for (int k = 0; k < meshIN.Faces.Count; k++) {
                // Face k owns the 2n vertices from k*2n, laid out in lower and upper pairs as in
                // the list overload.
                countIndex = k * n * 2;
                for (int ki = 0; ki < n - 1; ki++) {
                    meshOut.Faces.AddFace(countIndex + ki * 2,
                                    countIndex + ki * 2 + 2,
                                     countIndex + ki * 2 + 3,
                                                countIndex + ki * 2 + 1);
                }
            }
            meshOut.Weld(Math.PI);
            meshOut.RebuildNormals();
            return meshOut;
        }
    }
}
