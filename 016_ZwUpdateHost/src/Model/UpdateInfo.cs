/*
 * Maps one Update element to an object and back, for both the server list and the stored state.
 * FromXml fills in defaults for absent attributes, and ToXml writes every field, with the release
 * notes as the element text.
 */
using System;
using System.IO;
using System.Xml.Linq;

namespace ZwUpdateHost.Model {
    /// <summary>
    /// One package of the update list: &lt;Update Product="ZWCAD" Version="2025.0.2" Url="..." UpdHost="false"&gt;notes&lt;/Update&gt;.
    /// UpdHost marks a new build of this update program.
    /// </summary>
    public class UpdateInfo {
        public string Product { get; set; }
        public string Version { get; set; }
        public string Url { get; set; }
        public string Content { get; set; }
        public bool BUpdHost { get; set; }
        public string DestinationPath { get; set; }

        /// <summary>
        /// Only the file name of the URL's path is used, so ".../pkg/setup.exe?x=1" gives
        /// "setup.exe"; a null or relative Url throws from the Uri constructor.
        /// </summary>
        public string FileName => Path.GetFileName(new Uri(Url).LocalPath);

        public static UpdateInfo FromXml(XElement element) {
            return new UpdateInfo {
                Product = (string)element.Attribute("Product") ?? string.Empty,
                Version = (string)element.Attribute("Version") ?? string.Empty,
                Url = (string)element.Attribute("Url"),
                Content = element.Value,
                BUpdHost = (bool?)element.Attribute("UpdHost") ?? false,
                DestinationPath = (string)element.Attribute("DestinationPath") ?? string.Empty,
            };
        }

        public XElement ToXml() {
            return new XElement("Update", new XAttribute("Product", Product), new XAttribute("Version", Version),
                new XAttribute("Url", Url), new XAttribute("UpdHost", BUpdHost), new XAttribute("DestinationPath", DestinationPath), Content);
        }
    }
}
