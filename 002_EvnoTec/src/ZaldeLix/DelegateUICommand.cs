/*
 * Lets a button, menu item or hyperlink use one command object that also drives its caption and
 * visibility. Attaching a DelegateUICommand binds the control's text and visibility to the command
 * and makes it the control's Command, while the attached parameter is stored wrapped together with
 * the control. WPF's CanExecute query gives the callback an Args snapshot, and its edits go either
 * to the shared command or to that control alone. Execute unwraps the parameter for the Execute
 * delegate.
 */
namespace EvnoTec.ZaldeLix;using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using EvnoTec.ZaldeLix.Internal;

#nullable enable
public sealed class DelegateUICommand : ICommand, INotifyPropertyChanged
{
	/// <summary>
	/// Edited by the CanExecute callback; ApplyAll chooses whether the edits reach the command or
	/// only the querying control.
	/// </summary>
	public sealed class Args
	{
		public object? Parameter { get; set; }

		public bool ApplyAll { get; set; }

		public bool Enabled { get; set; }

		public string? Text { get; set; }

		public Visibility Visibility { get; set; }

		/// <summary>
		/// Hidden counts as not visible, and setting false always yields Collapsed.
		/// </summary>
		public bool Visible
		{
			get
			{
				return Visibility == Visibility.Visible;
			}
			set
			{
				Visibility = ((!value) ? Visibility.Collapsed : Visibility.Visible);
			}
		}

		public bool CanExecute => Enabled && Visible;
	}

	private struct Property
	{
		/// <summary>
		/// Get returns the first entry the object is an instance of, so subclasses match too.
		/// Hyperlink has no visibility entry, so every visibility step skips it.
		/// </summary>
		private static readonly Property[] _properties = new Property[3]
		{
			new Property(typeof(ButtonBase), ButtonBase.CommandProperty, ButtonBase.CommandParameterProperty, ContentControl.ContentProperty, UIElement.VisibilityProperty),
			new Property(typeof(MenuItem), MenuItem.CommandProperty, MenuItem.CommandParameterProperty, HeaderedItemsControl.HeaderProperty, UIElement.VisibilityProperty),
			new Property(typeof(Hyperlink), Hyperlink.CommandProperty, Hyperlink.CommandParameterProperty, Run.TextProperty, null)
		};

		public readonly Type Type;

		public readonly DependencyProperty Command;

		public readonly DependencyProperty Parameter;

		public readonly DependencyProperty Text;

		public readonly DependencyProperty? Visibility;

		private Property(Type type, DependencyProperty command, DependencyProperty parameter, DependencyProperty text, DependencyProperty? visibility)
		{
			Type = type;
			Command = command;
			Parameter = parameter;
			Text = text;
			Visibility = visibility;
		}

		public static bool Get(DependencyObject d, out Property property)
		{
			foreach (Property entry in _properties)
			{
				if (entry.Type.IsInstanceOfType(d))
				{
					property = entry;
					return true;
				}
			}
			property = default(Property);
			return false;
		}
	}

	/// <summary>
	/// Stored as the control's real CommandParameter so CanExecute and Execute learn which control
	/// is asking.
	/// </summary>
	private struct Param
	{
		public DependencyObject Dependency;

		public object? Parameter;
	}

	/// <summary>
	/// Default of CommandParameterProperty, telling an unset parameter apart from an explicit null.
	/// </summary>
	public static readonly object UnsetValue = new object();

	/// <summary>
	/// A new command attaches itself to the control. Clearing lets the old command detach, which
	/// removes the Command and its text and visibility bindings.
	/// </summary>
	public static readonly DependencyProperty CommandProperty = EvnoTec.ZaldeLix.Internal.Util.DependencyPropertyRegister<DelegateUICommand, DelegateUICommand>((DelegateUICommand)null, delegate(DependencyObject d, DependencyPropertyChangedEventArgs e)
	{
		DelegateUICommand delegateUICommand = e.NewValue as DelegateUICommand;
		if (delegateUICommand != null)
		{
			delegateUICommand.Set(d, delegateUICommand);
		}
		else
		{
			(e.OldValue as DelegateUICommand)?.Set(d, (object)null);
		}
	}, null, null, true, "CommandProperty");

