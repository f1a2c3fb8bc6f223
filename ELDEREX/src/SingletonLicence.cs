/*
 * Holds one process-wide licence state and uses it to reduce geometry and data outputs when the
 * licence level is below a required limit. On first access, the constructor reads key files from
 * folders around the assembly, checks each key against a public key file, and keeps the highest
 * level found and that key's expiration date. Each ApplyLicence method returns its input unchanged
 * when the level is high enough; otherwise it drops or blanks part of the data in a fixed pattern.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Grasshopper;
using Rhino.Geometry;

namespace ELDEREX
{
    public sealed class SingletonLicence
    {
        private static SingletonLicence instance = null;
        private List<LicenceKey> lst_keys;
        private int LicenceLevel;
        private DateTime ExpirationDate;

        /// <summary>
        /// Key files are read only here, so files added after the first access to Instance are not
        /// seen.
        /// </summary>
        private SingletonLicence()
        {
            // The minimum date and level 0 remain when no key file, public key file or valid key
            // is found.
            ExpirationDate = DateTime.MinValue;

            string[] files = GetKeyFiles();

            this.LicenceLevel = 0;
            lst_keys = new List<LicenceKey>();
            foreach (string filename in files)
            {
                if (System.IO.File.Exists(filename))
                {
                    lst_keys.AddRange(ReadKeyFromXmlFile(filename));
                    var file = GetPublicKeyFile();

                    if (System.IO.File.Exists(file))
                    {
                        string key_public = System.IO.File.ReadAllText(file);

                        // All keys collected so far are checked again after each file is read; the
                        // strict comparison keeps the first key that reaches the highest level,
                        // and that key supplies the expiration date.
                        foreach (LicenceKey k in lst_keys)
                        {
                            var l = k.LevelOfLicence(key_public);
                            if (l > this.LicenceLevel)
                            {
                                this.LicenceLevel = Math.Max(l, this.LicenceLevel);
                                this.ExpirationDate = k.ExpirationDateOfLicence();
                            }
                        }
                    }
                }
            }
        }

        public int GetLicenceLevel()
        {
            return this.LicenceLevel;
        }

        public string GetUserName()
        {
            return Environment.UserName;
        }

        public string GetPublicKeyFile()
        {
            return System.IO.Path.Combine(System.IO.Path.GetDirectoryName(typeof(LicenceKey).Assembly.Location), "NautilusPublicKey.xml");
        }

        public string[] GetKeyFiles()
        {
            // Searches the parent of the assembly's folder and all its subfolders, so key files in
            // sibling folders are also found.
            return System.IO.Directory.GetFiles(System.IO.Path.GetFullPath(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(typeof(LicenceKey).Assembly.Location), "..")), "NautilusLic*.xml", System.IO.SearchOption.AllDirectories);
        }

        public DateTime GetExpirationDate()
        {
            return ExpirationDate;
        }


        public List<LicenceKey> GetKeys()
        {
            return lst_keys;
        }

        public List<string> GetKeysAsString()
        {
            List<string> l = new List<string>();
            foreach (LicenceKey k in lst_keys)
            {
                l.Add(k.ToString());
            }
            return l;
        }

        /// <summary>
        /// Created on the first read and reused afterwards; any exception from reading the key
        /// files is thrown from this getter.
        /// </summary>
        public static SingletonLicence Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new SingletonLicence();
                }

                return instance;
            }
        }

        public static List<LicenceKey> ReadKeyFromXmlFile(string arg_filename)
        {
            XmlDocument xdoc = new XmlDocument();
            xdoc.Load(arg_filename);
            // Only direct children of the root element are examined, and only those named "Key",
            // ignoring case, become keys; XmlDocument.Load throws on malformed XML.
            XmlNodeList nodes = xdoc.SelectNodes("/NautilusKeys/*");
            List<LicenceKey> t = new List<LicenceKey>();
            foreach (XmlNode node in nodes)
            {
                if (node.Name.Equals("Key", StringComparison.InvariantCultureIgnoreCase))
                {
                    t.Add(new LicenceKey(node));
                }
            }

            return t;
        }

        public Mesh ApplyLicenceToMesh(Mesh mesh_in, int limit)
        {
            if (this.LicenceLevel >= limit)
            {
                return mesh_in;
            }
            // Works on a duplicate so the caller's mesh is not changed, and removes every face
            // whose index is a multiple of 11; for example, 23 faces lose faces 0, 11 and 22.
            Mesh m = mesh_in.DuplicateMesh();
            var fi_remove = new List<int>();
            for (int i = 0; i < mesh_in.Faces.Count; i++)
            {
                if (i % 11 == 0)
                {
                    fi_remove.Add(i);
                }
            }
            m.Faces.DeleteFaces(fi_remove);
            return m;
        }

        public List<Mesh> ApplyLicenceToListOfMeshes(List<Mesh> list_meshes, int limit)
        {
            if (this.LicenceLevel >= limit)
            {
                return list_meshes;
            }
            var out_list = new List<Mesh>();

            int count = 0;
            foreach (var pl in list_meshes)
            {
                // Drops the items at indices 0, 3, 6 and so on; for example, five meshes keep only
                // those at indices 1, 2 and 4.
                if (count % 3 != 0)
                {
                    out_list.Add(pl);
                }
                count++;
            }
            return out_list;
        }

        /// <summary>
        /// Has no level check of its own; each branch goes through the list method, which does the
        /// check and keeps the branch path.
        /// </summary>
        public Grasshopper.DataTree<Mesh> ApplyLicenceToDataTreeOfMeshes(Grasshopper.DataTree<Mesh> dt_meshes, int limit)
        {
            Grasshopper.DataTree<Mesh> dt_meshes_out = new Grasshopper.DataTree<Mesh>();
            for (int b = 0; b < dt_meshes.BranchCount; b++)
            {
                dt_meshes_out.AddRange(ApplyLicenceToListOfMeshes(dt_meshes.Branch(b), limit), dt_meshes.Path(b));
            }
            return dt_meshes_out;
        }

        public Polyline ApplyLicenceToPolyline(Polyline polyline, int limit)
        {
            if (this.LicenceLevel >= limit)
            {
                return polyline;
            }
            var out_pts = new List<Point3d>();
            // Keeps the first 90% of points, rounded down, plus the last point; for example, 25
            // points keep indices 0 to 21 and 24, while 10 points keep all points.
            int process_count = (int)(polyline.Count * 0.9);
            for (int i = 0; i < process_count; i++)
            {
                out_pts.Add(polyline[i]);
            }
            out_pts.Add(polyline.Last);
            return new Polyline(out_pts);
        }

        public List<Polyline> ApplyLicenceToListOfPolylines(List<Polyline> list_polylines, int limit)
        {
            var out_list = new List<Polyline>();

            foreach (var pl in list_polylines)
            {
                out_list.Add(ApplyLicenceToPolyline(pl, limit));
            }
            return out_list;
        }

        public List<Curve> ApplyLicenceToListOfCurves(List<Curve> list_polylines, int limit)
        {
            if (this.LicenceLevel >= limit)
            {
                return list_polylines;
            }
            var out_list = new List<Curve>();

            int count = 0;
            foreach (var pl in list_polylines)
            {
                // Curve lists drop the item at index 1 of each group of three instead of index 0.
                if (count % 3 != 1)
                {
                    out_list.Add(pl);
                }
                count++;
            }
            return out_list;
        }

        public DataTree<Polyline> ApplyLicenceToDataTreeOfPolylines(Grasshopper.DataTree<Polyline> dt_polylines, int limit)
        {
            Grasshopper.DataTree<Polyline> dt_pol_out = new DataTree<Polyline>();
            for (int b = 0; b < dt_polylines.BranchCount; b++)
            {
                dt_pol_out.AddRange(ApplyLicenceToListOfPolylines(dt_polylines.Branch(b), limit), dt_polylines.Path(b));
            }
            return dt_pol_out;
        }

        public DataTree<Curve> ApplyLicenceToDataTreeOfCurves(Grasshopper.DataTree<Curve> dt_polylines, int limit)
        {
            if (this.LicenceLevel >= limit)
            {
                return dt_polylines;
            }

            Grasshopper.DataTree<Curve> dt_pol_out = new DataTree<Curve>();
            for (int b = 0; b < dt_polylines.BranchCount; b++)
            {
                // Drops whole branches at indices 1, 4, 7 and so on, then filters the curves
                // inside each kept branch in the same pattern.
                if (b % 3 != 1)
                {
                    dt_pol_out.AddRange(ApplyLicenceToListOfCurves(dt_polylines.Branch(b), limit), dt_polylines.Path(b));
                }
            }
            return dt_pol_out;
        }


        public List<Point3d> ApplyLicenceToListPoints(List<Point3d> lst_objects, int limit)
        {
            if (this.LicenceLevel >= limit)
            {
                return lst_objects;
            }

            var out_list = new List<Point3d>();

            for (int i = 0; i < lst_objects.Count; i++)
            {
                if (i % 3 != 0)
                {
                    out_list.Add(lst_objects[i]);
                }
            }
            return out_list;
        }

        public List<Line> ApplyLicenceToListLines(List<Line> lst_objects, int limit)
        {
            if (this.LicenceLevel >= limit)
            {
                return lst_objects;
            }

            var out_list = new List<Line>();

            for (int i = 0; i < lst_objects.Count; i++)
            {
                if (i % 3 != 0)
                {
                    out_list.Add(lst_objects[i]);
                }
            }
            return out_list;
        }

        public List<Circle> ApplyLicenceToListCircles(List<Circle> lst_objects, int limit)
        {
            if (this.LicenceLevel >= limit)
            {
                return lst_objects;
            }

            var out_list = new List<Circle>();

            for (int i = 0; i < lst_objects.Count; i++)
            {
                if (i % 3 != 0)
                {
                    out_list.Add(lst_objects[i]);
                }
            }
            return out_list;
        }

        public List<Curve> ApplyLicenceToListCurves(List<Curve> lst_objects, int limit)
        {
            if (this.LicenceLevel >= limit)
            {
                return lst_objects;
            }

            // A new time-seeded Random on each call keeps each curve with probability 0.666, so
            // the curves kept can differ between calls.
            Random rnd = new Random();
            var out_list = new List<Curve>();
            for (int i = 0; i < lst_objects.Count; i++)
            {
                if (rnd.NextDouble() < 0.666)
                {
                    out_list.Add(lst_objects[i]);
                }
            }
            return out_list;
        }

        public List<object> ApplyLicenceToList(List<object> lst_objects, int limit)
        {
            if (this.LicenceLevel >= limit)
            {
                return lst_objects;
            }
            var out_list = new List<object>();

            for (int i = 0; i < lst_objects.Count; i++)
            {
                if (i % 3 != 0)
                {
                    out_list.Add(lst_objects[i]);
                }
            }
            return out_list;
        }

        public List<Curve> ApplyLicenceToList(List<Curve> lst_objects, int limit)
        {
            if (this.LicenceLevel >= limit)
            {
                return lst_objects;
            }
            var out_list = new List<Curve>();

            for (int i = 0; i < lst_objects.Count; i++)
            {
                if (i % 3 != 0)
                {
                    out_list.Add(lst_objects[i]);
                }
            }
            return out_list;
        }

        public List<double> ApplyLicenceToListDouble(List<double> lst_objects, int limit)
        {
            if (this.LicenceLevel >= limit)
            {
                return lst_objects;
            }

            var out_list = new List<double>();

            for (int i = 0; i < lst_objects.Count; i++)
            {
                if (i % 3 != 0)
                {
                    out_list.Add(lst_objects[i]);
                }
                else
                {
                    // Replaces the items instead of dropping them, so the output keeps the same
                    // length and index order as the input.
                    out_list.Add(0.0);
                }
            }
            return out_list;
        }

        public List<bool> ApplyLicenceToListBool(List<bool> lst_objects, int limit)
        {
            if (this.LicenceLevel >= limit)
            {
                return lst_objects;
            }

            var out_list = new List<bool>();

            for (int i = 0; i < lst_objects.Count; i++)
            {
                if (i % 3 != 0)
                {
                    out_list.Add(lst_objects[i]);
                }
                else
                {
                    out_list.Add(false);
                }
            }
            return out_list;
        }

        public object[] ApplyLicenceToArray(object[] arrayOfObject, int limit)
        {
            // Uses a strict comparison; when the level equals the limit, the list method still
            // returns its input unchanged, and the result is a new array with the same elements.
            if (LicenceLevel > limit)
            {
                return arrayOfObject;
            }
            return ApplyLicenceToList(arrayOfObject.ToList(), limit).ToArray();
        }

        public double[] ApplyLicenceToArrayDouble(double[] tab_doubles, int limit)
        {
            if (LicenceLevel > limit)
            {
                return tab_doubles;
            }
            return ApplyLicenceToListDouble(tab_doubles.ToList(), limit).ToArray();
        }
    }
}
