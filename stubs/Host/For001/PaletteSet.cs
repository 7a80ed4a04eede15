// Stand-in for the host: a palette set (a dockable host window holding WPF palettes); called
// members only. It keeps its palettes and visibility; nothing is drawn.
using System;
using System.Collections.Generic;

namespace EvnoTec.ZaldeLix.Windows
{
    public class PaletteSet
    {
        public PaletteSet(string name, Guid toolId)
        {
            Name = name;
            ToolId = toolId;
        }

        public string Name { get; }

        public Guid ToolId { get; }

        public List<KeyValuePair<string, System.Windows.Media.Visual>> Palettes { get; } = new List<KeyValuePair<string, System.Windows.Media.Visual>>();

        public bool Visible { get; set; }

        public void AddVisual(string name, System.Windows.Media.Visual control)
        {
            Palettes.Add(new KeyValuePair<string, System.Windows.Media.Visual>(name, control));
        }
    }
}
