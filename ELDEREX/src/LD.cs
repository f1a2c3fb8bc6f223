/*
 * Plain containers for geometry passed between other parts of the program. LDSide is a node number
 * and point with a direction, a normal, widths and an end flag. NewEdgeSolution bundles candidate
 * edge indices with two cost values. LineOnCircle works its line out once, in its constructor,
 * from two circles and a type code, by calling CircleTools.
 */
using Rhino.Geometry;
using System.Collections.Generic;

namespace ELDEREX
{
    public class LDSide
    {
        public int nodeNumber;
        public Point3d point;
        public Vector3d direction;
        public Vector3d normal;
        public bool isEnd;
        public double width;
        public double width2;
        
        /// <summary>
        /// The Unset point and vectors and nodeNumber -1 mark a side that has not been filled in
        /// yet, and isEnd starts true.
        /// </summary>
        public LDSide()
        {
            nodeNumber = -1;
            point = new Point3d(Point3d.Unset);
            direction = new Vector3d(Vector3d.Unset);
            normal = new Vector3d(Vector3d.Unset);
            isEnd = true;
        }

        public LDSide(LDSide side)
        {
            // Copies through LDSideSet, so the constructor that takes arguments and this copy take
            // the same path.
            LDSideSet(side.nodeNumber, side.point, side.direction, side.isEnd, side.width, side.normal);
        }

        public LDSide(int n, Point3d pt, Vector3d dir, bool end, double width_calc, Vector3d norm)
        {
            nodeNumber = n;
            point = new Point3d(pt);
            direction = new Vector3d(dir);
            isEnd = end;
            width = width_calc;
            normal = norm;
        }

        public void LDSideSet(int n, Point3d pt, Vector3d dir, bool end, double width_calc, Vector3d norm)
        {
            nodeNumber = n;
            point = new Point3d(pt);
            direction = new Vector3d(dir);
            isEnd = end;
            width = width_calc;
            normal = norm;
        }

        /// <summary>
        /// Makes a segment from point to point + direction, so its length equals the length of
        /// direction and not a separate width.
        /// </summary>
        public Curve ToCurve()
        {
            return new LineCurve(point, point + direction);
        }
        
    }

    public struct NewEdgeSolution
    {
        public List<int> lst_new_possibleEdges;
        public int edgeThatCoulBeChanged;
        public double edgeCost;
        public double edgeCostZ;

        public NewEdgeSolution(List<int> arg_lst_new_possibleEdges, int arg_edge, double arg_cost, double arg_costZ)
        {
            // The list is stored by reference, so later changes to the caller's list also show
            // here.
            this.lst_new_possibleEdges = arg_lst_new_possibleEdges;
            this.edgeThatCoulBeChanged = arg_edge;
            this.edgeCost = arg_cost;
            this.edgeCostZ = arg_costZ;
        }
    }

    public class LineOnCircle
    {
        public int index0;
        public int index1;
        public Circle circle0;
        public Circle circle1;
        // 0:exterior first 1:interior first 2:interior second 3:exterior second
        public int typeOfLine;
        public Line line;

        public LineOnCircle(int arg_index0, Circle arg_circle0, int arg_index1, Circle arg_circle1, int arg_typeOfLine)
        {
            index0 = arg_index0;
            circle0 = arg_circle0;
            index1 = arg_index1;
            circle1 = arg_circle1;
            typeOfLine = arg_typeOfLine;

            // The code picks which of the two exterior or two interior lines joins the circles. A
            // code outside 0 to 3 matches no case and leaves line at its default value.
            switch (typeOfLine)
            {
                case 0:
                    {
                        line = CircleTools.GetExteriorFirstLine(circle0, circle1);
                        break;
                    }
                case 3:
                    {
                        line = CircleTools.GetExteriorSecondLine(circle0, circle1);
                        break;
                    }
                case 1:
                    {
                        line = CircleTools.GetInteriorFirstLine(circle0, circle1);
                        break;
                    }
                case 2:
                    {
                        line = CircleTools.GetInteriorSecondLine(circle0, circle1);
                        break;
                    }
            }
        }
    }
}
