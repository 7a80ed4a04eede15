/*
 * Declares the UIFinder type in the help windows namespace.
 */
namespace EvnoTec.ZaldeLix.Windows.Help;

public class UIFinder
{
}
