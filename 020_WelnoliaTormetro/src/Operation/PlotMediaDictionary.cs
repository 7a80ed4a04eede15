/*
 * Declares an internal class that has no members, state or behavior.
 */
using Autodesk.AutoCAD.DatabaseServices;

namespace Welnolia.Tormetro.Operation
{
    internal class PlotMediaDictionary
    {
    }
}
