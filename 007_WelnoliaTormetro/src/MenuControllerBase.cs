/*
 * Builds identifiers of the form YCT_Command_<name> or YCT_Other_<name>; for example, ("Print",
 * true) gives "YCT_Command_Print". Subclasses can override the format.
 */
namespace Welnolia.Tormetro
{
    class MenuControllerBase
    {
        protected virtual string CreateId(string name, bool isCommand)
        {
            return string.Format("YCT_{0}_{1}", isCommand ? "Command" : "Other", name);
        }
    }
}
