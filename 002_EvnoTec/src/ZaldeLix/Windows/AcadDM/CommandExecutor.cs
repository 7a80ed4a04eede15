/*
 * Declares CommandExecutor, a public class that has no members.
 */
namespace EvnoTec.ZaldeLix.Windows.AcadDM
{
    #region CommandExecutor

    public class CommandExecutor
    {
    }
#endregion

}
