/*
 * Info-level exception that ProgressService.Notify throws when its callback asks to cancel.
 */
using ZwBase;

namespace WelroVex
{
    public class ZwMigrateAbortDistributingException : ZwException
    {
        public ZwMigrateAbortDistributingException()
  : base(string.Empty, string.Empty, "Procedure was canceled", FaultLevel.Info)
        {
        }
    }
}
