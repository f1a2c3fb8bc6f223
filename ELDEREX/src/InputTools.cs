using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;

namespace ELDEREX
{
    /// <summary>
    /// Controls that components place for their unconnected inputs: each one goes on the document
    /// left of the component (CenterX is the gap to it), level with its input, takes the value
    /// given, is named after the input and wired into it. Without a document nothing is placed.
    /// Value lists give the index of each item, so components read them as integers.
    /// </summary>
    public static class InputTools
    {
        const float ControlWidth = 200f, RowHeight = 22f;

        static void Wire(IGH_Component Component, GH_Document GrasshopperDocument, int index, float CenterX, IGH_Param control)
        {
            if (Component == null || GrasshopperDocument == null) return;
            IGH_Param input = Component.Params.Input[index];
            PointF pivot = Component.Attributes.Pivot;
            control.NickName = input.Name;
            control.Attributes.Pivot = new PointF(pivot.X - CenterX - ControlWidth, pivot.Y + index * RowHeight);
            GrasshopperDocument.AddObject(control, false);
            input.AddSource(control);
        }

        public static void Slider(ref IGH_Component Component, ref GH_Document GrasshopperDocument, int index, float CenterX, double low, double high, int _decimalCountSlider, double value)
        {
            GH_NumberSlider slider = new GH_NumberSlider();
            slider.Slider.Minimum = (decimal)low;
            slider.Slider.Maximum = (decimal)high;
            slider.Slider.DecimalPlaces = _decimalCountSlider;
            slider.Slider.Type = _decimalCountSlider == 0 ? GH_SliderAccuracy.Integer : GH_SliderAccuracy.Float;
            slider.Slider.Value = (decimal)value;
            Wire(Component, GrasshopperDocument, index, CenterX, slider);
        }

        public static void SliderZeroToOne(ref IGH_Component Component, ref GH_Document GrasshopperDocument, int index, float CenterX, double value)
        {
            Slider(ref Component, ref GrasshopperDocument, index, CenterX, 0, 1, 3, value);
        }

        public static void ToggleButton(ref IGH_Component Component, ref GH_Document GrasshopperDocument, int index, float CenterX, bool value)
        {
            Wire(Component, GrasshopperDocument, index, CenterX, new GH_BooleanToggle { Value = value });
        }

        public static void Button(ref IGH_Component Component, ref GH_Document GrasshopperDocument, int index, float CenterX)
        {
            Wire(Component, GrasshopperDocument, index, CenterX, new GH_Button());
        }

        public static void Swatch(ref IGH_Component Component, ref GH_Document GrasshopperDocument, int index, float CenterX, Color color)
        {
            Wire(Component, GrasshopperDocument, index, CenterX, new GH_ColourSwatch { SwatchColour = color });
        }

        /// <summary>
        /// w is the count of whole digits (the stand-in scroller has no such bound), h the count of decimals.
        /// </summary>
        public static void Scroller(ref IGH_Component Component, ref GH_Document GrasshopperDocument, int index, float CenterX, int w, int h, double number)
        {
            GH_DigitScroller scroller = new GH_DigitScroller();
            scroller.DecimalPlaces = h;
            scroller.Value = (decimal)number;
            Wire(Component, GrasshopperDocument, index, CenterX, scroller);
        }

        /// <summary>
        /// Item i is named items[i] and gives i; the first item is selected.
        /// </summary>
        public static void List(ref IGH_Component Component, ref GH_Document GrasshopperDocument, int index, float CenterX, List<string> items)
        {
            ListOfValues(Component, GrasshopperDocument, index, CenterX, items, Enumerable.Range(0, items.Count).ToArray());
        }

