/*
 * Two property bags with no behaviour. AcadInstallInfo holds display, version and location strings
 * and may carry a nested PluginInstallInfo, which holds its own strings. Both set AcadBit to x64
 * unless it is assigned.
 */
using System;

namespace Welnolia.Tormetro.Core.Install
{
    /// <summary>
    /// CAD安装信息
    /// </summary>
    class AcadInstallInfo
    {
        public string DisplayIcon { get; set; }
        public string DisplayName { get; set; }
        public string DisplayVersion { get; set; }
        public string InstallDate { get; set; }
        public string InstallLocation { get; set; }
        public string Publisher { get; set; }
        /// <summary>
        /// Null until assigned; nothing here fills it.
        /// </summary>
        public PluginInstallInfo PluginInstallInfo { get; set; }
        public CadCompany CadCompany { get; set; }
        public AcadBit AcadBit { get; set; } = AcadBit.x64;
    }

    class PluginInstallInfo
    {
        public string DESCRIPTION { get; set; }
        public string LOADCTRLS { get; set; }
        public string LOADER { get; set; }
        public string MANAGED { get; set; }
        public string Version { get; set; }
        public AcadBit AcadBit { get; set; } = AcadBit.x64;
    }
}
