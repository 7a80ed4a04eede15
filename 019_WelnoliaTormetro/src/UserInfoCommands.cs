/*
 * Registers the YCT_DL CAD command. If LoginHelper already reports a login, it writes a message.
 * Otherwise it shows WxLoginForm as a modal dialog owned by the CAD main window. Any exception is
 * shown, logged and uploaded, and a click event is uploaded in every case.
 */
using GrxCAD.ApplicationServices;
using GrxCAD.EditorInput;
using GrxCAD.Runtime;
using System;
using Welnolia.Tormetro.Core.Analytics;
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Core.Login;
using Welnolia.Tormetro.Views;
using Welnolia.Tormetro.Views.Properties;
using Welnolia.Tormetro.Views.Window;

namespace Welnolia.Tormetro
{
    class UserInfoCommands : CommandsBase
    {
        /// <summary>
        /// 登录命令
        /// </summary>
        [CommandMethod("YCT_DL")]
        public void Login()
        {
            try
            {
                if (LoginHelper.Instance.IsLogin)
                {
                    GcadHelper.WriteInfoMessage(Resources.logined);
                }
                else
                {
                    using (WxLoginForm form = new WxLoginForm())
                    {
                        form.ShowInTaskbar = true;
                        // The CAD main window's handle is passed as the owner, and ShowDialog
                        // blocks the command until the form closes.
                        form.ShowDialog(new WinWrap(Application.MainWindow.Handle));
                    }
                }
            }
            catch (System.Exception ex)
            {
                GcadHelper.WriteInfoMessage(ex.Message);
                Logger.Default.Error(ex);
                new ExceptionAnalyticsItem(ex).UploadAsync();
            }
            finally
            {
                // Runs after a login, a skipped login or a failure alike, so each invocation is
                // counted once.
                new EventAnalyticsItem("菜单点击", "点击", "登录").UploadAsync();
            }
        }
    }
}
