/*
 * Command message for the license service. getRequest parses a serialized request and returns null
 * for empty input, a parse failure or a missing command.
 */
using Welnolia.Tormetro.Core.Common;
using System;
namespace Welnolia.Tormetro.Core.License
{
    internal class ServiceRemotingRequest
    {
        public string command { get; set; }

        public string data { get; set; }

        public static ServiceRemotingRequest getRequest(string param)
        {
            try
            {
                if (string.IsNullOrEmpty(param)) return null;

                var request = param.DeserializeObject<ServiceRemotingRequest>();

                // If deserialization yields null, this access throws, and the catch below turns
                // that into null.
                if (string.IsNullOrEmpty(request.command)) return null;

                return request;
            }
            catch (Exception)
            {
            }

            return null;
        }
    }


}
