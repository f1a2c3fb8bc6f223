/*
 * Declares delegate types for pairwise distances and one-variable functions.
 */
using Rhino.Geometry;

public delegate double CalculateDistance<T>(T item1, T item2);

namespace ELDEREX
{
    public delegate double DistanceFunction(Point3d p1, Point3d p2, double parameter = 0);

    public delegate double FunctionOfOneVariable(double x);
}
