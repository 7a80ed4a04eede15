/*
 * Exposes four more read-only popup menu properties, each fetched by dynamic late binding on the
 * wrapped object at every read, with nothing cached.
 */
using GrxCAD.Interop;

namespace Welnolia.Tormetro
{
	internal partial class ComMenuController
	{
		private partial class YctGcadPopupMenu : GcadPopupMenu
		{
			public string NameNoMnemonic => ((dynamic)gcadPopupMenu).NameNoMnemonic;

			public bool ShortcutMenu => ((dynamic)gcadPopupMenu).ShortcutMenu;

			public bool OnMenuBar => ((dynamic)gcadPopupMenu).OnMenuBar;

			public string TagString => ((dynamic)gcadPopupMenu).TagString;
		}
	}
}
