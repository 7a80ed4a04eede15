/*
 * Markup extension that wraps a BindingBase and, when XAML resolves it, creates a synchronizer
 * object chosen by the kind of property being set. Dependency properties get
 * DependencyPropertySynch and plain CLR properties get NormalPropertySynch. The value returned to
 * XAML is whatever that synchronizer provides.
 */
using System;
using System.Reflection;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows;
using System.Windows.Controls;

namespace EvnoTec.ZaldeLix.Ribbon
{
    /// <summary>
    /// Lets the binding be written as element content in XAML instead of as an attribute.
    /// </summary>
    [ContentProperty("Binding")]
    public class CustomBindingExtension : MarkupExtension
    { // public class CustomBindingExtension : MarkupExtension
        public CustomBindingExtension()
        { // CustomBindingExtension()
        } // CustomBindingExtension()

        public CustomBindingExtension(object binding)
        { // CustomBindingExtension(object binding)
            // An argument that is not a BindingBase leaves Binding null, so ProvideValue later
            // throws NotSupportedException.
            this.Binding = binding as BindingBase;
        } // CustomBindingExtension(object binding)

        public override object ProvideValue(IServiceProvider serviceProvider) 
        { // public override object ProvideValue(IServiceProvider serviceProvider)
            IProvideValueTarget targetProvider = (IProvideValueTarget)serviceProvider.GetService(typeof(IProvideValueTarget));
            // With no target provider service there is no object or property to attach to, so null
            // is returned.
            if (targetProvider == null)
                return null;

            if (this.Binding == null)
                throw new NotSupportedException("CustomBindingExtension is not in correct usage.");

            // XAML reports a DependencyProperty for dependency properties and a PropertyInfo for
            // CLR properties; any other target kind is rejected below.
            if (targetProvider.TargetProperty is DependencyProperty)
            { 
                mPropertySynch = new DependencyPropertySynch(targetProvider.TargetObject as DependencyObject,
                    targetProvider.TargetProperty as DependencyProperty, this.Binding);
            }
            else if (targetProvider.TargetProperty is PropertyInfo)
            {
                mPropertySynch = new NormalPropertySynch(targetProvider.TargetObject,
                    targetProvider.TargetProperty as PropertyInfo, this.Binding);
            }
            else
            {
                throw new NotSupportedException("CustomBindingExtension is not in correct usage.");
            }

            return mPropertySynch.ProvideValue(serviceProvider);
        } // public override object ProvideValue(IServiceProvider serviceProvider)

        public BindingBase Binding { get; set; }

        /// <summary>
        /// Holds the most recent synchronizer; each ProvideValue call replaces it.
        /// </summary>
        private PropertySynchBase mPropertySynch;
    } // public class CustomBindingExtension : MarkupExtension
}