        static void ListOfValues(IGH_Component Component, GH_Document GrasshopperDocument, int index, float CenterX, List<string> names, int[] values)
        {
            GH_ValueList list = new GH_ValueList();
            list.ListItems.Clear();
            for (int i = 0; i < names.Count; i++)
                list.ListItems.Add(new GH_ValueListItem(names[i], values[i].ToString(CultureInfo.InvariantCulture)));
            // The item of the input's registered default is selected, so that placing the list leaves the result as it was.
            IGH_Goo registered = (Component.Params.Input[index] as GH_Param)?.PersistentData.Branches.SelectMany(b => b).FirstOrDefault();
            int value = 0;
            list.SelectItem(registered != null && registered.CastTo(out value) ? Math.Max(0, Array.IndexOf(values, value)) : 0);
            Wire(Component, GrasshopperDocument, index, CenterX, list);
        }

        /// <summary>
        /// Roof types of Roof.SandDuneCurves.
        /// </summary>
        public static void SelectRoofType(ref IGH_Component Component, ref GH_Document GrasshopperDocument, int index, float CenterX)
        {
            List(ref Component, ref GrasshopperDocument, index, CenterX, new List<string> { "Round", "Butt", "Square" });
        }

        public static void SelectHorizontalAligment(ref IGH_Component Component, ref GH_Document GrasshopperDocument, int index, float CenterX)
        {
            List(ref Component, ref GrasshopperDocument, index, CenterX, new List<string> { "Centered", "Left", "Right" });
        }

        public static void SelectVerticalAligment(ref IGH_Component Component, ref GH_Document GrasshopperDocument, int index, float CenterX)
        {
            List(ref Component, ref GrasshopperDocument, index, CenterX, new List<string> { "Centered", "Top", "Bottom" });
        }

        /// <summary>
        /// Sort methods of CloudCircles2D.
        /// </summary>
        public static void SelectSortType(ref IGH_Component Component, ref GH_Document GrasshopperDocument, int index, float CenterX)
        {
            ListOfValues(Component, GrasshopperDocument, index, CenterX,
                new List<string> { "No sort", "Radius descending", "Radius ascending", "Center X ascending", "Center Y ascending", "Center Z ascending" },
                new[] { 0, -1, 1, 2, 3, 4 });
        }

        /// <summary>
        /// Kernels of KernelFunctions.cs, numbered as MeshTools.KernelWeightOnVerticeMeshFromPoints reads them.
        /// </summary>
        public static void SelectKernelType(ref IGH_Component Component, ref GH_Document GrasshopperDocument, int index, float CenterX)
        {
            List(ref Component, ref GrasshopperDocument, index, CenterX, new List<string> { "Gaussian", "Square", "Triangle", "Epanechnikov", "Circle" });
        }

        /// <summary>
        /// The common 3D test models, in the order of MeshCommonTestModelsComponent's addresses.
        /// </summary>
        public static void AlecJacobsonList(ref IGH_Component Component, ref GH_Document GrasshopperDocument, int index, float CenterX)
        {
            List(ref Component, ref GrasshopperDocument, index, CenterX, new List<string> {
                "alligator", "armadillo", "beast", "beetle", "beetle-alt", "bimba", "cheburashka", "cow",
                "fandisk", "happy", "homer", "horse", "igea", "lucy", "max-planck", "nefertiti",
                "ogre", "rocker-arm", "spot", "stanford-bunny", "suzanne", "teapot", "xyzrgb_dragon", "woody" });
        }

        /// <summary>
        /// Wires a panel right of the component to output outputIndex, once: a panel already fed by it is kept.
        /// </summary>
        public static void SetPanelToOutput(ref IGH_Component Component, ref GH_Document GrasshopperDocument, int outputIndex)
        {
            if (Component == null || GrasshopperDocument == null) return;
            IGH_Param output = Component.Params.Output[outputIndex];
            if (GrasshopperDocument.Objects.OfType<GH_Panel>().Any(p => p.Sources.Contains(output))) return;
            GH_Panel panel = new GH_Panel();
            panel.NickName = output.Name;
            PointF pivot = Component.Attributes.Pivot;
            panel.Attributes.Pivot = new PointF(pivot.X + ControlWidth, pivot.Y + outputIndex * RowHeight);
            GrasshopperDocument.AddObject(panel, false);
            panel.AddSource(output);
        }
    }
}
