/*
 * Modal picker that lists objects in a ListBox and returns the one the user chooses. SelectOne
 * creates the form, fills Items, shows it, and copies SelectItem out only when the dialog ends
 * with OK, which the OK button, Enter or a double-click on the list produce.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace Welnolia.Tormetro.Views.Window
{
    internal partial class SelectTextForm : ToolFormBase
    {
        public SelectTextForm()
        {
            InitializeComponent();
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public object[] Items
        {
            get 
            {
                // Builds a fresh array on each read, so changing the returned array does not touch
                // the list.
                List<object> l = new List<object>();
                if(this.cmb.Items != null && this.cmb.Items.Count > 0)
                {
                    foreach(object o in this.cmb.Items)
                    {
                        l.Add(o);
                    }
                }
                return l.ToArray(); 
            }
            set 
            {
                // Replaces all existing entries rather than appending to them.
                this.cmb.Items.Clear();
                this.cmb.Items.AddRange(value);
            }
        }

        public bool ShouldSerializeItems()
        {
            return false;
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public object SelectItem
        {
            get
            {
                return this.cmb.SelectedItem;
            }
            set 
            {
                this.cmb.SelectedItem = value;
            }
        }
        public bool ShouldSerializeSelectItem()
        {
            return false;
        }

        public static bool SelectOne(object[] items, out object item)
        {
            return SelectTextForm.SelectOne(null, items, out item);
        }

        public static bool SelectOne(IWin32Window windows, object[] items, out object item)
        {
            item = null;
            SelectTextForm f = new SelectTextForm();

            f.Items = items;
            // On OK the out item can still be null if no entry was selected; on cancel it stays
            // null and the method returns false.
            if (f.ShowDialog(windows) == DialogResult.OK)
            {
                item = f.SelectItem;
                return true;
            }
            return false;
        }


        private void cmb_DoubleClick(object sender, EventArgs e)
        {
            // Setting DialogResult on a modal form closes it, so a double-click accepts the
            // selected item just as OK does.
            this.DialogResult = System.Windows.Forms.DialogResult.OK;
        }


    }
}
