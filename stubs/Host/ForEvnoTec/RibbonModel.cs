// Stand-in for the host's ribbon item model (EvnoTec.Windows): the items the ribbon, the application
// menu and the quick-access toolbar are built from. Called members only; items carry their values,
// the host's ribbon control that draws them is not part of the stand-in.
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Windows.Media;
using EvnoTec.ZaldeLix.Customization;
using EvnoTec.Internal.Windows;

namespace EvnoTec.Windows
{
    public partial class RibbonItem
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Text { get; set; }
        public string Description { get; set; }
        public ImageSource Image { get; set; }
        public object Tag { get; set; }
        public object ToolTip { get; set; }
        public bool IsVisible { get; set; } = true;
        public bool IsEnabled { get; set; } = true;

        /// <summary>Copies the common item values of source.</summary>
        public virtual void CopyFrom(RibbonItem source)
        {
            if (source == null)
                return;
            Id = source.Id;
            Name = source.Name;
            Text = source.Text;
            Description = source.Description;
            Image = source.Image;
            Tag = source.Tag;
            ToolTip = source.ToolTip;
            IsVisible = source.IsVisible;
            IsEnabled = source.IsEnabled;
        }

        /// <summary>A new item of the same type holding this item's values.</summary>
        public RibbonItem Clone()
        {
            var clone = (RibbonItem)Activator.CreateInstance(GetType(), true);
            clone.CopyFrom(this);
            return clone;
        }
    }

    public class RibbonItemCollection : Collection<RibbonItem>
    {
    }

    public class RibbonCommandItem : RibbonItem
    {
        public object CommandParameter { get; set; }
        public ICommand CommandHandler { get; set; }
        public bool IsChecked { get; set; }

        public override void CopyFrom(RibbonItem source)
        {
            base.CopyFrom(source);
            if (source is RibbonCommandItem command)
            {
                CommandParameter = command.CommandParameter;
                CommandHandler = command.CommandHandler;
                IsChecked = command.IsChecked;
            }
        }
    }

    public class RibbonCommandButton : RibbonCommandItem
    {
    }

    public partial class RibbonButton : RibbonCommandButton
    {
    }

    public class RibbonToggleButton : RibbonButton
    {
    }

    public enum RibbonListButtonStyle
    {
        SplitButton,
        List,
        ListMenu
    }

    public class RibbonListButton : RibbonButton
    {
        public RibbonItemCollection Items { get; } = new RibbonItemCollection();
        public RibbonListButtonStyle ListButtonStyle { get; set; }
    }

    public class RibbonMenuButton : RibbonListButton
    {
        public event EventHandler<EventArgs> DropDownOpened;
        public event EventHandler<EventArgs> DropDownClosed;

        /// <summary>The host's ribbon calls these as the drop-down opens and closes.</summary>
        public void OnDropDownOpened() => DropDownOpened?.Invoke(this, EventArgs.Empty);
        public void OnDropDownClosed() => DropDownClosed?.Invoke(this, EventArgs.Empty);
    }

    public class RibbonMenuItem : RibbonCommandItem
    {
        public bool IsCheckable { get; set; }
        public bool IsToolTipEnabled { get; set; } = true;
        public RibbonItemCollection Items { get; } = new RibbonItemCollection();
    }

    public class ApplicationMenuItem : RibbonMenuItem
    {
        public bool HasItems => Items.Count > 0;
        public bool IsSplit { get; set; }
    }

    public class RibbonFoldPanel : RibbonItem
    {
        public RibbonItemCollection Items { get; } = new RibbonItemCollection();
    }

    public partial class RibbonRowPanel : RibbonItem
    {
        public RibbonItemCollection Items { get; } = new RibbonItemCollection();
    }

    public class RibbonCombo : RibbonItem
    {
        public event EventHandler<EventArgs> DropDownOpened;
        public event EventHandler<EventArgs> DropDownClosed;

        public void OnDropDownOpened() => DropDownOpened?.Invoke(this, EventArgs.Empty);
        public void OnDropDownClosed() => DropDownClosed?.Invoke(this, EventArgs.Empty);
    }

    public class RibbonGallery : RibbonCombo
    {
    }

    public class RibbonSlider : RibbonItem
    {
    }

    public class RibbonSpinner : RibbonItem
    {
    }

    public class RibbonSeparator : RibbonItem
    {
    }

    public partial class RibbonTab
    {
        public object Tag { get; set; }
    }

    public partial class RibbonPanelSource
    {
        public object Tag { get; set; }
    }

    public class RibbonPanel
    {
        public RibbonPanelSource Source { get; set; }
        public RibbonTab Tab { get; set; }
    }

    public class RibbonToolTip
    {
        public string Title { get; set; }
        public object Content { get; set; }
        public string Command { get; set; }
        public object CustomContent { get; set; }
    }

    /// <summary>One hit of the ribbon / application-menu search.</summary>
    public class SearchResult : RibbonCommandItem
    {
        public string Path { get; set; }
        public string GroupName { get; set; }
        public FindResultData.RelativeMatchType RelativeMatchType { get; set; }
        public Uri HelpSource { get; set; }
        public string HelpTopic { get; set; }
        public BindingForCheckResult IsCheckedBindingTarget { get; set; }
    }

    /// <summary>A search hit that runs a menu macro.</summary>
    public class MacroResultItem : RibbonCommandItem
    {
        public MacroResultItem(RibbonMenuMacro macro)
        {
            Macro = macro;
        }

        public RibbonMenuMacro Macro { get; }
    }

    /// <summary>The check state a toggle search hit writes to.</summary>
    public class BindingForCheckResult
    {
        public bool IsChecked { get; set; }
    }

    public interface ISearchResults
    {
        bool IsSearchCanceled { get; }
    }
}

namespace EvnoTec.ZaldeLix.Customization
{
    /// <summary>A menu macro of the customization file.</summary>
    public class RibbonMenuMacro
    {
        public string Name { get; set; }
        public string Command { get; set; }
        public string CLICommand { get; set; }
        public string UserTag { get; set; }
        public CommandToolTipData ToolTipData { get; set; }
    }

    public class CommandToolTipData
    {
        public string Title { get; set; }
        public string BasicContent { get; set; }
        public string HelpSource { get; set; }
        public string HelpTopic { get; set; }
        public string CLICommand { get; set; }
    }

    /// <summary>A workspace's quick-access toolbar.</summary>
    public class WorkspaceQuickAccessToolbar
    {
    }

    public interface IDbComponentHostService
    {
        string GetString(string id);
        object GetSystemVariable(string name);
        void SetSystemVariable(string name, object value);
        int ConvertMnuToCUIX(string fileName);
    }
}
