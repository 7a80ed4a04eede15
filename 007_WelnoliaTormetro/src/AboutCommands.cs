/*
 * Registers two host editor commands. One opens a web address through the shell, and if that
 * throws it prints a fallback message with a group number. The other shows a sharing form owned by
 * the host's main window. Both upload any caught exception, and each uploads its menu-click event
 * in finally, so the event is recorded whether or not the action succeeded.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Forms;
using Welnolia.Tormetro.Core.Analytics;
using Welnolia.Tormetro.Views;
using Welnolia.Tormetro.Views.Window;
using EvnoTec.ZaldeLix.ApplicationServices;
using EvnoTec.ZaldeLix.DatabaseServices;
using EvnoTec.ZaldeLix.EditorInput;
using EvnoTec.ZaldeLix.Geometry;
using EvnoTec.ZaldeLix.Runtime;
using AcApp = EvnoTec.ZaldeLix.ApplicationServices.Application;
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
                // UseShellExecute lets the operating system open the address with its default
                // handler instead of trying to run it as an executable.
                Process.Start(new ProcessStartInfo("https://product.example/qq.html") { UseShellExecute = true });
            }
            catch (Exception e)
            {
                CyvovelHelper.WriteInfoMessage("自动唤起QQ失败，请手工加群：{0}", "123456789");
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
                var shareForm = new ShareForm();
                // The host's main window handle is wrapped and passed to Show, which makes the
                // host window the owner of this non-modal form.
                shareForm.Show(new WinWrap(AcApp.MainWindow.Handle));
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
