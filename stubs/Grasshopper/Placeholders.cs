// Stand-in for host namespaces that the code names only in `using` directives: a namespace exists only if it holds a type.
namespace GH_IO.Types { internal static class StandIn { } }
namespace Grasshopper.Documentation { internal static class StandIn { } }
namespace Grasshopper.GUI { internal static class StandIn { } }
namespace Grasshopper.Kernel.Expressions { internal static class StandIn { } }
namespace Grasshopper.Kernel.Geometry.SpatialSearch { internal static class StandIn { } }
namespace Grasshopper.Kernel.Hints { internal static class StandIn { } }
namespace Grasshopper.Kernel.Parameters.Hints { internal static class StandIn { } }
namespace Grasshopper.Kernel.Structs { internal static class StandIn { } }
namespace Grasshopper.Kernel.Types.Transforms { internal static class StandIn { } }
namespace Grasshopper.Plugin { internal static class StandIn { } }
namespace Grasshopper.Rhinoceros { internal static class StandIn { } }
