/*
 * Observable list of ColorItem, so bound views update when items are added or removed.
 */
using System.Collections.ObjectModel;

namespace EvnoTec.ZaldeLix.Windows
{
	public class ColorItemCollection : ObservableCollection<ColorItem>
	{
	}
}
