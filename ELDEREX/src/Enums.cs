/*
 * Declares the option enumerations shared across ELDEREX, each a closed set of modes such as
 * distance metric, interpolation style, smoothing weights, loop subdivision behaviour and
 * expression token kinds. It also declares a point-location type in ELDEREX.GeodesicExact and a
 * direction in ELDEREX.Text.
 */
namespace ELDEREX
{
    /// <summary>
    /// None is the first member, so it is the value of a default-initialised BoxSideCapMode.
    /// </summary>
    public enum BoxSideCapMode
    {
        None,
        CapLowerValues,
        CapHigherValues
    }

    public enum ColorToBrightness
    {
        Luminance_REC709,
        PerceivedLigthness_REC709,
        Luminance_REC601,
        PerceivedLigthness_REC601,
        BrightnessMicrosoft
    }

    public enum DistanceType
    {
        Euclidean,
        Manhattan,
        Minkowski,
        Chebyshev
    }

    public enum DraftMode
    {
        UpperDraft,
        LowerDraft
    }

    /// <summary>
    /// None is the first member, so a default-initialised ElevationSource is None.
    /// </summary>
    public enum ElevationSource
    {
        None,
        Brightness,
        Alpha
    }

    public enum Extrapolate
    {
        Neither,
        Min,
        Max,
        Both
    }

    public enum Interpolate
    {
        Discrete,
        Floor,
        Ceiling,
        Linear,
        CubicSpline,
        Log
    }

    public enum Output
    {
        Infinite,
        Angle
    }

    public enum PropagationMethod
    {
        Standard,
        Circular,
        ExactEuclidean
    }

    public enum SamplingMethod
    {
        FaceInterpolation,
        VertexOnly
    }

    public enum Smoothing_type
    {
        eUNIFORM,
        eEDGE_LENGTH,
        eCOTAN
    }

    public enum SubdivideLoopOption
    {
        FullLoop,
        NoMove,
        NoMoveNaked,
        AlongNormal,
        AlongNormalNaked
    }

    public enum SubdivideLoopWeightOption
    {
        Linear,
        Loop,
        Inverse
    }

    /// <summary>
    /// NotDefined is the first member and therefore the default value of an uninitialised
    /// TokenType.
    /// </summary>
    public enum TokenType
    {
        NotDefined,
        Constant,
        Variable,
        Operation,
        Function,
        Separation,
        ParenthesisOpen,
        ParenthesisClose
    }

    public enum ZebraMappingMode
    {
        Radial,
        ParallelLinear
    }
}

namespace ELDEREX.GeodesicExact
{
    public enum PointType
    {
        Vertex,
        Edge,
        Face
    }
}

namespace ELDEREX.Text
{
    /// <summary>
    /// Declared in ELDEREX.Text, so it does not clash with ClipperLib.Direction or
    /// Nautilus.ScrabbleSim.Direction, which have different members.
    /// </summary>
    public enum Direction
    {
        Horizontal,
        Vertical
    }
}
