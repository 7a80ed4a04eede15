using System.Collections.Generic;
using WelroVex.ManifestHandlers;
using ZwXML;

namespace WelroVex
{
    public partial class MigrateManifastReader
    {
        /// <summary>
        /// Finds the handler of a registry element. Handler keys are either whole paths
        /// (e.g. UserConfig\Config\ProfileStorage) or paths inside one profile
        /// (e.g. Config\PLOTCONFIGPATH), while a profile element stands at
        /// Profiles\&lt;profile name&gt;\Config\PLOTCONFIGPATH: a whole-path match wins, then the
        /// match of the element's path below its first two levels.
        /// </summary>
        public class ProfileXMLPathComparer : IXMLPathComparer
        {
            public ManifastItemHandler FindHandler(Dictionary<XMLPath, ManifastItemHandler> dic, XMLPath key)
            {
                if (dic == null || key == null)
                    return null;
                foreach (KeyValuePair<XMLPath, ManifastItemHandler> pair in dic)
                {
                    if (pair.Key.IsEqualTo(key))
                        return pair.Value;
                }
                if (key.Depth <= 2)
                    return null;
                XMLPath inProfile = key.RemoveFirst().RemoveFirst();
                foreach (KeyValuePair<XMLPath, ManifastItemHandler> pair in dic)
                {
                    if (pair.Key.IsEqualTo(inProfile))
                        return pair.Value;
                }
                return null;
            }
        }
    }
}
