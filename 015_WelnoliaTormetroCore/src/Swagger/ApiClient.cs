/*
 * Wraps a RestClient built from a Configuration. The constructor copies the base path, both
 * timeouts and a non-empty user agent onto the client. CallApi builds one RestRequest from the
 * path, header, query, form, file and body arguments, executes it synchronously and returns the
 * response as an object.
 */
using System.Collections.Generic;
using RestSharp;

namespace Welnolia.Tormetro.IO.Swagger.Client
{
    /// <summary>
    ///     按 Configuration 建立 RestClient，并按路径、查询、头、表单、文件和正文发送请求
    /// </summary>
    internal class ApiClient
    {
        public ApiClient(Configuration configuration)
        {
            // A null configuration falls back to one with default values, so Configuration is
            // never null afterwards.
            Configuration = configuration ?? new Configuration();
            RestClient = new RestClient(Configuration.BasePath);
            RestClient.Timeout = Configuration.Timeout;
            RestClient.ReadWriteTimeout = Configuration.ReadWriteTimeout;
            if (!string.IsNullOrEmpty(Configuration.UserAgent))
            {
                RestClient.UserAgent = Configuration.UserAgent;
            }
        }

        public Configuration Configuration { get; private set; }

        public RestClient RestClient { get; private set; }

        /// <summary>
        ///     发送请求，返回 IRestResponse；网络错误记录在响应的 ErrorException 中，不抛出
        /// </summary>
        public object CallApi(string path, Method method, List<KeyValuePair<string, string>> queryParams,
            object postBody, Dictionary<string, string> headerParams, Dictionary<string, string> formParams,
            Dictionary<string, FileParameter> fileParams, Dictionary<string, string> pathParams, string contentType)
        {
            var request = new RestRequest(path, method);
            // Every collection argument is enumerated, so each must be non-null; empty ones simply
            // add nothing.
            foreach (var param in pathParams)
            {
                request.AddParameter(param.Key, param.Value, ParameterType.UrlSegment);
            }
            foreach (var param in headerParams)
            {
                request.AddHeader(param.Key, param.Value);
            }
            foreach (var param in queryParams)
            {
                request.AddQueryParameter(param.Key, param.Value);
            }
            foreach (var param in formParams)
            {
                request.AddParameter(param.Key, param.Value);
            }
            foreach (var param in fileParams)
            {
                request.Files.Add(param.Value);
            }
            if (postBody != null)
            {
                var bytes = postBody as byte[];
                // An empty byte array is skipped, so no body is sent. Any other non-null body,
                // including a non-empty array or a string, is attached.
                if (bytes == null || bytes.Length > 0)
                {
                    // RestSharp reads the name of a RequestBody parameter as its content type, so
                    // contentType is passed as the name.
                    request.AddParameter(contentType, postBody, ParameterType.RequestBody);
                }
            }
            return RestClient.Execute(request);
        }
    }
}
