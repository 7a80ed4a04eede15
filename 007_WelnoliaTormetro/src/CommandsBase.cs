using System.IO;
using System.Windows.Forms;
using EvnoTec.ZaldeLix.ApplicationServices;
using EvnoTec.ZaldeLix.DatabaseServices;
using EvnoTec.ZaldeLix.EditorInput;
using EvnoTec.ZaldeLix.Windows;
using Welnolia.Tormetro.Core.Analytics;
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Core.Entity;
using Welnolia.Tormetro.Core.Geometry;
using Welnolia.Tormetro.Core.Interface;
using Welnolia.Tormetro.Operation;
using Welnolia.Tormetro.Properties;
using Welnolia.Tormetro.Views.Properties;
using Welnolia.Tormetro.Views.Window;
using File = System.IO.File;

namespace Welnolia.Tormetro
{
    /// <summary>
    /// 基础命令
    /// </summary>
    class CommandsBase
    {
    }
}
