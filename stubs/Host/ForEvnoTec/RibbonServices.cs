// Stand-in for the host's ribbon services (EvnoTec.ZaldeLix.Ribbon), called members only.
using System;

namespace EvnoTec.ZaldeLix.Ribbon
{
    public static partial class RibbonServices
    {
        /// <summary>The host reports managed exceptions of its UI code on its command line.</summary>
        public static void NetExceptionProcess(Exception ex)
        {
            Console.Error.WriteLine(ex);
        }
    }
}
