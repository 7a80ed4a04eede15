/*
 * Declares the color-mapping dialog window with static and instance lifetime hooks, alongside the
 * DepUtil and UnitUtils types.
 */
namespace EvnoTec.ZaldeLix.Windows.Features.PointCloud.PointCloudColorMapping;

public class PointCloudColorMappingDlg : System.Windows.Window
{
    static PointCloudColorMappingDlg()
    {
    }

    ~PointCloudColorMappingDlg()
    {
    }

    public void InitializeComponent()
    {
    }
}

public static class DepUtil
{
}

public class UnitUtils
{
}
