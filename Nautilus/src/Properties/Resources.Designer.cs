namespace Nautilus.Properties {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.Equals(null, resourceMan)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Nautilus.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        internal static System.Drawing.Bitmap BoundingRectangleComponent {
            get {
                object obj = ResourceManager.GetObject("BoundingRectangleComponent", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap BrepFaceTopologyComponent1 {
            get {
                object obj = ResourceManager.GetObject("BrepFaceTopologyComponent1", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap CistercianNumber {
            get {
                object obj = ResourceManager.GetObject("CistercianNumber", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap ClusterMesExtendedComponent {
            get {
                object obj = ResourceManager.GetObject("ClusterMesExtendedComponent", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap ClusterMeshAndSmoothComponent {
            get {
                object obj = ResourceManager.GetObject("ClusterMeshAndSmoothComponent", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap ClusterMeshComponent {
            get {
                object obj = ResourceManager.GetObject("ClusterMeshComponent", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap ColorsTosZebreaBand {
            get {
                object obj = ResourceManager.GetObject("ColorsTosZebreaBand", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap configurationOpen {
            get {
                object obj = ResourceManager.GetObject("configurationOpen", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap configurationSAve {
            get {
                object obj = ResourceManager.GetObject("configurationSAve", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap CurveRegionToRoofComponent {
            get {
                object obj = ResourceManager.GetObject("CurveRegionToRoofComponent", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap DelaunayComponen {
            get {
                object obj = ResourceManager.GetObject("DelaunayComponen", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap DifferentialGrowth {
            get {
                object obj = ResourceManager.GetObject("DifferentialGrowth", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap drape {
            get {
                object obj = ResourceManager.GetObject("drape", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap drape2 {
            get {
                object obj = ResourceManager.GetObject("drape2", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap EdgeRingComponent {
            get {
                object obj = ResourceManager.GetObject("EdgeRingComponent", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap EllipsoidFromPolylineComponent {
            get {
                object obj = ResourceManager.GetObject("EllipsoidFromPolylineComponent", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap EnvelopLinesComponent {
            get {
                object obj = ResourceManager.GetObject("EnvelopLinesComponent", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap Evaluate_function {
            get {
                object obj = ResourceManager.GetObject("Evaluate_function", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap EvaluateScalarField {
            get {
                object obj = ResourceManager.GetObject("EvaluateScalarField", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap EvaluateScalarFieldOnMesh {
            get {
                object obj = ResourceManager.GetObject("EvaluateScalarFieldOnMesh", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap FaceLoopComponent {
            get {
                object obj = ResourceManager.GetObject("FaceLoopComponent", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap FaceRingsComponents {
            get {
                object obj = ResourceManager.GetObject("FaceRingsComponents", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap FastNoiseLiteComponent {
            get {
                object obj = ResourceManager.GetObject("FastNoiseLiteComponent", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap FastNoiseLiteOnMEshComponent {
            get {
                object obj = ResourceManager.GetObject("FastNoiseLiteOnMEshComponent", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap FontsComponent {
            get {
                object obj = ResourceManager.GetObject("FontsComponent", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap FontsFilterComponent {
            get {
                object obj = ResourceManager.GetObject("FontsFilterComponent", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap HealAndOrientMeshComponent {
            get {
                object obj = ResourceManager.GetObject("HealAndOrientMeshComponent", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap HelixComponent {
            get {
                object obj = ResourceManager.GetObject("HelixComponent", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap ImagesToPdf {
            get {
                object obj = ResourceManager.GetObject("ImagesToPdf", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap ImageThinner3Component {
            get {
                object obj = ResourceManager.GetObject("ImageThinner3Component", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap ImportImageColorOnFaceComponent {
            get {
                object obj = ResourceManager.GetObject("ImportImageColorOnFaceComponent", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap InverseDistanceWeightingPoints {
            get {
                object obj = ResourceManager.GetObject("InverseDistanceWeightingPoints", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap InverseDistanceWeightingWeights {
            get {
                object obj = ResourceManager.GetObject("InverseDistanceWeightingWeights", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap KernelWeights {
            get {
                object obj = ResourceManager.GetObject("KernelWeights", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap Lake {
            get {
                object obj = ResourceManager.GetObject("Lake", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap LaplacianSmoothingComponent {
            get {
                object obj = ResourceManager.GetObject("LaplacianSmoothingComponent", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap LinesTopology {
            get {
                object obj = ResourceManager.GetObject("LinesTopology", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap LogComponent {
            get {
                object obj = ResourceManager.GetObject("LogComponent", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap LoxodromeComponent {
            get {
                object obj = ResourceManager.GetObject("LoxodromeComponent", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap MaterialComplexComponent {
            get {
                object obj = ResourceManager.GetObject("MaterialComplexComponent", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap MaterialSimpleComponent {
            get {
                object obj = ResourceManager.GetObject("MaterialSimpleComponent", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap MaterialTexturesComponent {
            get {
                object obj = ResourceManager.GetObject("MaterialTexturesComponent", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap MergeScalarField {
            get {
                object obj = ResourceManager.GetObject("MergeScalarField", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap MeshAmbienOcclusionComponent {
            get {
                object obj = ResourceManager.GetObject("MeshAmbienOcclusionComponent", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap MeshAmbienOcclusionSunComponent {
            get {
                object obj = ResourceManager.GetObject("MeshAmbienOcclusionSunComponent", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap MeshBumpComponent {
            get {
                object obj = ResourceManager.GetObject("MeshBumpComponent", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap MeshCageComponent {
            get {
                object obj = ResourceManager.GetObject("MeshCageComponent", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap MeshCommonModelsComponent {
            get {
                object obj = ResourceManager.GetObject("MeshCommonModelsComponent", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap MeshCurvatureAroundEdge {
            get {
                object obj = ResourceManager.GetObject("MeshCurvatureAroundEdge", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap MeshCutDrape {
            get {
                object obj = ResourceManager.GetObject("MeshCutDrape", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap MeshFaceComponent {
            get {
                object obj = ResourceManager.GetObject("MeshFaceComponent", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap MeshIsoSplittingComponent {
            get {
                object obj = ResourceManager.GetObject("MeshIsoSplittingComponent", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap MeshMapComponent {
            get {
                object obj = ResourceManager.GetObject("MeshMapComponent", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap MeshNakedEdgesComponent {
            get {
                object obj = ResourceManager.GetObject("MeshNakedEdgesComponent", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap MeshNakedVerticesComponent {
            get {
                object obj = ResourceManager.GetObject("MeshNakedVerticesComponent", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap MeshRemoveColorComponent {
            get {
                object obj = ResourceManager.GetObject("MeshRemoveColorComponent", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap MeshSphereIcosahedronComponent {
            get {
                object obj = ResourceManager.GetObject("MeshSphereIcosahedronComponent", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap MeshSplitOnEdgeVAlleyComponent {
            get {
                object obj = ResourceManager.GetObject("MeshSplitOnEdgeVAlleyComponent", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap MeshSplitOnEdgeVAlleyLicComponent {
            get {
                object obj = ResourceManager.GetObject("MeshSplitOnEdgeVAlleyLicComponent", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap MeshSplitOnEdgeVAlleyRoundedComponent {
            get {
                object obj = ResourceManager.GetObject("MeshSplitOnEdgeVAlleyRoundedComponent", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap MeshSteppedBump {
            get {
                object obj = ResourceManager.GetObject("MeshSteppedBump", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap meshSuppressInnerPoints {
            get {
                object obj = ResourceManager.GetObject("meshSuppressInnerPoints", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap MeshWeldComponent {
            get {
                object obj = ResourceManager.GetObject("MeshWeldComponent", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap nColorComponent {
            get {
                object obj = ResourceManager.GetObject("nColorComponent", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap NewComponent {
            get {
                object obj = ResourceManager.GetObject("NewComponent", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap NoiseBlenderComponent {
            get {
                object obj = ResourceManager.GetObject("NoiseBlenderComponent", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap ObjectDrape {
            get {
                object obj = ResourceManager.GetObject("ObjectDrape", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap ObjectToFunction {
            get {
                object obj = ResourceManager.GetObject("ObjectToFunction", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap ObjectToScreenComponent {
            get {
                object obj = ResourceManager.GetObject("ObjectToScreenComponent", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap OrientedBoundingBoxPCA {
            get {
                object obj = ResourceManager.GetObject("OrientedBoundingBoxPCA", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap PackOnGridComponent {
            get {
                object obj = ResourceManager.GetObject("PackOnGridComponent", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap PackOnUnitGridComponent {
            get {
                object obj = ResourceManager.GetObject("PackOnUnitGridComponent", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap PictToAscii {
            get {
                object obj = ResourceManager.GetObject("PictToAscii", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap PointsIn2Dregion {
            get {
                object obj = ResourceManager.GetObject("PointsIn2Dregion", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap PointsToSquareImageComponent {
            get {
                object obj = ResourceManager.GetObject("PointsToSquareImageComponent", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap PolylineSpiralComponent {
            get {
                object obj = ResourceManager.GetObject("PolylineSpiralComponent", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap populateField {
            get {
                object obj = ResourceManager.GetObject("populateField", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap populateHexagonalGrid {
            get {
                object obj = ResourceManager.GetObject("populateHexagonalGrid", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap PopulateImageComponent {
            get {
                object obj = ResourceManager.GetObject("PopulateImageComponent", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap PopulateMeshComponent {
            get {
                object obj = ResourceManager.GetObject("PopulateMeshComponent", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap RadiusInterpolateComponent {
            get {
                object obj = ResourceManager.GetObject("RadiusInterpolateComponent", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap RegionToMedialAxisComponent {
            get {
                object obj = ResourceManager.GetObject("RegionToMedialAxisComponent", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap ReRollComponent {
            get {
                object obj = ResourceManager.GetObject("ReRollComponent", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap ScalarFieldCircle {
            get {
                object obj = ResourceManager.GetObject("ScalarFieldCircle", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap ScalarFieldConnolly {
            get {
                object obj = ResourceManager.GetObject("ScalarFieldConnolly", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap SingleLineFillOffsetComponent {
            get {
                object obj = ResourceManager.GetObject("SingleLineFillOffsetComponent", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap SingleLineFillSinusComponent {
            get {
                object obj = ResourceManager.GetObject("SingleLineFillSinusComponent", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap SingleLineFillSpiralComponentl {
            get {
                object obj = ResourceManager.GetObject("SingleLineFillSpiralComponentl", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap SingleLineFillZigZagComponent {
            get {
                object obj = ResourceManager.GetObject("SingleLineFillZigZagComponent", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap SlotsInRegion {
            get {
                object obj = ResourceManager.GetObject("SlotsInRegion", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap sort_text_integer {
            get {
                object obj = ResourceManager.GetObject("sort_text_integer", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap SpinodoidsComponent {
            get {
                object obj = ResourceManager.GetObject("SpinodoidsComponent", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap SplitDisjoinMeshComponent {
            get {
                object obj = ResourceManager.GetObject("SplitDisjoinMeshComponent", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap SplitDisjoinMeshRhComponent {
            get {
                object obj = ResourceManager.GetObject("SplitDisjoinMeshRhComponent", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap SubdivideLoopMeshAndWeightsComponent {
            get {
                object obj = ResourceManager.GetObject("SubdivideLoopMeshAndWeightsComponent", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap SubdivideMultimaterialMeshComponent {
            get {
                object obj = ResourceManager.GetObject("SubdivideMultimaterialMeshComponent", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap tabs_bits {
            get {
                object obj = ResourceManager.GetObject("tabs_bits", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap tabs_Make {
            get {
                object obj = ResourceManager.GetObject("tabs_Make", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap tabs_Make2 {
            get {
                object obj = ResourceManager.GetObject("tabs_Make2", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap tabs_regular {
            get {
                object obj = ResourceManager.GetObject("tabs_regular", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap tabs_two {
            get {
                object obj = ResourceManager.GetObject("tabs_two", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap thicknessAnalysisComponent {
            get {
                object obj = ResourceManager.GetObject("thicknessAnalysisComponent", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap TopologyCellsFromCurveComponent {
            get {
                object obj = ResourceManager.GetObject("TopologyCellsFromCurveComponent", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap TopologyFromBrepCellsComponent {
            get {
                object obj = ResourceManager.GetObject("TopologyFromBrepCellsComponent", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap TopologyFromConnectedClosedPolylineComponent {
            get {
                object obj = ResourceManager.GetObject("TopologyFromConnectedClosedPolylineComponent", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap TraverseNetwork {
            get {
                object obj = ResourceManager.GetObject("TraverseNetwork", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap TreeRadiusTopologyComponent {
            get {
                object obj = ResourceManager.GetObject("TreeRadiusTopologyComponent", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap TreeRibsComponent {
            get {
                object obj = ResourceManager.GetObject("TreeRibsComponent", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap TwistedTorusComponent {
            get {
                object obj = ResourceManager.GetObject("TwistedTorusComponent", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap UnrollMeshComponent {
            get {
                object obj = ResourceManager.GetObject("UnrollMeshComponent", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap VectorEvaluationOnWeightedMesh {
            get {
                object obj = ResourceManager.GetObject("VectorEvaluationOnWeightedMesh", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap WeightEvaluationOnWeightedMesh {
            get {
                object obj = ResourceManager.GetObject("WeightEvaluationOnWeightedMesh", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap WeightOnMeshFromCurve {
            get {
                object obj = ResourceManager.GetObject("WeightOnMeshFromCurve", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap WeightOnMeshFromPoints {
            get {
                object obj = ResourceManager.GetObject("WeightOnMeshFromPoints", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap WeightsOnPointFromEquationComponent {
            get {
                object obj = ResourceManager.GetObject("WeightsOnPointFromEquationComponent", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap WordleDocument {
            get {
                object obj = ResourceManager.GetObject("WordleDocument", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap WordleFieldDocument {
            get {
                object obj = ResourceManager.GetObject("WordleFieldDocument", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap WordleFieldRotDocument {
            get {
                object obj = ResourceManager.GetObject("WordleFieldRotDocument", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap XrayAroundComponent {
            get {
                object obj = ResourceManager.GetObject("XrayAroundComponent", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap XrayComponent {
            get {
                object obj = ResourceManager.GetObject("XrayComponent", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap ZebraTubeComponent {
            get {
                object obj = ResourceManager.GetObject("ZebraTubeComponent", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
    }
}
