using System;
using Grasshopper.Kernel;

namespace Nautilus
{
    /// <summary>
    /// The plug-in's start: the host finds this class by reflection in the built assembly and
    /// reads the plug-in's name, description, version and id from it.
    /// </summary>
    public class NautilusInfo : GH_AssemblyInfo
    {
        public override string Name => "Nautilus";

        public override string Description => "Geometry components: meshes, curves, fields, images, text, packing, making.";

        public override string Version => "1.0.0";

        public override Guid Id => new Guid("6A1C2E3F-3B5D-4E8A-9C71-2D4F6B8A0E15");
    }
}
