/*
 * Registers the YCT_DL login command. It shows a message when the user is already logged in and
 * otherwise opens a modal login window.
 */
using System;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Runtime;
using Welnolia.Tormetro.Core.Analytics;
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Core.Login;
using Welnolia.Tormetro.Views;
using Welnolia.Tormetro.Views.Window;

namespace Welnolia.Tormetro
{
    internal class UserInfoCommands:CommandsBase
    {
        [CommandMethod("YCT_DL")]
        public void Login()
        {
            try
            {
                if (LoginHelper.Instance.IsLogin)
                {
                    ACadHelper.WriteInfoMessage(Views.Properties.Resources.logined);
                }
                else
                {
                    using (WxLoginForm wxf = new WxLoginForm())
                    {
                        wxf.ShowInTaskbar = true;
                        // WinWrap around AutoCAD's main window handle makes that window the
                        // dialog's owner.
                        wxf.ShowDialog(new WinWrap(Application.MainWindow.Handle));
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Errors are shown on the command line, logged and reported, but not rethrown.
                ACadHelper.WriteInfoMessage(ex.Message);
                Logger.Default.Error(ex);
                new ExceptionAnalyticsItem(ex,"").UploadAsync();
            }
            finally
            {
                // Runs in finally, so the click event is uploaded on every call: when already
                // logged in, after the dialog, or after an error.
                new EventAnalyticsItem(
                    "菜单点击",
                    "点击",
                    "登录",
                    0).UploadAsync();
            }
        }
    }
}
