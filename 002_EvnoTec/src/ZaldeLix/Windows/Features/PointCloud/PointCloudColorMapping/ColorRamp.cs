/*
 * Hosts a color ramp control whose settings live in WPF dependency properties, so markup can bind
 * and style them. The static constructor registers every property once, before any instance
 * exists. Each CLR wrapper then reads or writes through GetValue and SetValue. Two setters do more
 * than store: NumColors drops counts of one or less, and UserIsGradient copies its value into
 * IsGradient before asking the ramp to redraw.
 */
namespace EvnoTec.ZaldeLix.Windows.Features.PointCloud.PointCloudColorMapping;

public partial class ColorRamp : System.Windows.Controls.UserControl
{
    /// <summary>
    /// These fields are assigned by the static constructor. Registration carries no metadata, so
    /// each property starts at its type's default: 0, false, null or default(Color).
    /// </summary>
    public static System.Windows.DependencyProperty NumColorsProperty;
    public static System.Windows.DependencyProperty IsGradientProperty;
    public static System.Windows.DependencyProperty UserIsGradientProperty;
    public static System.Windows.DependencyProperty DisplayModeProperty;
    public static System.Windows.DependencyProperty MaxColorProperty;
    public static System.Windows.DependencyProperty MinColorProperty;
    public static System.Windows.DependencyProperty MaxRangeValueProperty;
    public static System.Windows.DependencyProperty MinRangeValueProperty;
    public static System.Windows.DependencyProperty ColorsProperty;
    public static System.Windows.DependencyProperty ShowPercentProperty;

    private System.Windows.Controls.Grid grid;
    public System.Collections.Generic.List<ColorRange> RangeList;

    public void InitializeComponent()
    {
    }

    public int NumColors
    {
        get
        {
            return (int)this.GetValue(NumColorsProperty);
        }
        set
        {
            // Values of 1 or less are ignored and the old count is kept. For example, setting 1
            // after 5 leaves 5, and an unset control still reads 0. Bindings and styles write
            // through SetValue directly and skip this check.
            if (value > 1)
            {
                this.SetValue(NumColorsProperty, value);
            }
        }
    }

    public bool IsGradient
    {
        get
        {
            return (bool)this.GetValue(IsGradientProperty);
        }
        set
        {
            this.SetValue(IsGradientProperty, value);
        }
    }

    public bool UserIsGradient
    {
        get
        {
            return (bool)this.GetValue(UserIsGradientProperty);
        }
        set
        {
            // UserIsGradient and IsGradient are both set before UpdateRamp runs, so the redraw
            // sees the new choice. Setting IsGradient on its own stores the value without calling
            // UpdateRamp.
            this.SetValue(UserIsGradientProperty, value);
            this.SetValue(IsGradientProperty, value);
            this.UpdateRamp();
        }
    }

    public RampType DisplayMode
    {
        get
        {
            return (RampType)this.GetValue(DisplayModeProperty);
        }
        set
        {
            this.SetValue(DisplayModeProperty, value);
        }
    }

    public System.Windows.Media.Color MaxColor
    {
        get
        {
            return (System.Windows.Media.Color)this.GetValue(MaxColorProperty);
        }
        set
        {
            this.SetValue(MaxColorProperty, value);
        }
    }

    public System.Windows.Media.Color MinColor
    {
        get
        {
            return (System.Windows.Media.Color)this.GetValue(MinColorProperty);
        }
        set
        {
            this.SetValue(MinColorProperty, value);
        }
    }

    public double MaxRangeValue
    {
        get
        {
            return (double)this.GetValue(MaxRangeValueProperty);
        }
        set
        {
            this.SetValue(MaxRangeValueProperty, value);
        }
    }

    public double MinRangeValue
    {
        get
        {
            return (double)this.GetValue(MinRangeValueProperty);
        }
        set
        {
            this.SetValue(MinRangeValueProperty, value);
        }
    }

    /// <summary>
    /// Only the array reference is stored. Changing elements in place raises no property change, so
    /// assign a new array to signal an update.
    /// </summary>
    public System.Windows.Media.Color[] Colors
    {
        get
        {
            return (System.Windows.Media.Color[])this.GetValue(ColorsProperty);
        }
        set
        {
            this.SetValue(ColorsProperty, value);
        }
    }

    public bool ShowPercent
    {
        get
        {
            return (bool)this.GetValue(ShowPercentProperty);
        }
        set
        {
            this.SetValue(ShowPercentProperty, value);
        }
    }

    /// <summary>
    /// Registering the same name twice for one owner type throws. The runtime runs a static
    /// constructor exactly once per type, so these calls belong here.
    /// </summary>
    static ColorRamp()
    {
        NumColorsProperty = System.Windows.DependencyProperty.Register("NumColors", typeof(int), typeof(ColorRamp));
        IsGradientProperty = System.Windows.DependencyProperty.Register("IsGradient", typeof(bool), typeof(ColorRamp));
        UserIsGradientProperty = System.Windows.DependencyProperty.Register("UserIsGradient", typeof(bool), typeof(ColorRamp));
        DisplayModeProperty = System.Windows.DependencyProperty.Register("DisplayMode", typeof(RampType), typeof(ColorRamp));
        MaxColorProperty = System.Windows.DependencyProperty.Register("MaxColor", typeof(System.Windows.Media.Color), typeof(ColorRamp));
        MinColorProperty = System.Windows.DependencyProperty.Register("MinColor", typeof(System.Windows.Media.Color), typeof(ColorRamp));
        MaxRangeValueProperty = System.Windows.DependencyProperty.Register("MaxRangeValue", typeof(double), typeof(ColorRamp));
        MinRangeValueProperty = System.Windows.DependencyProperty.Register("MinRangeValue", typeof(double), typeof(ColorRamp));
        ColorsProperty = System.Windows.DependencyProperty.Register("Colors", typeof(System.Windows.Media.Color[]), typeof(ColorRamp));
        ShowPercentProperty = System.Windows.DependencyProperty.Register("ShowPercent", typeof(bool), typeof(ColorRamp));
    }

    /// <summary>
    /// The members take the values 0, 1 and 2 in declaration order. DisplayMode therefore defaults
    /// to kElevation, the enum's zero value.
    /// </summary>
    public enum RampType
    {
        kElevation,
        kIntensity,
        kClassification
    }
}
