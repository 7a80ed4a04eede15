/*
 * Static class in the interop namespace that declares no members.
 */
using System.Drawing.Imaging;
using System.Windows.Media;
using Bitmap = System.Drawing.Bitmap;
using System.Windows;
using System.Windows.Interop;

namespace EvnoTec.Windows.Interop
{
    public static class InteropExtensions
    {
    }
}
