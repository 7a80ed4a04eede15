/*
 * Property containers with no behavior: GlmConf groups product settings and a license-server
 * entry, presumably to be filled by deserialization.
 */
namespace Welnolia.Tormetro
{
    [System.Serializable]
    class GlmConf
    {
        public ProductSettings ProductSettings { get; set; }

        public LicenseServer LicenseServer { get; set; }
    }


    class ProductSettings
    {
        public string Local { get; set; }
        public string SoftwareName { get; set; }

        public string Language { get; set; }

        public string TrialEdition { get; set; }
    }

    class LicenseServer
    {
        public string server { get; set; }
    }
}