	public static readonly DependencyProperty CommandParameterProperty = EvnoTec.ZaldeLix.Internal.Util.DependencyPropertyRegister<object, DelegateUICommand>(UnsetValue, delegate(DependencyObject d, DependencyPropertyChangedEventArgs e)
	{
		DelegateUICommand.Property property;
		if (DelegateUICommand.Property.Get(d, out property))
		{
			object? value = d.GetValue(property.Command);
			DelegateUICommand delegateUICommand = value as DelegateUICommand;
			if (delegateUICommand != null)
			{
				// Wrapped so CanExecute can reach the control; raising the event makes the control
				// requery with the new parameter.
				d.SetValue(property.Parameter, new Param
				{
					Dependency = d,
					Parameter = e.NewValue
				});
				delegateUICommand.RaiseCanExecuteChanged();
			}
			else
			{
				ICommand val = value as ICommand;
				if (val == null)
				{
					if (value != null)
					{
						return;
					}
				}
				else
				{
					// For another ICommand the raw value is stored, and Command is set to null and
					// back so the control re-reads the command.
					d.SetValue(property.Parameter, e.NewValue);
					d.SetCurrentValue(property.Command, (object?)null);
					d.SetCurrentValue(property.Command, (object)val);
					return;
				}
				d.SetValue(property.Parameter, e.NewValue);
			}
		}
	}, null, null, true, "CommandParameterProperty");

	/// <summary>
	/// Set while CanExecute copies Args.Enabled back, so the Enabled setter raises no
	/// CanExecuteChanged inside a query.
	/// </summary>
	private bool _inCan;

	private bool _enabled;

	private string? _text;

	private bool? _hasText;

	private Visibility _visibility;

	public Action<Args?>? CanExecute { get; set; }

	public Action<object?>? Execute { get; set; }

	public bool Enabled
	{
		get
		{
			return _enabled;
		}
		set
		{
			// Only Enabled raises CanExecuteChanged; changes to Text and Visibility raise
			// PropertyChanged alone.
			if (Set(ref _enabled, value, "Enabled") && !_inCan)
			{
				RaiseCanExecuteChanged();
			}
		}
	}

	public string? Text
	{
		get
		{
			return _text;
		}
		set
		{
			Set(ref _text, value, "Text");
		}
	}

	/// <summary>
	/// Fixed at the first read from whether Text was null at that moment, and later Text
	/// assignments do not change it. When false, no text is bound or cleared.
	/// </summary>
	private bool HasText
	{
		get
		{
			if (!_hasText.HasValue)
			{
				_hasText = Text != null;
			}
			return _hasText.GetValueOrDefault();
		}
	}

	public Visibility Visibility
	{
		get
		{
			return _visibility;
		}
		set
		{
			Set(ref _visibility, value, "Visibility");
		}
	}

	public bool Visible
	{
		get
		{
			return Visibility == Visibility.Visible;
		}
		set
		{
			Visibility = ((!value) ? Visibility.Collapsed : Visibility.Visible);
		}
	}

	private bool Can => Enabled && Visible;

	public event EventHandler? CanExecuteChanged;

	public event PropertyChangedEventHandler? PropertyChanged;

	/// <summary>
	/// A DelegateUICommand attaches with bindings, an Args pushes one-off text and visibility, null
	/// detaches, and any other value is ignored.
	/// </summary>
	private void Set(DependencyObject d, object? value)
	{
		DelegateUICommand.Property property;
		if (!DelegateUICommand.Property.Get(d, out property))
		{
			return;
		}
		if (!(value is DelegateUICommand))
		{
			Args args = value as Args;
			if (args == null)
			{
				if (value != null)
				{
					return;
				}
				// Hyperlink text lives in its inlines, so those are cleared instead of a binding.
				d.ClearValue(property.Command);
				if (HasText)
				{
					if (property.Text == Run.TextProperty)
					{
						((Hyperlink)d).Inlines.Clear();
					}
					else
					{
						BindingOperations.ClearBinding(d, property.Text);
					}
				}
				if (!(property.Visibility == null))
				{
					BindingOperations.ClearBinding(d, property.Visibility);
				}
			}
			else
			{
				if (HasText)
				{
					if (property.Type == typeof(Hyperlink))
					{
						InlineCollection inlines = ((Hyperlink)d).Inlines;
						// A leading Run is reused; otherwise all inlines are replaced by one new
						// Run.
						Inline firstInline = inlines.FirstInline;
						if (firstInline is Run && firstInline != null)
						{
							((Run)firstInline).SetCurrentValue(property.Text, args.Text);
						}
						else
						{
							Run run = new Run();
							run.SetCurrentValue(property.Text, args.Text);
							inlines.Clear();
							inlines.Add(run);
						}
					}
					else
					{
						d.SetCurrentValue(property.Text, args.Text);
					}
				}
				if (!(property.Visibility == null))
				{
					d.SetCurrentValue(property.Visibility, args.Visibility);
				}
			}
			return;
		}
		if (HasText)
		{
			Binding binding = new Binding("Text")
			{
				Source = this,
				Mode = BindingMode.OneWay
			};
			if (property.Type == typeof(Hyperlink))
			{
				Run run2 = new Run();
				run2.SetBinding(property.Text, binding);
				InlineCollection inlines2 = ((Hyperlink)d).Inlines;
				inlines2.Clear();
				inlines2.Add(run2);
			}
			else
			{
				BindingOperations.SetBinding(d, property.Text, binding);
			}
		}
		if (!(property.Visibility == null))
		{
			BindingOperations.SetBinding(d, property.Visibility, new Binding("Visibility")
			{
				Source = this,
				Mode = BindingMode.OneWay
			});
		}
		// A parameter set before the command is wrapped and stored while Command is cleared, so
		// the command assigned last sees it.
		object? commandParameter = d.GetValue(CommandParameterProperty);
		if (commandParameter != UnsetValue)
		{
			d.ClearValue(property.Command);
			d.SetValue(property.Parameter, new Param
			{
				Dependency = d,
				Parameter = commandParameter
			});
		}
		d.SetValue(property.Command, this);
	}

