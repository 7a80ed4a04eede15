/*
 * Defines two AutoCAD menu commands: one opens a web page through the shell and prints a group
 * number to join by hand when that fails, and one shows the share window owned by the AutoCAD main
 * window. Both record a menu-click analytics event whether or not they succeed.
 */
using System.Diagnostics;
using Autodesk.AutoCAD.EditorInput;
using Welnolia.Tormetro.Core.Analytics;
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Core.My;
using Welnolia.Tormetro.Views.Window;
using System;
using Autodesk.AutoCAD.ApplicationServices.Core;
using System.Windows.Forms;
using AcadApp = Autodesk.AutoCAD.ApplicationServices.Application;

namespace Welnolia.Tormetro
{
    using Autodesk.AutoCAD.Runtime;
    internal class AboutCommands : CommandsBase
    {



        [CommandMethod("YCT_JRQQQ")]
        public virtual void JiaruQQqun()
        {
            Logger.Default.Debug("YCT_JRQQQ");
            // UseShellExecute lets the operating system hand the link to the default browser.
            var info = new ProcessStartInfo("https://support-group.example/qq.html") { UseShellExecute = true };
            try
            {
            
                Process.Start(info);
            }
            catch(System.Exception ex)
            {
                // Tells the user to join the group manually and reports the exception.
                ACadHelper.WriteInfoMessage("自动唤起QQ失败，请手工加群：{0}","100000001");
                new ExceptionAnalyticsItem(ex).UploadAsync();
            }
            finally
            {
                new EventAnalyticsItem("菜单点击","点击", "加入QQ群").UploadAsync();
            }
            
        }

        [CommandMethod("YCT_FXYCT")]
        public virtual void Share()
        {
            Logger.Default.Debug("YCT_FXYCT");

            try
            {

                // Show with an owner opens the share window modelessly above the AutoCAD main
                // window, whose handle is passed in through WinWrap.
                new ShareForm( ).Show(new WinWrap(AcadApp.MainWindow.Handle));
            }
            catch(System.Exception ex)
            {
                new ExceptionAnalyticsItem(ex).UploadAsync();
            }
            finally
            {
                // Placed in finally, so the click is recorded even when showing the window throws.
                new EventAnalyticsItem("菜单点击", "点击", "分享").UploadAsync();

            }
        }



    }
}
