/*
 * Exception type with only a parameterless constructor, carrying no custom message.
 */
using System;

namespace Mixpanel.Exceptions
{
    public class MixpanelObjectStructureException : Exception
    {
        public MixpanelObjectStructureException()
        {
        }
    }
}
