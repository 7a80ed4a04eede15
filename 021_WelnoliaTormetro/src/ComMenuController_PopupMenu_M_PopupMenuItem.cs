/*
 * Adapts an untyped popup menu item object to the GcadPopupMenuItem interface: each member
 * forwards through dynamic dispatch to the stored object at call time, so reads and writes go
 * straight to it with no local copy.
 */
using GrxCAD.Interop;

namespace Welnolia.Tormetro
{
	internal partial class ComMenuController
	{
		private partial class YctGcadPopupMenuItem : GcadPopupMenuItem
		{
			private object gcadPopupMenuItem;

			internal YctGcadPopupMenuItem(object gcadPopupMenuItem)
			{
				this.gcadPopupMenuItem = gcadPopupMenuItem;
			}

			public void Delete()
			{
				((dynamic)gcadPopupMenuItem).Delete();
			}

			public GcadApplication Application => ((dynamic)gcadPopupMenuItem).Application;

			/// <summary>
			/// The dynamic result is converted to GcadPopupMenu at runtime, so an object that does
			/// not implement it fails only here.
			/// </summary>
			public GcadPopupMenu Parent => ((dynamic)gcadPopupMenuItem).Parent;

			public string Label
			{
				get
				{
					return ((dynamic)gcadPopupMenuItem).Label;
				}
				set
				{
					((dynamic)gcadPopupMenuItem).Label = value;
				}
			}

			public string TagString
			{
				get
				{
					return ((dynamic)gcadPopupMenuItem).TagString;
				}
				set
				{
					((dynamic)gcadPopupMenuItem).TagString = value;
				}
			}

			public bool Enable
			{
				get
				{
					return ((dynamic)gcadPopupMenuItem).Enable;
				}
				set
				{
					((dynamic)gcadPopupMenuItem).Enable = value;
				}
			}
		}
	}
}
