/*
 * Keeps one shared instance per type, created with its parameterless constructor on the first
 * request and returned from then on, including to XAML through ProvideValue. A type whose
 * construction throws is stored as null, so later requests return null without retrying.
 */
namespace EvnoTec.ZaldeLix;using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Windows.Markup;

#nullable enable
internal sealed class InstanceExtension : MarkupExtension
{
	private static readonly Dictionary<Type, object?> _dictionary = new Dictionary<Type, object?>();

	public Type Type { get; set; }

	public static object? Get(Type type)
	{
		if (!_dictionary.TryGetValue(type, out var value))
		{
			try
			{
				value = Activator.CreateInstance(type);
			}
			catch (Exception)
			{
			}
			_dictionary.Add(type, value);
		}
		return value;
	}

	public static T? Get<T>() where T : new()
	{
		return (T?)Get(typeof(T));
	}

	public InstanceExtension(Type type)
	{
		this.Type = type;
	}

	public override object? ProvideValue(IServiceProvider serviceProvider)
	{
		return Get(Type);
	}
}
