/*
 * Event data for a preview: the plot requests plus device and style sheet strings.
 */
using System.Collections.Generic;
using Welnolia.Tormetro.Core.Interface;

namespace Welnolia.Tormetro.Views.Window;

internal class PreviewArg : System.EventArgs
{
    public List<PlotRequest> Requests { get; set; }

    public string Device { get; set; }

    public string StyleSheet { get; set; }
}
