// Stand-in for host namespaces that the code names only in `using` directives. A namespace of a referenced
// assembly exists only through a type in it, so each holds one internal marker and nothing public
// (RhinoCommon's ChangeQueue declares types such as Mesh and Light that would clash in those files).
namespace Rhino.Commands { internal static class NamespaceMarker { } }
namespace Rhino.NodeInCode { internal static class NamespaceMarker { } }
namespace Rhino.Input.Custom { internal static class NamespaceMarker { } }
namespace Rhino.PlugIns { internal static class NamespaceMarker { } }
namespace Rhino.Render.ChangeQueue { internal static class NamespaceMarker { } }
