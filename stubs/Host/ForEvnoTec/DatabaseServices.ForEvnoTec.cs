// Stand-in for a drawing-database type only the UI library (002) names (EvnoTec.ZaldeLix.DatabaseServices): the
// point-cloud stylization types.
namespace EvnoTec.ZaldeLix.DatabaseServices
{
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
}
