using System;

namespace Mixpanel.Exceptions
{
    /// <summary>
    ///   This exception is thrown when a property which is required for Mixpanel is missing
    /// </summary>
    public class MixpanelRequiredPropertyNullOrEmptyException : Exception
    {
        public MixpanelRequiredPropertyNullOrEmptyException()
        {
        }
    }
}
