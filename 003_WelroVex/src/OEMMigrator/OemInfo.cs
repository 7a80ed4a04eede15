/*
 * Data-contract types for serialization. Result carries an info text, a result text and a success
 * flag. OEMProduct describes one product entry by its GUID, install path, year, language, company,
 * name and configuration.
 */
using System.Runtime.Serialization;

namespace WelroVex.OEMMigrator
{
    [DataContract]
    class Result
    {
        [DataMember]
        public string Info { get; set; }
        [DataMember]
        public string Resultinfo { get; set; }
        [DataMember]
        public bool Success { get; set; } = false;
    }

    [DataContract]
    class OEMProduct
    {
        [DataMember]
        public string ProductGuid { get; set; }
        [DataMember]
        public string PlatInstallPath { get; set; }
        [DataMember]
        public int Year { get; set; }
        [DataMember]
        public string Lan { get; set; }
        [DataMember]
        public string CompanyName { get; set; }
        [DataMember]
        public string ProductName { get; set; }
        [DataMember]
        public string ProductConfig { get; set; }

    }
}
