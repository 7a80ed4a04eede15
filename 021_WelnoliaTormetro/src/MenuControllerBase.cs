/*
 * Builds prefixed menu identifiers for derived menu controllers.
 */
namespace Welnolia.Tormetro
{
    internal class MenuControllerBase
    {
        protected virtual string CreateId(string name, bool isCommand)
        {

            // For example, ("Save", true) gives "YCT_Command_Save".
            return string.Format("YCT_{0}_{1}"
                                 , isCommand ? "Command" : "Other"
                                 , name);
        }
    }
}
