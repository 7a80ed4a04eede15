/*
 * Defines configuration shapes: GlmConf groups product settings and a license server entry, each a
 * plain set of string properties with no behaviour.
 */
using Welnolia.Tormetro.DotNetPart.UpdateDownFile;
using System;
using Welnolia.Tormetro.Core.Saas.Model;
using Newtonsoft.Json;

namespace Welnolia.Tormetro
{
    [Serializable]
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
