// Stand-in for the request types of the maker's cloud sign-in client library
// (Obrotro.CloudServices.Security.CCAuth.Net). HttpRequestHandler sends the request through HttpClient.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Obrotro.CloudServices.Security.CCAuth.Net
{
    public enum RequestMethod
    {
        Get,
        Post
    }

    public class RequestMessage : IDisposable
    {
        public RequestMethod Method { get; set; }
        public string Uri { get; set; }
        public List<KeyValuePair<string, string>> Headers { get; set; } = new List<KeyValuePair<string, string>>();

        public void Dispose()
        {
        }
    }

    public class ResponseMessage
    {
        public HttpStatusCode StatusCode { get; set; }
        public string Content { get; set; }
    }

    public interface IRequestHandler
    {
        Task<ResponseMessage> SendAsync(RequestMessage request, CancellationToken cancellationToken);
    }

    public class HttpRequestHandler : IRequestHandler, IDisposable
    {
        private readonly HttpClient _client;

        public HttpRequestHandler(HttpMessageHandler handler, bool disposeHandler)
        {
            _client = handler == null ? new HttpClient() : new HttpClient(handler, disposeHandler);
        }

        public async Task<ResponseMessage> SendAsync(RequestMessage request, CancellationToken cancellationToken)
        {
            var method = request.Method == RequestMethod.Post ? HttpMethod.Post : HttpMethod.Get;
            using (var message = new HttpRequestMessage(method, request.Uri))
            {
                if (request.Headers != null)
                    foreach (var header in request.Headers)
                        message.Headers.TryAddWithoutValidation(header.Key, header.Value);
                using (var response = await _client.SendAsync(message, cancellationToken).ConfigureAwait(false))
                {
                    var content = response.Content == null ? null : await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    return new ResponseMessage { StatusCode = response.StatusCode, Content = content };
                }
            }
        }

        public void Dispose()
        {
            _client.Dispose();
        }
    }
}
