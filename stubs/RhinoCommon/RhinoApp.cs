// Stand-in for the host application (Rhino.RhinoApp): writes to the console, runs UI calls at once.
using System;

namespace Rhino
{
    public static class RhinoApp
    {
        public static void WriteLine(string message) { Console.WriteLine(message); }
        public static void InvokeOnUiThread(Delegate method, params object[] args) { method.DynamicInvoke(args); }
    }
}
