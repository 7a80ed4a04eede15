/*
 * Shows ZwWPFMessageBox dialogs through two static methods, one that takes text, caption, buttons
 * and icon and one that takes text only. Each method returns the button the user chose.
 */
using System.Windows;
using System.Windows.Controls;

namespace WelroVex
{
    /// <summary>
    /// 自定义的MessageBox,
    /// static类型的方法 用于替代标准的MessageBox
    /// </summary>
   public static class MessageBoxUtility
    {
       /// <summary>
       /// show多个按钮 的MessageBox
       /// </summary>
       public static MessageBoxResult MsgBox(string text, string caption, MessageBoxButton buttons, MessageBoxImage icon)
       { 
           ZwWPFMessageBox msgbox=new ZwWPFMessageBox(text, caption, buttons,icon);
           // ShowDialog blocks until the dialog closes, so Result is read only after the user has
           // answered.
           msgbox.ShowDialog();
           return msgbox.Result; 
       }
       /// <summary>
       /// show 单个按钮的MessageBox
       /// </summary>
        public static MessageBoxResult MsgBox(string text)
        {
            ZwWPFMessageBox msgbox = new ZwWPFMessageBox(text);
            msgbox.ShowDialog();
            return msgbox.Result;
        }
    }
}
