/*
 * Holds one shared string constant, the name of a drawing layer.
 */
namespace Welnolia.Tormetro.Core.Common
{
    internal class Consts
    {
        public const string FRAME_LAYER_NAME = "tormetro";
    }
}
