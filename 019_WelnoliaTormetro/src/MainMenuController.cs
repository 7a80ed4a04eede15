/*
 * Lazily creates a single controller that installs the product's menus and selection handling,
 * then reruns the COM menu setup every ten seconds so the menu is put back if it leaves the menu
 * bar. The constructor runs ComMenu.Init once before the timer is enabled, and each tick runs it
 * again.
 */
using System;
using System.Threading;
using GrxCAD.EditorInput;
using Welnolia.Tormetro.Core.Analytics;
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Operation;
using Welnolia.Tormetro.Views;

namespace Welnolia.Tormetro
{
    internal class MainMenuController
    {
        private System.Windows.Forms.Timer _timer;
        private bool _isProcessing = false; // 防止重复处理
        private static MainMenuController _instance;
        public static MainMenuController Instance { get => _instance ?? (_instance = new MainMenuController()); }


        /// <summary>
        /// COM菜单
        /// </summary>
        public ComMenuController ComMenu { get; private set; } = new ComMenuController();

        /// <summary>
        /// 构造函数
        /// </summary>
        private MainMenuController()
        {
            _timer = new System.Windows.Forms.Timer {Interval = 10000};// 10秒
            _timer.Tick += _timer_Tick;

            ComMenu.Init();

            //菜单初始化
            MainMenu.YCTContextMenu.Instance.Initialize();

            //框选操作
            SelectionOperation.Instance.Initialize();

            // Enabled last, so the first tick comes only after the initial menu, context menu and
            // selection setup are done; a Windows Forms timer raises Tick on the creating thread's
            // message loop.
            _timer.Enabled = true;
            
        }

        private void _timer_Tick(object sender, EventArgs e)
        {
            // 如果正在处理中，则跳过本次执行
            if (_isProcessing)
            {
                return;
            }

            try
            {
                _isProcessing = true; // 标记为处理中

                ComMenu.Init();
            }
            catch (Exception ex)
            {
                Logger.Default.Error("加载COM菜单失败", ex);
            }
            finally
            {
                _isProcessing = false; // 处理完成，重置标记
            }
        }




    }
}
