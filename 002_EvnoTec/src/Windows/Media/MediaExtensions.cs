/*
 * Static class in the media namespace that declares no members.
 */
using System.Windows;

namespace EvnoTec.Windows.Media
{
    public static class MediaExtensions
    {
    }
}
