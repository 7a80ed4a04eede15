/*
 * Two strategies sit behind one ProvideValue. A dependency property receives the binding directly,
 * while a plain CLR property is fed through a private DependencyObject that holds the binding and
 * copies each new value across by reflection.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Data;

namespace EvnoTec.ZaldeLix.Ribbon
{
    /// <summary>
    /// Keeps a target property in step with a binding for CustomBindingExtension.
    /// </summary>
    internal abstract class PropertySynchBase
    {
        protected PropertySynchBase(BindingBase binding)
        {
            Binding = binding;
        }

        protected BindingBase Binding { get; }

        public abstract object ProvideValue(IServiceProvider serviceProvider);
    }

    /// <summary>A dependency property takes the binding itself.</summary>
    internal sealed class DependencyPropertySynch : PropertySynchBase
    {
        private readonly DependencyObject m_target;
        private readonly DependencyProperty m_property;

        public DependencyPropertySynch(DependencyObject target, DependencyProperty property, BindingBase binding)
            : base(binding)
        {
            m_target = target;
            m_property = property;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Returning the binding's own provided value lets the XAML loader attach it to the
            // dependency property.
            return Binding.ProvideValue(serviceProvider);
        }
    }

    /// <summary>
    /// A plain CLR property cannot be bound: the binding goes onto a relay dependency property, and
    /// each value it gets is written to the target property.
    /// </summary>
    internal sealed class NormalPropertySynch : PropertySynchBase
    {
        /// <summary>
        /// Registered once for the class. The change callback assumes the sender is a Relay, which
        /// holds because the property is private and only m_relay ever has it set.
        /// </summary>
        private static readonly DependencyProperty RelayProperty = DependencyProperty.RegisterAttached(
            "Relay", typeof(object), typeof(NormalPropertySynch),
            new PropertyMetadata(null, (d, e) => ((Relay)d).Owner.OnRelayChanged(e.NewValue)));

        private readonly object m_target;
        private readonly PropertyInfo m_property;
        private readonly Relay m_relay;

        public NormalPropertySynch(object target, PropertyInfo property, BindingBase binding)
            : base(binding)
        {
            m_target = target;
            m_property = property;
            m_relay = new Relay { Owner = this };
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Binding the relay makes the binding engine push values into RelayProperty. The value
            // read right after is returned as the initial value, and later changes reach the
            // target through the change callback.
            BindingOperations.SetBinding(m_relay, RelayProperty, Binding);
            return m_relay.GetValue(RelayProperty);
        }

        private void OnRelayChanged(object value)
        {
            if (m_target != null && m_property.CanWrite)
                m_property.SetValue(m_target, value);
        }

        /// <summary>
        /// A binding needs a DependencyObject as its target; Owner routes the relay's changes back
        /// to this instance.
        /// </summary>
        private sealed class Relay : DependencyObject
        {
            public NormalPropertySynch Owner { get; set; }
        }
    }
}
