/*
 * Error-level ZwException with a fixed message, raised when custom setting sync is off.
 */
using ZwBase;

namespace WelroVex
{
    public class LORVATECSyncSwitchIsOffException : ZwException
    {
        public LORVATECSyncSwitchIsOffException() :
            base("", "", "Custom setting sync is off now", FaultLevel.Error)
        { }
    }
}
