/*
 * Defines two CAD commands: one opens a web page through the shell, and the other shows a share
 * window over the application's main window. Each reports any exception to analytics, and its
 * finally block uploads a menu-click event whether or not the action worked.
 */
using Gssoft.Gscad.Runtime;
using System;
using Application = Gssoft.Gscad.ApplicationServices.Core.Application;

namespace Welnolia.Tormetro
{
    class AboutCommands : CommandsBase
    {
        [CommandMethod("YCT_JRQQQ")]
        public virtual void JiaruQQqun()
        {
            try
            {
                // UseShellExecute lets the operating system open the address with its default
                // handler. If that fails, the catch prints a group number for joining by hand.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("https://vendor.example/qq.html") { UseShellExecute = true });
            }
            catch(System.Exception ex)
            {
                GcadHelper.WriteInfoMessage("自动唤起QQ失败，请手工加群：{0}", new object[] { "123456789" });
                new Core.Analytics.ExceptionAnalyticsItem(ex).UploadAsync();
            }
            finally
            {
                new Core.Analytics.EventAnalyticsItem("菜单点击", "点击", "加入QQ群").UploadAsync();
            }
        }

        [CommandMethod("YCT_FXYCT")]
        public virtual void Share()
        {
            try
            {
                var form = new Views.Window.ShareForm();
                // Wrapping the main window's handle makes the CAD window the owner of the form.
                form.Show(new Views.Window.WinWrap(Application.MainWindow.Handle));
            }
            catch (System.Exception ex)
            {
                new Core.Analytics.ExceptionAnalyticsItem(ex).UploadAsync();
            }
            finally
            {
                // This runs after the catch as well, so a click is recorded even when the form
                // fails to open.
                new Core.Analytics.EventAnalyticsItem("菜单点击", "点击", "分享").UploadAsync();
            }
        }
    }
}
