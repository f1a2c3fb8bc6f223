using Rhino.Geometry;
using Xunit;

namespace Tests
{
    public class SpiralTests
    {
        [Fact]
        public void PolylineSpiralTurnsAndShrinksEachSegment()
        {
            var c = Jobs.Run("Polyline Spiral", "N", "2");
            Assert.Empty(c.Errors());
            Polyline spiral;
            Assert.True(c.Out<Curve>(0).TryGetPolyline(out spiral));
            // From (10,0,0): a first segment of 10 turned by 90° from Y, then one of 8 turned again.
            Assert.Equal(3, spiral.Count);
            Assert.True(spiral[1].DistanceTo(new Point3d(0, 0, 0)) < 1e-9);
            Assert.True(spiral[2].DistanceTo(new Point3d(0, -8, 0)) < 1e-9);
        }
    }
}