	public static DelegateUICommand? GetCommand(DependencyObject obj)
	{
		return (DelegateUICommand)obj.GetValue(CommandProperty);
	}

	public static void SetCommand(DependencyObject obj, DelegateUICommand? value)
	{
		obj.SetValue(CommandProperty, value);
	}

	public static object? GetCommandParameter(DependencyObject obj)
	{
		return obj.GetValue(CommandParameterProperty);
	}

	public static void SetCommandParameter(DependencyObject obj, object? value)
	{
		obj.SetValue(CommandParameterProperty, value);
	}

	public DelegateUICommand()
	{
		_enabled = true;
		_visibility = Visibility.Visible;
	}

	/// <summary>
	/// The wrapped action ignores the command parameter.
	/// </summary>
	public DelegateUICommand(Action? execute, Action<Args?>? canExecute = null)
		: this()
	{
		if (execute != null)
		{
			Execute = delegate
			{
				execute();
			};
		}
		CanExecute = canExecute;
	}

	public DelegateUICommand(Action<object?>? execute, Action<Args?>? canExecute = null)
		: this()
	{
		Execute = execute;
		CanExecute = canExecute;
	}

	private bool Set<T>(ref T t, T value, [System.Runtime.CompilerServices.CallerMemberName] string? name = null)
	{
		if (EqualityComparer<T>.Default.Equals(t, value))
		{
			return false;
		}
		t = value;
		this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
		return true;
	}

	public void RaiseCanExecuteChanged()
	{
		EventHandler? canExecuteChanged = this.CanExecuteChanged;
		if (canExecuteChanged != null)
		{
			canExecuteChanged(this, EventArgs.Empty);
		}
	}

	/// <summary>
	/// Without a callback, or with a null parameter, the answer is Can (Enabled and Visible, so
	/// Hidden gives false). A non-Param parameter always gives false.
	/// </summary>
	bool ICommand.CanExecute(object? parameter)
	{
		if (CanExecute == null)
		{
			return Can;
		}
		if (parameter != null)
		{
			if (parameter is Param)
			{
				Param param = (Param)parameter;
				Args args = new Args
				{
					Parameter = param.Parameter,
					Enabled = Enabled,
					Text = Text,
					Visibility = Visibility
				};
				// A throwing callback is ignored, and the Args as left so far decide the result.
				try
				{
					CanExecute(args);
				}
				catch (Exception)
				{
				}
				// ApplyAll copies the edits onto the command, so every attached control follows
				// through its bindings.
				if (args.ApplyAll)
				{
					_inCan = true;
					Enabled = args.Enabled;
					_inCan = false;
					Text = args.Text;
					Visibility = args.Visibility;
					return Can;
				}
				// Otherwise only this control's text and visibility change, and its own Enabled
				// and Visible values give the result.
				Set(param.Dependency, args);
				return args.CanExecute;
			}
			return false;
		}
		return Can;
	}

	/// <summary>
	/// A Param passes its inner value, null passes null, and any other parameter runs nothing.
	/// </summary>
	void ICommand.Execute(object? parameter)
	{
		if (Execute != null)
		{
			if (parameter != null)
			{
				if (parameter is Param)
				{
					Param param = (Param)parameter;
					Execute(param.Parameter);
				}
			}
			else
			{
				Execute(null);
			}
		}
	}
}
