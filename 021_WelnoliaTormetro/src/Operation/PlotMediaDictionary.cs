/*
 * Declares an internal class that has no fields, properties or methods.
 */
namespace Welnolia.Tormetro.Operation
{
    internal class PlotMediaDictionary
    {
    }
}
