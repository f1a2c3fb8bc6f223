// Stand-in for host namespaces that the code names only in `using` directives; kept empty on purpose
// (RhinoCommon's ChangeQueue declares types such as Mesh and Light that would clash in those files).
namespace Rhino.Commands { }
namespace Rhino.NodeInCode { }
namespace Rhino.Input.Custom { }
namespace Rhino.PlugIns { }
namespace Rhino.Render.ChangeQueue { }
