/*
 * Two menu commands: one opens a web page through the shell, the other shows a sharing form on the
 * host's main window. Each catches any exception and uploads it as an exception analytics item,
 * then uploads a click event in finally, so the click is recorded whether or not the action
 * failed.
 */
using Welnolia.Tormetro.Core.Analytics;
using Welnolia.Tormetro.Core.JsonModels;
using Welnolia.Tormetro.Core.Utils;
using Welnolia.Tormetro.Service.Message;
using Welnolia.Tormetro.Views.Window;
using System;
using System.Diagnostics;
using EvnoTec.ZaldeLix.ApplicationServices.Core;
using EvnoTec.ZaldeLix.DatabaseServices;
using EvnoTec.ZaldeLix.EditorInput;
using EvnoTec.ZaldeLix.Runtime;
using DialogResult = System.Windows.Forms.DialogResult;

namespace Welnolia.Tormetro
{
    internal class AboutCommands : CommandsBase
    {
        [CommandMethod("YCT_JRQQQ")]
        public virtual void JiaruQQqun()
        {
            try
            {
                // UseShellExecute set to true lets the URL open in the default handler instead of
                // being started as an executable.
                System.Diagnostics.Process.Start(new ProcessStartInfo("https://product-site.example/qq.html")
                {
                    UseShellExecute = true
                });
            }
            catch (Exception e)
            {
                // When the launch throws, the user is told to join the group manually, with the
                // group number passed as the format argument.
                CyvovelHelper.WriteInfoMessage("自动唤起QQ失败，请手工加群：{0}", "123456789");
                new ExceptionAnalyticsItem(e).UploadAsync();
            }
            finally
            {
                //统计分析：点击事件
                new EventAnalyticsItem("菜单点击", "点击", "加入QQ群").UploadAsync();
            }
        }

        [CommandMethod("YCT_FXYCT")]
        public virtual void Share()
        {
            try
            {
                var form = new ShareForm();
                // The host's main window handle is wrapped and passed as the owner of this
                // modeless form.
                form.Show(new WinWrap(Application.MainWindow.Handle));
            }
            catch (Exception e)
            {
                new ExceptionAnalyticsItem(e).UploadAsync();
            }
            finally
            {
                //统计分析：点击事件
                new EventAnalyticsItem("菜单点击", "点击", "分享").UploadAsync();
            }
        }
    }
}
