/*
 * Declares a delegate whose handlers receive a pointer-sized handle and a boolean flag.
 */
using System.Runtime.InteropServices;

namespace EvnoTec.ZaldeLix.lnterop
{
    /// <summary>
    /// Keeps this delegate type out of COM type library export.
    /// </summary>
    [ComVisible(false)]
    public delegate void _DCyvovelDocumentEvents_WindowMovedOrResizedEventHandler([In] [ComAliasName("EvnoTec.ZaldeLix.lnterop.LONG_PTR")] long HWNDFrame, [In] bool bMoved);
}
