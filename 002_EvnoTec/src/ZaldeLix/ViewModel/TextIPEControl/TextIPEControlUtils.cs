/*
 * Declares controls for stacked-text editing, an enum of stack styles with two flag properties
 * derived from the current style, and a one-way value converter.
 */
namespace EvnoTec.ZaldeLix.ViewModel.TextIPEControl;

public static class TextIPEControlUtils
{
}

public class TextIPENumberingCtrl : System.Windows.Controls.UserControl
{
    public void InitializeComponent()
    {
    }
}

public partial class TextIPEStackCtrl : System.Windows.Controls.UserControl, System.ComponentModel.INotifyPropertyChanged
{
    public void InitializeComponent()
    {
    }

    /// <summary>
    /// The values run from -1 for invalid, then 0 to 3 for the real styles. kNumStackTypes
    /// therefore evaluates to 4, the count of valid styles.
    /// </summary>
    public enum FractionStyle
    {
        kInvalidStack = -1,
        kHorizontalStack,
        kDiagonalStack,
        kToleranceStack,
        kDecimalStack,
        kNumStackTypes
    }

    /// <summary>
    /// True only when the current status is the diagonal style. IsHorizontal below follows the same
    /// pattern for the horizontal style.
    /// </summary>
    public bool IsDiagonal
    {
        get
        {
            return MutexFractionStatus == FractionStyle.kDiagonalStack;
        }
    }

    public bool IsHorizontal
    {
        get
        {
            return MutexFractionStatus == FractionStyle.kHorizontalStack;
        }
    }

    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
}

public partial class VisibilityMenuIconConverter : System.Windows.Data.IValueConverter
{
    /// <summary>
    /// Conversion works one way only. Any binding that pushes a value back through this converter
    /// gets NotSupportedException.
    /// </summary>
    public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        throw new System.NotSupportedException();
    }
}
