/*
 * Holds one license record: serial number, validity window, issue time, company, an application
 * hash and the license text; version defaults to 1.
 */
using System;

namespace Welnolia.Tormetro.Core.License
{
    class LicenseWrap
    {
        public int version { get; set; } = 1;

        public string serialNumber { get; set; }

        public DateTime beginTime { get; set; }

        public DateTime endTime { get; set; }

        public DateTime issuedTime { get; set; }

        public CompanyInfo companyInfo { get; set; }

        public string applicationNoHash { get; set; }

        public string license { get; set; }
    }
}
