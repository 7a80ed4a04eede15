/*
 * Executes ribbon and menu commands by checking the parameter type in a fixed order:
 * ApplicationMenuItem, then SearchResult, then plain RibbonItem. A menu item with a string
 * CommandParameter sends that string as a command. A search result tagged with a command item runs
 * its macro, flips its toggle state, or re-enters Execute with the item. A search result pointing
 * at a panel activates that panel's tab. A RibbonItem with Id "ID_Help" opens help. CanExecute
 * always returns true. CanExecuteChanged is raised only by the paths that reach the end of
 * Execute.
 */
using System;
using System.Windows.Input;
using EvnoTec.Windows;
using EvnoTec.Internal.Windows;
using EvnoTec.ZaldeLix.Internal.Windows;
using EvnoTec.ZaldeLix.Ribbon;

namespace EvnoTec.ZaldeLix.Windows
{
    internal class RibbonCommandHandler : ICommand
    {
        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            ApplicationMenuItem menuItem = parameter as ApplicationMenuItem;
            if (menuItem == null)
            {
                SearchResult searchResult = parameter as SearchResult;
                RibbonItem item;
                if (searchResult == null)
                {
                    item = parameter as RibbonItem;
                    if (item == null)
                    {
                        // Any parameter that is none of the three handled types is ignored, and no
                        // event is raised.
                        return;
                    }
                }
                else
                {
                    RibbonCommandItem commandItem = searchResult.Tag as RibbonCommandItem;
                    if (commandItem != null)
                    {
                        // Toggle buttons skip command execution and go to the check-state flip
                        // below.
                        if (!(commandItem is RibbonToggleButton))
                        {
                            MacroResultItem macroItem = commandItem as MacroResultItem;
                            if (macroItem != null)
                            {
                                // Macro results run the macro's command string under the command
                                // item's Id, with the application menu as host.
                                RibbonUtil.SendStringToExecute(macroItem.Macro.Command, commandItem.Id, RibbonItemHost.ApplicationMenu, true);
                                return;
                            }
                            // Re-entering Execute with the command item sends it through the type
                            // checks again, so it is handled as a plain ribbon item.
                            Execute(commandItem);
                            return;
                        }

                        BindingForCheckResult checkBinding = searchResult.IsCheckedBindingTarget;
                        if (checkBinding != null)
                        {
                            // Sets the bound state to the opposite of the item's current
                            // IsChecked; a result without a binding target changes nothing.
                            checkBinding.IsChecked = !commandItem.IsChecked;
                        }
                        return;
                    }

                    RibbonPanel panel = searchResult.CommandParameter as RibbonPanel;
                    if (panel != null)
                    {
                        // Switches tabs only when both the panel's tab and the palette set exist;
                        // otherwise the selection does nothing.
                        if (panel.Tab != null && RibbonServices.RibbonPaletteSet != null)
                        {
                            RibbonServices.RibbonPaletteSet.RibbonControl.ActiveTab = panel.Tab;
                        }
                        return;
                    }
                    // The search result itself is used as the ribbon item; this hard cast throws
                    // InvalidCastException if it is not one.
                    item = (RibbonItem)parameter;
                }

                // Any other Id on this path does nothing except raise CanExecuteChanged below.
                if (item.Id == "ID_Help")
                {
                    EvnoTec.ZaldeLix.ApplicationServices.Application.InvokeHelp(null, "");
                }
            }
            else if (menuItem.CommandParameter != null && menuItem.CommandParameter is string)
            {
                RibbonUtil.SendStringToExecute(menuItem.CommandParameter as string, menuItem.Id, RibbonItemHost.ApplicationMenu, true);
            }

            // Every early return above skips this notification.
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
