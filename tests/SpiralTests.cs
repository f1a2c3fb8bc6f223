using System.Linq;
using Example;
using Rhino.Geometry;
using Xunit;

namespace Tests
{
    public class SpiralTests
    {
        static Curve Solve(string component, params string[] inputs)
        {
            var c = Host.Create(component);
            foreach (string input in inputs) Host.SetInput(c, input.Split('=')[0], input.Split('=')[1]);
            Host.Solve(c);
            Assert.Empty(c.RuntimeMessages(Grasshopper.Kernel.GH_RuntimeMessageLevel.Error));
            return (Curve)c.Params.Output[0].VolatileData.Branches[0][0].ScriptVariable();
        }

        [Fact]
        public void PolylineSpiralTurnsAndShrinksEachSegment()
        {
            Polyline spiral;
            Assert.True(Solve("Polyline Spiral", "N=2").TryGetPolyline(out spiral));
            // From (10,0,0): a first segment of 10 turned by 90° from Y, then one of 8 turned again.
            Assert.Equal(3, spiral.Count);
            Assert.True(spiral[1].DistanceTo(new Point3d(0, 0, 0)) < 1e-9);
            Assert.True(spiral[2].DistanceTo(new Point3d(0, -8, 0)) < 1e-9);
        }

        [Fact]
        public void LoxodromeStaysOnItsSphere()
        {
            Curve loxodrome = Solve("Loxodrome", "R=5");
            foreach (double t in Enumerable.Range(0, 11).Select(i => loxodrome.Domain.ParameterAt(i / 10.0)))
                Assert.Equal(5.0, loxodrome.PointAt(t).DistanceTo(Point3d.Origin), 1);
        }
    }
}
