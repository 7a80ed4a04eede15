/*
 * Holds point cloud display settings as WPF dependency properties on an MObject subclass, all
 * registered once when the type initializes. A static list names the three predefined stylization
 * kinds, and the props array keeps every registered property in one place. The settings cover a
 * style choice, intensity and elevation bounds with their limit values, gradient and display
 * flags, a scheme name, and three support flags that start out true.
 */
namespace EvnoTec.ZaldeLix.Windows.Features.PointCloud.PointCloudColorMapping;

public class PointCloud : MObject
{
    /// <summary>
    /// Lists intensity, elevation and classification in that order. The list is a public static
    /// field that is not readonly, so any change made through it is shared by every user of the
    /// type.
    /// </summary>
    public static System.Collections.Generic.List<EvnoTec.ZaldeLix.DatabaseServices.PointCloudStylizationType> Ckind = new System.Collections.Generic.List<EvnoTec.ZaldeLix.DatabaseServices.PointCloudStylizationType>() {
        EvnoTec.ZaldeLix.DatabaseServices.PointCloudStylizationType.kPredefIntensity,
        EvnoTec.ZaldeLix.DatabaseServices.PointCloudStylizationType.kPredefElevation,
        EvnoTec.ZaldeLix.DatabaseServices.PointCloudStylizationType.kPredefClassification
    };

    /// <summary>
    /// A static initializer builds this array, so each name is registered exactly once; registering
    /// the same name on PointCloud a second time would throw. Every entry uses None options with no
    /// change or coercion callbacks, so setting a value only stores it and notifies bindings. The
    /// nullable entries and Scheme default to null, meaning no value yet. IntGrad, EleGrad and
    /// ShowPred default to false, and the three Support flags default to true. Array positions
    /// follow this listing, from 0 for Style to 16 for SupportClassification, so inserting an entry
    /// shifts every later index.
    /// </summary>
    public static readonly System.Windows.DependencyProperty[] props = new System.Windows.DependencyProperty[] {
        System.Windows.DependencyProperty.Register("Style", typeof(System.Nullable<int>), typeof(PointCloud), (System.Windows.PropertyMetadata) new System.Windows.FrameworkPropertyMetadata((object) null, System.Windows.FrameworkPropertyMetadataOptions.None, null, null)),
        System.Windows.DependencyProperty.Register("MinInt", typeof(System.Nullable<int>), typeof(PointCloud), (System.Windows.PropertyMetadata) new System.Windows.FrameworkPropertyMetadata((object) null, System.Windows.FrameworkPropertyMetadataOptions.None, null, null)),
        System.Windows.DependencyProperty.Register("MaxInt", typeof(System.Nullable<int>), typeof(PointCloud), (System.Windows.PropertyMetadata) new System.Windows.FrameworkPropertyMetadata((object) null, System.Windows.FrameworkPropertyMetadataOptions.None, null, null)),
        System.Windows.DependencyProperty.Register("MinEle", typeof(System.Nullable<double>), typeof(PointCloud), (System.Windows.PropertyMetadata) new System.Windows.FrameworkPropertyMetadata((object) null, System.Windows.FrameworkPropertyMetadataOptions.None, null, null)),
        System.Windows.DependencyProperty.Register("MaxEle", typeof(System.Nullable<double>), typeof(PointCloud), (System.Windows.PropertyMetadata) new System.Windows.FrameworkPropertyMetadata((object) null, System.Windows.FrameworkPropertyMetadataOptions.None, null, null)),
        System.Windows.DependencyProperty.Register("LimMinEle", typeof(System.Nullable<double>), typeof(PointCloud), (System.Windows.PropertyMetadata) new System.Windows.FrameworkPropertyMetadata((object) null, System.Windows.FrameworkPropertyMetadataOptions.None, null, null)),
        System.Windows.DependencyProperty.Register("LimMaxEle", typeof(System.Nullable<double>), typeof(PointCloud), (System.Windows.PropertyMetadata) new System.Windows.FrameworkPropertyMetadata((object) null, System.Windows.FrameworkPropertyMetadataOptions.None, null, null)),
        System.Windows.DependencyProperty.Register("OutInt", typeof(System.Nullable<int>), typeof(PointCloud), (System.Windows.PropertyMetadata) new System.Windows.FrameworkPropertyMetadata((object) null, System.Windows.FrameworkPropertyMetadataOptions.None, null, null)),
        System.Windows.DependencyProperty.Register("OutEle", typeof(System.Nullable<int>), typeof(PointCloud), (System.Windows.PropertyMetadata) new System.Windows.FrameworkPropertyMetadata((object) null, System.Windows.FrameworkPropertyMetadataOptions.None, null, null)),
        System.Windows.DependencyProperty.Register("LimBox", typeof(System.Nullable<bool>), typeof(PointCloud), (System.Windows.PropertyMetadata) new System.Windows.FrameworkPropertyMetadata((object) null, System.Windows.FrameworkPropertyMetadataOptions.None, null, null)),
        System.Windows.DependencyProperty.Register("IntGrad", typeof(bool), typeof(PointCloud), (System.Windows.PropertyMetadata) new System.Windows.FrameworkPropertyMetadata((System.Object) false, System.Windows.FrameworkPropertyMetadataOptions.None, null, null)),
        System.Windows.DependencyProperty.Register("EleGrad", typeof(bool), typeof(PointCloud), (System.Windows.PropertyMetadata) new System.Windows.FrameworkPropertyMetadata((System.Object) false, System.Windows.FrameworkPropertyMetadataOptions.None, null, null)),
        System.Windows.DependencyProperty.Register("ShowPred", typeof(bool), typeof(PointCloud), (System.Windows.PropertyMetadata) new System.Windows.FrameworkPropertyMetadata((System.Object) false, System.Windows.FrameworkPropertyMetadataOptions.None, null, null)),
        System.Windows.DependencyProperty.Register("Scheme", typeof(string), typeof(PointCloud), (System.Windows.PropertyMetadata) new System.Windows.FrameworkPropertyMetadata((object) null, System.Windows.FrameworkPropertyMetadataOptions.None, null, null)),
        System.Windows.DependencyProperty.Register("SupportIntensity", typeof(bool), typeof(PointCloud), (System.Windows.PropertyMetadata) new System.Windows.FrameworkPropertyMetadata((System.Object) true, System.Windows.FrameworkPropertyMetadataOptions.None, null, null)),
        System.Windows.DependencyProperty.Register("SupportElevation", typeof(bool), typeof(PointCloud), (System.Windows.PropertyMetadata) new System.Windows.FrameworkPropertyMetadata((System.Object) true, System.Windows.FrameworkPropertyMetadataOptions.None, null, null)),
        System.Windows.DependencyProperty.Register("SupportClassification", typeof(bool), typeof(PointCloud), (System.Windows.PropertyMetadata) new System.Windows.FrameworkPropertyMetadata((System.Object) true, System.Windows.FrameworkPropertyMetadataOptions.None, null, null))
    };
}
