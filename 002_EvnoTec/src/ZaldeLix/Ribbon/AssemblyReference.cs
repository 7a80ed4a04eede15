/*
 * A plain data holder pairing a namespace string with an assembly string.
 */
namespace EvnoTec.ZaldeLix.Ribbon
{
    public class AssemblyReference
    {
        public AssemblyReference()
        {
        }

        public string Namespace { get; set; }

        public string Assembly { get; set; }
    }
}
