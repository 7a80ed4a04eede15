/*
 * Naming dialog window with a DialogType enum for its Create and Rename cases.
 */
namespace EvnoTec.ZaldeLix.Windows.Features.PointCloud.PointCloudColorMapping;

public class ColorSchemeNameDlg : System.Windows.Window
{
    public void InitializeComponent()
    {
    }

    public enum DialogType
    {
        Create,
        Rename,
    }
}
