/*
 * Ribbon combo box that keeps a shared application-level flag saying whether its drop-down list is
 * open. It sets the flag on open and clears it on close.
 */
namespace EvnoTec.ZaldeLix.Ribbon
{
    using System;
    using System.CodeDom.Compiler;
    using System.Runtime.InteropServices.ComTypes;
    using System.Security;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Markup;
    using EvnoTec.Windows;
    using EvnoTec.ZaldeLix;
    using EvnoTec.ZaldeLix.Ribbon;

    ///<summary>
    ///RibbonCombo derived class for LAYERS
    ///</summary>
    public class LayersCombo : EvnoTec.Windows.RibbonCombo
    { // public class LayersCombo

        ///<summary>
        ///Constructor
        ///</summary>
        public LayersCombo()
        { // LayersCombo()
            // Handlers are attached in the constructor, so every instance writes the flag from its
            // first opening.
            this.DropDownOpened += new EventHandler<EventArgs>(LayersCombo_DropDownOpened);
            this.DropDownClosed += new EventHandler<EventArgs>(LayersCombo_DropDownClosed);
        } // LayersCombo()

        void LayersCombo_DropDownClosed(object sender, EventArgs e)
        {
            // The flag is shared, not per instance, so any LayersCombo closing sets it to false.
            EvnoTec.ZaldeLix.ApplicationServices.Application.UIBindings.BindingInfo.CommonProperty.LayersComboOpen = false;
        }

        void LayersCombo_DropDownOpened(object sender, EventArgs e)
        {
            EvnoTec.ZaldeLix.ApplicationServices.Application.UIBindings.BindingInfo.CommonProperty.LayersComboOpen = true;
        }
    } // public class LayersCombo
}
