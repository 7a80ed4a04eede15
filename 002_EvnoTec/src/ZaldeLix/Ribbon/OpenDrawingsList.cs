/*
 * Ribbon menu button that lists every open drawing and activates the one the user picks. The items
 * are rebuilt from the document manager each time the drop-down opens and cleared when it closes.
 * Each item invokes one class-wide routed command, whose handler finds the document by the name
 * stored in the item's Tag. The command is bound once for all controls, so it can always execute.
 */
using EvnoTec.Windows;
using System.Windows.Input;
using EvnoTec.ZaldeLix.ApplicationServices;
using System.Windows.Controls;
using Application = EvnoTec.ZaldeLix.ApplicationServices.Core.Application;

namespace EvnoTec.ZaldeLix.Ribbon
{
    internal class OpenDrawingsList : RibbonMenuButton
    { // internal class OpenDrawingsList : RibbonMenuButton

        static OpenDrawingsList()
        { // OpenDrawingsList()
            // Created once per type; every instance's items share this command through the
            // CurrentDrawing property.
            CurrentDrawingCommand = new RoutedCommand("CurrentDrawing", typeof(OpenDrawingsList));
            // Registering the binding on Control means any control the command is routed through
            // handles it, with no per-instance binding.
            CommandManager.RegisterClassCommandBinding(typeof(Control), 
                    new CommandBinding(CurrentDrawingCommand, OnCurrentDrawingCommand, MenuItemCanExecute));
        } // OpenDrawingsList()


        private static RoutedCommand CurrentDrawingCommand = null;
        public RoutedCommand CurrentDrawing
        { // RoutedCommand CurrentDrawing
            get
            { // RoutedCommand get
                return CurrentDrawingCommand;
            } // RoutedCommand get
        } // RoutedCommand CurrentDrawing

        public static void OnCurrentDrawingCommand(object sender, ExecutedRoutedEventArgs args)
        { // public static void OnCurrentDrawingCommand(object sender, ExecutedRoutedEventArgs args)
            Document mdiDoc = Application.DocumentManager.MdiActiveDocument;
            // Does nothing when there is no active document.
            if (mdiDoc == null || mdiDoc.Name.Equals(args.Parameter))
            {
                return;
            }

            DocumentCollection docManager = Application.DocumentManager;
            // When document switching is disabled, a pick is ignored.
            if (!docManager.DocumentActivationEnabled)
            {
                return;
            }

            foreach (Document doc in docManager)
            {
                // The parameter is expected to be a RibbonMenuItem whose Tag holds the document
                // name set in UpdateItem.
                if (doc.Name.Equals(((RibbonMenuItem)args.Parameter).Tag))
                {
                    // Only documents with a live window handle are activated; the loop stops at
                    // the first name match either way.
                    if (doc.Window != null && doc.Window.Handle != System.IntPtr.Zero)
                    {
                        Application.DocumentManager.MdiActiveDocument = doc;
                    }
                    break;
                }
            }
        } // public static void OnCurrentDrawingCommand(object sender, ExecutedRoutedEventArgs args)

        private static void MenuItemCanExecute(object sender, CanExecuteRoutedEventArgs args)
        {
            // Always enabled, so items are never greyed out.
            args.CanExecute = true;
        }

        public OpenDrawingsList()
        { // OpenDrawingsList()
            this.ListButtonStyle = RibbonListButtonStyle.ListMenu;
            this.DropDownOpened += new System.EventHandler<System.EventArgs>(OpenDrawingsList_Opened);
            this.DropDownClosed += new System.EventHandler<System.EventArgs>(OpenDrawingsList_Closed);
        } // OpenDrawingsList()

        private void OpenDrawingsList_Opened(object sender, System.EventArgs e)
        {
            UpdateItem();
        }

        private void OpenDrawingsList_Closed(object sender, System.EventArgs e)
        {
            this.Items.Clear();
        }

        private void UpdateItem()
        { // private void UpdateItem()
            // Clearing first keeps a reopened list from holding duplicate items.
            this.Items.Clear();

            DocumentCollection docCol = Application.DocumentManager;
            Document curDoc = Application.DocumentManager.MdiActiveDocument;
            foreach (Document doc in docCol)
            {
                RibbonMenuItem item = new RibbonMenuItem();
                item.Tag = doc.Name;
                string name = doc.Name;
                // Doubles each underscore, e.g. "a_b.dwg" shows as "a__b.dwg" in text; in WPF text
                // a single underscore marks an access key.
                item.Text = name.Replace("_", "__");
                item.IsCheckable = true;
                item.CommandHandler = this.CurrentDrawing;
                item.IsToolTipEnabled = false;
                item.Tag = doc.Name;
                // Names are compared case-sensitively, so only the active document is shown
                // checked.
                if (curDoc != null && curDoc.Name.Equals(doc.Name))
                {
                    item.IsChecked = true;
                }
                this.Items.Add(item);
            }
        } // private void UpdateItem()
    } // internal class OpenDrawingsList : RibbonMenuButton
}
