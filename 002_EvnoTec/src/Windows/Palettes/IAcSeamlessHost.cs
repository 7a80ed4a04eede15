using System.Collections.Generic;

namespace EvnoTec.Windows.Palettes
{
    /// <summary>
    /// Interface for a hosting PaletteSet to implement Seamless App Mode protocol.
    /// They need to report what highlight items the seamless apps is showing, and
    /// request from the app to export the color mapping data when needed.
    /// </summary>
    public interface IAcSeamlessHost
    {
        /// <summary>
        /// Raised by the host when the set of highlighted items changes.
        /// </summary>
        event System.EventHandler HighlightStateChanged;
        event System.EventHandler HighlightRefreshed;

        /// <summary>
        /// Called by the seamless host to look for developer-designated
        /// "highlight items" from a managed MFC dialog. What to return depends 
        /// on the hosting app's implementaion.
        /// </summary>
        /// <param name="dialogName">Title of the seamless MFC dialog.</param>
        /// <returns>List of highlighting info to be implemented by WebMobile</returns>
        List<HighlightItemInfo> GetMFCDialogHighlightItems(string dialogName);
    }
}
