/*
 * Defines a contract for choosing which handler in a dictionary matches a given XML path key.
 */
using static WelroVex.MigrateManifastReader;
using System.Collections.Generic;
using ZwXML;

namespace WelroVex.ManifestHandlers
{
    public interface IXMLPathComparer
    {
        ManifastItemHandler FindHandler(Dictionary<XMLPath, ManifastItemHandler> dic, XMLPath key);
    }
}
