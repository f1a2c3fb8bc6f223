using System;
using System.Collections.Generic;
using Grasshopper.Kernel.Data;
using Rhino.Geometry;

namespace ELDEREX
{
    /// <summary>
    /// Linear Direction panel: the strip on one side of a line of the network, between the LDSide
    /// at one node and the LDSide at the other. Each side gives the node point, the offset to the
    /// strip border (direction), the normal and the width there.
    /// </summary>
    public class LDPanel
    {
        public LDSide side1;
        public LDSide side2;
        public int lineNumber;

        public LDPanel(LDSide arg_side1, LDSide arg_side2, int arg_lineNumber)
        {
            side1 = arg_side1;
            side2 = arg_side2;
            lineNumber = arg_lineNumber;
        }

        /// <summary>
        /// Two panels touch when they share a node with the same border offset there, i.e. they
        /// continue each other around that node.
        /// </summary>
        public bool Touch(LDPanel other)
        {
            foreach (LDSide a in new[] { side1, side2 })
            {
                foreach (LDSide b in new[] { other.side1, other.side2 })
                {
                    if (a.nodeNumber == b.nodeNumber && (a.direction - b.direction).Length <= 1e-6 * Math.Max(1, a.direction.Length))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Sweeps the section along the panel: lateral coordinate along the border offset, height
        /// along the normal times the width (zero when heights is false), both divided by the section
        /// height, so the default half circle gives a round tube. numberOfSections rows run from side1 to side2; the striction factor
        /// scales the middle of the strip (1 = none). A side at a free end is closed by fans
        /// turning the section by up to half of angleThreshold (at most 90°) around the normal,
        /// so the two panels of a line meet there. Widths below widthThreshold are raised to it.
        /// </summary>
        public Mesh ToMesh(int numberOfSections, int minNumFans, double striction, double angleThreshold, ref List<Point3d> points,
            ref DataTree<LineCurve> boundaries, ref DataTree<LineCurve> centerLines, double widthThreshold, bool heights, Section section, int numberOfFans)
        {
            int fans = Math.Max(minNumFans, numberOfFans);
            double sweep = Math.Min(Math.PI, angleThreshold) / 2;
            List<Point3d[]> rows = new List<Point3d[]>();
            Vector3d axis = side2.point - side1.point;
            axis.Unitize();
            for (int i = 0; i < numberOfSections; i++)
            {
                double s = i / (numberOfSections - 1.0);
                double g = 1 + (striction - 1) * Math.Sin(Math.PI * s);
                Vector3d normal = side1.normal * (1 - s) + side2.normal * s;
                rows.Add(Row(section, side1.point + (side2.point - side1.point) * s, (side1.direction * (1 - s) + side2.direction * s) * g,
                    normal, Math.Max(widthThreshold, side1.width * (1 - s) + side2.width * s) * g, heights));
            }
            for (int f = 1; f <= fans && sweep > 0; f++)
            {
                double phi = sweep * f / fans;
                // Rounded so that the last fans of the two panels of a line weld exactly.
                double cos = Math.Round(Math.Cos(phi), 12), sin = Math.Round(Math.Sin(phi), 12);
                if (side1.isEnd)
                {
                    rows.Insert(0, Row(section, side1.point, side1.direction * cos - axis * side1.direction.Length * sin, side1.normal, Math.Max(widthThreshold, side1.width), heights));
                }
                if (side2.isEnd)
                {
                    rows.Add(Row(section, side2.point, side2.direction * cos + axis * side2.direction.Length * sin, side2.normal, Math.Max(widthThreshold, side2.width), heights));
                }
            }

            Mesh mesh = new Mesh();
            int count = rows[0].Length;
            foreach (Point3d[] row in rows)
            {
                mesh.Vertices.AddVertices(row);
            }
            for (int r = 0; r < rows.Count - 1; r++)
            {
                for (int k = 0; k < count - 1; k++)
                {
                    mesh.Faces.AddFace(r * count + k, (r + 1) * count + k, (r + 1) * count + k + 1, r * count + k + 1);
                }
            }
            // Faces must look away from the line: checked on the widest point of the middle row.
            int middle = rows.Count / 2, widest = 0;
            Point3d center = side1.point + (side2.point - side1.point) * 0.5;
            for (int k = 0; k < count; k++)
            {
                if (rows[middle][k].DistanceTo(center) > rows[middle][widest].DistanceTo(center)) widest = k;
            }
            mesh.Normals.ComputeNormals();
            if (mesh.Normals.Count > 0 && (Vector3d)mesh.Normals[middle * count + widest] * (rows[middle][widest] - center) < 0)
            {
                mesh.Flip(true, true, true);
            }
            mesh.Vertices.CombineIdentical(true, true);
            mesh.Faces.CullDegenerateFaces();
            mesh.Normals.ComputeNormals();

            points.Add(side1.point);
            points.Add(side2.point);
            centerLines.Add(new LineCurve(side1.point, side2.point), new GH_Path(lineNumber));
            boundaries.Add(new LineCurve(side1.point + side1.direction, side2.point + side2.direction), new GH_Path(lineNumber));
            return mesh;
        }

        private static Point3d[] Row(Section section, Point3d center, Vector3d offset, Vector3d normal, double width, bool heights)
        {
            normal.Unitize();
            double h = section.heigth_section;
            Point3d[] row = new Point3d[section.x_section.Count];
            for (int k = 0; k < row.Length; k++)
            {
                row[k] = center + offset * Math.Round(section.x_section[k] / h, 12) + normal * (heights ? section.z_section[k] / h * width : 0);
            }
            return row;
        }
    }
}
