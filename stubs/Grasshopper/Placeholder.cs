// Stand-in for the host's visual-programming SDK (Grasshopper, GH_IO).
namespace Grasshopper { internal static class StandIn { } }
