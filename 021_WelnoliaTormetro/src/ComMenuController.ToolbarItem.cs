/*
 * Exposes a toolbar item through the GcadToolbarItem interface by forwarding every method and
 * property to the wrapped gcadToolbarItem object. Reads and writes of Name, TagString and Macro
 * pass straight through, so changes land on the underlying item at once. Parent and Flyout re-wrap
 * the toolbars they return as YctGcadToolbar.
 */
using GrxCAD.Interop;
using System;

namespace Welnolia.Tormetro
{
    internal partial class ComMenuController : MenuControllerBase
    {
        private partial class YctGcadToolbarItem:GcadToolbarItem,IGcadToolbarItem
        {
            /// <summary>
            /// Both out parameters are filled by the underlying item's own GetBitmaps call, with
            /// nothing added here.
            /// </summary>
            public void GetBitmaps(out string SmallIconName, out string LargeIconName)
            {
                this.gcadToolbarItem.GetBitmaps(out SmallIconName, out LargeIconName);
            }
            public void SetBitmaps(string SmallIconName, string LargeIconName)
            {
                this.gcadToolbarItem.SetBitmaps(SmallIconName, LargeIconName);
            }
            public void AttachToolbarToFlyout(string MenuGroupName, string ToolbarName)
            {
                this.gcadToolbarItem.AttachToolbarToFlyout(MenuGroupName, ToolbarName);
            }

            /// <summary>
            /// The gcadToolbarItem field is not cleared here, so later calls on this wrapper still
            /// go to the same underlying item.
            /// </summary>
            public void Delete()
            {
                this.gcadToolbarItem.Delete();
            }
            public GcadApplication Application
            {
                get
                {
                    return this.gcadToolbarItem.Application;
                }
            }
            public GcadToolbar Parent
            {
                get
                {
                    // Each read builds a new YctGcadToolbar, so two reads return different wrapper
                    // instances and reference equality between them does not hold.
                    return new YctGcadToolbar(this.gcadToolbarItem.Parent);
                }
            }
            public string Name
            {
                get
                {
                    return this.gcadToolbarItem.Name;
                }
                set
                {
                    this.gcadToolbarItem.Name = value;
                }
            }
            public string TagString
            {
                get
                {
                    return this.gcadToolbarItem.TagString;
                }
                set
                {
                    this.gcadToolbarItem.TagString = value;
                }
            }
            public GcToolbarItemType Type
            {
                get
                {
                    // Reads the underlying GcToolbarItemType property and returns it under the
                    // interface's shorter Type name.
                    return this.gcadToolbarItem.GcToolbarItemType;
                }
            }
            public GcadToolbar Flyout
            {
                get
                {
                    // Like Parent, each read wraps the underlying flyout toolbar in a fresh
                    // YctGcadToolbar.
                    return new YctGcadToolbar(this.gcadToolbarItem.Flyout);
                }
            }
            public string Macro
            {
                get
                {
                    return this.gcadToolbarItem.Macro;
                }
                set
                {
                    this.gcadToolbarItem.Macro = value;
                }
            }
            public int Index
            {
                get
                {
                    // There is no setter, so a caller cannot change an item's position through
                    // this wrapper.
                    return this.gcadToolbarItem.Index;
                }
            }
        }
    }
}
