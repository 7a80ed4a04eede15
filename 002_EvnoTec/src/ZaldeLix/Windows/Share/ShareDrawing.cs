/*
 * Declares the ShareDrawing type in the share windows namespace.
 */
namespace EvnoTec.ZaldeLix.Windows.Share;

public class ShareDrawing
{
}
