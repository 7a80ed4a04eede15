/*
 * Declares a sync worker type that has a static constructor.
 */
namespace EvnoTec.ZaldeLix.Windows.Sync;

public class DesignShareWorker
{
    static DesignShareWorker()
    {
    }
}
