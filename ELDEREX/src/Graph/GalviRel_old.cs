/*
 * Builds labelled trees from delimited text rows and lays each tree out in the plane with a
 * Reingold–Tilford layout. Rows are split into path parts. A dictionary keyed by the dotted path
 * merges shared prefixes into one node, which is linked to its parent through previous_GalviRel
 * and lst_next_GalviRel. LayoutReingoldTilford first runs FirstWalk bottom-up to fill Prelim and
 * Mod, using Apportion and ExecuteShifts on each set of children. SecondWalk then adds the Mods
 * top-down into Position, and NormalizeX moves the tree to X >= 0. LayoutForest repeats this for
 * each root and places the trees side by side.
 */
using Grasshopper.Kernel.Geometry;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ELDEREX.Graph
{
    public class GalviRel_old
    {
        /// <summary>
        /// Integer path of the node, such as [2,3,1] for the path 2.3.1. The first forest builder
        /// parses it from the path, and the second stores the depth sequence 1..n.
        /// </summary>
        public List<int> lst_integers;

        public string Text1;
        public string Text2 = "";

        /// <summary>
        /// Position is a field, not a property, so SecondWalk and ShiftAllX can assign its X in
        /// place. Through a property the Point3d struct would come back as a copy, and those
        /// assignments would not compile.
        /// </summary>
        public Point3d Position;
        /// <summary>
        /// Depth: 0 for a node built without a parent, otherwise the parent's Level plus one.
        /// SecondWalk turns it into Y.
        /// </summary>
        public int Level;

        /// <summary>
        /// Parent link, null for roots. LeftSibling and LeftmostSibling reach a node's siblings
        /// through it.
        /// </summary>
        private GalviRel_old previous_GalviRel;

        public List<GalviRel_old> lst_next_GalviRel;

        public bool IsCrossed;

        // Propriétés pour la disposition
        public double Prelim { get; set; }
        /// <summary>
        /// Prelim is the node's X before any ancestor's Mod is applied. SecondWalk adds Mod to the
        /// X of every descendant, so moving a whole subtree only takes changing its root's Prelim
        /// and Mod.
        /// </summary>
        public double Mod { get; set; }
        /// <summary>
        /// Shift and Change feed ExecuteShifts and are zero after ResetLayout.
        /// </summary>
        public double Shift { get; set; }
        public double Change { get; set; }
        public int Number { get; set; }
        public GalviRel_old Ancestor { get; set; }
        /// <summary>
        /// When a contour node has no children, Thread links it to the next node of a deeper
        /// contour. NextLeft and NextRight follow that link during Apportion.
        /// </summary>
        public GalviRel_old Thread { get; set; }

        // Constructeur
        public GalviRel_old(List<int> arg_levels, string arg_text_1, string arg_text_2, GalviRel_old arg_prec)
        {
            // The list is copied, so later changes to the caller's list do not reach the node.
            // Null texts become empty strings.
            this.lst_integers = new List<int>(arg_levels);
            this.Text1 = arg_text_1 ?? "";
            this.Text2 = arg_text_2 ?? "";
            this.Position = Point3d.Origin;
            this.previous_GalviRel = arg_prec;
            // Without a parent, Level keeps its default of 0.
            if (arg_prec != null)
            {
                this.Level = arg_prec.Level + 1;
            }
            this.lst_next_GalviRel = new List<GalviRel_old>();
            ResetLayout();
        }

        public void ResetLayout()
        {
            // Clears this node only. FirstWalk later resets Prelim, Mod, Thread and Ancestor on
            // every node it visits, but not Shift or Change.
            Shift = Change = Mod = Prelim = 0;
            Number = 0;
            Ancestor = null;
            Thread = null;
            IsCrossed = false;
        }

        public void ResetIsCrossed()
        {
            this.IsCrossed = false;
            foreach (var sub in lst_next_GalviRel)
            {
                sub.ResetIsCrossed();
            }
        }

        /// <summary>
        /// Each non-blank row is one root-to-leaf path. Parts are trimmed and empty parts dropped.
        /// The node for parts[0..i] is keyed by those parts joined with dots, so rows "2|3|1" and
        /// "2|3|4" share the nodes "2" and "2.3", and "2.3" gets two children. Levels come from
        /// GetLevels on the key, so a non-numeric part throws. Both texts of every new node take
        /// the defaults.
        /// </summary>
        public static List<GalviRel_old> BuildForestFromRightToLeft(List<string> dataRows, char separator = '|', string defaultText1 = "", string defaultText2 = "")
        {
            var map = new Dictionary<string, GalviRel_old>();
            var roots = new List<GalviRel_old>();

            foreach (var row in dataRows)
            {
                if (string.IsNullOrWhiteSpace(row))
                    continue;

                var parts = row.Split(separator).Select(p => p.Trim()).Where(p => !string.IsNullOrEmpty(p)).ToArray();
                if (parts.Length == 0)
                    continue;

                GalviRel_old parent = null;
                string pathKey = "";

                for (int i = 0; i < parts.Length; i++)
                {
                    string node = parts[i];
                    // The key grows by one part per step: "2", then "2.3", then "2.3.1".
                    pathKey = string.IsNullOrEmpty(pathKey) ? node : pathKey + "." + node;

                    var levels = GalviRel_old.GetLevels(pathKey); // e.g. "2.3.1" => [2,3,1]
                    GalviRel_old child;
                    // A key already in map reuses its node, so a repeated row adds nothing.
                    if (!map.TryGetValue(pathKey, out child))
                    {
                        // parent is null only on the first step of a row; after that the previous
                        // step has set it, so parentNode is non-null whenever i > 0.
                        var parentNode = (i == 0) ? null : parent;
                        child = new GalviRel_old(levels, defaultText1, defaultText2, parentNode);

                        // A new node is linked only if no root or sibling has equal levels. Parts
                        // "2" and "02" give different keys but both parse to [2], so the second
                        // node is cached in map and becomes the parent for the rest of its row
                        // without being linked.
                        if (i == 0)
                        {
                            // root
                            if (!roots.Any(r => r.lst_integers.SequenceEqual(levels)))
                                roots.Add(child);
                        }
                        else
                        {
                            if (parentNode != null)
                            {
                                if (!parentNode.lst_next_GalviRel.Any(c => c.lst_integers.SequenceEqual(levels)))
                                {
                                    parentNode.lst_next_GalviRel.Add(child);
                                }
                            }
                        }
                        map[pathKey] = child;
                    }
                    // Whether new or found, this node is the parent for the next part of the row.
                    parent = child;
                }
            }

            return roots;
        }

        /// <summary>
        /// Merges paths the same way, but each node's Text1 is its own part text and its levels are
        /// the depth sequence, so the third part of a row gets [1,2,3]. Parts need not be numeric.
        /// Duplicate roots and siblings are detected by Text1.
        /// </summary>
        public static List<GalviRel_old> BuildForestFromRightToLeft(List<string> dataRows, char separator = '|', string defaultText2 = "")
        {
            var map = new Dictionary<string, GalviRel_old>();
            var roots = new List<GalviRel_old>();

            foreach (var row in dataRows)
            {
                if (string.IsNullOrWhiteSpace(row))
                    continue;

                var parts = row.Split(separator).Select(p => p.Trim()).Where(p => !string.IsNullOrEmpty(p)).ToArray();
                if (parts.Length == 0)
                    continue;

                GalviRel_old parent = null;
                string pathKey = "";

                for (int i = 0; i < parts.Length; i++)
                {
                    // Keys join texts with dots, so a part containing a dot can produce the same
                    // key as a longer path. For example, "a.b" and "a|b" collide, and the later
                    // row reuses the node already stored under that key.
                    string nodeText = parts[i];
                    // Construire le chemin de clé
                    pathKey = string.IsNullOrEmpty(pathKey) ? nodeText : pathKey + "." + nodeText;

                    // Utiliser la profondeur du chemin comme "levels"
                    var pathDepth = Enumerable.Range(1, i + 1).ToList();

                    // Chercher si ce chemin existe déjà dans l'arbre
                    if (!map.TryGetValue(pathKey, out GalviRel_old child))
                    {
                        // Le nœud parent dépend de la profondeur
                        var parentNode = (i == 0) ? null : parent;

                        // Créer le nœud avec son texte
                        child = new GalviRel_old(pathDepth, nodeText, defaultText2, parentNode);

                        // Rows "A|B" and "A|C" give one root A (levels [1]) with children B and C
                        // (levels [1,2]).
                        if (i == 0)
                        {
                            // Nœud racine
                            if (!roots.Any(r => r.Text1 == nodeText))
                                roots.Add(child);
                        }
                        else if (parentNode != null)
                        {
                            // Nœud enfant
                            if (!parentNode.lst_next_GalviRel.Any(c => c.Text1 == nodeText))
                            {
                                parentNode.lst_next_GalviRel.Add(child);
                            }
                        }

                        map[pathKey] = child;
                    }
                    parent = child;
                }
            }

            return roots;
        }

        /// <summary>
        /// Lays out the subtree rooted here. siblingDistance is the minimum X gap between
        /// neighbours on one level, and levelDistance is the Y step per Level. Y uses the absolute
        /// Level, so a non-root keeps its depth from the whole tree.
        /// </summary>
        public void LayoutReingoldTilford(double siblingDistance = 2.0, double levelDistance = 3.0)
        {
            // Reset les positions avant de recalculer
            ResetLayout();

            // Première passe (détermine les décalages Prelim et Mod)
            FirstWalk(this, siblingDistance);
            // -Prelim is read after FirstWalk has set it, which puts this node at X = 0.
            // Descendants may land at negative X, and NormalizeX removes that.
            SecondWalk(this, -Prelim, levelDistance);

            // Normalisation : ramener tout à X >= 0
            NormalizeX();
        }

        /// <summary>
        /// Returns only the segments to direct children. To get every edge of a tree, call it on
        /// each node collected by GetAllGraphs.
        /// </summary>
        public List<Line> GetLines()
        {
            List<Line> list_lines = new List<Line>();
            foreach (var sub in this.lst_next_GalviRel)
            {
                list_lines.Add(new Line(this.Position, sub.Position));
            }

            return list_lines;
        }

        /// <summary>
        /// Walks in pre-order: this node, then each child's subtree in list order. Contains skips
        /// nodes already listed, so one list can gather several trees without repeats, at a linear
        /// cost per node.
        /// </summary>
        public void GetAllGraphs(ref List<GalviRel_old> list_graphs)
        {
            if (!list_graphs.Contains(this))
            {
                list_graphs.Add(this);
            }
            foreach (var sub in this.lst_next_GalviRel)
            {
                sub.GetAllGraphs(ref list_graphs);
            }
        }

        /// <summary>
        /// Deepest Level in the subtree. A tree built from three-part rows gives 2.
        /// </summary>
        public int MaxLevel()
        {
            int max_level = this.Level;
            foreach (var sub in this.lst_next_GalviRel)
            {
                max_level = Math.Max(max_level, sub.MaxLevel());
            }
            return max_level;
        }

        #region Reingold–Tilford

        // Première passe : calcule Prelim et Mod
        private void FirstWalk(GalviRel_old v, double siblingDistance)
        {
            // Prelim, Mod and Thread are cleared for each node here, so values from an earlier
            // layout do not leak into the contour walks.
            v.Prelim = 0;
            v.Mod = 0;
            v.Thread = null;
            v.Ancestor = v;

            // Leaves are packed from the left. Three leaf siblings with siblingDistance 2 get
            // Prelim 0, 2 and 4.
            if (v.lst_next_GalviRel.Count == 0)
            {
                // Trouve le frère de v (à gauche)
                GalviRel_old leftSibling = LeftSibling(v);
                v.Prelim = (leftSibling != null) ? (leftSibling.Prelim + siblingDistance) : 0;
                return;
            }

            // Sinon, on a des enfants
            for (int i = 0; i < v.lst_next_GalviRel.Count; i++)
            {
                var child = v.lst_next_GalviRel[i];
                // Number is the index among siblings. Children are laid out left to right, so each
                // child's left sibling already has its Prelim.
                child.Number = i;
                FirstWalk(child, siblingDistance);
            }

            // Each child from the second on is pushed right by Apportion until its left contour
            // clears its left sibling's subtree.
            var defaultAncestor = v.lst_next_GalviRel[0];
            for (int i = 1; i < v.lst_next_GalviRel.Count; i++)
            {
                var child = v.lst_next_GalviRel[i];
                Apportion(child, ref defaultAncestor, siblingDistance);
            }

            ExecuteShifts(v);

            // The parent is centred over its first and last children: children at 0 and 4 give a
            // midpoint of 2. A node with a left sibling is instead placed siblingDistance to its
            // right, and Mod = Prelim - midpoint moves its subtree under it. For example, a left
            // sibling at 6 with distance 2 gives Prelim 8 and Mod 6.
            var midpoint = (v.lst_next_GalviRel[0].Prelim + v.lst_next_GalviRel[v.lst_next_GalviRel.Count - 1].Prelim) / 2.0;
            var leftSiblingOfV = LeftSibling(v);
            if (leftSiblingOfV != null)
            {
                v.Prelim = leftSiblingOfV.Prelim + siblingDistance;
                v.Mod = v.Prelim - midpoint;
            }
            else
            {
                v.Prelim = midpoint;
            }
        }

        // Algorithme "Apportion" du Reingold–Tilford
        private void Apportion(GalviRel_old v, ref GalviRel_old defaultAncestor, double siblingDistance)
        {
            // Walks level by level down the right contour of the left sibling (vim, via NextRight)
            // and the left contour of v (vip, via NextLeft), comparing their X offsets. A first
            // child returns at once because LeftSibling gives null.
            var leftSibling = LeftSibling(v);
            if (leftSibling == null)
                return;

            GalviRel_old vip = v;   // noeud "l'extrême droite" de v
            GalviRel_old vip_ = v;  // même chose, c'est juste le convention
            GalviRel_old vim = leftSibling; // noeud "l'extrême droite" du sibling gauche
            GalviRel_old vim_ = LeftmostSibling(leftSibling); // noeud "l'extrême gauche"...

            double shift = 0;
            double sim = 0, sip = 0;
            // sim and sip hold the Mods summed along each contour so far, so Prelim plus that sum
            // is the contour node's X within the parent's frame. The loop stops as soon as either
            // contour runs out.
            while (vim != null && vip != null)
            {
                // The distance is measured against vim, the right contour of the left sibling,
                // each side offset by the Mods accumulated along its contour.
                double distance = vip.Prelim + sip + shift - (vim.Prelim + sim);
                // Any shortfall is added to shift, which then carries into every deeper
                // comparison. For example, distance 0.5 with siblingDistance 2 adds 1.5.
                if (distance < siblingDistance)
                {
                    shift += (siblingDistance - distance);
                }

                sim += vim.Mod;
                sip += vip.Mod;
                // vim_ and vip_ keep the first child of the current vim and the last child of the
                // current vip. After the loop they tell which contour ended first.
                vim_ = (vim.lst_next_GalviRel.Count > 0) ? vim.lst_next_GalviRel[0] : null;
                vip_ = (vip.lst_next_GalviRel.Count > 0) ? vip.lst_next_GalviRel[vip.lst_next_GalviRel.Count - 1] : null;

                vim = NextRight(vim);
                vip = NextLeft(vip);
            }

            // If v's contour ran out while the left one continues, v.Thread is set to the next
            // left-contour node.
            if (vim != null && vip_ == null)
            {
                v.Thread = vim;
            }
            else if (vip != null && vim_ == null)
            {
                defaultAncestor = v;
            }

            // Adding shift to both Prelim and Mod moves v and, through SecondWalk, its whole
            // subtree by the same amount.
            if (shift != 0)
            {
                v.Prelim += shift;
                v.Mod += shift;
            }
        }

        // Algorithme "ExecuteShifts"
        private void ExecuteShifts(GalviRel_old v)
        {
            // Walks the children right to left. Each child moves by the total collected from
            // children to its right, where each child adds its own Shift plus the running sum of
            // Change. With Shift 1 only on the last of three children, the first and middle
            // children each move by 1.
            double shift = 0;
            double change = 0;
            for (int i = v.lst_next_GalviRel.Count - 1; i >= 0; i--)
            {
                var child = v.lst_next_GalviRel[i];
                child.Prelim += shift;
                child.Mod += shift;

                shift += (child.Shift + change);
                change += child.Change;
            }
        }

        // Deuxième passe : calcule l'abscisse finale X
        private void SecondWalk(GalviRel_old v, double m, double levelDistance)
        {
            // m is the layout root's -Prelim plus the Mods of all ancestors, so X = Prelim + m. Y
            // comes only from Level, and Z is always 0.
            v.Position.X = v.Prelim + m;
            v.Position.Y = v.Level * levelDistance;
            v.Position.Z = 0;

            // A node's own Mod applies to its children, not to itself.
            double sumMod = m + v.Mod;
            foreach (var child in v.lst_next_GalviRel)
            {
                SecondWalk(child, sumMod, levelDistance);
            }
        }

        // Normalisation des X pour qu'ils soient >= 0
        private void NormalizeX()
        {
            // The layout root sits at X = 0, so minX is at most 0, and this shift moves the
            // leftmost node exactly to 0.
            double minX = GetMinX(this);
            if (minX < 0)
            {
                ShiftAllX(this, -minX);
            }
        }

        /// <summary>
        /// Lays out each root and packs the trees left to right in list order. Each tree starts
        /// treeHorizontalSpacing beyond the rightmost node of the one before. With spacing 8, a
        /// first tree spanning X 0..4 makes the next start at 12.
        /// </summary>
        public static void LayoutForest(List<GalviRel_old> roots, double treeHorizontalSpacing = 8.0, double siblingDistance = 2.0, double levelDistance = 3.0)
        {
            double currentXOffset = 0.0;

            foreach (var root in roots)
            {
                // Calcul d'abord la position relative des nœuds (depuis (0,0))
                root.LayoutReingoldTilford(siblingDistance, levelDistance);

                //  Récupérer le minX de ce sous-arbre (souvent 0, mais on peut le corriger)
                double subtreeMinX = GetMinX(root);

                // Décaler tout le sous-arbre pour qu'il commence à currentXOffset
                //    => on veut donc ajouter (currentXOffset - subtreeMinX)
                ShiftAllX(root, currentXOffset - subtreeMinX);

                //  Calculer la largeur de ce sous-arbre (maxX - minX) + un padding
                double subtreeWidth = (GetMaxX(root) - GetMinX(root)) + treeHorizontalSpacing;

                //  Avancer l'offset pour la racine suivante
                currentXOffset += subtreeWidth;
            }
        }

        /// <summary>
        /// Returns the previous entry in the parent's child list, found with IndexOf. Gives null
        /// for roots and first children.
        /// </summary>
        private static GalviRel_old LeftSibling(GalviRel_old node)
        {
            if (node.previous_GalviRel == null)
                return null; // Aucun parent => aucun frère

            var siblings = node.previous_GalviRel.lst_next_GalviRel;
            int index = siblings.IndexOf(node);
            if (index <= 0)
                return null;
            return siblings[index - 1];
        }


        /// <summary>
        /// Returns the first child of the parent, or the node itself when it is a root. The
        /// parent's list cannot be empty because it holds node.
        /// </summary>
        private static GalviRel_old LeftmostSibling(GalviRel_old node)
        {
            if (node.previous_GalviRel != null)
            {
                // Retourne le premier frère de la liste
                return node.previous_GalviRel.lst_next_GalviRel[0];
            }
            return node;
        }

        /// <summary>
        /// Next node down a left contour: the first child, or Thread when there are no children
        /// (possibly null).
        /// </summary>
        private static GalviRel_old NextLeft(GalviRel_old node)
        {
            if (node.lst_next_GalviRel.Count > 0)
                return node.lst_next_GalviRel[0];
            return node.Thread;
        }

        /// <summary>
        /// Next node down a right contour: the last child, or Thread when there are no children.
        /// </summary>
        private static GalviRel_old NextRight(GalviRel_old node)
        {
            if (node.lst_next_GalviRel.Count > 0)
                return node.lst_next_GalviRel[node.lst_next_GalviRel.Count - 1];
            return node.Thread;
        }

        // Retourne la plus petite valeur de X dans le sous-arbre
        private static double GetMinX(GalviRel_old node)
        {
            // Position.X est la référence
            double minX = node.Position.X;
            foreach (var child in node.lst_next_GalviRel)
            {
                double childMin = GetMinX(child);
                if (childMin < minX)
                    minX = childMin;
            }
            return minX;
        }

        // Retourne la plus grande valeur de X dans le sous-arbre
        private static double GetMaxX(GalviRel_old node)
        {
            double maxX = node.Position.X;
            foreach (var child in node.lst_next_GalviRel)
            {
                double childMax = GetMaxX(child);
                if (childMax > maxX)
                    maxX = childMax;
            }
            return maxX;
        }

        // Ajoute 'offset' à la position X de node et de tous ses descendants
        private static void ShiftAllX(GalviRel_old node, double offset)
        {
            node.Position.X += offset;
            foreach (var child in node.lst_next_GalviRel)
            {
                ShiftAllX(child, offset);
            }
        }
    #endregion


        // test if arg_level is fully inside this GalviRel_old
        // input : for example graph with levels 1.2.3 contains lst_levels 1.2.3.1
        // result ? true because lst_levels 1.2.3.1 is in children of level 1.2.3
        public static bool IsLevelInside(List<int> thisLevel, List<int> testLevel)
        {
            // we can't include bigger hierarchy
            if (testLevel.Count != thisLevel.Count + 1)
            {
                // testLevel must be exactly one entry longer, so equal paths and deeper
                // descendants give false.
                return false;
            }

            // The entries shared with thisLevel must match: [1,2,3] against [1,2,3,1] is true, and
            // against [1,2,4,1] is false.
            for (int i = 0; i < thisLevel.Count; i++)
            {
                if (thisLevel[i] != testLevel[i])
                {
                    return false;
                }
            }

            return true;
        }

        #region static helpers

        // Parses a string of numbers "2.1.3" => [2,1,3]
        public static List<int> GetLevels(string levels)
        {
            // Splits on spaces and dots and drops empty pieces, so "2. 1..3" gives [2,1,3] and an
            // empty string gives an empty list. A piece that int.TryParse rejects, such as "a" in
            // "2.a", throws.
            string[] v = levels.Split(new char[] { ' ', '.' }, StringSplitOptions.RemoveEmptyEntries);

            List<int> lst_integers = new List<int>();

            foreach (var l in v)
            {
                int value;
                if (int.TryParse(l, out value))
                {
                    lst_integers.Add(value);
                }
                else
                {
                    throw new Exception("Cannot parse level: " + l);
                }
            }

            return lst_integers;
        }
        #endregion
    }
 }
