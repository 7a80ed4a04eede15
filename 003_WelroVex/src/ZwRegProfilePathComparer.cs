/*
 * Compares XMLPath keys with IsEqualTo so they can be used in hash-based collections, with the
 * hash taken from each path's ToString.
 */
using System;
using System.Collections.Generic;
using ZwXML;

namespace WelroVex
{
    public class ZwRegProfilePathComparer : IEqualityComparer<XMLPath>
    {
        public bool Equals(XMLPath key1, XMLPath key2)
        {
            // Two nulls are equal, and a null is never equal to a non-null path. The object casts
            // keep this check away from any == operator that XMLPath defines.
            if ((object)key1 == null) return (object)key2 == null;
            if ((object)key2 == null) return false;
            return key1.IsEqualTo(key2);
        }
        public int GetHashCode(XMLPath key)
        {
            if ((object)key == null) throw new Exception("null DeviceKey object");
            // This holds only if paths that IsEqualTo treats as equal also have the same ToString
            // text. A null key throws.
            return key.ToString().GetHashCode();
        }
    }
}
