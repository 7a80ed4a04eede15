/*
 * Base for menu controllers. CreateId builds ids such as YCT_Command_Print for a command named
 * Print, or YCT_Other_Print otherwise.
 */
namespace Welnolia.Tormetro
{
    internal class MenuControllerBase
    {
        protected virtual string CreateId(string name, bool isCommand)
        {
            return string.Format("YCT_{0}_{1}", isCommand ? "Command" : "Other", name);
        }
    }
}
