/*
 * Builds a Grasshopper data tree from a list of objects and an equally long list of integers,
 * placing each object in the branch named by its paired integer. SolveInstance reads both lists,
 * reports an error and stops if their lengths differ, then fills the tree in input order and sends
 * it to the single tree output.
 */
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Nautilus.Various
{
    public class PatDataInNumberedBranchComponent : GH_Component
    {
        public PatDataInNumberedBranchComponent() : base("Data In Numbered Branch", "Nickname", "Put each object in a dedicated branch number", "Nautilus", "Various")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Objects", "O", "Objects in list", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Indexes", "I", "Indexes as list", GH_ParamAccess.list);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Objects", "Ob", "Objects set in branches", GH_ParamAccess.tree);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<GH_ObjectWrapper> objects = new List<GH_ObjectWrapper>();
            if (!DA.GetDataList(0, objects)) { return; }
            List<int> indexes = new List<int>();
            // If either input yields no data, the solution ends without setting any output.
            if(!DA.GetDataList(1, indexes)) { return; }

            // Objects and integers are paired by position, so the counts must match.
            if(indexes.Count != objects.Count)
            {
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Not the same number of element in objects list and indexes list, " 
                    + objects.Count + " objects and " + indexes.Count + " indexes");
                return; 
            }

            DataTree<object> objectsTree = new DataTree<object>();
            for (int i = 0; i < objects.Count; i++)
            {
                // For example, objects A, B, C with indexes 2, 0, 2 give branch {2} holding A then
                // C, and {0} holding B.
                objectsTree.Add(objects[i].Value, new GH_Path(indexes[i]));
            }

            DA.SetDataTree(0, objectsTree);
        }

        protected override System.Drawing.Bitmap Icon
        {
            get { return null; }
        }

        public override Guid ComponentGuid
        {
            // Grasshopper identifies this component in saved definitions by this fixed value, so
            // it must stay unchanged.
            get { return new Guid("06276DAF-4858-42D4-A525-DBFF12B9D739"); }
        }
    }
}
