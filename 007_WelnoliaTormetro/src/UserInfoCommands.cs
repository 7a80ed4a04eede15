/*
 * Registers the YCT_DL command. If the user is already logged in, the command prints a message;
 * otherwise it opens the login form as a dialog owned by the main CAD window. Errors are echoed to
 * the command line, logged and uploaded. A menu-click analytics event is uploaded in every case
 * through finally.
 */
using System;
using Welnolia.Tormetro.Core.Analytics;
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Core.Login;
using Welnolia.Tormetro.Views;
using Welnolia.Tormetro.Views.Properties;
using Welnolia.Tormetro.Views.Window;
using EvnoTec.ZaldeLix.ApplicationServices;
using EvnoTec.ZaldeLix.Geometry;
using EvnoTec.ZaldeLix.Runtime;


namespace Welnolia.Tormetro
{
    class UserInfoCommands : CommandsBase
    {
        [CommandMethod("YCT_DL")]
        public void Login()
        {
            try
            {
                if(LoginHelper.Instance.IsLogin)
                    CyvovelHelper.WriteInfoMessage(Resources.logined);
                else
                {
                    using (WxLoginForm frm = new WxLoginForm())
                    {
                        frm.ShowInTaskbar = true;
                        // The main window handle is wrapped and passed as the dialog owner, so the
                        // form opens modal to the CAD window.
                        frm.ShowDialog(new WinWrap(Application.MainWindow.Handle));
                    }
                }
            }
            catch (System.Exception ex)
            {
                CyvovelHelper.WriteInfoMessage(ex.Message);
                Logger.Default.Error(ex);
                new ExceptionAnalyticsItem(ex, "", false).UploadAsync();

            }
            finally
            {
                // This runs whether login was shown, skipped or failed.
                new EventAnalyticsItem("菜单点击", "点击", "登录").UploadAsync();

            }

        }

    }

}
