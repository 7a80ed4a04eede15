// Stand-in for drawing-database types only the UI library (002) names (EvnoTec.ZaldeLix.DatabaseServices): the
// solid and surface entity kinds it tests for, line weights and point-cloud stylization types. Called members only.
namespace EvnoTec.ZaldeLix.DatabaseServices
{
    public enum LineWeight
    {
        ByLineWeightDefault = -3,
        ByBlock = -2,
        ByLayer = -1,
        LineWeight000 = 0,
    }

    public enum PointCloudStylizationType
    {
        kTrueColor = 1,
        kSingleColor,
        kNormalRamp,
        kHeightRamp,
        kIntensityRamp,
        kClassificationRamp,
        kPredefIntensity,
        kPredefElevation,
        kPredefClassification
    }

    public partial class Solid3d : DBObject
    {
    }

    public partial class Surface : DBObject
    {
    }
}
