/*
 * Rename dialog whose constructor chains to the parameterless one and then stores the starting
 * name.
 */
namespace EvnoTec.ZaldeLix.Windows.Features.PointCloudManager;

public partial class RenameDlg : System.Windows.Window
{
    public void InitializeComponent()
    {
    }

    public string TextName { get; set; }

    public RenameDlg(string name) : this()
    {
        this.TextName = name;
    }
}
