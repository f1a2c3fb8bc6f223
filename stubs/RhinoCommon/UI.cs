// Stand-in for the host's UI controls (Rhino.UI.Controls); the code only imports DropDownList statically.
namespace Rhino.UI.Controls
{
    public static class DropDownList { }
}
