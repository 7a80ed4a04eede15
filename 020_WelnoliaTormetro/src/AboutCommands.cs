/*
 * Defines two AutoCAD commands: one opens a web page through the shell and the other shows a share
 * window. Each command records its menu-click analytics event in finally, so the event is sent
 * whether or not the action failed, and failures are uploaded as exception analytics.
 */
using System;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Runtime;
using Welnolia.Tormetro.Views.Window;
using Welnolia.Tormetro.Core.Analytics;
using Exception = System.Exception;

namespace Welnolia.Tormetro
{
    internal class AboutCommands : CommandsBase
    {
        [CommandMethod("YCT_JRQQQ")]
        public virtual void JiaruQQqun()
        {
            Core.Common.Logger.Default.Debug("YCT_JRQQQ");
            try
            {
                var url = "https://www.vendor.example/qq.html";
                // Shell execution hands the address to the system's default handler; if that
                // fails, the user is told to join the group manually.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(url) { UseShellExecute = true });
            }
            catch (Exception Ex)
            {
                ACadHelper.WriteInfoMessage("自动唤起QQ失败，请手工加群：{0}", "123456789");
                new ExceptionAnalyticsItem(Ex).UploadAsync();
            }
            finally
            {
                new EventAnalyticsItem("菜单点击", "点击", "加入QQ群").UploadAsync();
            }
        }

        [CommandMethod("YCT_FXYCT")]
        public virtual void Share()
        {
            Core.Common.Logger.Default.Debug("YCT_FXYCT");
            try
            {
                ShareForm shareForm = new ShareForm();
                // Shown modeless, with the host's main window handle wrapped as the owner.
                shareForm.Show(new WinWrap(Application.MainWindow.Handle));
            }
            catch (Exception Ex)
            {
                // No message is shown to the user here; the failure is only uploaded.
                new ExceptionAnalyticsItem(Ex).UploadAsync();
            }
            finally
            {
                new EventAnalyticsItem("菜单点击", "点击", "分享").UploadAsync();
            }
        }
    }
}
