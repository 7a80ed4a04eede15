/*
 * Plain records for map platforms: PlatformMapType holds a name with Key and KeyUrl, and
 * PlatformMapInfo holds a map's name, cover, URL, abstract, style and source labels, and NeedKey.
 */
namespace BelbeRio.Model
{
    public class PlatformMapType
    {
        public string Name { get; set; }
        public string Key { get; set; }
        public string KeyUrl { get; set; }
    }

    public class PlatformMapInfo
    {
        public string Name { get; set; }
        public string CoverName { get; set; }
        public string Url { get; set; }
        public string Abstract { get; set; }
        public string StyleLabel { get; set; }
        public string SourceLabel { get; set; }
        public bool NeedKey { get; set; }
    }
}
