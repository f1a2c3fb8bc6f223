/*
 * Builds labeled trees from delimited path rows, gives their nodes plane positions with a
 * Reingold–Tilford style tidy-tree layout, and exports them as Graphviz DOT text, rendered bitmaps
 * or indented text. BuildForestFromRightToLeft turns each row into a chain of nodes keyed by their
 * dotted path, so rows that share a prefix share nodes. LayoutReingoldTilford runs FirstWalk
 * (post-order, setting Prelim and Mod through Apportion and ExecuteShifts), then SecondWalk
 * (pre-order, turning them into absolute X and using Level for Y), then shifts the tree so no X is
 * negative. LayoutForest places each laid-out tree to the right of the one before it. Prelim, Mod,
 * Shift, Change, Number, Ancestor and Thread are scratch state shared by these walks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.IO;
using System.Drawing;
using Rhino.Geometry;

namespace ELDEREX.Graph
{
    public class GalviRel
    {
        /// <summary>
        /// Copy of the levels list given to the constructor; BuildForestFromRightToLeft passes
        /// 1..i+1, e.g. [1,2,3] for the third segment of a row.
        /// </summary>
        public List<int> lst_integers;
        public Point3d Position; 
        /// <summary>
        /// Depth from the top: 0 for a node built without a parent, otherwise the parent's Level
        /// plus 1; SecondWalk multiplies it by levelDistance to get Y.
        /// </summary>
        public int Level;
        /// <summary>
        /// Parent link; LeftSibling and LeftmostSibling read the parent's child list through it, so
        /// a node with a null parent has no siblings.
        /// </summary>
        private GalviRel previous_GalviRel;
        /// <summary>
        /// Children in left-to-right order; this order decides sibling placement in the layout and
        /// the order of nodes in every export.
        /// </summary>
        public List<GalviRel> lst_next_GalviRel;
        public bool IsCrossed;

        public LDNodeContent Content { get; }
        /// <summary>
        /// Preliminary X relative to the parent's frame, set by FirstWalk and adjusted by Apportion
        /// and ExecuteShifts.
        /// </summary>
        public double Prelim { get; set; }
        /// <summary>
        /// Offset that SecondWalk adds to the X of every descendant of this node.
        /// </summary>
        public double Mod { get; set; }
        public double Shift { get; set; }
        public double Change { get; set; }
        public int Number { get; set; }
        public GalviRel Ancestor { get; set; }
        /// <summary>
        /// Contour link that Apportion sets on a node, so NextLeft and NextRight continue from it
        /// into a deeper neighboring subtree.
        /// </summary>
        public GalviRel Thread { get; set; }

        /// <summary>
        /// Copies arg_levels so later edits to the caller's list don't reach the node; a null
        /// content throws. The node is not added to arg_prec's child list here, so callers must do
        /// that themselves.
        /// </summary>
        public GalviRel(List<int> arg_levels, LDNodeContent content, GalviRel arg_prec)
        {
            lst_integers = new List<int>(arg_levels);
            Content = content ?? throw new ArgumentNullException(nameof(content));
            Position = Point3d.Origin;
            previous_GalviRel = arg_prec;
            if (arg_prec != null) 
                Level = arg_prec.Level + 1;
            lst_next_GalviRel = new List<GalviRel>();
            ResetLayout();
        }

        public void ResetLayout()
        {
            Shift = Change = Mod = Prelim = 0;
            Number = 0;
            Ancestor = null;
            Thread = null;
            IsCrossed = false;
        }

        /// <summary>
        /// Clears IsCrossed on this node and, recursively, on every descendant.
        /// </summary>
        public void ResetIsCrossed()
        {
            IsCrossed = false;
            foreach (var child in lst_next_GalviRel)
                child.ResetIsCrossed();
        }

        /// <summary>
        /// Each row is split on the separator, trimmed and stripped of empty segments, then walked
        /// left to right; segment i gets the path of the segments before it joined with ".", e.g.
        /// "A|B|C" gives "A", "A.B", "A.B.C". A path seen before reuses its node, so rows "A|B" and
        /// "A|C" give one root A with children B and C. Roots come back in first-seen order.
        /// </summary>
        public static List<GalviRel> BuildForestFromRightToLeft(List<string> dataRows, char separator = '|')
        {
            var nodeLookup = new Dictionary<string, GalviRel>();
            var roots = new List<GalviRel>();

            foreach (string row in dataRows)
            {
                if (string.IsNullOrWhiteSpace(row)) continue;

                string[] rawSegments = row.Split(separator);
                string[] parts = rawSegments
                    .Select(p => p.Trim())
                    .Where(p => !string.IsNullOrEmpty(p))
                    .ToArray();

                // A row holding only separators and spaces yields no parts and adds nothing.
                if (parts.Length == 0) continue;

                GalviRel previousNode = null;
                string currentPath = "";

                for (int i = 0; i < parts.Length; i++)
                {
                    string fullPart = parts[i];
                    currentPath = string.IsNullOrEmpty(currentPath) ? fullPart : currentPath + "." + fullPart;
                    var levels = Enumerable.Range(1, i + 1).ToList();

                    if (!nodeLookup.TryGetValue(currentPath, out GalviRel node))
                    {
                        var content = new StringNodeContent(fullPart);
                        GalviRel prev = (i == 0) ? null : previousNode;

                        node = new GalviRel(levels, content, prev);

                        if (i == 0)
                        {
                            // Only newly created nodes reach here; the content-key check also
                            // keeps a root whose key matches an existing root out of the list.
                            if (!roots.Any(r => r.Content.GetUniqueKey() == node.Content.GetUniqueKey()))
                                roots.Add(node);
                        }
                        else if (prev != null)
                        {
                            if (!prev.lst_next_GalviRel.Any(c => c.Content.GetUniqueKey() == node.Content.GetUniqueKey()))
                                prev.lst_next_GalviRel.Add(node);
                        }

                        nodeLookup[currentPath] = node;
                    }

                    // Points at this segment's node, new or reused, so the next segment attaches
                    // under it.
                    previousNode = node;
                }
            }
            return roots;
        }

        /// <summary>
        /// Lays out this node's subtree: siblingDistance is the least horizontal gap between
        /// neighboring subtrees, and levelDistance is the vertical step per Level. Passing -Prelim
        /// to SecondWalk puts this node at X = 0 before NormalizeX runs. Y comes from Level, so a
        /// subtree laid out from a non-root node keeps its absolute depth.
        /// </summary>
        public void LayoutReingoldTilford(double siblingDistance = 2.5, double levelDistance = 4.0)
        {
            // ResetLayout clears only this node; FirstWalk resets Prelim, Mod, Thread and Ancestor
            // on each node it visits.
            ResetLayout();
            FirstWalk(this, siblingDistance);
            SecondWalk(this, -Prelim, levelDistance);
            NormalizeX();
        }

        /// <summary>
        /// Post-order: children are placed first, Apportion pushes each later child clear of the
        /// ones to its left, and the parent is then centered over its first and last child. A leaf
        /// sits siblingDistance right of its left sibling, or at 0 if it has none. An inner node
        /// with a left sibling is placed the same way, and Mod records how far its children must
        /// move to stay centered under it. Example: children at 0 and 2.5 give a midpoint of 1.25;
        /// with the left sibling at 5, Prelim = 7.5 and Mod = 6.25.
        /// </summary>
        private void FirstWalk(GalviRel v, double siblingDistance)
        {
            v.Prelim = 0.0;
            v.Mod = 0.0;
            v.Thread = null;
            v.Ancestor = v;

            if (v.lst_next_GalviRel.Count == 0)
            {
                var sibling = LeftSibling(v);
                v.Prelim = sibling != null ? sibling.Prelim + siblingDistance : 0.0;
            }
            else
            {
                for (int i = 0; i < v.lst_next_GalviRel.Count; i++)
                {
                    var w = v.lst_next_GalviRel[i];
                    // Index among siblings, assigned before recursing.
                    w.Number = i;
                    FirstWalk(w, siblingDistance);
                }

                var defaultAncestor = v.lst_next_GalviRel[0];
                // Runs Apportion on the children in order from the second one, so each child is
                // checked against the subtrees already placed to its left.
                for (int i = 1; i < v.lst_next_GalviRel.Count; i++)
                    Apportion(v.lst_next_GalviRel[i], ref defaultAncestor, siblingDistance);

                // Applies the accumulated Shift and Change values before the midpoint is read, so
                // the centering uses the final child positions.
                ExecuteShifts(v);

                double leftChildPrelim = v.lst_next_GalviRel[0].Prelim;
                double rightChildPrelim = v.lst_next_GalviRel.Last().Prelim;
                double midpoint = (leftChildPrelim + rightChildPrelim) / 2.0;

                var leftSibling = LeftSibling(v);
                if (leftSibling != null)
                {
                    v.Prelim = leftSibling.Prelim + siblingDistance;
                    v.Mod = v.Prelim - midpoint;
                }
                else
                {
                    v.Prelim = midpoint;
                }
            }
        }

        /// <summary>
        /// Walks the right contour of the left sibling's subtree (vil, through NextRight) and the
        /// left contour of v's subtree (vir, through NextLeft) one level at a time. sil and sir add
        /// up the Mod values above each level, so Prelim plus that sum is a position in the common
        /// parent frame. If a level's gap is below siblingDistance, shift grows by the shortfall:
        /// vil at 3 and vir at 4 with siblingDistance 2.5 give diff 1 and shift 1.5. The total
        /// shift is then added to v.Prelim and v.Mod, which moves v's whole subtree.
        /// </summary>
        private void Apportion(GalviRel v, ref GalviRel defaultAncestor, double siblingDistance)
        {
            var w = LeftSibling(v);
            if (w == null) return;

            GalviRel vir = v, vor = v;
            GalviRel vil = w;
            GalviRel vol = LeftmostSibling(w);

            double shift = 0;
            double sil = 0, sir = 0;

            // Stops when either contour runs out, that is, at the depth of the shallower subtree.
            while (vil != null && vir != null)
            {
                // The shift found so far counts on v's side, because it already applies to v's
                // whole subtree.
                double diff = (vir.Prelim + sir + shift) - (vil.Prelim + sil);
                if (diff < siblingDistance)
                    shift += (siblingDistance - diff);

                vol = vil.lst_next_GalviRel.Count > 0 ? vil.lst_next_GalviRel[0] : null;
                vor = vir.lst_next_GalviRel.Count > 0 ? vir.lst_next_GalviRel[vir.lst_next_GalviRel.Count - 1] : null;

                sil += vil.Mod;
                sir += vir.Mod;
                vil = NextRight(vil);
                vir = NextLeft(vir);
            }

            // When the left subtree is deeper and v's contour has ended, v gets a Thread to the
            // next left-side node, so later contour walks through v continue downward.
            if (vil != null && vor == null)
            {
                v.Thread = vil;
            }
            else if (vir != null && vol == null)
            {
                defaultAncestor = v;
            }

            if (shift != 0)
            {
                v.Prelim += shift;
                v.Mod += shift;
            }
        }

        /// <summary>
        /// Goes through the children from right to left: each child's Prelim and Mod gain the shift
        /// built up so far, and then shift grows by that child's Shift plus the running change.
        /// </summary>
        private void ExecuteShifts(GalviRel v)
        {
            double shift = 0.0;
            double change = 0.0;
            for (int i = v.lst_next_GalviRel.Count - 1; i >= 0; i--)
            {
                var child = v.lst_next_GalviRel[i];
                child.Prelim += shift;
                child.Mod += shift;
                shift += child.Shift + change;
                change += child.Change;
            }
        }

        /// <summary>
        /// Pre-order: X is Prelim plus m, the sum of the Mods of all ancestors; Y is Level times
        /// levelDistance; Z is 0. Example: a parent with Mod 6.25 reached with m = 0 passes 6.25
        /// down, so a child with Prelim 0 lands at X = 6.25.
        /// </summary>
        private void SecondWalk(GalviRel v, double m, double levelDistance)
        {
            v.Position.X = v.Prelim + m;
            v.Position.Y = v.Level * levelDistance;
            v.Position.Z = 0;

            double childMod = m + v.Mod;
            foreach (var child in v.lst_next_GalviRel)
                SecondWalk(child, childMod, levelDistance);
        }

        /// <summary>
        /// Moves the whole subtree right so its smallest X becomes 0; a tree with no negative X is
        /// left as it is.
        /// </summary>
        private void NormalizeX()
        {
            double min = GetMinX(this);
            if (min < 0) ShiftAllX(this, -min);
        }

        /// <summary>
        /// Lays out each root on its own, then moves it so its leftmost node sits at
        /// currentOffsetX; the offset then grows by that tree's width plus treeHorizontalSpacing.
        /// Example: a first tree 5 wide with spacing 10 puts the next tree's left edge at 15.
        /// </summary>
        public static void LayoutForest(List<GalviRel> roots, double treeHorizontalSpacing = 10.0, double siblingDistance = 2.5, double levelDistance = 4.0)
        {
            double currentOffsetX = 0.0;

            foreach (var root in roots)
            {
                root.LayoutReingoldTilford(siblingDistance, levelDistance);

                double currentMinX = GetMinX(root);
                ShiftAllX(root, currentOffsetX - currentMinX);

                double treeWidth = (GetMaxX(root) - GetMinX(root)) + treeHorizontalSpacing;
                currentOffsetX += treeWidth;
            }
        }

        /// <summary>
        /// Returns the child just before this node in its parent's list, or null for a first child
        /// or a node with no parent; IndexOf scans the list, so the cost is linear in the number of
        /// siblings.
        /// </summary>
        private static GalviRel LeftSibling(GalviRel node)
        {
            if (node.previous_GalviRel != null)
            {
                int myIndex = node.previous_GalviRel.lst_next_GalviRel.IndexOf(node);
                if (myIndex > 0) return node.previous_GalviRel.lst_next_GalviRel[myIndex - 1];
            }
            return null;
        }

        /// <summary>
        /// Returns the parent's first child, which may be the node itself; a node without a parent
        /// returns itself.
        /// </summary>
        private static GalviRel LeftmostSibling(GalviRel node)
        {
            var leftSibling = node.previous_GalviRel?.lst_next_GalviRel.FirstOrDefault();
            return leftSibling ?? node;
        }

        /// <summary>
        /// Leftmost child, or the Thread when there are no children; a null result ends the contour
        /// walk in Apportion.
        /// </summary>
        private static GalviRel NextLeft(GalviRel node) => (node.lst_next_GalviRel.Count > 0) ? node.lst_next_GalviRel[0] : node.Thread;
        private static GalviRel NextRight(GalviRel node) => (node.lst_next_GalviRel.Count > 0) ? node.lst_next_GalviRel[node.lst_next_GalviRel.Count - 1] : node.Thread;

        /// <summary>
        /// Smallest Position.X in the subtree, found recursively.
        /// </summary>
        private static double GetMinX(GalviRel node)
        {
            double min = node.Position.X;
            foreach (var child in node.lst_next_GalviRel) min = Math.Min(min, GetMinX(child));
            return min;
        }

        private static double GetMaxX(GalviRel node)
        {
            double max = node.Position.X;
            foreach (var child in node.lst_next_GalviRel) max = Math.Max(max, GetMaxX(child));
            return max;
        }

        private static void ShiftAllX(GalviRel node, double offset)
        {
            node.Position.X += offset;
            foreach (var child in node.lst_next_GalviRel) ShiftAllX(child, offset);
        }

        /// <summary>
        /// Makes one segment from this node to each direct child only; deeper edges come from
        /// calling it on each node, e.g. the ones collected by GetAllGraphs.
        /// </summary>
        public List<Line> GetLines()
        {
            var lines = new List<Line>();
            foreach (var child in lst_next_GalviRel) lines.Add(new Line(Position, child.Position));
            return lines;
        }

        /// <summary>
        /// Adds this node and its descendants in pre-order, skipping nodes already in the list;
        /// Contains scans the list, so the cost grows with the square of the list size.
        /// </summary>
        public void GetAllGraphs(ref List<GalviRel> list_graphs)
        {
            if (!list_graphs.Contains(this)) list_graphs.Add(this);
            foreach (var child in lst_next_GalviRel) child.GetAllGraphs(ref list_graphs);
        }

        public int MaxLevel()
        {
            int maxLevel = Level;
            foreach (var child in lst_next_GalviRel)
                maxLevel = Math.Max(maxLevel, child.MaxLevel());
            return maxLevel;
        }

        /// <summary>
        /// Writes only node and edge statements, without the enclosing digraph braces, which
        /// callers add. Ids are the prefix plus a pre-order counter (n0, n1, …), and distinct
        /// prefixes keep ids apart when several trees share one graph. The label goes through
        /// Regex.Escape and a null label becomes a space. Width and height are written with two
        /// decimals in the current culture.
        /// </summary>
        public void ExportToDot(TextWriter writer, string nodeIdPrefix = "n")
        {
            var nodeIds = new Dictionary<GalviRel, string>();
            int nodeCounter = 0;

            void WriteNode(GalviRel node)
            {
                if (nodeIds.ContainsKey(node)) return;
                string id = $"{nodeIdPrefix}{nodeCounter++}";
                nodeIds[node] = id;
                string label = System.Text.RegularExpressions.Regex.Escape(node.Content.GetDisplayLabel() ?? " ");
                double width = node.Content.GetRequiredWidth();
                double height = node.Content.GetRequiredHeight();
                writer.WriteLine($"    {id} [label=\"{label}\", shape=box, style=rounded, width={width:F2}, height={height:F2}, fontsize=10];");
                foreach (var child in node.lst_next_GalviRel)
                {
                    // The child is written first so that its id is in nodeIds when the edge line
                    // reads it.
                    WriteNode(child);
                    writer.WriteLine($"    {id} -> {nodeIds[child]};");
                }
            }
            WriteNode(this);
        }

        /// <summary>
        /// Writes a complete left-to-right digraph for this subtree; StreamWriter creates the file
        /// or overwrites an existing one.
        /// </summary>
        public void ExportTreeToDotFile(string filePath)
        {
            using (var sw = new StreamWriter(filePath))
            {
                sw.WriteLine("digraph Hierarchy {");
                sw.WriteLine("    rankdir=LR;");
                sw.WriteLine("    nodesep=0.3;");
                sw.WriteLine("    ranksep=0.6;");
                sw.WriteLine("    splines=ortho;");
                sw.WriteLine("    graph [fontname=\"Segoe UI\", nodesep=0.3, ranksep=0.6];");
                sw.WriteLine("    node [fontname=\"Segoe UI\", shape=box, style=rounded, fillcolor=\"#E6F0FA\"];");
                sw.WriteLine("    edge [arrowsize=0.6];");
                ExportToDot(sw, "n");
                sw.WriteLine("}");
            }
        }

        /// <summary>
        /// Puts all trees into one digraph, with id prefixes t0_, t1_, … so that nodes from
        /// different trees never share an id.
        /// </summary>
        public static void ExportForestToDotFile(List<GalviRel> roots, string filePath)
        {
            using (var sw = new StreamWriter(filePath))
            {
                sw.WriteLine("digraph Forest {");
                sw.WriteLine("    rankdir=LR;");
                sw.WriteLine("    node [fontname=\"Segoe UI\", shape=box, style=rounded];");
                sw.WriteLine("    edge [arrowsize=0.7];");
                sw.WriteLine("    graph [splines=true, nodesep=0.6, ranksep=1.0];");
                int tree = 0;
                foreach (var root in roots)
                {
                    sw.WriteLine($"    // Tree {tree}");
                    root.ExportToDot(sw, $"t{tree}_");
                    tree++;
                }
                sw.WriteLine("}");
            }
        }

        /// <summary>
        /// Keeps only letters, digits and ':', so the text after -T has no spaces or quotes; null
        /// gives an empty string, and "png x" gives "pngx".
        /// </summary>
        private static string SanitizeFormat(string format)
        {
            return new string((format ?? "").Where(ch => char.IsLetterOrDigit(ch) || ch == ':').ToArray());
        }

        /// <summary>
        /// Pipes the DOT source to a "dot" process found through PATH, reads the image bytes from
        /// its output, and waits for it to exit; a non-zero exit code throws with the error text.
        /// dpi goes into the arguments in the current culture's number format.
        /// </summary>
        public Bitmap RenderToBitmap(string format = "png", double dpi = 150)
        {
            string dot = GenerateDotSource();
            var psi = new ProcessStartInfo
            {
                FileName = "dot",
                Arguments = $"-T{SanitizeFormat(format)} -Gdpi={dpi}",
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true
            };
            var process = new Process { StartInfo = psi };
            process.Start();
            // Disposing stdin closes it, which marks the end of input so dot can finish and write
            // its output.
            using (var writer = process.StandardInput) writer?.Write(dot);
            // Output is read to the end before WaitForExit, so dot is not left blocked on a full
            // output pipe.
            byte[] output = ReadAllBytes(process.StandardOutput.BaseStream);
            process.WaitForExit();
            if (process.ExitCode != 0)
            {
                string err = process.StandardError.ReadToEnd();
                process.Dispose();
                throw new Exception($"Graphviz error:\n{err}");
            }
            process.Dispose();
            // GDI+ expects the stream behind a Bitmap to stay open for the image's lifetime, so
            // this stream is left open for the bitmap.
            return new Bitmap(new MemoryStream(output));
        }

        /// <summary>
        /// Builds in memory the same DOT text that ExportTreeToDotFile writes to a file.
        /// </summary>
        private string GenerateDotSource()
        {
            using (var sw = new StringWriter())
            {
                sw.WriteLine("digraph Hierarchy {");
                sw.WriteLine("    rankdir=LR;");
                sw.WriteLine("    nodesep=0.3;");
                sw.WriteLine("    ranksep=0.6;");
                sw.WriteLine("    splines=ortho;");
                sw.WriteLine("    graph [fontname=\"Segoe UI\", nodesep=0.3, ranksep=0.6];");
                sw.WriteLine("    node [fontname=\"Segoe UI\", shape=box, style=rounded, fillcolor=\"#E6F0FA\"];");
                sw.WriteLine("    edge [arrowsize=0.6];");
                ExportToDot(sw, "n");
                sw.WriteLine("}");
                return sw.ToString();
            }
        }

        /// <summary>
        /// Copies the stream in 8 KB chunks until Read returns 0 at the end of the stream.
        /// </summary>
        private static byte[] ReadAllBytes(Stream stream)
        {
            using (var ms = new MemoryStream())
            {
                byte[] buffer = new byte[8192];
                int bytesRead;
                while ((bytesRead = stream.Read(buffer, 0, buffer.Length)) > 0)
                    ms.Write(buffer, 0, bytesRead);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Follows the same flow as RenderToBitmap, but first builds one digraph holding every
        /// tree, each with its own t{n}_ id prefix.
        /// </summary>
        public static Bitmap RenderForestToBitmap(List<GalviRel> roots, string format = "png", double dpi = 150)
        {
            using (var sw = new StringWriter())
            {
                sw.WriteLine("digraph Forest {");
                sw.WriteLine("    rankdir=LR;");
                sw.WriteLine("    nodesep=0.25;");
                sw.WriteLine("    ranksep=0.6;");
                sw.WriteLine("    splines=ortho;");
                sw.WriteLine("    node [");
                sw.WriteLine("        shape=box,");
                sw.WriteLine("        style=rounded,");
                sw.WriteLine("        fixedsize=false,");
                sw.WriteLine("        margin=\"0.008,0.004\",");
                sw.WriteLine("        fontsize=9.5,");
                sw.WriteLine("        fontname=\"Segoe UI\"");
                sw.WriteLine("    ];");
                sw.WriteLine("    edge [arrowsize=0.7];");

                int tree = 0;
                foreach (var root in roots)
                {
                    sw.WriteLine($"    // Tree {tree}");
                    root.ExportToDot(sw, $"t{tree}_");
                    tree++;
                }

                sw.WriteLine("}");
                string dot = sw.ToString();

                var psi = new ProcessStartInfo
                {
                    FileName = "dot",
                    Arguments = $"-T{SanitizeFormat(format)} -Gdpi={dpi}",
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                };

                var process = new Process { StartInfo = psi };
                process.Start();

                using (var writer = process.StandardInput)
                    writer?.Write(dot);

                byte[] output = ReadAllBytes(process.StandardOutput.BaseStream);
                process.WaitForExit();

                if (process.ExitCode != 0)
                {
                    string err = process.StandardError.ReadToEnd();
                    process.Dispose();
                    throw new Exception($"Graphviz error:\n{err}");
                }

                process.Dispose();
                return new Bitmap(new MemoryStream(output));
            }
        }

        /// <summary>
        /// Returns one line per node in pre-order, indented by depth times indentSize spaces, with
        /// depth counted from this node rather than from Level.
        /// </summary>
        public List<string> GetTextTree(int indentSize = 4)
        {
            var lines = new List<string>();
            GetTextTreeRecursive(this, 0, indentSize, lines);
            return lines;
        }

        private void GetTextTreeRecursive(GalviRel node, int depth, int indentSize, List<string> lines)
        {
            string indent = new string(' ', depth * indentSize);
            string label = node.Content.GetDisplayLabel();
            if (string.IsNullOrEmpty(label))
                label = "(empty node)";
            lines.Add(indent + label);

            foreach (var child in node.lst_next_GalviRel)
                GetTextTreeRecursive(child, depth + 1, indentSize, lines);
        }

        /// <summary>
        /// Puts a 1-based "Tree n:" heading before each tree and a blank line plus a divider
        /// between trees; a null or empty list gives a single message line.
        /// </summary>
        public static List<string> GetForestTextTree(List<GalviRel> roots, int indentSize = 4)
        {
            var lines = new List<string>();
            if (roots == null || roots.Count == 0)
            {
                lines.Add("No roots found.");
                return lines;
            }

            for (int i = 0; i < roots.Count; i++)
            {
                if (i > 0)
                {
                    lines.Add("");
                    lines.Add("────────────────────────────────────────");
                }
                lines.Add("Tree " + (i + 1) + ":");
                var treeLines = roots[i].GetTextTree(indentSize);
                lines.AddRange(treeLines);
            }
            return lines;
        }

        /// <summary>
        /// Lists the trees without headings, with one blank line between them; an empty list gives
        /// no lines.
        /// </summary>
        public static List<string> GetForestTextTreeCompact(List<GalviRel> roots, int indentSize = 4)
        {
            var lines = new List<string>();
            foreach (var root in roots)
            {
                if (lines.Count > 0) lines.Add("");
                var treeLines = root.GetTextTree(indentSize);
                lines.AddRange(treeLines);
            }
            return lines;
        }
    }
}
