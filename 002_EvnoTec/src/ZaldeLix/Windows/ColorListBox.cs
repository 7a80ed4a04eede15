/*
 * ListBox whose item containers handle a press on the color that is already current. Choosing the
 * same value again leaves SelectedValue unchanged, so no update reaches the source. The item
 * therefore pushes SelectedValue back to the ColorComboBox bound to it explicitly.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using EvnoTec.ZaldeLix.Colors;
using EvnoTec.ZaldeLix.Internal;

namespace EvnoTec.ZaldeLix.Windows
{
	public class ColorListBox:ListBox
	{
		protected override DependencyObject GetContainerForItemOverride()
		{
			return new ColorListBoxItem();
		}
	}

	public class ColorListBoxItem:ListBoxItem
	{
		protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
		{
			ListBox listBox = Util.FindVisualParent<ListBox>(this, null, null);
			if (listBox != null)
			{
				BindingExpression bindingExpression = listBox.GetBindingExpression(Selector.SelectedValueProperty);
				ColorComboBox colorComboBox = bindingExpression?.ResolvedSource as ColorComboBox;
				// This runs before the base handler changes the selection, so it compares the
				// list's current SelectedValue with CurrentColor, using reference equality on
				// object.
				if (colorComboBox != null && listBox.SelectedValue == colorComboBox.CurrentColor)
				{
					bindingExpression.UpdateSource();
				}
			}
			base.OnPreviewMouseLeftButtonDown(e);
		}
	}
}
