// Stand-in for the host's document (Rhino.RhinoDoc) and its object table: one document, no viewport.
using System;
using System.Collections.Generic;
using Rhino.DocObjects.Tables;
using Rhino.Geometry;

namespace Rhino
{
    public class RhinoDoc
    {
        public static RhinoDoc ActiveDoc { get; } = new RhinoDoc();
        public double ModelAbsoluteTolerance { get; set; } = 0.001;
        public ObjectTable Objects { get; } = new ObjectTable();
    }
}

namespace Rhino.DocObjects.Tables
{
    public class ObjectTable
    {
        public Dictionary<Guid, GeometryBase> Items { get; } = new Dictionary<Guid, GeometryBase>();
        public Guid AddMesh(Mesh mesh) { var id = Guid.NewGuid(); Items[id] = mesh.DuplicateMesh(); return id; }
    }
}
