/*
 * Empty base class shared by the command classes; it holds no state.
 */
namespace Welnolia.Tormetro
{
    class CommandsBase
    {
        public CommandsBase()
        {
        }
    }
}
