/*
 * Builds the two palette sets lazily and keeps them in static properties. Each Create method does
 * nothing once its set exists, and each tab is a new view whose DataContext is a shared view-model
 * instance.
 */
using System;
using BelbeRio.Properties;
using BelbeRio.View;
using BelbeRio.View.UserControls;
using BelbeRio.ViewModel;
using BelbeRio.ViewModel.GISContentManagePalette;
using BelbeRio.ViewModel.GISLinkManagePalette;
using EvnoTec.ZaldeLix.Windows;

namespace BelbeRio.Utility
{
    /// <summary>
    /// The plug-in's two palette sets: the map catalogue (custom services and favourites) and the
    /// map contents (the map layers of the drawing). Each is made once, on the first request.
    /// </summary>
    public static class ZwGeoServices
    {
        /// <summary>
        /// Null until CreateMapCataloguePaletteSet runs; only the two Create methods in this class
        /// can assign these properties.
        /// </summary>
        public static PaletteSet MapCataloguePaletteSet { get; private set; }

        public static PaletteSet MapContentPaltetteSet { get; private set; }

        public static void CreateMapCataloguePaletteSet()
        {
            if (MapCataloguePaletteSet != null)
            {
                return;
            }
            PaletteSet set = new PaletteSet(BelbeRioRes.IDS_MAPCATALOGUE_TITLE_LOCALNAME, new Guid("6B7C1D2E-3F40-4A51-9B62-7C83D94EA5F1"));
            // The views are new for each set, but their view models are the Instance singletons,
            // so their state lives there rather than in the views.
            set.AddVisual(BelbeRioRes.IDS_MAPCATALOGUE_SERVICES_LIST_LOCALNAME, new GISLinkManagePalette { DataContext = GISLinkManagePaletteVM.Instance });
            set.AddVisual(BelbeRioRes.IDS_MAPCATALOGUE_FAVORITES_LOCALNAME, new GISMapFavoritePalette { DataContext = VM_GISMapFavoritePalette.Instance });
            // The set is published only after every tab is added, so a non-null property always
            // refers to a fully built set.
            MapCataloguePaletteSet = set;
        }

        public static void CreateMapContentPaletteSet()
        {
            if (MapContentPaltetteSet != null)
            {
                return;
            }
            // The content set uses the same localized string for its title and for the caption of
            // its only tab.
            PaletteSet set = new PaletteSet(BelbeRioRes.IDS_GEOCONTENT_TITLE_LOCALNAME, new Guid("0E1F2A3B-4C5D-4E6F-8A9B-ACBDCEDFE0F1"));
            set.AddVisual(BelbeRioRes.IDS_GEOCONTENT_TITLE_LOCALNAME, new GISContentManagePalette { DataContext = GISContentManagePaletteVM.Instance });
            MapContentPaltetteSet = set;
        }
    }
}
