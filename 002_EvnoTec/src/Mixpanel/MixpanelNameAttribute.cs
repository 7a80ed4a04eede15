/*
 * Attribute allowed once per property that holds a caller-supplied name in a public readonly field
 * set by its constructor.
 */
using JetBrains.Annotations;
using System;

namespace Mixpanel
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public sealed class MixpanelNameAttribute : Attribute
    {
        [PublicAPI]
        public readonly string Name;

        public MixpanelNameAttribute([PublicAPI] string name)
        {
            Name = name;
        }
    }
}
