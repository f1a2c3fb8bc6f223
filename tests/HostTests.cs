/*
 * Checks the example host end to end: listing must exit with 0, and components are made by name,
 * fed text inputs, solved and read back. Jobs.Run does all of this in one call, while the Host
 * calls spell out the order: Create, an optional Read of a chunk, SetInput, then Solve.
 */
using System.Linq;
using Example;
using GH_IO.Serialization;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Xunit;

namespace Tests
{
    /// <summary>The host's part as the example program does it: listing, trees, menu options read back, controls placed for unwired inputs.</summary>
    public class HostTests
    {
        [Fact]
        public void ListConstructsEveryComponentWithItsIconAndOneComponentPerId()
        {
            Assert.Equal(0, Program.Main(new[] { "--list" }));
        }

        [Fact]
        public void ItemInputsIterateOverTreeBranches()
        {
            // The three N values 1, 2 and 3 are spread over two branches and give one spiral each,
            // with 2, 3 and 4 points.
            var c = Jobs.Run("Polyline Spiral", "N", "1|2;3");
            var branches = c.Branches(0);
            Assert.Equal(2, branches.Count);
            Assert.Equal(new[] { 2, 3, 4 }, branches.SelectMany(b => b).Cast<Curve>().Select(s => { Polyline p; s.TryGetPolyline(out p); return p.Count; }));
        }

        [Fact]
        public void MenuOptionReadBackChangesTheSolve()
        {
            foreach (bool withUV in new[] { false, true })
            {
                GH_Component c = Host.Create("TwistedTorus");
                var chunk = new GH_Chunk();
                chunk.SetBoolean("Mesh with UV", withUV);
                // The option is read before solving, so the solve already sees it.
                c.Read(chunk);
                Host.SetInput(c, "N1", "8");
                Host.SetInput(c, "N2", "6");
                Host.Solve(c);
                Mesh torus = c.Out<Mesh>(0);
                Assert.Equal(withUV, torus.TextureCoordinates.Count > 0);
            }
        }

        [Fact]
        public void UnwiredInputsGetOneControlEachWiredWithTheirValue()
        {
            GH_Component c = Host.Create("CistercianComponent");
            Host.Solve(c);
            int placed = c.OnPingDocument().Objects.Count;
            // A second solve must reuse the controls placed by the first, not add more.
            Host.Solve(c);
            Assert.Equal(placed, c.OnPingDocument().Objects.Count);
            IGH_Param thickness = c.Params.Input[3];
            Assert.Equal(1, thickness.SourceCount);
            // The control placed for the unwired thickness input holds 0.
            Assert.Equal(0.0, (double)thickness.Sources[0].VolatileData.Branches[0][0].ScriptVariable());
            Assert.Empty(c.Errors());
        }
    }
}
