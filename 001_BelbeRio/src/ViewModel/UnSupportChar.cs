/*
 * Holds the set of characters forbidden in custom service names. It reports the first forbidden
 * character found in a name and joins the whole set into one string for error messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelbeRio.ViewModel
{
    public class UnSupportChar
    {
        public static string GetUnsupportCharString()
        { 
            string st = "";
            foreach (var item in UnsupportCharSet)
            {
                st += item;
            }
            return st;
        }
        static HashSet<char> UnsupportCharSet = new HashSet<char> { '\\', '<', '>', '/', '\"', '?', ':', ';', '*', '|', ','
                                                                    , '，','=', '\'', '"', '.' };

        /// <summary>
        /// Scans left to right and stops at the first match; when nothing matches, unSupportChar is
        /// left unchanged.
        /// </summary>
        public static bool HasUnsopportChar(string customName, ref char unSupportChar)
        {
            foreach (var c in customName)
            {
                if (UnsupportCharSet.Contains(c))
                {
                    unSupportChar = c;
                    return true;
                }
            }
            return false;
        }
    }
}
