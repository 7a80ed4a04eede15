/*
 * Reply from the license service; LicenseServiceWrap.call accepts only code 200 and deserializes
 * data.
 */
namespace Welnolia.Tormetro.Core.License
{
    internal class ServiceRemotingResponse
    {
        public int code { get; set; }

        public string msg { get; set; }

        public string data { get; set; }
    }


}
