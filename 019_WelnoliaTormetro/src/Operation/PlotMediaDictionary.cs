/*
 * Declares an empty class with no members, state or behavior.
 */
namespace Welnolia.Tormetro.Operation
{
    class PlotMediaDictionary
    {
    }
}
