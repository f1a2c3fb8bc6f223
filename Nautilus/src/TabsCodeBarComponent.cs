/*
 * Builds a bit-coded finger joint setup. It clamps the ratio and bit count, asks BidirectionalCode
 * how many distinct tags that bit count allows, and generates that many codes from the symbols 0
 * and 1. It optionally shuffles the codes with a seeded Random, then outputs a TabsCodeBar built
 * from the same settings, together with the count and the code list. The TabsCodeBar receives the
 * shuffle flag and seed, not the list itself.
 */
using System;
using System.Collections.Generic;

using Grasshopper.Kernel;
using Rhino.Geometry;
using Nautilus.Properties;
using ELDEREX;
using System.Linq;

namespace Nautilus
{
    public class TabsCodeBarComponent : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the TabsCodeBarComponent class.
        /// </summary>
        public TabsCodeBarComponent()
            : base("Finger Joint Bits", "FJBits", "Make Finger Joint similar to code bars with sort of binary code per edge, unique if the number of bars is chosen big enough",
          "Nautilus", "Make")
        {
        }

        public override GH_Exposure Exposure { 
            get { 
                int level = SingletonLicence.Instance.GetLicenceLevel();
                // Uses the absolute licence level: 0 hides the component, while 1 or -1 places it
                // in the fourth toolbar group.
                if (Math.Abs(level) < 1) return GH_Exposure.hidden;
                return GH_Exposure.quarternary;   
            } 
        }



        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddNumberParameter("Thickness", "Th", "Sheet thickness", GH_ParamAccess.item, 1);
            pManager.AddNumberParameter("Length", "TL", "Fnger Joint length", GH_ParamAccess.item, 0.5);
            pManager.AddNumberParameter("Ratio", "R", "Ratio of length between tabs [0.1 10], if equal to 1, there is no code !", GH_ParamAccess.item, 2);

            pManager.AddIntegerParameter("nBits","nB", "Number of bits, (nB,Possibilities)=(2,3)(3, 6)(4, 10)(5, 20)(6, 36)(7, 72)(8, 136)(9, 272)...(30,268 451 840)", GH_ParamAccess.item, 8);
            pManager.AddBooleanParameter("Shuffle", "S", "If true, list bytes is shuffled, this could improve looking for high number of bits, so it doesn't end with 00000, 00001 ...", GH_ParamAccess.item, false);
            pManager.AddIntegerParameter("Seed", "s", "If shuffle is true, see for the random Shuffle", GH_ParamAccess.item, 1);

        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("FingerObject", "Finger", "Instance of bit coded Finger Joints", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Possibilities", "nP", "Number of possibilities", GH_ParamAccess.item);
            pManager.AddTextParameter("CodesText", "T", "List of text codes", GH_ParamAccess.list);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {

            double e = 1;
            DA.GetData(0, ref e);

            double l = 0.5;
            DA.GetData(1, ref l);

            double r = 2;
            DA.GetData(2, ref r);
            // Clamps to [0.1, 10]: 15 becomes 10, 0.05 becomes 0.1, and 2 stays 2.
            r = Math.Min(10, Math.Max(r, 0.1));

            int numberBits = 8;
            DA.GetData(3, ref numberBits);
            // Clamps to [2, 30]: 1 becomes 2, and 40 becomes 30.
            numberBits = Math.Min(30, Math.Max(numberBits, 2));

            // The parameter default is false, so codes are shuffled only when the input asks for
            // it; the local true matters only if the read fails.
            bool shuffle = true;
            DA.GetData(4, ref shuffle);

            int seed = 1;
            DA.GetData(5, ref seed);

            int numberPossilities = BidirectionalCode.GetMaxPossibleTags(numberBits);
            // Requests numberPossilities codes built from numberBits symbols each, using the
            // strings 0 and 1 as the two symbols.
            List<string> codesText = BidirectionalCode.GenerateFixedLengthUniqueBidirectionalTags(numberPossilities, numberBits, "0", "1");
            
            // A fresh Random is seeded on every solve rather than kept between solves.
            if (shuffle) codesText.Shuffle(new Random(seed));

            // The argument order is ratio, bit count, shuffle, seed, length, thickness, which
            // differs from the input order.
            DA.SetData(0, new TabsCodeBar(r, numberBits, shuffle, seed, l, e));
            DA.SetData(1, numberPossilities);
            DA.SetDataList(2, codesText);
        }

        protected override System.Drawing.Bitmap Icon => Resources.tabs_bits;
        public override Guid ComponentGuid => new Guid("2BA36829-8FE9-46F7-BAB1-A1CB1DA2F905");
    }
}
