/*
 * Keeps one lazily created controller that builds the COM menu, the context menu and the selection
 * operation. Its constructor then starts a ten-second Windows Forms timer whose Tick calls
 * ComMenu.Init again. A flag stops a tick from starting while an earlier Init has not returned,
 * and any exception is logged rather than stopping the timer.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;
using GrxCAD.Interop;
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Core.Handler;
using Welnolia.Tormetro.Core.Message.Binding;
using Welnolia.Tormetro.Core.Models;
using Welnolia.Tormetro.DotNetPart.Xeds;
using Welnolia.Tormetro.DotNetPart.MainMenu;
using Welnolia.Tormetro.Generation;
using Welnolia.Tormetro.Installation;
using Welnolia.Tormetro.Layer;
using Welnolia.Tormetro.Operation;
using Welnolia.Tormetro.Supervisor;
using Welnolia.Tormetro.MainMenu;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace Welnolia.Tormetro
{
    internal class MainMenuController
    {
        private System.Windows.Forms.Timer _timer;
        private bool _isProcessing = false;

        private static MainMenuController _instance;
        public static MainMenuController Instance
        {
            get
            {
                // The instance, and with it all menu setup, is created on the first read of
                // Instance.
                if (_instance == null)
                {
                    _instance = new MainMenuController();
                }
                return _instance;
            }
        }
        private MainMenuController()
        {
            //主菜单
           
            _timer = new System.Windows.Forms.Timer();
            _timer.Interval = 10000;
            this._timer.Tick += new EventHandler(this._timer_Tick);
            // ComMenu is already set here because its property initializer runs before the
            // constructor body.
            ComMenu.Init();
            Welnolia.Tormetro.MainMenu.YCTContextMenu.Instance.Initialize();
            Welnolia.Tormetro.Operation.SelectionOperation.Instance.Initialize();
            // The timer is enabled last, so the first repeat of Init comes ten seconds after setup
            // ends.
            _timer.Enabled = true;
        }
        public ComMenuController ComMenu { get; private set; } = new ComMenuController();
        void _timer_Tick(object sender, EventArgs e)
        {
            // If Init lets this handler run again before returning, that tick is skipped.
            if (_isProcessing)
                return;

            try
            {
                _isProcessing = true;
                
                ComMenu.Init();
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed, so the next tick tries again.
                Logger.Default.Error("加载COM菜单失败", ex);
            }
            finally
            {
                _isProcessing = false;
            }
        }

       
    }
}
