/*
 * Two CAD commands open outside content. The first launches a web page through the shell, and the
 * second shows a sharing window parented to the CAD main window. Both upload any exception to
 * analytics. Their finally block then records a menu-click event, so the click is logged whether
 * or not the action worked.
 */
using GrxCAD.ApplicationServices;
using GrxCAD.Runtime;
using System;
using Welnolia.Tormetro.Core.Analytics;
using Welnolia.Tormetro.Views.Window;
using Exception = System.Exception;

namespace Welnolia.Tormetro
{
    class AboutCommands : CommandsBase
    {
        [CommandMethod("YCT_JRQQQ")]
        public virtual void JiaruQQqun()
        {
            try
            {
                System.Diagnostics.ProcessStartInfo psi = new System.Diagnostics.ProcessStartInfo("https://cadplugin.example/qq.html");
                // Process.Start opens a URL in the default browser only when UseShellExecute is
                // true.
                psi.UseShellExecute = true;
                System.Diagnostics.Process.Start(psi);
            }
            catch (Exception ex)
            {
                // If the page cannot be opened, a console message gives the user a fallback value
                // instead.
                GcadHelper.WriteInfoMessage("自动唤起QQ失败，请手工加群：{0}", "123456789");
                ExceptionAnalyticsItem item = new ExceptionAnalyticsItem(ex);
                item.UploadAsync();
            }
            finally
            {
                EventAnalyticsItem item = new EventAnalyticsItem("菜单点击", "点击", "加入QQ群");
                item.UploadAsync();
            }
        }

        [CommandMethod("YCT_FXYCT")]
        public virtual void Share()
        {
            try
            {
                ShareForm sf = new ShareForm();
                var wrap = new WinWrap(Application.MainWindow.Handle);
                sf.Show(wrap);
            }
            catch (Exception ex)
            {
                ExceptionAnalyticsItem item = new ExceptionAnalyticsItem(ex);
                item.UploadAsync();
            }
            finally
            {
                EventAnalyticsItem item = new EventAnalyticsItem("菜单点击", "点击", "分享");
                item.UploadAsync();
            }
        }
    }
}
