/*
 * Exposes a bound value as Value with change notification and writes edits back through a type
 * descriptor. SourceValue receives the value, and each change raises PropertyChanged for "Value".
 * Setting Value sets the property named PropertyName on Source, found through
 * ICustomTypeDescriptor.
 */
using System;
using System.ComponentModel;
using System.Windows;

namespace EvnoTec.ZaldeLix.Ribbon
{
    public class ReadOnlyPropertyBridge : DependencyObject, INotifyPropertyChanged
    {
        public static readonly DependencyProperty SourceValueProperty = DependencyProperty.Register(
            "SourceValue",
            typeof(object),
            typeof(ReadOnlyPropertyBridge),
            new PropertyMetadata(null, OnSourceValueChanged)
        );
        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register(
            "Source",
            typeof(object),
            typeof(ReadOnlyPropertyBridge),
            null
        );

        public object SourceValue
        {
            get => GetValue(SourceValueProperty);
            set => SetValue(SourceValueProperty, value);
        }

        public object Source
        {
            get => GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public String PropertyName { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        private static void OnSourceValueChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // Only "Value" is announced, because SourceValue is what Value's getter returns.
            if (sender is ReadOnlyPropertyBridge bridge && bridge.PropertyChanged != null)
                bridge.PropertyChanged(bridge, new PropertyChangedEventArgs("Value"));
        }

        public object Value
        {
            get => SourceValue;
            // The setter doesn't touch SourceValue, so Value shows the new data only once
            // SourceValue itself changes.
            set => WriteValueBack(value);
        }

        private void WriteValueBack(object value)
        {
            PropertyDescriptor propertyDescriptor = GetPropertyDescriptor(Source, PropertyName);
            // The write is silently skipped when Source has no such property or the property is
            // read-only.
            if (propertyDescriptor != null && !propertyDescriptor.IsReadOnly)
                propertyDescriptor.SetValue(Source, value);
        }

        internal static PropertyDescriptor GetPropertyDescriptor(object source, string propertyName)
        {
            // The name match is case-sensitive, and a Source that isn't an ICustomTypeDescriptor
            // gives null.
            return (source as ICustomTypeDescriptor)?.GetProperties()?.Find(propertyName, false);
        }
    }
}
