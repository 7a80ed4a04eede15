/*
 * A ResourceDictionary subclass that adds no members of its own.
 */
namespace EvnoTec.ZaldeLix.Windows;using System;
using System.Windows;
using EvnoTec.Windows.Themes;

#nullable enable
public class ZcResourceDictionary : ResourceDictionary
{
}
