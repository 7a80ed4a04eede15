/*
 * Keeps the map catalogue and map content palette sets in step with whether a drawing is open.
 * Init attaches handlers to document activation, pre-deactivation and destruction, and to window
 * float and dock events, which reuse the activation handler. It then runs that handler once to
 * match the current state. Activation refreshes the GIS content palette view model and, with
 * exactly one document open, shows each palette set whose system variable reads 1. Destruction
 * hides both sets once the count drops to 1 or less. Calling Init twice without UnInit in between
 * attaches every handler twice, since += adds a delegate each time.
 */
namespace BelbeRio.Reactor
{
    using System;
    using BelbeRio.Utility;
    using BelbeRio.ViewModel.GISContentManagePalette;
    using EvnoTec.ZaldeLix.ApplicationServices.Core;
    using EvnoTec.ZaldeLix.DatabaseServices;

    public class PaletteDocReactor
    {
        /// <summary>
        /// Shared static flag: set to true by the destroy handler when the count reads 0 or 1, and
        /// set back to false by the activation handler when the count is exactly 1.
        /// </summary>
        public static bool IsZeroDocument = false;

        public static void InitImportLayerDocReactor()
        {
            Application.DocumentManager.DocumentActivated += DocumentManager_DocumentActivated;
            Application.DocumentManager.DocumentToBeDeactivated += DocumentManager_DocumentToBeDeactivated;
            Application.DocumentManager.DocumentDestroyed += DocumentManager_DocumentDestroyed;
            // The float and dock events get new delegates that wrap the same activation method, so
            // re-docking or floating a window refreshes the palettes just as an activation does.
            EvnoTec.ZaldeLix.ApplicationServices.Application.DocumentWindowCollection.DocumentWindowFloated += new EvnoTec.ZaldeLix.ApplicationServices.MultiDocWindowFloatedEventHandler(DocumentManager_DocumentActivated);
            EvnoTec.ZaldeLix.ApplicationServices.Application.DocumentWindowCollection.DocumentWindowDocked += new EvnoTec.ZaldeLix.ApplicationServices.MultiDocWindowDockedEventHandler(DocumentManager_DocumentActivated);
            // Null when no drawing is active.
            Database database = Application.DocumentManager.MdiActiveDocument != null ? Application.DocumentManager.MdiActiveDocument.Database : null;
            // Runs the activation logic once at load time; the handler never reads sender or e, so
            // passing nulls is fine.
            DocumentManager_DocumentActivated(null, null);
        }

        private static void DocumentManager_DocumentActivated(object sender, EventArgs e)
        {
            GISContentManagePaletteVM.Instance.RefreshUI();
            // Only the single-document case reopens palettes: when a second drawing is activated
            // the count is 2, so only RefreshUI runs.
            if (Application.DocumentManager.Count == 1)
            {
                IsZeroDocument = false;
                // The system variable's value is converted to int, and only 1 causes the palette
                // set to be created and shown; any other value leaves it as it is.
                int paletteState = Convert.ToInt32(Application.GetSystemVariable("MCTSTATE"));
                if (1 == paletteState)
                {
                    ZwGeoServices.CreateMapCataloguePaletteSet();
                    // The set is checked for null after creation rather than assumed to exist.
                    if (ZwGeoServices.MapCataloguePaletteSet != null)
                    {
                        ZwGeoServices.MapCataloguePaletteSet.Visible = true;
                    }
                }
                paletteState = Convert.ToInt32(Application.GetSystemVariable("MCTTSTATE"));
                if (1 == paletteState)
                {
                    ZwGeoServices.CreateMapContentPaletteSet();
                    if (ZwGeoServices.MapContentPaltetteSet != null)
                    {
                        ZwGeoServices.MapContentPaltetteSet.Visible = true;
                    }
                }
            }
        }

        private static void DocumentManager_DocumentDestroyed(object sender, EvnoTec.ZaldeLix.ApplicationServices.DocumentDestroyedEventArgs e)
        {
            // Any count of 0 or 1 at event time takes this branch; with 2 or more documents the
            // flag and palettes are left alone.
            if (Application.DocumentManager.Count <= 1)
            {
                IsZeroDocument = true;
                // The palettes are hidden, not released, so the activation path can make them
                // visible again.
                if (null != ZwGeoServices.MapCataloguePaletteSet)
                    ZwGeoServices.MapCataloguePaletteSet.Visible = false;
                if (ZwGeoServices.MapContentPaltetteSet != null)
                    ZwGeoServices.MapContentPaltetteSet.Visible = false;
            }
        }

        private static void DocumentManager_DocumentToBeDeactivated(object sender, EvnoTec.ZaldeLix.ApplicationServices.DocumentCollectionEventArgs e)
        {
        }

        public static void UnInitImportLayerDocReactor()
        {
            Application.DocumentManager.DocumentActivated -= DocumentManager_DocumentActivated;
            Application.DocumentManager.DocumentToBeDeactivated -= DocumentManager_DocumentToBeDeactivated;
            Application.DocumentManager.DocumentDestroyed -= DocumentManager_DocumentDestroyed;
            // Removal works with new delegate instances because delegate equality compares target
            // and method, not the instance.
            EvnoTec.ZaldeLix.ApplicationServices.Application.DocumentWindowCollection.DocumentWindowFloated -= new EvnoTec.ZaldeLix.ApplicationServices.MultiDocWindowFloatedEventHandler(DocumentManager_DocumentActivated);
            EvnoTec.ZaldeLix.ApplicationServices.Application.DocumentWindowCollection.DocumentWindowDocked -= new EvnoTec.ZaldeLix.ApplicationServices.MultiDocWindowDockedEventHandler(DocumentManager_DocumentActivated);
        }
    }
}
