/*
 * Creates the rename dialog with its markup-defined content loaded.
 */
namespace EvnoTec.ZaldeLix.Windows.Features.PointCloudManager;

public partial class RenameDlg
{
    public RenameDlg()
    {
        InitializeComponent();
    }
}
