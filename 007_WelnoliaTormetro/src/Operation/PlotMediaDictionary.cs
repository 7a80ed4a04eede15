/*
 * Declares an internal class that has no members.
 */
namespace Welnolia.Tormetro.Operation
{
    internal class PlotMediaDictionary
    {
    }
}
