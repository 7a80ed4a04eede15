/*
 * Lets WPF bindings be built in code, with conversion logic supplied as delegates. DelegateBinding
 * acts as its own converter: it wraps each call in an Args object, runs the matching delegate, and
 * returns Args.Value, or UnsetValue when the delegate is null or throws. DelegateMultiBinding also
 * converts itself. Child Items may carry delegates that run in order over the values with one
 * shared Args and can stop the pass through ResultAction; after that an optional final delegate
 * runs, and Args.Result is returned. The multi binding is one-way and accepts
 * collection-initializer syntax through Add and IEnumerable.
 */
using EvnoTec.ZaldeLix.Internal;
using System;
using System.Windows;
using System.Windows.Data;

namespace EvnoTec.ZaldeLix
{
    public class DelegateBinding : Binding, IValueConverter
    {
        public DelegateBinding(params object[] path) : base(EvnoTec.ZaldeLix.Internal.Util.DependencyPropertyCombinePath(path))
        {
            // Routes every conversion through the explicit interface methods below.
            this.Converter = this;
        }

        object IValueConverter.Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            // Inside this class, Convert names the delegate property, because the interface
            // methods are explicit.
            return Delegate(Convert, new Args(this, value, targetType, parameter, culture));
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            return Delegate(ConvertBack, new Args(this, value, targetType, parameter, culture));
        }

        /// <summary>
        /// The delegate returns its result by setting args.Value, so a delegate that leaves it
        /// alone passes the input through. Exceptions are swallowed and give UnsetValue, which WPF
        /// treats as no value from the converter.
        /// </summary>
        private object Delegate(Action<Args> action, Args args)
        {
            if (action != null)
            {
                try
                {
                    action(args);
                    return args.Value;
                }
                catch (Exception)
                {
                }
            }
            return DependencyProperty.UnsetValue;
        }

        /// <summary>
        /// Receives Args with Value holding the source value and should set Value to the target
        /// value.
        /// </summary>
        public Action<Args> Convert { get; set; }

        public Action<Args> ConvertBack { get; set; }

        /// <summary>
        /// Value is both input and output; the other members are read-only context.
        /// </summary>
        public sealed class Args
        {
            public DelegateBinding Self { get; }
            public object Value { get; set; }
            public Type TargetType { get; }
            public object Parameter { get; }
            public System.Globalization.CultureInfo Culture { get; }

            public Args(DelegateBinding self, object value, Type targetType, object parameter,
                System.Globalization.CultureInfo culture)
            {
                Self = self;
                Value = value;
                TargetType = targetType;
                Parameter = parameter;
                Culture = culture;
            }
        }
    }

    class DelegateMultiBinding : MultiBinding, IMultiValueConverter,
        System.Collections.Generic.IEnumerable<BindingBase>
    {
        public DelegateMultiBinding(Action<Args> convert = null)
        {
            this.Converter = this;
            // One-way, because ConvertBack throws.
            this.Mode = BindingMode.OneWay;
            this.Convert = convert;
        }

        /// <summary>
        /// Together with the IEnumerable implementation, this enables initializers such as new
        /// DelegateMultiBinding(f) { new Item("A"), new SelfItem() }.
        /// </summary>
        public void Add(BindingBase item)
        {
            this.Bindings.Add(item);
        }

        #region IMultiValueConverter

        object IMultiValueConverter.Convert(object[] values, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            Args args = new Args(this, values, targetType, parameter, culture);
            // values[i] comes from Bindings[i]. Children that are not Items, or that have no
            // delegate, are skipped, but their values stay visible in args.Values.
            for (int i = 0; i < values.Length; i++)
            {
                Item item = this.Bindings[i] as Item;
                if (item != null && item.Convert != null)
                {
                    try
                    {
                        args.Index = i;
                        item.Convert(args);
                        switch (args.ResultAction)
                        {
                            case Action.Return:
                                // Setting i to int.MaxValue - 1 lets the loop's i++ reach
                                // int.MaxValue without overflow, which ends the loop but still
                                // runs the final delegate below.
                                i = int.MaxValue - 1;
                                break;
                            case Action.ReturnNoFinal:
                                // Stops at once, skipping both the later items and the final
                                // delegate.
                                return args.Result;
                            default:
                            case Action.Continue:
                                break;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            if (this.Convert != null)
            {
                try
                {
                    // Index -1 tells the final delegate that it is not running for a single value.
                    args.Index = -1;
                    this.Convert(args);
                }
                catch (Exception)
                {
                }
            }
            // Result starts as UnsetValue, so if no delegate sets it, WPF receives UnsetValue.
            return args.Result;
        }

        object[] IMultiValueConverter.ConvertBack(object value, Type[] targetTypes, object parameter,
            System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion IMultiValueConverter

        #region IEnumerable<T>

        System.Collections.Generic.IEnumerator<BindingBase> System.Collections.Generic.IEnumerable<BindingBase>.
            GetEnumerator()
        {
            return this.Bindings.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.Bindings.GetEnumerator();
        }

        #endregion IEnumerable<T>

        public Action<Args> Convert { get; set; }

        /// <summary>
        /// One instance is shared by every item call and the final call in a single conversion, so
        /// later delegates can read Result and ResultAction set by earlier ones.
        /// </summary>
        public sealed class Args
        {
            public DelegateMultiBinding Self { get; }
            public object Result { get; set; }
            public Action ResultAction { get; set; }
            public int Index { get; set; }
            public object[] Values { get; }
            public Type TargetType { get; }
            public object Parameter { get; }
            public System.Globalization.CultureInfo Culture { get; }

            public Args(DelegateMultiBinding self, object[] values, Type targetType, object parameter,
                System.Globalization.CultureInfo culture)
            {
                this.Self = self;
                this.Result = DependencyProperty.UnsetValue;
                this.Values = values;
                this.TargetType = targetType;
                this.Parameter = parameter;
                this.Culture = culture;
            }
        }

        /// <summary>
        /// A one-way child binding whose optional Convert runs for its own value during the multi
        /// conversion.
        /// </summary>
        public class Item : Binding
        {
            public Item(params object[] path) : base(EvnoTec.ZaldeLix.Internal.Util.DependencyPropertyCombinePath(path))
            {
                this.Mode = BindingMode.OneWay;
            }

            public Action<Args> Convert { get; set; }
        }

        /// <summary>
        /// Binds relative to an ancestor of type T, with the path resolved against that ancestor.
        /// </summary>
        public class AncestorItem<T> : Item
        {
            public AncestorItem(params object[] path) : base(path)
            {
                RelativeSource = new RelativeSource()
                {
                    AncestorType = typeof(T)
                };
            }
        }

        public class SelfItem : Item
        {
            public SelfItem(params object[] path) : base(path)
            {
                // With no path the value is the element itself, read once; with a path the binding
                // stays OneWay.
                if (path.Length == 0)
                {
                    this.Mode = BindingMode.OneTime;
                }
                this.RelativeSource = RelativeSource.Self;
            }
        }

        /// <summary>
        /// Continue goes on to the next item. Return ends the item loop but still runs the final
        /// delegate. ReturnNoFinal returns Result immediately.
        /// </summary>
        public enum Action
        {
            Continue,
            Return,
            ReturnNoFinal,
        }
    }
}
