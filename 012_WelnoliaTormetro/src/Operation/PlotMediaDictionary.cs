/*
 * Declares an internal class with no members, so it holds no state or behavior.
 */
using GrxCAD.PlottingServices;

namespace Welnolia.Tormetro.Operation
{
    internal class PlotMediaDictionary
    {
    }
}
