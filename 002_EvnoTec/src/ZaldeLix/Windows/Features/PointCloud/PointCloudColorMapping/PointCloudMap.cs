/*
 * Builds a Freezable hierarchy for color-mapping data: a dynamic base object, ramp types, a
 * classification spec and the map itself. Each type keeps its dependency properties in a static
 * array.
 */
namespace EvnoTec.ZaldeLix.Windows.Features.PointCloud.PointCloudColorMapping;

public partial class MObject : System.Windows.Freezable, System.Dynamic.IDynamicMetaObjectProvider
{
    /// <summary>
    /// Freezable calls this method when cloning. An override that returns its own type keeps copies
    /// of that type.
    /// </summary>
    protected override System.Windows.Freezable CreateInstanceCore()
    {
        return new MObject();
    }
}

public class Ramp : MObject
{
    public static readonly System.Windows.DependencyProperty[] props;
    public static readonly int[] intervals;

    /// <summary>
    /// Exposes the single static intervals array, so every Ramp instance reports the same values.
    /// </summary>
    public System.Collections.Generic.IEnumerable<int> Intervals
    {
        get
        {
            return intervals;
        }
    }

    static Ramp()
    {

    }
}

public class ClassificationRamp : MObject
{
    public static readonly string[] PointClassification;
    public static readonly System.Windows.DependencyProperty[] props;

    public class Spec : System.Windows.Freezable
    {
        public static readonly System.Windows.DependencyProperty[] props;
        protected override System.Windows.Freezable CreateInstanceCore()
        {
            return new Spec();
        }

    }
}

public class PointCloudMap : MObject
{
    public static System.Collections.Generic.IList<ClassificationRamp.Spec> Selected;
    public static readonly System.Windows.DependencyProperty[] props;

    protected override System.Windows.Freezable CreateInstanceCore()
    {
        return new PointCloudMap();
    }

    static PointCloudMap()
    {
    }
}
