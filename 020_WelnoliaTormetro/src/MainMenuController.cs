/*
 * A process-wide holder that creates the COM and ribbon menu controllers and sets up the context
 * menu and selection handling. After that, it re-runs the COM menu setup every 10 seconds through
 * a Windows Forms timer.
 */
using Autodesk.AutoCAD.Windows;
using System;

using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Core.Analytics;

using Autodesk.AutoCAD.Windows.Data;


namespace Welnolia.Tormetro
{
    class MainMenuController
    {
        public ComMenuController ComMenu { get; private set; } = new ComMenuController();
        public RobbinMenuController RobbinMenu { get; private set; } = new RobbinMenuController();

        private System.Windows.Forms.Timer _timer;
        private bool _isProcessing = false;
        /// <summary>
        /// Created on first access to Instance. The constructor performs all menu setup, so that
        /// first access triggers it.
        /// </summary>
        private static MainMenuController _instance = null;
        public static MainMenuController Instance
        {
            get
            {
                if(_instance == null)
                {
                    _instance = new MainMenuController();
                }
                return _instance;
            }
        }

        private MainMenuController()
        {
            _timer = new System.Windows.Forms.Timer();
            // The interval is in milliseconds, so 10000 means a tick every 10 seconds.
            _timer.Interval = 10000;
            _timer.Tick += _timer_Tick;

            ComMenu.Init();
            RobbinMenu.Init();

            // 初始化右键菜单
            MainMenu.YCTContextMenu.Instance.Initialize();
            Operation.SelectionOperation.Instance.Initialize();

            // Enabled last, so the first tick can only come after the initial setup above.
            _timer.Enabled = true;
        }

        private void _timer_Tick(object sender, EventArgs e)
        {
            // Skips a tick while an earlier one is still running Init.
            if (_isProcessing) return;
            try
            {
                _isProcessing = true;
                ComMenu.Init();
            }
            catch(System.Exception ex)
            {
                Logger.Default.Error("加载COM菜单失败", ex);
            }
            finally
            {
                _isProcessing = false;
            }
        }
    }
}
