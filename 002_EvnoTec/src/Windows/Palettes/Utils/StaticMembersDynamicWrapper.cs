/*
 * DynamicObject subclass built from a Type argument, with no other members.
 */
using System;
using System.Dynamic;

namespace EvnoTec.Windows.Palettes.Utils
{
    public class StaticMembersDynamicWrapper : DynamicObject
    {
        public StaticMembersDynamicWrapper(Type type)
        {
        }
    }
}
