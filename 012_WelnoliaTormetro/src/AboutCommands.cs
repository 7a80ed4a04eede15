/*
 * Defines two CAD commands, one opening an external link and one showing a share form. Each
 * catches launch failures and uploads them to analytics, and uploads a menu-click event in
 * finally, so every click is recorded whether or not the launch worked.
 */
using GrxCAD.Runtime;
using System;
using System.Diagnostics;
using System.Windows.Forms;
using Welnolia.Tormetro.Core.Analytics;
using Welnolia.Tormetro.Views.Window;
using Application = GrxCAD.ApplicationServices.Application;

namespace Welnolia.Tormetro
{
    class AboutCommands : CommandsBase
    {
        [CommandMethod("YCT_JRQQQ")]
        public virtual void JiaruQQqun()
        {
            try
            {
                // UseShellExecute passes the link to the shell, so its default handler opens it
                // rather than it being started as an executable.
                Process.Start(new ProcessStartInfo("https://plugin-vendor.example/qq.html")
                {
                    UseShellExecute = true,
                });
            }
            catch (Exception e)
            {
                GcadHelper.WriteInfoMessage("自动唤起QQ失败，请手工加群：{0}", "123456789");
                new ExceptionAnalyticsItem(e).UploadAsync();
            }
            finally
            {
                new EventAnalyticsItem("菜单点击", "点击", "加入QQ群").UploadAsync();
            }
        }

        [CommandMethod("YCT_FXYCT")]
        public virtual void Share()
        {
            try
            {
                // Show with an owner makes the form modeless and parented to the CAD main window
                // through its handle.
                new ShareForm().Show(new WinWrap(Application.MainWindow.Handle));
            }
            catch (Exception e)
            {
                new ExceptionAnalyticsItem(e).UploadAsync();
            }
            finally
            {
                new EventAnalyticsItem("菜单点击", "点击", "分享").UploadAsync();
            }
        }
    }
}
