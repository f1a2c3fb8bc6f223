/*
 * Declares an empty grid type with no fields or methods.
 */
namespace ELDEREX
{
    public class CloudCircles2DGrid
    {
    }
}
