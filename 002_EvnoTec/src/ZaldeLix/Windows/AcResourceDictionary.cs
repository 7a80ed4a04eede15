/*
 * A ResourceDictionary subclass that adds no members of its own.
 */
using System.Windows;

namespace EvnoTec.ZaldeLix.Windows
{
    public class AcResourceDictionary : ResourceDictionary
    {
    }
}
