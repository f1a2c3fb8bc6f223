/*
 * Declares a three-state triangle containment result and a horizontal or vertical direction.
 */
namespace Nautilus
{
    public enum TriangleContainment
    {
        Outside,
        Inside,
        Boundary
    }
}

namespace Nautilus.ScrabbleSim
{
    public enum Direction
    {
        Horizontal,
        Vertical
    }
}
