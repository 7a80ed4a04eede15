/*
 * A lazily created singleton that, on first access to Instance, builds the COM menu, the ribbon,
 * the context menu and the selection operation. It then starts a 10-second WinForms timer that
 * calls ComMenu.Init again, so the COM menu is restored if it goes missing. Instance has no
 * locking, and the timer raises Tick on the thread's message loop.
 */
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.MainMenu;
using Welnolia.Tormetro.Operation;
using System.Windows.Forms;

namespace Welnolia.Tormetro
{
    class MainMenuController
    {
        private System.Windows.Forms.Timer _timer;

        private bool _isProcessing;
        public ComMenuController ComMenu { get; private set; } = new ComMenuController();

        public RobbinMenuController RobbinMenu { get; private set; } = new RobbinMenuController();


        private static MainMenuController _instance;
        public static MainMenuController Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new MainMenuController();
                }

                return _instance;
            }
        }

        private MainMenuController()
        {
            _timer = new Timer();
            // The interval is in milliseconds, so 10000 gives a 10-second period.
            _timer.Interval = 10000;
            _timer.Tick += _timer_Tick;

            ComMenu.Init();
            RobbinMenu.Init();

            YCTContextMenu.Instance.Initialize();
            SelectionOperation.Instance.Initialize();

            // The timer starts only after the initial menus have been built.
            _timer.Enabled = true;

        }

        private void _timer_Tick(object sender, System.EventArgs e)
        {
            // Skips a tick that arrives while a previous Init is still running.
            if (_isProcessing)
            {
                return;
            }

            try
            {
                _isProcessing = true;
                ComMenu.Init();
            }
            catch (System.Exception ex)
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
